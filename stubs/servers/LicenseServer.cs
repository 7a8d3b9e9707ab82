// Stand-in for the licence server on loopback (setting OnlineService/LicenseServerURL). It reads the account from the
// request (type, code, inn; contact for a trial) and always refuses: no licence is ever issued (403 with the reason).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace StubServers
{
    public class LicenseServer : IDisposable
    {
        HttpListener http;
        public int Requests { get; private set; }

        public void Start(int port)
        {
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/licenses/");
            http.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        void serve()
        {
            while (http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); } catch { return; }
                Requests++;
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var form = body.Split('&').Select(kv => kv.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2)
                    .ToDictionary(kv => kv[0], kv => Uri.UnescapeDataString(kv[1].Replace('+', ' ')));
                string account = "ИНН " + get(form, "inn") + " (" + get(form, "type") + " " + get(form, "code") + ")";
                string text = ctx.Request.Url.AbsolutePath.EndsWith("/trial")
                    ? "В выдаче временной лицензии для " + account + " отказано"
                    : "Для учетной записи " + account + " лицензий не найдено";
                byte[] answer = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = 403;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
        }

        static string get(Dictionary<string, string> form, string key)
        {
            string v;
            return form.TryGetValue(key, out v) ? v : "";
        }

        public void Dispose()
        {
            if (http != null) http.Close();
        }
    }
}
