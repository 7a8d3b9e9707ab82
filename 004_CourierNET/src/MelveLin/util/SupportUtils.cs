using System;
using MelveLin.engine;

namespace MelveLin.util
{
    /// <summary>Обращение в службу поддержки: письмо в почтовой программе пользователя на адрес из настроек (OnlineService@SupportEmail)</summary>
    public static class SupportUtils
    {
        public static void sendMailToSupport(string subject, string body)
        {
            GenericArmEngine.viewInShell("mailto:" + GenericArmEngine.SupportEmail + "?subject=" + Uri.EscapeDataString(subject)
                + "&body=" + Uri.EscapeDataString(body));
        }
    }
}
