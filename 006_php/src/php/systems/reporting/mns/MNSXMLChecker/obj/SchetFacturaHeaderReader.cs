/*
 * Fills inn, kpp and payerName from the legal-entity or person element and replaces
 * UT229HeaderReader's start handling. The inherited getSignerFIO may still return the payerName
 * set here.
 */
using java.io;
using java.lang;
using javax.xml.@parsers;
using org.xml.sax;
using com.rennefen.mns.formatchecker;

namespace com.rennefen.mns.xmlchecker
{
	public class SchetFacturaHeaderReader : UT229HeaderReader
	{
        public SchetFacturaHeaderReader(MNSFormatCache formatCache)
            : base(formatCache)
		{
		}

		protected internal override void processExtraStartElement(string sName, Attributes attrs)
		{
			if (String.instancehelper_equals(sName, "СведЮЛ"))
			{
				// For a legal entity all three fields are overwritten, even when values were set
				// before.
				this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННЮЛ");
				this.kpp = MNSXMLHeaderReader.getAttrValue(attrs, "КПП");
				this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "НаимОрг");
				return;
			}
			if (String.instancehelper_equals(sName, "СведФЛ") || String.instancehelper_equals(sName, "СвФЛ") || String.instancehelper_equals(sName, "СведИП"))
			{
				// For persons kpp is cleared, and payerName is built only when it is empty, so a
				// name set earlier is kept. For parts "A", "B" and "", the joined "A B " trims to
				// "A B".
				this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННФЛ");
				this.kpp = "";
				if (String.instancehelper_isEmpty(this.payerName))
				{
					this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия") + " " + MNSXMLHeaderReader.getAttrValue(attrs, "Имя") + " " + MNSXMLHeaderReader.getAttrValue(attrs, "Отчество");
					this.payerName = String.instancehelper_trim(this.payerName);
				}
			}
		}
	}
}
