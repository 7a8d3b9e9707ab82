/*
 * Parser identical to its base, except that its constructor switches the schema file, so
 * checkFile1 validates against the 2019 XSD.
 */
using MelveLin.util;
using com.rennefen.mns.formatchecker.intf;
using Courier.NET.engine;
using Courier.NET.DB;
using Courier.NET;
using MelveLin.mns;
using System.Xml.Schema;
using MelveLin;

namespace CourierPluginBank.util
{
    public class BankGarant2019FileParser : BankGarantFileParser
    {
        public BankGarant2019FileParser()
        {
            xsdName = "БанкГарантия_v2019_Schema.xsd";
        }
    }
}
