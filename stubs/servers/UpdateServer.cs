// Stand-in for the updates server on loopback (setting OnlineService/UpdatesURL = http://127.0.0.1:<port>/updates/).
// Everything is computed from the folder it is given: armnpupdates.xml lists the update_<product>_<version>.7z files
// there (version, date, size, MD5; MinVersion - the version of the update before it; description from <file>.txt),
// checklist.zip packs the folder's checklist.xml, any other name is the file itself.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StubServers
{
    /// <summary>HTTP-сервер на 127.0.0.1:port/path/ (port 0 - любой свободный); ответ на запрос готовит answer</summary>
    public abstract class LoopbackHttpServer : IDisposable
    {
        /// <summary>
        /// LoopbackHttpServer owns the listener and one background thread that hands each request
        /// to answer; a null result is sent as 404 with no body, and anything else as 200 with
        /// those bytes. With port 0, a port is chosen by binding and releasing a TcpListener before
        /// HttpListener takes it. UpdateServer maps only the last path segment to a response, so
        /// any folder prefix in the request is ignored, and checklist.zip is rebuilt on every
        /// request.
        /// </summary>
        public int Port { get; private set; }
        HttpListener http;

        public void Start(int port, string path)
        {
            if (port == 0)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            Port = port;
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + Port + path);
            http.Start();
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { return; }
                    byte[] body = answer(ctx);
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        protected abstract byte[] answer(HttpListenerContext ctx);

        public void Dispose()
        {
            if (http != null) http.Close();
        }
    }

    public class UpdateServer : LoopbackHttpServer
    {
        public readonly string Folder;

        public UpdateServer(string folder)
        {
            Folder = folder;
        }

        public void Start(int port)
        {
            Start(port, "/updates/");
        }

        protected override byte[] answer(HttpListenerContext ctx)
        {
            string name = Path.GetFileName(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath));
            return name == "armnpupdates.xml" ? Encoding.UTF8.GetBytes(UpdateList())
                : name == "checklist.zip" ? checkListZip()
                : File.Exists(Path.Combine(Folder, name)) ? File.ReadAllBytes(Path.Combine(Folder, name)) : null;
        }

        /// <summary>Список обновлений: файлы update_*_<версия>.7z папки, по возрастанию версий (нет папки - нет обновлений)</summary>
        public string UpdateList()
        {
            var files = (Directory.Exists(Folder) ? new DirectoryInfo(Folder).GetFiles("update_*.7z") : new FileInfo[0])
                .Select(f => new { f, v = new Version(Path.GetFileNameWithoutExtension(f.Name).Split('_').Last()) })
                .OrderBy(u => u.v).ToList();
            XElement list = new XElement("UpdateList", new XAttribute("LastVersion", files.Count > 0 ? files.Last().v.ToString() : ""));
            string prev = "1.0";
            foreach (var u in files)
            {
                string txt = u.f.FullName + ".txt";
                using (MD5 md5 = MD5.Create())
                    list.Add(new XElement("Update", new XAttribute("Type", "update"), new XAttribute("Version", u.v),
                        new XAttribute("Date", u.f.LastWriteTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)),
                        new XAttribute("Filename", u.f.Name), new XAttribute("Size", u.f.Length),
                        new XAttribute("MD5", BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(u.f.FullName))).Replace("-", "")),
                        new XAttribute("MinVersion", prev), File.Exists(txt) ? File.ReadAllText(txt) : u.f.Name));
                prev = u.v.ToString();
            }
            return new XDocument(list).ToString();
        }

        byte[] checkListZip()
        {
            string checklist = Path.Combine(Folder, "checklist.xml");
            if (!File.Exists(checklist)) return null;
            MemoryStream ms = new MemoryStream();
            using (ZipArchive za = new ZipArchive(ms, ZipArchiveMode.Create, true))
                za.CreateEntryFromFile(checklist, "checklist.xml");
            return ms.ToArray();
        }
    }
}
