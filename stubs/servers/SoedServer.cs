// Stand-in for the SOED exchange servers on loopback: the POP3 mail server (with the SOED command QSTAT) and the
// HTTP portal's message list. Every answer is computed from the message files it holds: <mailRoot>/<login>/*.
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
    public class SoedServer : IDisposable
    {
        public readonly string MailRoot;
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        public bool SupportsQStat = true;
        public int Pop3Port { get; private set; }
        public int HttpPort { get; private set; }

        TcpListener pop3;
        HttpListener http;
        static readonly Encoding cp1251 = Encoding.GetEncoding(1251);

        public SoedServer(string mailRoot)
        {
            MailRoot = mailRoot;
        }

        public void Start(int pop3Port, int httpPort)
        {
            pop3 = new TcpListener(IPAddress.Loopback, pop3Port);
            pop3.Start();
            Pop3Port = ((IPEndPoint)pop3.LocalEndpoint).Port;
            new Thread(acceptPop3) { IsBackground = true }.Start();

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

        void acceptPop3()
        {
            try
            {
                while (true)
                {
                    TcpClient c = pop3.AcceptTcpClient();
                    new Thread(() => servePop3(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void servePop3(TcpClient client)
        {
            using (client)
            using (NetworkStream s = client.GetStream())
            {
                StreamReader r = new StreamReader(s, cp1251);
                StreamWriter w = new StreamWriter(s, cp1251) { NewLine = "\r\n", AutoFlush = true };
                w.WriteLine("+OK SOED POP3 ready");
                string user = null;
                bool authed = false;
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    string[] p = line.Split(new[] { ' ' }, 2);
                    string cmd = p[0].ToUpperInvariant(), arg = p.Length > 1 ? p[1] : "";
                    if (cmd == "QUIT") { w.WriteLine("+OK bye"); return; }
                    if (cmd == "USER") { user = arg; w.WriteLine("+OK"); }
                    else if (cmd == "PASS")
                    {
                        authed = authorized(user, arg);
                        w.WriteLine(authed ? "+OK logged in" : "-ERR invalid login or password");
                    }
                    else if (!authed) w.WriteLine("-ERR not authenticated");
                    else if (cmd == "STAT" || (cmd == "QSTAT" && SupportsQStat))
                    {
                        List<FileInfo> m = Messages(user);
                        w.WriteLine("+OK " + m.Count + " " + m.Sum(f => f.Length));
                    }
                    else if (cmd == "LIST")
                    {
                        List<FileInfo> m = Messages(user);
                        w.WriteLine("+OK " + m.Count + " messages");
                        for (int i = 0; i < m.Count; i++)
                            w.WriteLine((i + 1) + " " + m[i].Length);
                        w.WriteLine(".");
                    }
                    else w.WriteLine("-ERR unknown command");
                }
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
                    if (ctx.Request.Url.AbsolutePath != "/Mail/ReadMessageList")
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
            if (http != null) http.Close();
        }
    }
}
