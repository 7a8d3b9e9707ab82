/*
 * Adds a signer-name fallback and three extra start elements to MNSXMLHeaderReaderNoPeriod. Other
 * readers derive from this class and replace its start handler.
 */
using java.io;
using java.lang;
using javax.xml.@parsers;
using org.xml.sax;
using com.rennefen.mns.formatchecker;

namespace com.rennefen.mns.xmlchecker
{
	public class UT229HeaderReader : MNSXMLHeaderReaderNoPeriod
	{
        public UT229HeaderReader(MNSFormatCache formatCache)
            : base(formatCache)
		{
		}

        public override string getSignerFIO()
		{
			// Order of choice: signerFIOInPodpTag, then signerFIO, each only if it is not blank
			// after trimming; then payerName when inn has 12 characters and signerType is "1" or
			// "5"; otherwise "". For example, both names blank, a 12-character inn and signerType
			// "5" give payerName.
			if (this.signerFIOInPodpTag != null && !String.instancehelper_isEmpty(String.instancehelper_trim(this.signerFIOInPodpTag)))
			{
				return this.signerFIOInPodpTag;
			}
			if (this.signerFIO != null && !String.instancehelper_isEmpty(String.instancehelper_trim(this.signerFIO)))
			{
				return this.signerFIO;
			}
			string text = (this.signerType != null) ? this.signerType : "";
			if (this.inn != null && String.instancehelper_length(this.inn) == 12 && (String.instancehelper_equals(text, "1") || String.instancehelper_equals(text, "5")))
			{
				return this.payerName;
			}
			return "";
		}

        protected internal override void processExtraStartElement(string name, Attributes attrs)
		{
			// Only for this knd value does a Документ element turn readHeaderOnly off.
			if (String.instancehelper_equals(name, "Документ") && String.instancehelper_equals(this.knd, "1150007"))
			{
				this.readHeaderOnly = false;
				return;
			}
			if (String.instancehelper_equals(name, "УВПСХ"))
			{
				this.extraValues.put("УВПСХ@ПрЗаяв", MNSXMLHeaderReader.getAttrValue(attrs, "ПрЗаяв"));
				return;
			}
			if (String.instancehelper_equals(name, "Файл"))
			{
				// getValue gives null when the attribute is absent, and then corrNum keeps its
				// earlier value.
				string value = attrs.getValue("НомКорр");
				if (value != null)
				{
					this.corrNum = value;
				}
			}
		}
	}
}
