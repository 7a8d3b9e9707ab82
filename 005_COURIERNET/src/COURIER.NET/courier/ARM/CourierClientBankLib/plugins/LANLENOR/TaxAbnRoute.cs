/*
 * Holds one tax route: a tax code, an email address, a KPP value and a blocked flag. The
 * constructor sets all four, and outside code can read them but not change them.
 */
namespace CourierPluginMaintaince.LANLENOR
{
    public class TaxAbnRoute
    {
        public string TaxCode
        {
            get;
            private set;
        }
        public string TaxEmail
        {
            get;
            private set;
        }
        public string KPP
        {
            get;
            private set;
        }
        /// <summary>
        /// Признак блокированности налогового маршрута.
        /// </summary>
        public bool Blocked
        {
            get;
            private set;
        }
        /// <summary>
        /// Stores the arguments exactly as given, with no null or format checks.
        /// </summary>
        public TaxAbnRoute(string taxcode, string taxEmail, string kpp, bool blocked)
        {
            TaxCode = taxcode;
            TaxEmail = taxEmail;
            KPP = kpp;
            Blocked = blocked;
        }
    }
}
