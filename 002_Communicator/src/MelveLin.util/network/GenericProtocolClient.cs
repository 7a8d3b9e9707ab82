/*
 * Provides a line-oriented text protocol client over TCP, with an abstract TcpClient subclass for
 * reaching the server through a proxy. `connect` opens the socket, through `ConnectViaProxy` when
 * the socket is a `GenericProxyTcpClient` and directly otherwise, and then keeps its network
 * stream in `stream`. TLS is either negotiated right away when `useSSL` is set, or later through
 * `startTLS`. Either way `doSSLHandshake` replaces `stream` with an SslStream, so every later
 * `readLine` and `writeLine` call is encrypted without further changes. Text travels in
 * Windows-1251 with CRLF line ends, and the Base64, MD5 and HMAC-MD5 helpers build authentication
 * strings. `connect` must run before any read, write or `startTLS`, because `stream` is null until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace MelveLin.network
{
    public class GenericProtocolClient
    {

        /// <summary>
        /// Either created by the default constructor or supplied from outside; `connect` calls
        /// Connect or ConnectViaProxy on it.
        /// </summary>
        protected TcpClient socket;
        /// <summary>
        /// Starts as the raw network stream from `connect` and is swapped for an SslStream after a
        /// handshake. All read and write helpers use this field rather than `socket.GetStream()`,
        /// so the swap takes effect for them automatically.
        /// </summary>
        protected Stream stream;

        /// <summary>
        /// Must be set before `connect`; when true, TLS starts immediately after the TCP connection
        /// and `useSTARTTLS` is forced off.
        /// </summary>
        public bool useSSL = false;
        public bool useSTARTTLS = false;

        /// <summary>
        /// Stored by `connect` and later passed as the target name to `AuthenticateAsClient`.
        /// </summary>
        protected string host;

        /// <summary>
        /// Every line read or written by this class goes through this single-byte code page, so one
        /// byte always maps to one character.
        /// </summary>
        protected Encoding encoding1251 = Encoding.GetEncoding(1251);

        public GenericProtocolClient()
        {
            socket = new TcpClient();
        }
        /// <summary>
        /// Accepts a ready socket, for example a `GenericProxyTcpClient`, which makes `connect`
        /// take the proxy path.
        /// </summary>
        public GenericProtocolClient(TcpClient socket)
        {
            this.socket = socket;
        }

        /// <summary>
        /// Filled by `startTLS` with the server's reply line, plus the exception text appended on
        /// failure.
        /// </summary>
        public string LastServerResponse { get; set; }

        /// <summary>
        /// Null after each `connect`, and a readable summary of protocol, cipher, hash and
        /// certificate once a handshake succeeds.
        /// </summary>
        public string sslInfo { get; set; }

        /// <summary>
        /// Hex certificate thumbprints accepted when normal certificate validation fails; they are
        /// compared case-insensitively with `GetCertHashString()`.
        /// </summary>
        public List<string> knownCerverCerts { get; set; }

        /// <summary>
        /// Подключиться к серверу
        /// </summary>
        /// <param name="host">имя сервера</param>
        /// <param name="port">порт сервера</param>
        public void connect(string host, int port, int timeout, int connTimeout)
        {
            if (useSSL)
                useSTARTTLS = false; // SSL (смтарт) или STARTTLS, но не оба вместе
            // Both values are in milliseconds and apply to every blocking read and write on this
            // socket.
            socket.ReceiveTimeout = timeout;
            socket.SendTimeout = timeout; // если сервер не принимает данные в течение заданного времени, кидается исключение
            socket.Client.Blocking = true;
            // A proxy client needs the target host and port passed to its own connect logic, so
            // the stock Connect is bypassed for it.
            if (socket is GenericProxyTcpClient)
                (socket as GenericProxyTcpClient).ConnectViaProxy(host, port);
            else
                socket.Connect(host, port);

            this.host = host;
            // Only available once the socket is connected, which is why it comes after the Connect
            // call.
            stream = socket.GetStream();
            // Cleared so that details from an earlier connection are not reported for a new plain
            // connection.
            sslInfo = null;
            if (useSSL)
                // При подключении по SSL-порту
                doSSLHandshake();
        }

        protected bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            // A certificate that passes all standard checks is accepted without looking at the
            // thumbprint list.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            // With a non-empty list, a thumbprint that is not in it raises an exception instead of
            // returning false, so its message reaches the caller of AuthenticateAsClient.
            if (knownCerverCerts != null && knownCerverCerts.Count > 0)
            {
                // Проверяем отпечаток сертификата на соответствие известному
                // набору допустимых сертификатов сервера
                bool isKnown = false;
                string certHash = certificate.GetCertHashString();
                foreach (string knownCerverCert in knownCerverCerts)
                {
                    if (certHash.Equals(knownCerverCert, StringComparison.OrdinalIgnoreCase))
                    {
                        isKnown = true; break;
                    }
                }
                if (!isKnown)
                    throw new Exception("Сертификат СОЭД с отпечатком " + certHash + " отсутствует в списке SSL-сертификатов для данного сервера!");
            }
            // Reached only when policy errors exist and no exception was thrown. It returns true
            // when the thumbprint list was non-empty, because the loop above then found a match.
            // With a null or empty list it returns false, and the handshake fails.
            return knownCerverCerts != null && knownCerverCerts.Count > 0;
        }

        /// <summary>
        /// Выполнить SSL-handshake, превратив сокет из обычного в SSL
        /// </summary>
        protected void doSSLHandshake()
        {
            // Reads straight from the raw network stream. Without this, a leftover server reply
            // already in the buffer would be read as the start of the TLS handshake.
            while (socket.Available > 0)
                // вычитываем непереработанные ответы сервера, т.к. startTLS может вернуть +OK,
                // от которого мы пытаемся избавиться
                // вариант решения - посылать NOOP до startTLS, но с ним есть риск облажаться,
                // т.к. может кончиться почта, и тогда мы зависнем
                socket.GetStream().ReadByte();
            // With `leaveInnerStreamOpen` false, disposing the SslStream also closes the
            // underlying network stream.
            SslStream sslStream = new SslStream(
                stream,
                false,
                new RemoteCertificateValidationCallback(ValidateServerCertificate),
                null
                );
            // The host name is checked against the certificate, and a mismatch is only tolerated
            // if `ValidateServerCertificate` accepts the thumbprint.
            sslStream.AuthenticateAsClient(host);
            stream = sslStream;
            sslInfo = 
                "Протокол:" + sslStream.SslProtocol.ToString()
                + ", Алгоритм:" + sslStream.CipherAlgorithm.ToString()
                + " " + sslStream.CipherStrength.ToString()
                + ", Хэш:" + sslStream.HashAlgorithm.ToString()
                + " " + sslStream.HashStrength.ToString()
                + ", Сертификат сервера:" + sslStream.RemoteCertificate.Subject
                + ", аутентифицирован:" + sslStream.IsAuthenticated.ToString()
                + ", шифрован:" + sslStream.IsEncrypted.ToString()
                + ", подписан:" + sslStream.IsSigned.ToString();
        }

        /// <summary>
        /// Any exception from Close is swallowed, so calling this on an already closed socket has
        /// no effect.
        /// </summary>
        protected void disconnect()
        {
            try
            {
                socket.Close();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reads byte by byte until CR and returns the line without its terminator. LF bytes are
        /// skipped wherever they appear. For "+OK\r\n", this call returns "+OK" at the CR, and the
        /// following LF is dropped at the start of the next call.
        /// </summary>
        protected string readLine()
        {
            string s = "";
            int bufferMaxSize = 256;
            byte[] buf = new byte[bufferMaxSize];
            int pos = 0;
            while (true)
            {
                int c = stream.ReadByte();
                // End of stream is reported as an exception rather than as a partial line.
                if (c == -1)
                    throw new Exception("Таймаут при чтении из потока!");
                if (c == '\n')
                    continue; // игнорируем символы переноса строки
                if (c == '\r')
                {   // считали конец строки
                    if (pos > 0)
                        s += encoding1251.GetString(buf, 0, pos);
                    return s;
                }
                else
                {
                    buf[pos] = (byte)c;
                    pos++;
                    // Every 256 bytes the buffer is decoded and appended, so lines of any length
                    // are handled. Splitting is harmless because Windows-1251 has no multi-byte
                    // characters.
                    if (pos >= bufferMaxSize)
                    {
                        s += encoding1251.GetString(buf, 0, pos);
                        pos = 0;
                    }
                }
            }
        }

        public delegate void OnTransferProgressEvent(int transferredSize);

        public OnTransferProgressEvent OnTransferProgress;

        /// <summary>
        /// Adds CRLF and encodes in Windows-1251. Passing false for `doFlush` lets several lines be
        /// queued before a single flush.
        /// </summary>
        protected void writeLine(string line, bool doFlush)
        {
            byte[] bytes = encoding1251.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            if (doFlush)
                stream.Flush();
        }

        protected void writeLine(string line)
        {
            writeLine(line, true);
        }

        /// <summary>
        /// Writes without a line end and without flushing, so the bytes may stay buffered until a
        /// later flushing write.
        /// </summary>
        protected void writeLineNoCRLF(string line)
        {
            byte[] bytes = encoding1251.GetBytes(line);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Дать команду серверу на установку SSL-соединения
        /// </summary>
        /// <returns></returns>
        protected bool startTLS()
        {
            try
            {
                // Sent on the current stream, which is expected to still be plain text at this
                // point.
                writeLine("STARTTLS");
                LastServerResponse = readLine();
                // The handshake is attempted whatever the reply line says. Failure in the write,
                // read or handshake all end in the catch block and a false result.
                doSSLHandshake();
                return true;
            }
            catch (Exception ex)
            {
                // The server reply is kept and the exception text appended, so callers can see
                // both.
                LastServerResponse += "; Ошибка отработки STARTTLS: " + ex;
            }
            return false;
        }

        protected string encodeToBase64(string s)
        {
            // Encoding.ASCII turns any non-ASCII character into '?' before the Base64 step.
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            return Convert.ToBase64String(bytes, Base64FormattingOptions.None);
        }

        protected string decodeFromBase64(string s)
        {
            byte[] bytes = Convert.FromBase64String(s);
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Конвертирует массив байт в текстовый вид в 16-ричной системе
        /// </summary>
        /// <param name="buf">Исходный массив байт</param>
        /// <returns>Результирующая строка</returns>
        public static string toHexString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < buf.Length; i++)
            {
                // Two uppercase hex digits per byte, so { 0x0A, 0xFF } becomes "0AFF".
                sb.Append(buf[i].ToString("X2"));
            }
            return sb.ToString();
        }

        protected string HMAC_MD5(string s1, string s2)
        {
            // `s1` is the HMAC key and `s2` the message. The result is uppercase hex, as produced
            // by `toHexString`.
            byte[] keyByte = Encoding.ASCII.GetBytes(s1);        
 
            HMACMD5 hmac = new HMACMD5(keyByte);

            hmac.ComputeHash(Encoding.ASCII.GetBytes(s2));
            return toHexString(hmac.Hash);
        }

        protected string calcMD5(string s)
        {
            byte[] encodedBytes = Encoding.ASCII.GetBytes(s);
            MD5 hash = MD5.Create();
            // BitConverter yields "AB-CD-..." and removing the dashes leaves 32 uppercase hex
            // digits.
            return BitConverter.ToString(hash.ComputeHash(encodedBytes)).Replace("-", "");
        }
    }

    /// <summary>
    /// Класс, реализующий работу с TCP/IP через прокси<br />
    /// После создания обычного <see cref="TcpClient"/> нужно производить Connect не сразу, а<br />
    /// создать новый объект <see cref="GenericProxyTcpClient"/>, методу Connect которого<br />
    /// будет заменять Connect стандартного объекта <see cref="TcpClient"/>
    /// </summary>
    public abstract class GenericProxyTcpClient : TcpClient
    {
        /// <summary>
        /// Proxy endpoint and credentials, set only by the four-argument constructor; the
        /// parameterless one leaves them unset.
        /// </summary>
        protected string proxyAddress;
        protected int proxyPort;
        protected string proxyLogin, proxyPwd;

        public GenericProxyTcpClient()
            : base()
        {

        }

        public GenericProxyTcpClient(string proxyAddress, int proxyPort, string proxyLogin, string proxyPwd)
        {
            this.proxyAddress = proxyAddress;
            this.proxyLogin = proxyLogin;
            this.proxyPort = proxyPort;
            this.proxyPwd = proxyPwd;
        }


        /// <summary>
        /// `GenericProtocolClient.connect` calls this in place of Connect. It has to leave the
        /// socket connected, because GetStream is called right after it.
        /// </summary>
        public abstract void ConnectViaProxy(string host, int port);

    }
}
