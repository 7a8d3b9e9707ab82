/*
 * Connects through a SOCKS5 proxy. After opening TCP to the proxy, it offers the no-authentication
 * and username/password methods and runs the username/password subnegotiation if the proxy picks
 * it. It then asks the proxy to connect to the target by domain name and port. On success the
 * stream is left just past the proxy reply, ready for the target's data; on a protocol failure the
 * socket is closed and an exception with a message is thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

namespace MelveLin.network
{
    //------------------------------------------------------------
    // Класс реализации работы с протоколмо Socks5
    public class Socks5ProxyClient : GenericProxyTcpClient
    {
        /// <summary>
        /// Write position into the sha buffer, reset to 0 before each message is built.
        /// </summary>
        int k;

        public Socks5ProxyClient( ): base() { }

        public Socks5ProxyClient( string proxyAddress, int proxyPort,
            string proxyLogin, string proxyPwd): base(proxyAddress,proxyPort,proxyLogin,proxyPwd){}

        // соединение с сервером через Socks5
        public  override void ConnectViaProxy(string host, int port)
        {
            byte[] sha= new byte[257];
            byte[] shb= new byte[257];

 
            // версия 5
            // два метода авторизации
            // значения 0 (без авторизации) и 2 (необходимо имя и пароль)

            Connect(proxyAddress, proxyPort);
            // Greeting bytes: version 5, two methods offered, method 0 (none) and method 2
            // (username/password).
            sha[0] = 5;
            sha[1] = 2;
            sha[2] = 0;
            sha[3] = 2;

            NetworkStream nStream = GetStream();

            nStream.Write(sha, 0, 4);     
            // The method selection reply is two bytes, version and chosen method; 255 rejects both
            // offers, and 0 skips the authentication block.
            int sz=nStream.Read(shb, 0, 2);
            if (sz != 2)
            {
                if (Connected)
                    Close();
                throw new Exception("Ошибочный ответ прокси Socks5.");
            }

            if (shb[1] == 255)
            {
                if (Connected)
                    Close();
                throw new Exception("Не поддерживается ни один из методов авторизации.");
            }
            if (shb[1] == 2)
            {
                k = 0;
                // The subnegotiation packet is version 1, login length, login, password length,
                // password; login "ab" and password "xyz" give 1,2,'a','b',3,'x','y','z' with k
                // ending at 8.
                sha[k++] = 1; //  version of subnegotiation
                sha[k++] = (byte)proxyLogin.Length;
                byte[] shbtmp = Encoding.Default.GetBytes(proxyLogin);
                shbtmp.CopyTo(sha, k);
                k += shbtmp.Length;
                sha[k++] = (byte)proxyPwd.Length;
                shbtmp = Encoding.Default.GetBytes(proxyPwd);
                shbtmp.CopyTo(sha, k);
                k += shbtmp.Length;
                nStream.Write(sha, 0, k);
              
                sz= nStream.Read(shb, 0, 2);
                if (sz != 2)
                {
                    if (Connected)
                        Close();
                    throw new Exception("Неверный ответ прокси (после авторизации).");
                }
                // The second byte of the subnegotiation reply is its status, and any value other
                // than 0 means the login was rejected.
                if (shb[1] != 0)
                {
                    if (Connected)
                        Close();
                    throw new Exception("Ошибка логина/пароля на Socks5 прокси.");
                }
            }
            
            // запрос на соединение
            k = 0;
            sha[k++] = 5; // SockSversion 5
            sha[k++] = 1; // SockSconnect 1
            sha[k++] = 0; // X'00' reserved
            // Address type 3 sends the host name as text for the proxy to resolve.
            sha[k++] = 3; // Domain name

            // Convert.ToByte throws OverflowException for a host longer than 255 characters.
            sha[k++] = Convert.ToByte(host.Length);
            byte[] shbtmp2 = Encoding.Default.GetBytes(host);
            shbtmp2.CopyTo(sha, k);
            k +=shbtmp2.Length;

            // The port is sent in network byte order, so 443 goes out as 1 then 187.
            sha[k++] = (byte)(port >> 8);
            sha[k++] = (byte)port;

            nStream.Write(sha, 0, k);

            nStream.ReadByte(); // версия
            int n = nStream.ReadByte();
            // The reply's second byte is the status, and 0 means the tunnel is open.
            if (n == 0)
            {
                // пропускаем остаток ответа: RSV, тип адреса, адрес, порт
                nStream.ReadByte();
                int atyp = nStream.ReadByte();
                // The address length follows the type byte: 4 for IPv4 (type 1), 16 for IPv6 (type
                // 4), otherwise the next byte gives the domain length; the extra 2 bytes are the
                // bound port.
                int len = atyp == 1 ? 4 : atyp == 4 ? 16 : nStream.ReadByte();
                for (int i = 0; i < len + 2; i++)
                    nStream.ReadByte();
                return;
            }
            
            if (Connected)
                Close();

            // ReadByte returns -1 once the proxy has closed the stream.
            if(n==-1) 
                throw new Exception("Прокси-сервер прекратил обмен (неизвестная ошибка)!");
            
            // Nonzero status codes index proxyErrors, so only values 1 to 9 map to a message.
            throw new Exception("Ошибка прокси-сервера: "+ proxyErrors[n]);
            // 0- operation complete
            // 1-  General SockS server failure
            // 2-  Connection not allowed by ruleset
            // 3- Network unreachable
            // 4-  Host  unreachable
            // 5-  Connection refused
            // 6-  TTL expired
            // 7- Command not supported
            // 8-  Address not supported
            // 9- Unknown error
        }

        /// <summary>
        /// Messages indexed by the SOCKS5 reply status byte, from 0 (success) to 9.
        /// </summary>
        protected static string[] proxyErrors ={
                          "Операция завершена успешно.",
                          "Общая ошибка Socks.",
                          "Соединение запрещено правилами.",
                          "Сеть недоступна.",
                          "Хост недоступен.",
                          "В соединении отказано.",
                          "TTL устарел.",
                          "Команда не поддерживается.",
                          "Данный тип адреса (удаленного хоста) не поддерживается.",
                          "Неизвестная ошибка."
                           };

    }
}
