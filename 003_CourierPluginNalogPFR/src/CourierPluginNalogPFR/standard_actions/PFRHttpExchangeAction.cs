using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Обмен страхователя с ПФР при включенном HTTP-портале (PFRParams/HttpPortal): документы - через почтовый сервер СОЭД,
    /// ящик проверяется и отслеживается утилитой мониторинга через портал (PFRParams/SOEDHTTPPortalURL).
    /// </summary>
    [Plugin]
    public class PFRHttpExchangeAction : PfrCscpExchangeAction
    {
        protected override string getPortalUrl()
        {
            return currentAccount.getWebPortalUrl();
        }
    }
}
