/*
 * Reads header data for another document kind, also on top of UT229HeaderReader without calling
 * its start handler. The request file name and the tax report file id can come from attributes of
 * ИдФайлОсн at element start or from child elements at element end, and whichever is read later
 * overwrites the other. File names are sorted into the XML, scan and signature lists at element
 * end.
 */
using IKVM.Attributes;
using java.io;
using java.lang;
using java.util;
using javax.xml.@parsers;
using org.xml.sax;
using com.rennefen.mns.formatchecker;

namespace com.rennefen.mns.xmlchecker
{
	public class SFOpisHeaderReader : UT229HeaderReader
	{
        public SFOpisHeaderReader(MNSFormatCache formatCache)
            : base(formatCache)
		{
			this.origReqFileName = "";
			this.taxDeclFileName = "";
			this.docCount = 0;
			this.attXMLNames = new ArrayList();
			this.attScanNames = new ArrayList();
			this.attSignNames = new ArrayList();
		}

		protected internal override void processExtraStartElement(string sName, Attributes attrs)
		{
			if (String.instancehelper_equals(sName, "ИдФайлОсн"))
			{
				this.origReqFileName = MNSXMLHeaderReader.getAttrValue(attrs, "ИмяФайлТреб");
				this.taxDeclFileName = MNSXMLHeaderReader.getAttrValue(attrs, "ИдФайлНалОтч");
				return;
			}
			if (String.instancehelper_equals(sName, "ДокНапрНО"))
			{
				try
				{
					// A non-numeric КолФайл is rethrown as a RuntimeException that names the
					// field.
					this.docCount = Integer.parseInt(MNSXMLHeaderReader.getAttrValue(attrs, "КолФайл"));
				}
				catch (Exception ex)
				{
					throw new RuntimeException("Ошибка парсинга КолФайл: " + Throwable.instancehelper_getMessage(ex));
				}
				return;
			}
			if (String.instancehelper_equals(sName, "СвПолуч"))
			{
				string attrValue = MNSXMLHeaderReader.getAttrValue(attrs, "КодНО");
				// Only a non-empty КодНО replaces taxcode.
				if (String.instancehelper_length(attrValue) > 0)
				{
					this.taxcode = attrValue;
				}
			}
		}

		protected internal override void processExtraEndElement(string sName, string textValue)
		{
			if (String.instancehelper_equals(sName, "ИмяФайл"))
			{
				// Any ИмяФайл whose parent is not ДокФорм counts as a scan name, whatever that
				// parent is.
				string text = this.getParent();
				if (String.instancehelper_equals(text, "ДокФорм"))
				{
					this.attXMLNames.add(textValue);
					return;
				}
				this.attScanNames.add(textValue);
				return;
			}
			else if (String.instancehelper_equals(sName, "ИмяФайлЭЦП"))
			{
				// Signature names are kept whatever the parent element.
				this.attSignNames.add(textValue);
				return;
			}
			else if (String.instancehelper_equals(sName, "ИмяФайлТреб"))
			{
				this.origReqFileName = textValue;
				return;
			}
			else
			{
				if (String.instancehelper_equals(sName, "ИдФайлНалОтч"))
				{
					this.taxDeclFileName = textValue;
				}
				return;
			}
		}

		public string origReqFileName;

		public string taxDeclFileName;

		public int docCount;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attXMLNames;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attScanNames;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attSignNames;
	}
}
