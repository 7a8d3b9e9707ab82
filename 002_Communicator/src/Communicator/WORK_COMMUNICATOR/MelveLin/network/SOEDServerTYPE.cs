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
            string connectionString = Url + action;
            HttpWebRequest result = (HttpWebRequest)HttpWebRequest.Create(connectionString);
            result.ContentType = "text/xml;charset=\"utf-8\"";
            result.Method = "GET";
            result.KeepAlive = true;
            return result;
        }



        //-----------------------------------------------
        // Обработка результата - разбор XML-ответа портала
        public System.Xml.XmlDocument processResult(System.Net.WebResponse wresp)
        {
            string resss = decodeStream(wresp.GetResponseStream());
            XmlDocument result = new XmlDocument();
            try
            {
                result.LoadXml(resss);
            }
            catch (Exception exp)
            {
                throw new HttpPortalException("Ошибка при обработке ответа: " + exp.Message +
                                "\r\nТекст ответа портала:\r\n" + resss, resss,wresp.Headers);
            }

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

    }
}
