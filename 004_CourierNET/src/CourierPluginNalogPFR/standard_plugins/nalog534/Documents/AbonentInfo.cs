namespace CourierPluginNalogPFR.standard_plugins.nalog534.Documents
{
    /// <summary>
    /// Реквизиты организации для документов: наименование, ИНН (код абонента) и КПП.
    /// </summary>
    public class AbonentInfo
    {
        public string Name { get; private set; }
        public string INN { get; private set; }
        public string KPP { get; private set; }

        public AbonentInfo(string name, string inn, string kpp)
        {
            Name = name;
            INN = inn;
            KPP = kpp;
        }
    }
}
