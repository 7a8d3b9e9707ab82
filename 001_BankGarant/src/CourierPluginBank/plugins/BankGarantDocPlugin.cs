using System;
using System.Collections.Generic;

namespace CourierPluginBank.plugins
{
    /// <summary>Общее для документов ФТСБГ: приоритеты расширенных статусов гарантии по мере прихода ответов ФТС</summary>
    public static class BankGarantDocPlugin
    {
        // уведомление о приеме архива (DELIVERED/ERROR) -> квитанция на архив (CONFIRMED/REJECTED) -> квитанция на гарантию (ACCEPTED/REJECTED)
        // -> решение таможни (EOD_UU/EOD_ERROR) - ее последний ответ
        private static readonly List<String> states = new List<String> { "DELIVERED", "ERROR", "CONFIRMED", "REJECTED", "ACCEPTED", "EOD_UU", "EOD_ERROR" };

        /// <summary>Приоритет статуса: более поздний ответ не затирается более ранним; прочие статусы - 0</summary>
        public static int getStatePriority(String extState)
        {
            return states.IndexOf(extState ?? "") + 1;
        }
    }
}
