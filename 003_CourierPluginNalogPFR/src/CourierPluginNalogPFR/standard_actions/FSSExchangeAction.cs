using Courier.NET.DB;
using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Обмен клиента ФСС через почтовый сервер СОЭД: отправка по SMTP, прием и проверка ящика по POP3.
    /// </summary>
    [Plugin]
    public class FSSExchangeAction : FNSEGRNExchangeAction
    {
        protected override string getLocalAbonentType()
        {
            return CourierAbonent.ABN_TYPE_FSS_CLIENT;
        }
    }
}
