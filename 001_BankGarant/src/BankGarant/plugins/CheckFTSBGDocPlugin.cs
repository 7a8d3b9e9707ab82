using CourierPluginBank.util;
using Courier.NET.engine;

namespace CourierPluginBank.plugins
{
    /// <summary>
    /// Проверка банковской гарантии (ФТСБГ Гарантия): файл документа - по схеме и правилу срока BankGarantFileParser
    /// </summary>
    [CourierDocPlugin]
    public class CheckFTSBGDocPlugin : DefaultCheckDocPlugin
    {
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Гарантия";
        }

        public override bool check()
        {
            return check(document.getDocContent());
        }

        public override bool check(byte[] content)
        {
            errors = new BankGarantFileParser().checkFile1(document.filename, content);
            return errors.Count == 0;
        }
    }
}
