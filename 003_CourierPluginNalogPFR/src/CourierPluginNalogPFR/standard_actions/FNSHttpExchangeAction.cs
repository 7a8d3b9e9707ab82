using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Ящик НП, который опрашивает проверка почты главного окна (CheckMailboxesActionPlugin): тот же почтовый сервер СОЭД,
    /// что и у обмена НП (FNSEGRNExchangeAction).
    /// </summary>
    [Plugin]
    public class FNSHttpExchangeAction : FNSEGRNExchangeAction
    {
    }
}
