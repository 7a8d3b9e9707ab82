using System;

namespace MelveLin.network
{
    // Клиент отправки почты (SMTP)
    public interface IMailSendingClient
    {
    }
}
