// Stand-in for the SOED exchange servers on loopback: the POP3 mail server (with the SOED command QSTAT), the SMTP
// server (SoedSmtp.cs) and the HTTP portal: message list here, registration calls in SoedRegistration.cs.
// Every answer is computed from the files it holds: messages in <mailRoot>/<login>/*, registrations in <mailRoot>/reginfo/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StubServers
{
    public partial class SoedServer : IDisposable
    {
        /// <summary>
        /// The instance state is shared by every session: MailRoot, the Accounts map from login to
        /// password (used alike by POP3, SMTP and the HTTP message list), and the SupportsQStat
        /// switch. Each accepted connection runs on its own background thread. A POP3 session fixes
        /// its list of messages at PASS and erases files marked with DELE only at QUIT, so mail
        /// delivered during a session shows up in the next one.
        /// </summary>
        public readonly string MailRoot;
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        public bool SupportsQStat = true;
        public int Pop3Port { get; private set; }
        public int HttpPort { get; private set; }
        public int SmtpPort { get; private set; }

        TcpListener pop3, smtp;
        HttpListener http;
        static readonly Encoding cp1251 = Encoding.GetEncoding(1251);

        public SoedServer(string mailRoot)
        {
            MailRoot = mailRoot;
        }

        public void Start(int pop3Port, int httpPort, int smtpPort = 0)
        {
            smtp = listen(smtpPort, "220 127.0.0.1 SOED ESMTP ready", serveSmtp);
            SmtpPort = ((IPEndPoint)smtp.LocalEndpoint).Port;
            pop3 = listen(pop3Port, "+OK SOED POP3 ready", servePop3);
            Pop3Port = ((IPEndPoint)pop3.LocalEndpoint).Port;

            HttpPort = httpPort != 0 ? httpPort : freePort();
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
            http.Start();
            new Thread(serveHttp) { IsBackground = true }.Start();
        }

        static int freePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Сообщения ящика: файлы в папке логина, по имени
        public List<FileInfo> Messages(string login)
        {
            DirectoryInfo d = new DirectoryInfo(Path.Combine(MailRoot, login));
            return d.Exists ? d.GetFiles().OrderBy(f => f.Name).ToList() : new List<FileInfo>();
        }

        bool authorized(string login, string password)
        {
            string pwd;
            return login != null && Accounts.TryGetValue(login, out pwd) && pwd == password;
        }

        static TcpListener listen(int port, string greeting, Action<StreamReader, StreamWriter> serve)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = l.AcceptTcpClient();
                        new Thread(() => session(c, greeting, serve)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return l;
        }

        static void session(TcpClient client, string greeting, Action<StreamReader, StreamWriter> serve)
        {
            using (client)
            using (NetworkStream s = client.GetStream())
            {
                StreamWriter w = new StreamWriter(s, cp1251) { NewLine = "\r\n", AutoFlush = true };
                try
                {
                    w.WriteLine(greeting);
                    serve(new StreamReader(s, cp1251), w);
                }
                catch (Exception) { } // клиент оборвал соединение или прислал негодную команду
            }
        }

        void servePop3(StreamReader r, StreamWriter w)
        {
            string user = null;
            List<FileInfo> box = null; // ящик на время сеанса; удаленные (DELE) стираются по QUIT
            HashSet<int> deleted = new HashSet<int>();
            string line;
            while ((line = r.ReadLine()) != null)
            {
                string[] p = line.Split(new[] { ' ' }, 2);
                string cmd = p[0].ToUpperInvariant(), arg = p.Length > 1 ? p[1] : "";
                string[] a = arg.Split(' ');
                int n;
                FileInfo msg = int.TryParse(a[0], out n) && box != null && n >= 1 && n <= box.Count && !deleted.Contains(n) ? box[n - 1] : null;
                if (cmd == "QUIT")
                {
                    foreach (int d in deleted) box[d - 1].Delete();
                    w.WriteLine("+OK bye"); return;
                }
                // USER and PASS are taken here in any state, even after a successful login,
                // whereas RFC 1939 allows them only before authentication.
                if (cmd == "USER") { user = arg; w.WriteLine("+OK"); }
                else if (cmd == "PASS")
                {
                    box = authorized(user, arg) ? Messages(user) : null;
                    w.WriteLine(box != null ? "+OK logged in" : "-ERR invalid login or password");
                }
                else if (box == null) w.WriteLine("-ERR not authenticated");
                else if (cmd == "STAT" || (cmd == "QSTAT" && SupportsQStat))
                {
                    List<FileInfo> m = box.Where((f, i) => !deleted.Contains(i + 1)).ToList();
                    w.WriteLine("+OK " + m.Count + " " + m.Sum(f => f.Length));
                }
                else if ((cmd == "LIST" || cmd == "UIDL") && arg != "")
                    w.WriteLine(msg == null ? "-ERR no such message" : "+OK " + n + " " + (cmd == "LIST" ? msg.Length.ToString() : msg.Name));
                else if (cmd == "LIST" || cmd == "UIDL")
                {
                    w.WriteLine("+OK");
                    for (int i = 1; i <= box.Count; i++)
                        if (!deleted.Contains(i)) w.WriteLine(i + " " + (cmd == "LIST" ? box[i - 1].Length.ToString() : box[i - 1].Name));
                    w.WriteLine(".");
                }
                else if (cmd == "NOOP") w.WriteLine("+OK");
                else if (cmd == "RSET") { deleted.Clear(); w.WriteLine("+OK"); }
                else if (msg == null && (cmd == "RETR" || cmd == "TOP" || cmd == "DELE")) w.WriteLine("-ERR no such message");
                else if (cmd == "DELE") { deleted.Add(n); w.WriteLine("+OK message " + n + " deleted"); }
                else if (cmd == "RETR" || (cmd == "TOP" && a.Length > 1))
                {
                    // TOP n k: заголовки, пустая строка и k строк тела
                    string[] lines = File.ReadAllLines(msg.FullName, cp1251);
                    int count = cmd == "RETR" ? lines.Length : Math.Min(lines.Length, Array.IndexOf(lines, "") + 1 + int.Parse(a[1]));
                    w.WriteLine("+OK " + msg.Length + " octets");
                    foreach (string l in lines.Take(count)) w.WriteLine(l.StartsWith(".") ? "." + l : l);
                    w.WriteLine(".");
                }
                else w.WriteLine("-ERR unknown command");
            }
        }

        void serveHttp()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = http.GetContext();
                    string body;
                    string email = ctx.Request.Headers["Email"];
                    if (ctx.Request.Url.AbsolutePath.StartsWith("/Registration/"))
                        body = registration(ctx.Request.Url.AbsolutePath.Substring(14), ctx.Request);
                    else if (ctx.Request.Url.AbsolutePath != "/Mail/ReadMessageList")
                        body = "<Result><Error>Неизвестный запрос " + ctx.Request.Url.AbsolutePath + "</Error></Result>";
                    else if (!authorized(email, ctx.Request.Headers["Password"]))
                        body = "<Result><Error>Неверный адрес или пароль</Error></Result>";
                    else
                    {
                        List<FileInfo> m = Messages(email);
                        body = "<MessageList Count=\"" + m.Count + "\" Size=\"" + m.Sum(f => f.Length) + "\"/>";
                    }
                    byte[] b = cp1251.GetBytes("<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + body);
                    ctx.Response.ContentType = "text/xml; charset=windows-1251";
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            if (pop3 != null) pop3.Stop();
            if (smtp != null) smtp.Stop();
            if (http != null) http.Close();
        }
    }
}
