/*
 * Sends a certificate reissue request to a web portal and later downloads the issued certificate.
 * reissueCert posts the request bytes as a multipart POST to ServiceURL plus a fixed path, parses
 * the XML reply and returns the text of its GUID element. getCertIssueResponse sends that GUID
 * back in a request header and returns the raw reply bytes. ServiceURL must be set before either
 * call.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using MelveLin.GUI;
using MelveLin.network;
using MelveLin.util;

namespace Courier.NET.Services
{
    public class ReissueCertPortalUtil
    {

        public String ServiceURL;

        public string reissueCert(byte[] request, out string portalErrorMsg)
        {
            // The message stays empty unless the portal reports an error, so a null return with an
            // empty message means a local or transport failure.
            portalErrorMsg = "";
            try
            {
                HttpWebRequest authRequest = (HttpWebRequest)WebRequest.Create(ServiceURL + "/CertRequest/PostCertRequest");
                authRequest.Method = "POST";
                authRequest.KeepAlive = true;
                authRequest.PreAuthenticate = true;
                WebResponse resp = FNSPortalUtil.sendMultipartHTTPPost(authRequest, "request.xml", request);
                XmlDocument result = FNSPortalUtil.processResult(resp);
                // If the reply has no GUID element, the list item is null and reading InnerText
                // throws, which the general catch logs before the method returns null.
                return result.GetElementsByTagName("GUID")[0].InnerText;
            }
            catch (HttpPortalException ex)
            {
                // Portal errors go back to the caller through the out parameter and are not logged
                // here.
                portalErrorMsg = ex.Message;
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                GenericArmGUI gui = GenericArmGUI.getInstance();
                // Any other failure is only logged, and portalErrorMsg is left empty.
                RennefenLogger.error("Ошибка отправки запроса на перевыпуск сертификата", ex);
            }
            return null;
        }

        public byte[] getCertIssueResponse(string id)
        {
            MemoryStream memStream = new MemoryStream();
            HttpWebRequest request = FNSPortalUtil.getRequest(ServiceURL, "/CertRequest/GetIssuedCert");
            request.Headers.Add("GUID", id);
            WebResponse resp = request.GetResponse();
            Stream str = resp.GetResponseStream();
            // Copies the response one byte at a time until ReadByte returns -1 at end of stream.
            while (true)
            {
                int nextByte = str.ReadByte();
                if (nextByte == -1)
                    break;
                memStream.WriteByte((byte)nextByte);
            }
            str.Close();
            byte[] buff = memStream.ToArray();
            // Code page 1251 is used only to test for the error prefix; the bytes returned are not
            // changed.
            String str8 = Encoding.GetEncoding(1251).GetString(buff);
            if (str8.StartsWith("[ERROR]"))
            {
                // The message is the text after the first ']', so "[ERROR]Not ready" gives "Not
                // ready".
                String msg = str8.Substring(str8.IndexOf("]") + 1);
                throw new HttpPortalException(msg, str8, resp.Headers);
            }
            return memStream.ToArray();
        }
    }
}
