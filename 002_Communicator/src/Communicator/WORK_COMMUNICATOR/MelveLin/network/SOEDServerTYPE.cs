using System;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;
using MelveLin.network;
using System.Xml.Serialization;
//-----------------------------------------------------------
// Классы данных, которые обмениваются с порталом СОЭД
// через HTTP-протокол

namespace MelveLin.network
{
    // HTTP-клиент взаимодействия с порталом ЭДО
    public class SOEDHttpPortalClient
    {
        public delegate void OnTransferProgressEvent(Int64 transferredSize);
        public OnTransferProgressEvent OnTransferProgress;

        // URL to the SOED HTTP portal
        public string Url { get; set; }
        // Max size of HTTP part from server and to it
        public int MaxChunkSize { get; set; }
        // Active SOED email address
        public string Email { get; set; }
        // SOED password
        public string Password { get; set; }

        // Current message size in transfer operation
        public int currentMsgSize { get; set; }

        // Default constructor
        public SOEDHttpPortalClient()
        {
            // Defaults to 1 MiB.
            MaxChunkSize = 1024 * 1024;
        }

        // "Init" Constructor
        public SOEDHttpPortalClient(string url, string email, string password, int chunkSize = 1024*1024)
        {
            Url = url;
            Email = email;
            Password = password;
            MaxChunkSize = chunkSize;
        }

        // Получить количество и размера писем почтового ящика
        public void GetMessageStat(out int count, out Int64 size)
        {
            // Быстрый запрос статистики входящих писем
            string moduleName = "Mail"; 
            // Credentials go in custom Email and Password headers, and QuickCheck asks for counts
            // only. The root element must carry Count and Size attributes, otherwise reading them
            // throws.
            HttpWebRequest request1 = this.getRequest("/" + moduleName + "/ReadMessageList");
            request1.Headers.Add("Email", Email);
            request1.Headers.Add("Password", Password);
            request1.Headers.Add("QuickCheck", "true");
            request1.PreAuthenticate = true;
            WebResponse wr = request1.GetResponse();
            XmlDocument doc=processResult(wr);
            string str;
            str = doc.DocumentElement.Attributes["Count"].Value;
            count = int.Parse(str);
            str = doc.DocumentElement.Attributes["Size"].Value;
            size = Int64.Parse(str);
            
        }


        //-----------------------------------------------
        // Подготовка запроса к порталу ЭДО (метод GET)
        protected HttpWebRequest getRequest(string action)
        {
            // Every action starts with "/", so Url should not end with one.
            string connectionString = Url + action;
            HttpWebRequest result = (HttpWebRequest)HttpWebRequest.Create(connectionString);
            // Builds a GET request, and callers that send a body change Method and ContentType
            // afterwards.
            result.ContentType = "text/xml;charset=\"utf-8\"";
            result.Method = "GET";
            result.KeepAlive = true;
            return result;
        }



        //-----------------------------------------------
        // Обработка результата - разбор XML-ответа портала
        public System.Xml.XmlDocument processResult(System.Net.WebResponse wresp)
        {
            // The body is read as windows-1251 whatever charset the server declares.
            string resss = decodeStream(wresp.GetResponseStream());
            XmlDocument result = new XmlDocument();
            try
            {
                result.LoadXml(resss);
            }
            catch (Exception exp)
            {
                // Keeps the raw reply text and headers so a malformed answer can be inspected.
                throw new HttpPortalException("Ошибка при обработке ответа: " + exp.Message +
                                "\r\nТекст ответа портала:\r\n" + resss, resss,wresp.Headers);
            }

            // An Error element anywhere in the document turns the reply into an exception carrying
            // the first error's text.
            XmlNodeList hs = result.GetElementsByTagName("Error");
            if (hs.Count > 0)
                throw new HttpPortalException("Ошибка обмена с порталом! " +
                                              "Ответ портала: " + hs[0].InnerText, resss, wresp.Headers);

            return result;
        }


        // -----------------------------
        // Чтение ответа в строку (в кодировке windows-1251)
        public static string decodeStream(System.IO.Stream str)
        {
            TextReader tr = new StreamReader(str, Encoding.GetEncoding(1251));
            return tr.ReadToEnd();                  
        }

        //-----------------------------------------------
        // Регистрационная информация абонента портала (REGINFO; ERROR, если не найден),
        // сертификаты - с телами только при withCerts
        public XmlDocument getRegInfo(string subjId, string abnType, bool withCerts)
        {
            // Values are escaped with Uri.EscapeDataString, which throws on null, so subjId and
            // abnType must be non-null.
            HttpWebRequest request1 = this.getRequest("/Registration/GetRegInfo?SubjectIdentifier=" + Uri.EscapeDataString(subjId)
                + "&AbnType=" + Uri.EscapeDataString(abnType) + "&WithCertificates=" + (withCerts ? "true" : "false"));
            return processResult(request1.GetResponse());
        }

        //-----------------------------------------------
        // Поиск контрагента по ИНН и КПП (REGINFO без тел сертификатов; ERROR с ErrorType ABN_NOT_FOUND, если нет)
        public XmlDocument getContragentInfo(string abnType, string inn, string kpp)
        {
            // A null inn or kpp is sent as an empty parameter.
            HttpWebRequest request1 = this.getRequest("/Registration/GetContragentInfo?AbnType=" + Uri.EscapeDataString(abnType)
                + "&INN=" + Uri.EscapeDataString(inn ?? "") + "&KPP=" + Uri.EscapeDataString(kpp ?? ""));
            return processResult(request1.GetResponse());
        }

        //-----------------------------------------------
        // Отправка подписанной (PKCS#7) регистрационной информации: ответ с атрибутом success и замечаниями, или ERROR
        public XmlDocument sendRegInfo(byte[] signedData)
        {
            HttpWebRequest request1 = this.getRequest("/Registration/SendRegInfo");
            request1.Method = "POST";
            request1.ContentType = "application/pkcs7-mime";
            // ContentLength is set before the request stream is opened, and the stream is closed
            // before GetResponse so the body is complete.
            request1.ContentLength = signedData.Length;
            using (Stream s = request1.GetRequestStream())
                s.Write(signedData, 0, signedData.Length);
            return processResult(request1.GetResponse());
        }

    }
}
