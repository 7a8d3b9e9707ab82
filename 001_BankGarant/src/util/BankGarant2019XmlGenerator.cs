/*
 * Generator identical to its base except for the root namespace, assigned after the base
 * constructor and read at generation time.
 */
using Courier.NET.engine;
using MelveLin.util;
using Courier.NET.DB;

namespace CourierPluginBank.util
{
    public class BankGarant2019XmlGenerator : BankGarantXmlGenerator
    {
        public BankGarant2019XmlGenerator(forms.FTSBGForm form, CourierDocument document)
            : base(form,document)
        {
            mainDocNamespace = "urn:cbr-bankgarant:bankgar:v2..3";
        }
    }
}
