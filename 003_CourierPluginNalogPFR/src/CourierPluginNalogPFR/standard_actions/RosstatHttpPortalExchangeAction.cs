using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Обмен респондента при включенном HTTP-портале (RSParams/HttpPortal): документы - через почтовый сервер СОЭД,
    /// ящик проверяется и отслеживается утилитой мониторинга через портал (RSParams/SOEDHTTPPortalURL).
    /// </summary>
    [Plugin]
    public class RosstatHttpPortalExchangeAction : RosstatCscpExchangeAction
    {
        protected override string getPortalUrl()
        {
            return currentAccount.getWebPortalUrl();
        }
    }
}
