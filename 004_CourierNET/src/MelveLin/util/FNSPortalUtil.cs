/*
 * Builds HTTP requests to a service, posts one file as a multipart form and reads an XML reply.
 * Portal errors become HttpPortalException with the response body and headers. This applies both
 * to an HTTP error status caught in sendMultipartHTTPPost and to an Error element found by
 * processResult.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using MelveLin.network;

namespace MelveLin.util
{
    /// <summary>
    /// Обмен с веб-сервисами (портал ФНС, сайт СФР): запросы, отправка файла формой multipart/form-data, разбор XML-ответа.
    /// </summary>
    public static class FNSPortalUtil
    {
        public static HttpWebRequest getRequest(string serviceUrl, string path)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl.TrimEnd('/') + path);
            request.Method = "GET";
            return request;
        }

        /// <summary>Файл fileName с содержимым content - полем "file" формы</summary>
        public static WebResponse sendMultipartHTTPPost(HttpWebRequest request, string fileName, byte[] content)
        {
            // A fresh GUID-based boundary per request keeps it from appearing inside the file
            // content.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\""
                + Path.GetFileName(fileName) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            // ContentLength must equal the bytes written below exactly, so head, content and tail
            // are measured before the stream is opened.
            request.ContentLength = head.Length + content.Length + tail.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(head, 0, head.Length);
                s.Write(content, 0, content.Length);
                s.Write(tail, 0, tail.Length);
            }
            try { return request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null)
            {
                string body = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                throw new HttpPortalException("Сервер ответил ошибкой: " + ex.Message, body, ex.Response.Headers);
            }
        }

        /// <summary>XML ответа; элемент Error в ответе - ошибка портала</summary>
        public static XmlDocument processResult(WebResponse response)
        {
            string body;
            using (StreamReader r = new StreamReader(response.GetResponseStream())) body = r.ReadToEnd();
            XmlDocument doc = new XmlDocument();
            // A body that is not XML makes LoadXml throw.
            doc.LoadXml(body);
            XmlNodeList err = doc.GetElementsByTagName("Error");
            // An Error element at any depth counts, and the first one's text becomes the message.
            if (err.Count > 0) throw new HttpPortalException(err[0].InnerText, body, response.Headers);
            return doc;
        }
    }
}
