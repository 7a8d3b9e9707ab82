/*
 * Implements an SMTP mail-sending client that reads and writes text lines through the base class.
 * login() consumes the 220 greeting, negotiates EHLO with a fallback to HELO, optionally upgrades
 * with STARTTLS, and authenticates with LOGIN or CRAM-MD5. sendMail() then runs MAIL FROM, RCPT TO
 * and DATA in that order. Each command's reply goes through readServerResponse, which stores the
 * full multi-line reply and its numeric code, so callers can inspect LastServerResponse and
 * LastServerResponseFull after every step. The EHLO reply also fills the fields for STARTTLS
 * support, AUTH methods and SIZE.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.Security;


namespace MelveLin.network
{
    public class SMTPClient :GenericProtocolClient, IMailSendingClient
    {
        //------------------------------------------------------------
        // Параметры отправки сообщения
        // Список ответа сервера
        public List<string> LastServerResponseFull { get; set; }
        //------------------------------------------------------------
        // login-имя
        public string UserName { get; set; }
        //------------------------------------------------------------
        // пароль
        public string Password { get; set; }
        //------------------------------------------------------------
        // Код ответа
        protected int ResponseCode = 0;
        //------------------------------------------------------------
        // Использовать SSL-сессию
        public bool UseSSL
        {
            get
            {
                return useSSL;
            }
            set
            {
                useSSL=value;
            }
        }
        //------------------------------------------------------------
        // Использовать STARTTLS
        public bool UseStartTLS
        {
            get
            {
                return useSTARTTLS;
            }
            set
            {
                useSTARTTLS = value;
            }
        }

        // ---------------------------------
        // Способы аутентификации
        public const string AUTH_NONE = "";
        public const string AUTH_LOGIN = "LOGIN";
        public const string AUTH_CRAMMD5 = "CRAM-MD5";
        
        /// <summary>
        /// login() compares this with AUTH_LOGIN and AUTH_CRAMMD5; AUTH_NONE or any other value
        /// makes login skip authentication and return true.
        /// </summary>
        public string AuthType { get; set; }

        /// <summary>
        /// Both counters are reset by mailFrom, and the transferred count again by mailData;
        /// CurrentMsgSize only records the size passed to sendMail and is not sent to the server.
        /// </summary>
        public int CurrentMsgTransferred { get; set; }
        public int CurrentMsgSize { get; set; }
    
        //------------------------------------------------------------
        // Поддержка STARTTLS со стороны сервера
        public bool isServerSTARTTLSCapable { get; set; }
        //------------------------------------------------------------
        // Максимальный размер сообщения
        public int maxMsgSize { get; set; }
        //------------------------------------------------------------
        // Какие методы аутентификации поддерживает сервер
        // возможные значения PLAIN LOGIN CRAM-MD5 DIGEST-MD5
        // Строка может быть пустая (сервер не поддерживает AUTH)
        public string serverAuthSupported { get; set; }

        //------------------------------------------------------------
        // Конструктор без параметров
        public SMTPClient()
        {
            // The parameterless constructor leaves maxMsgSize at 0 and serverAuthSupported null
            // until an EHLO reply is parsed.
            LastServerResponseFull = new List<string>();
            AuthType = SMTPClient.AUTH_NONE;
        }

        //------------------------------------------------------------
        // Конструтор с заранее подключенным сокетом
        public SMTPClient(TcpClient socket)
            : base(socket)
        {
            LastServerResponseFull = new List<string>();
            AuthType = SMTPClient.AUTH_NONE;
            // These are optimistic defaults for a pre-connected socket; readServerCapabilities
            // overwrites them once EHLO is answered.
            isServerSTARTTLSCapable = true;
            maxMsgSize = 1024 * 1024 * 1024; // 1 Gb размер сообщения
            serverAuthSupported = "PLAIN LOGIN CRAM-MD5 DIGEST-MD5";
        }


        //------------------------------------------------------------
        // если ответ состоит из нескольких строчек, то readServerResponse 
        // выберет их все. Поиск кода осуществляет по первой строчке.
        protected int readServerResponse()
        {
            // ResponseCode is reset to 0 before each read and stays 0 when the first reply line is
            // shorter than three characters.
            ResponseCode=0;

            LastServerResponseFull.Clear();
            string str;
            // A line whose fourth character is '-', as in "250-SIZE", is a continuation, so
            // reading stops at the first line like "250 OK"; every line is kept, but only the
            // first supplies the code and LastServerResponse.
            do
            {
                str = readLine();
                LastServerResponseFull.Add(str);
            } while (str.IndexOf('-') == 3);

            LastServerResponse = LastServerResponseFull[0];

            if (LastServerResponse.Length >= 3)
            {
                try
                {
                    // Parses the first three characters, so "535 5.7.8 failed" gives 535; a
                    // non-numeric prefix raises an exception that carries the reply text.
                    ResponseCode = short.Parse(LastServerResponse.Substring(0, 3));
                }
                catch (Exception)
                {
                    throw new Exception("Не удалось выделить код ошибки из ответа SMTP-сервера" +
                        " (последний ответ: " + LastServerResponse + ")");
                }
            }
            return ResponseCode;
        }

        //------------------------------------------------------------
        // Аутентификация через login
        protected bool authLOGIN()
        {
            // Three round trips: the server must answer 334 to AUTH LOGIN and to the Base64 user
            // name, then 235 to the Base64 password; any other code returns false at that step.
            writeLine("AUTH LOGIN");
            if (readServerResponse() != 334) return false;

            // Вводим имя пользователя
            writeLine(encodeToBase64(UserName));
            if (readServerResponse() != 334) return false;

            // Вводим пароль
            writeLine(encodeToBase64(Password));
            return (readServerResponse() == 235);
        }

        //------------------------------------------------------------
        // Аутентификация через CRAM-MD5
        protected bool authCRAM()
        {
            writeLine("AUTH CRAM-MD5");
            if (readServerResponse() != 334) return false;

            //  Вытаскиваем запрошенный сервером код
            string shash = LastServerResponse.Substring(4);
            // The 334 reply carries the Base64 challenge after its four-character "334 " prefix;
            // it is decoded before the HMAC is computed, and the answer "user digest" is
            // Base64-encoded again.
            shash = decodeFromBase64(shash);
            shash = UserName + " " + this.HMAC_MD5(Password, shash).ToLower(); // RFC 2195: ключ - пароль, hex строчными
            // Отправляем код 
            writeLine(this.encodeToBase64(shash));
            return (readServerResponse() == 235);
        }

        //------------------------------------------------------------
        // login
        public bool login()
       {
            // The server greeting must already be waiting; any code other than 220 aborts before a
            // command is sent.
            int code = readServerResponse();
            if (code != 220) return false;

            // HELO is tried only when EHLO does not return a 25x code, and the capability fields
            // then keep whatever the failed EHLO reply set.
            if (!ehlo() && !helo()) return false;

            // STARTTLS is attempted whenever UseStartTLS is set, without consulting
            // isServerSTARTTLSCapable.
            if (useSTARTTLS && !startTLS()) return false; // STARTTLS

            if (AuthType.Equals(AUTH_LOGIN)) return authLOGIN();
            if (AuthType.Equals(AUTH_CRAMMD5)) return authCRAM();
            return true;
        }

        //------------------------------------------------------------
        // helo
        protected bool helo()
        {
            this.writeLine("HELO " + Environment.MachineName);
            int code = this.readServerResponse();
            // Any code from 250 to 259 counts as success.
            return (code >= 250 && code <= 259);
        }

        //------------------------------------------------------------
        // ehlo()
        protected bool ehlo()
        {
            writeLine("EHLO " + Environment.MachineName);
            int code=readServerResponse();
            // Capabilities are parsed from the reply even when its code is not 25x.
            readServerCapabilities();
            return (code >= 250 && code <= 259);
        }

        //------------------------------------------------------------
        // чтение возможностией сервера
        private void readServerCapabilities()
        {
            // Any parse error, such as a bare "SIZE" with no number, ends the scan silently and
            // keeps the values found before it.
            try
            {
                // Both values are cleared first so only what this reply advertises remains;
                // maxMsgSize keeps its prior value when no SIZE line is present.
                isServerSTARTTLSCapable = false;
                serverAuthSupported = "";
                foreach (string str in LastServerResponseFull)
                {
                    // Стандартно начало строчки идет так: "250-"
                    if (str.Length > 4)
                    {
                        // Skips the "250-" or "250 " prefix; "250-AUTH PLAIN LOGIN" gives op "AUTH
                        // PLAIN LOGIN" and serverAuthSupported "PLAIN LOGIN", and "250 SIZE
                        // 10485760" sets maxMsgSize to 10485760.
                        string op = str.Substring(4).ToUpper();
                        if (op.Equals("STARTTLS"))
                            isServerSTARTTLSCapable = true;
                        if (op.StartsWith("AUTH") && op.Length > 5)
                            serverAuthSupported = op.Substring(5).Trim();
                        if (op.StartsWith("SIZE"))
                            maxMsgSize = int.Parse(op.Substring(5).Trim());
                    }
                }
            }
            catch { }
        }

        //------------------------------------------------------------
        // quit
        public bool quit()
        {
            writeLine("QUIT");
            int code=readServerResponse();
            // 221 is the only accepted reply to QUIT.
            return (code == 221) ;
        }

        //------------------------------------------------------------
        // rset
        public bool rset()
        {
            writeLine("RSET");
            int code = readServerResponse();
            // RSET and NOOP both require exactly 250.
            return (code == 250);
        }

        //------------------------------------------------------------
        // noop
        public bool noop()
        {
            writeLine("NOOP");
            int code = readServerResponse();
            return (code == 250);
        }

        //------------------------------------------------------------
        // Посылка почтового сообщения
        // отправитель
        protected bool mailFrom(string email, int size)
        {
            // Resets the transfer counters for a new message.
            CurrentMsgTransferred = 0;
            CurrentMsgSize = size;

            writeLine("MAIL FROM:<" + email + ">");
            int code = readServerResponse();
            return (code == 250);
        }

        //------------------------------------------------------------
        // получатель
        protected bool mailTo(string email)
        {
            // Only 250 is accepted, so a 251 reply also returns false.
            writeLine("RCPT TO:<" + email + ">");
            int code = readServerResponse();
            return (code == 250);
        }

        //------------------------------------------------------------
        // data
        protected bool mailData(byte[] content)
        {
            CurrentMsgTransferred = 0;
            writeLine("DATA");
            int code=readServerResponse();
            // 354 is the go-ahead for message data; any other code returns false before content is
            // written.
            if (code != 354)
                return false;

            System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding(28591); // dot-stuffing (RFC 5321, 4.5.2)
            // Decoding and re-encoding as ISO-8859-1 maps each byte to one character and back
            // unchanged. The leading "\n" lets a dot at the very start also be doubled, and
            // Substring(1) then removes it, so "a\n.b" becomes "a\n..b".
            content = latin1.GetBytes(("\n" + latin1.GetString(content)).Replace("\n.", "\n..").Substring(1));
            int cts = content.Length;
            if (cts < 4096)
                stream.Write(content, 0, cts);
            else
            {
                // CurrentMsgTransferred is 0 here, so for content of 4096 bytes or more the part
                // size becomes the whole length; for 10000 bytes, 10000 > 0 + 4096, giving one
                // write of 10000 and one progress callback with that total.
                int currentPartSize = 4096;
                if (cts > CurrentMsgTransferred + 4096)
                    currentPartSize = cts - CurrentMsgTransferred;
                stream.Write(content, CurrentMsgTransferred, currentPartSize);
                CurrentMsgTransferred += currentPartSize;
                if (OnTransferProgress != null)
                    OnTransferProgress(CurrentMsgTransferred);

            }

            // конец сообщения
            writeLine("."); 
            // The "." line written just before stands alone only when the content ends with a line
            // break; only 250 after it counts as accepted.
            code = readServerResponse();
            return (code == 250); 
        }

        // Отправка письма
        // from отправитель
        // to получатель
        // content - сообщение целиком (кодировка!)
        public bool sendMail(string from, string to,int size, byte[] content)
        {
            // Steps run in protocol order for a single recipient and stop at the first rejected
            // one, leaving its reply in LastServerResponse; login() must have succeeded
            // beforehand.
            if (!mailFrom(from, size)) return false;
            if (!mailTo(to)) return false;
            return mailData(content);
        }

    }
}
