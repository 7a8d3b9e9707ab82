/*
 * Sends one SOAP POST per call to the gateway URL fixed at construction and returns the response
 * body as UTF-8 text, with no parsing or retry.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace CourierMailboxWatcher.network
{
    // SOAP-клиент шлюза ФСС ЭДО
    public class FSSEDOClient
    {
        private string url;

        public FSSEDOClient(string url)
        {
            this.url = url;
        }

        // Отправить SOAP-запрос, вернуть текст ответа
        public string sendHttpRequest(XmlDocument request, string soapAction)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "text/xml;charset=\"utf-8\"";
            // The action value is wrapped in double quotes, as SOAP 1.1 expects for this header.
            req.Headers.Add("SOAPAction", "\"" + soapAction + "\"");
            byte[] body = Encoding.UTF8.GetBytes(request.OuterXml);
            using (Stream s = req.GetRequestStream())
                s.Write(body, 0, body.Length);
            // GetResponse throws WebException on error statuses, so HTTP failures reach the caller
            // as exceptions.
            using (WebResponse resp = req.GetResponse())
            using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                return r.ReadToEnd();
        }
    }
}
