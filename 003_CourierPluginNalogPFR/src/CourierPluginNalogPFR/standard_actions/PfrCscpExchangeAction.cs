using Courier.NET.DB;
using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Обмен страхователя с ПФР через почтовый сервер СОЭД (CSCP): отправка по SMTP, прием и проверка ящика по POP3.
    /// </summary>
    [Plugin]
    public class PfrCscpExchangeAction : FNSEGRNExchangeAction
    {
        protected override string getLocalAbonentType()
        {
            return CourierAbonent.ABN_TYPE_PFR_CLIENT;
        }
    }
}
