/*
 * Describes a POP3 client by its credentials, TLS options, last server reply and mailbox totals,
 * plus connect, login, list and quit, the last three reporting success as bool.
 */
using System;

namespace MelveLin.network
{
    // Клиент получения почты (POP3)
    public interface IMailReceivingClient
    {
        string UserName { get; set; }
        string Password { get; set; }
        string AuthType { get; set; }
        bool UseSSL { get; set; }
        bool UseStartTLS { get; set; }
        string LastServerResponse { get; set; }
        int TotalMsgSize { get; set; }
        int TotalMsgCount { get; set; }

        void connect(string host, int port, int timeout, int connTimeout);
        bool login();
        bool list();
        bool quit();
    }
}
