/*
 * Opens a TCP tunnel through an HTTP proxy. It connects to the proxy and sends a CONNECT request
 * for the target host and port, with a Basic Proxy-Authorization header. It then reads the proxy's
 * reply header and returns only on a 200 status, leaving the connected stream ready for traffic to
 * the target. The proxy address, port and credentials come from fields of the base class.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace MelveLin.network
{
    //------------------------------------------------------------
    // Клиент HTTP-туннеля через прокси (метод CONNECT)
    public class HttpTunnelSocket : GenericProxyTcpClient
    {
        public HttpTunnelSocket() : base() { }

        public HttpTunnelSocket(string proxyAddress, int proxyPort,string proxyLogin, string proxyPwd)
            : base(proxyAddress, proxyPort, proxyLogin, proxyPwd) { }

        public override void ConnectViaProxy(string host, int port)
        {
            Connect(proxyAddress, proxyPort);
            // The login and password are joined as "login:password" and Base64-encoded for the
            // Basic scheme; the header is sent even when both are empty.
            byte[] str1 = Encoding.Default.GetBytes(proxyLogin + ":" + proxyPwd);
            string str2 = Convert.ToBase64String(str1, Base64FormattingOptions.None);        
            string str3 = "CONNECT " + host + ":" + port.ToString() + " HTTP/1.0\r\nProxy-Authorization:Basic " + str2 + "\r\n\r\n";
            byte[] str = Encoding.ASCII.GetBytes(str3);

            byte[] rb = new byte[1024];
            NetworkStream nStream = GetStream();
            nStream.Write(str, 0, str.Length);
            int strSizeAvail = 0;
            try
            {
                // Reads one byte at a time so nothing past the blank line that ends the proxy
                // header is consumed, since those later bytes belong to the target server; the
                // header is capped at 512 bytes.
                while (strSizeAvail < 512)
                {
                    strSizeAvail += nStream.Read(rb, strSizeAvail, 1);
                    if (Encoding.ASCII.GetString(rb, 0, strSizeAvail).EndsWith("\r\n\r\n")) // конец ответа прокси; дальше - данные сервера
                        break;
                }
            }
            catch (Exception e)
            {
                // A read failure is fatal only when no byte has arrived; otherwise the partial
                // reply is checked below.
                if (strSizeAvail <= 0)
                   throw new Exception("Ошибка получения ответа от Http-прокси", e );
            }

            string str0 = Encoding.ASCII.GetString(rb, 0, strSizeAvail);
            int pos = str0.IndexOf("200 ");
            // Success needs "200 " after the first character and no "Forbidden"; "HTTP/1.0 200
            // Connection established" gives pos 9 and returns.
            if (pos > 0 && str0.IndexOf("Forbidden") < 0) return;

            throw new Exception("Ошибка Http-proxy: " + str0);
        }
    }
}
