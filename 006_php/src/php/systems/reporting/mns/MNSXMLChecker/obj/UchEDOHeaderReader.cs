/*
 * Reads the EDO operator, the participant and the payer from the header. It builds on
 * MNSXMLHeaderReaderNoPeriod directly, so UT229HeaderReader's signer-name fallback does not apply.
 */
using java.io;
using java.lang;
using javax.xml.@parsers;
using org.xml.sax;
using com.rennefen.mns.formatchecker;

namespace com.rennefen.mns.xmlchecker
{
	public class UchEDOHeaderReader : MNSXMLHeaderReaderNoPeriod
	{
        public UchEDOHeaderReader(MNSFormatCache formatCache)
            : base(formatCache)
		{
		}

		protected internal override void processExtraStartElement(string sName, Attributes attrs)
		{
			if (String.instancehelper_equals(sName, "ОперЭДО"))
			{
				// senderINN is set from the operator element, not from the payer.
				this.senderINN = MNSXMLHeaderReader.getAttrValue(attrs, "ИННЮЛ");
				this.operatorEDO = MNSXMLHeaderReader.getAttrValue(attrs, "ИдОперЭДО");
				this.operEDOOGRN = MNSXMLHeaderReader.getAttrValue(attrs, "ОГРН");
				return;
			}
			if (String.instancehelper_equals(sName, "УчастЭДО"))
			{
				this.abonentEDO = MNSXMLHeaderReader.getAttrValue(attrs, "ИдУчастЭДО");
				return;
			}
			if (String.instancehelper_equals(sName, "ЮЛ"))
			{
				this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННЮЛ");
				this.kpp = MNSXMLHeaderReader.getAttrValue(attrs, "КПП");
				this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "НаимОрг");
				return;
			}
			if (String.instancehelper_equals(sName, "ИП"))
			{
				// ИП sets only inn; the name comes from a ФИО element, handled below.
				this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННФЛ");
				return;
			}
			// The name is built only when getParent() is ИП and payerName is still empty, so a ЮЛ
			// name read first is kept. The parts are joined with spaces and trimmed.
			if (String.instancehelper_equals(sName, "ФИО") && String.instancehelper_equals(this.getParent(), "ИП") && String.instancehelper_length(this.payerName) == 0)
			{
				this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия") + " " + MNSXMLHeaderReader.getAttrValue(attrs, "Имя") + " " + MNSXMLHeaderReader.getAttrValue(attrs, "Отчество");
				this.payerName = String.instancehelper_trim(this.payerName);
			}
		}

		/// <summary>
		/// These three fields stay null when their elements never appear.
		/// </summary>
		public string operatorEDO;

		public string operEDOOGRN;

		public string abonentEDO;
	}
}
