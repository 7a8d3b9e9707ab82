/*
 * Runs a throwaway proxy on a free loopback port. The constructor starts an accept loop that
 * serves each client on its own background thread. serve performs the SOCKS5 or HTTP CONNECT
 * handshake, connects to the requested host and then pumps bytes both ways until the client
 * closes. Dispose stops only the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Courier.NET.Tests
{
    // A loopback HTTP CONNECT or SOCKS5 (RFC 1928/1929, login "u"/"p") proxy for the tests.
    public class LoopbackProxy : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; Port reads the one actually bound after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly bool socks;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public LoopbackProxy(bool socks)
        {
            this.socks = socks;
            listener.Start();
            // When Dispose stops the listener, AcceptTcpClient throws and the catch ends the loop
            // quietly.
            new Thread(() => { try { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => serve(c)) { IsBackground = true }.Start(); } } catch { } }) { IsBackground = true }.Start();
        }

        static byte[] read(Stream s, int n)
        {
            byte[] b = new byte[n];
            // Stream.Read may return fewer bytes than asked, so it loops until n are read; 0 means
            // the peer closed and raises IOException.
            for (int i = 0; i < n; ) { int r = s.Read(b, i, n - i); if (r <= 0) throw new IOException(); i += r; }
            return b;
        }

        void serve(TcpClient c)
        {
            using (c)
            using (NetworkStream s = c.GetStream())
            {
                TcpClient target = new TcpClient();
                byte[] greeting;
                if (socks)
                {
                    // Reads version and method count, then skips that many offered methods; the
                    // reply {5, 2} selects username/password whatever was offered.
                    read(s, read(s, 2)[1]);
                    s.Write(new byte[] { 5, 2 }, 0, 2);
                    if (read(s, 1)[0] != 1) return;              // RFC 1929: sub-negotiation version 1
                    // RFC 1929 sends a length byte before each of login and password.
                    string login = Encoding.ASCII.GetString(read(s, read(s, 1)[0]));
                    string pwd = Encoding.ASCII.GetString(read(s, read(s, 1)[0]));
                    bool ok = login == "u" && pwd == "p";
                    s.Write(new byte[] { 1, (byte)(ok ? 0 : 1) }, 0, 2);
                    if (!ok) return;
                    // These are VER, CMD, RSV, ATYP and one length byte; the address is then read
                    // as a domain name of that length.
                    byte[] req = read(s, 5);
                    string host = Encoding.ASCII.GetString(read(s, req[4]));
                    byte[] port = read(s, 2);
                    // The port is big-endian: bytes 4, 76 give 4 * 256 + 76 = 1100.
                    target.Connect(host, port[0] * 256 + port[1]);
                    greeting = new byte[] { 5, 0, 0, 1, 127, 0, 0, 1, port[0], port[1] };
                }
                else
                {
                    // Reads one byte at a time up to the blank line so that no byte past the
                    // request head is consumed.
                    StringBuilder head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)s.ReadByte());
                    string[] hp = head.ToString().Split(' ')[1].Split(':');
                    target.Connect(hp[0], int.Parse(hp[1]));
                    greeting = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n");
                    Thread.Sleep(300);                               // the server's greeting arrives together with the 200
                }
                NetworkStream t = target.GetStream();
                byte[] buf = new byte[4096];
                int n = socks ? 0 : t.Read(buf, 0, buf.Length);
                // The reply (39 bytes for HTTP, 10 for SOCKS) and the n server bytes go out in a
                // single write.
                byte[] first = new byte[greeting.Length + n];
                greeting.CopyTo(first, 0);
                Array.Copy(buf, 0, first, greeting.Length, n);
                s.Write(first, 0, first.Length);
                new Thread(() => { try { t.CopyTo(s); } catch { } }) { IsBackground = true }.Start();
                // The client-to-server copy runs on this thread until the client closes; closing
                // target then makes the other thread's copy stop.
                try { s.CopyTo(t); } catch { }
                target.Close();
            }
        }

        public void Dispose() { listener.Stop(); }
    }
}
