/*
 * Implements a POP3 mail-receiving client. login() reads the greeting and keeps an APOP timestamp
 * if the greeting contains one. It then optionally runs STARTTLS and authenticates with APOP or
 * USER/PASS. Each command goes through sendCommand, which writes a line and reads either a single
 * status line or a dot-terminated body into FullServerResponse. stat, list and retrieveMessage
 * then parse LastServerResponse or that body into the count and size fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net.Security;

namespace MelveLin.network
{
    //------------------------------------------------------------
    // POP3
    public class POP3Client : GenericProtocolClient, IMailReceivingClient
    {
        //------------------------------------------------------------
        // Список ответа сервера
        public List<string> FullServerResponse { get; set; }
        //------------------------------------------------------------
        // Список размеров сообщений в mailbox-е
        public List<int> MessageSizes { get; set; }
        //------------------------------------------------------------
        // login-имя
        public string UserName { get; set; }
        //------------------------------------------------------------
        // пароль
        public string Password { get; set; }
        //------------------------------------------------------------
        // Сколько сообщений всего
        public int TotalMsgCount { get; set; }
        //------------------------------------------------------------
        // Суммарный объем сообщений
        public int TotalMsgSize { get; set; }
        //------------------------------------------------------------
        // Переданные байты текущего сообщения
        public int currentMessageTransferredSize { get; set; }
        //------------------------------------------------------------
        // Важно: для автовхода по APOP вначале login должен вызывать read_response

        public const string AUTH_PLAIN = "PLAIN";
        public const string AUTH_APOP = "APOP";

        /// <summary>
        /// login() chooses APOP only when this equals AUTH_APOP; any other value uses USER and
        /// PASS.
        /// </summary>
        public string AuthType { get; set; }

        // SSL сессия
        public bool UseSSL
        {
            get
            {
                return useSSL;
            }
            set
            {
                useSSL = value;
            }
        }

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

        /// <summary>
        /// Greeting text from '&lt;' to '&gt;' inclusive, or empty when the greeting has none;
        /// login() sets it and authAPOP hashes it with the password.
        /// </summary>
        protected string APOPTimestamp;
        
        public POP3Client()
            : base()
        {
            FullServerResponse = new List<string>();
            MessageSizes = new List<int>();
            AuthType = AUTH_PLAIN;
        }

        // контрукторы
        public POP3Client(TcpClient socket): base(socket)
        {
            FullServerResponse = new List<string>();
            MessageSizes = new List<int>();
            AuthType = AUTH_PLAIN;
        }



        protected bool readServerResponse()
        {
            return readServerResponse(false);
        }

        //------------------------------------------------------------
        // 
        protected bool readServerResponse(bool Full)
        {
            // Cleared on every read, so after a failed reply FullServerResponse is empty and only
            // LastServerResponse holds the error line.
            FullServerResponse.Clear();

            string line = readLine();
            LastServerResponse = line;
            // A reply counts as success when its first line contains "+OK" anywhere.
            if (line.IndexOf("+OK") < 0) return false;
            LastServerResponse = line;

            if (!Full)
            {
                // Если ответ однострочный, то только его и все
                FullServerResponse.Add(line);
                return true;
            }

            // Multi-line bodies end at a line holding only "."; a leading dot is removed and empty
            // lines are dropped.
            while (true)
            {
                line = readLine();
                if (line.Equals(".")) break;
                if (line.Length > 0)
                {
                    if (line[0] == '.') line = line.Remove(0, 1);
                    FullServerResponse.Add(line);
                }
            }

            return true;
        }

        public bool sendCommand(string cmd, bool multilineResponse)
        {
            // Returns false without sending when there is no connected socket.
            if (socket == null || !socket.Connected)
                return false;

            writeLine(cmd);
            return readServerResponse(multilineResponse);
        }

        public bool login()
        {
            APOPTimestamp = "";

            if (!readServerResponse()) return false; // In response to LastServerResponse keep becoming timestamp

            // For "+OK ready <12.34@host>", '<' is at 10, so tss is 11 and tse is 21, and the
            // substring from 10 of length 12 is "<12.34@host>" with both brackets kept.
            int tss = LastServerResponse.LastIndexOf('<') + 1, tse = LastServerResponse.LastIndexOf('>');
            if (tss > 0 && tse > tss) APOPTimestamp = LastServerResponse.Substring(tss - 1, tse - tss + 2);

            // STARTTLS runs after the greeting is read and before any credentials are sent.
            if (useSTARTTLS && !startTLS()) return false;

            return (AuthType.Equals(AUTH_APOP)) ? authAPOP() : authPLAIN();
        }

        // APOP 
        protected bool authAPOP()
        {
            // The digest is the MD5 of the timestamp followed by the password; with no timestamp
            // in the greeting, only the password is hashed.
            string digest = calcMD5(APOPTimestamp + Password);
            return sendCommand("APOP " + UserName + " " + digest, false);
        }

        // PLAIN 
        protected bool authPLAIN()
        {
            // PASS is sent only after USER is accepted.
            if (!sendCommand("USER " + UserName, false)) return false;
            return sendCommand("PASS " + Password, false);
        }

        //------------------------------------------------------------
        // quit
        public bool quit()
        {
            return sendCommand("QUIT", false);
        }

        //------------------------------------------------------------
        // reset
        public bool reset()
        {
            return sendCommand("RSET", false);
        }

        //------------------------------------------------------------
        // noop
        public bool noop()
        {
            return sendCommand("NOOP", false);
        }

        //------------------------------------------------------------
        // top
        public bool top(int n, int maxcnt)
        {
            // n is the message number and maxcnt the number of body lines; the headers and lines
            // land in FullServerResponse.
            return sendCommand("TOP " + n + " " + maxcnt, true);
        }

        //------------------------------------------------------------
        // delete
        public bool deleteMessage(int n)
        {
            return sendCommand("DELE " + n, false);
        }

        //------------------------------------------------------------
        // uidl
        public bool uidl()
        {
            return sendCommand("UIDL", true);
        }

        //------------------------------------------------------------
        // retr сообщения
        public string retrieveMessage(int n)
        {
            currentMessageTransferredSize = 0;

            // RETR is sent with a single-line read so only the status line is consumed; the body
            // is read line by line below.
            if (!sendCommand("RETR " + n, false)) return null;

            StringBuilder sb = new StringBuilder();
            
            string line = readLine();
            while (!line.Equals("."))
            {
                // Each line counts its length plus 2 for a line ending, so lines "abc" and "de"
                // give 9; the callback receives this running total after each line.
                currentMessageTransferredSize += line.Length + 2;
                sb.AppendLine(line.StartsWith(".") ? line.Substring(1) : line); // dot-unstuffing (RFC 1939)
                line = readLine();
                if (OnTransferProgress != null)
                    OnTransferProgress(currentMessageTransferredSize);
            }
            return sb.ToString();
        }

        //------------------------------------------------------------
        // stat
        public bool stat()
        {
           return stat1(false);
        }
        
        //------------------------------------------------------------
        // qstat
        public bool qstat()
        {
            return stat1(true);
        }


        private bool stat1(bool quickStat)
        {
            // QSTAT is sent in place of STAT for the quick variant, and both replies are parsed
            // the same way.
            if (!sendCommand((quickStat ? "QSTAT" : "STAT"), false)) return false;

            // "+OK 3 4500" leaves "3 4500" after the first four characters, giving TotalMsgCount 3
            // and TotalMsgSize 4500; a reply without two numbers makes the parse or the index
            // throw.
            string info = LastServerResponse.Substring(4).Trim();
            string[] strs = info.Split(' ');
            TotalMsgCount = int.Parse(strs[0]);
            TotalMsgSize = int.Parse(strs[1]);
            return true;
        }

        //------------------------------------------------------------
        // list
        public bool list()
        {
            // Totals are reset before the command, so a failed LIST leaves them at zero.
            TotalMsgSize = 0;
            MessageSizes.Clear();

            if(!sendCommand("LIST", true)) return false;

            foreach (string s in FullServerResponse)
            {
                // Each body line is "number size"; "2 1200" adds 1200 to the total, and the count
                // is the number of lines rather than the highest message number.
                string[] ss = s.Split(' ');
                int size = int.Parse(ss[1]);
                MessageSizes.Add(size);
                TotalMsgSize += size;
            }

            TotalMsgCount = MessageSizes.Count;

            return true;
        }

        //------------------------------------------------------------
        // Получить с почт. сервера последнюю версию клиента
        public string getLastClientVersionFromServer(string appname)
        {
            // CHECKVERS is sent as a single-line command; the version is the text after "+OK ",
            // and an empty string means the command failed.
            if (this.sendCommand("CHECKVERS " + appname, false) &&
                 LastServerResponse.StartsWith("+OK"))
            {
                return LastServerResponse.Substring(4).Trim();
            }
            return "";
        }
    };
}
