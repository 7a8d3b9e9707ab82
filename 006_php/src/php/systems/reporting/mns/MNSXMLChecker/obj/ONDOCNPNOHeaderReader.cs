/*
 * Reads header data for one document kind on top of UT229HeaderReader. It collects the file count,
 * the base file name, the tax office code and four lists of attached file names. Attribute values
 * are taken at element start and text values at element end, and getParent() decides which list a
 * name joins. The start handler does not call the base one, so UT229HeaderReader's start handling
 * does not run here, while getSignerFIO is still inherited.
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
	public class ONDOCNPNOHeaderReader : UT229HeaderReader
	{
        public ONDOCNPNOHeaderReader(MNSFormatCache formatCache) : base(formatCache)
		{
			// Lists start empty, origFileName as "" and docCount as 0, so a file without these
			// elements leaves them that way.
			this.origFileName = "";
			this.docCount = 0;
			this.attXMLNames = new ArrayList();
			this.attScanNames = new ArrayList();
			this.attSignNames = new ArrayList();
			this.attScanSignNames = new ArrayList();
		}

		protected internal override void processExtraStartElement(string sName, Attributes attrs)
		{
			if (String.instancehelper_equals(sName, "ДокФорм"))
			{
				// Each ДокФорм adds its ИдФайл attribute, so the list keeps one entry per element
				// in document order, duplicates included.
				this.attXMLNames.add(MNSXMLHeaderReader.getAttrValue(attrs, "ИдФайл"));
				return;
			}
			if (String.instancehelper_equals(sName, "ДокНапрНО"))
			{
				try
				{
					this.docCount = Integer.parseInt(MNSXMLHeaderReader.getAttrValue(attrs, "КолФайл"));
				}
				catch (Exception ex)
				{
					// Any parse failure, such as a non-numeric КолФайл, stops reading with a
					// RuntimeException that carries the parser's message.
					throw new RuntimeException("Ошибка парсинга КолФайл: " + Throwable.instancehelper_getMessage(ex));
				}
			}
			else
			{
				string attrValue;
				if (String.instancehelper_equals(sName, "ОтпрНО"))
				{
					attrValue = MNSXMLHeaderReader.getAttrValue(attrs, "КодНО");
					// An empty КодНО leaves any earlier taxcode in place.
					if (String.instancehelper_length(attrValue) > 0)
					{
						this.taxcode = attrValue;
						return;
					}
				}
				else if (String.instancehelper_equals(sName, "ДокСкан"))
				{
					attrValue = MNSXMLHeaderReader.getAttrValue(attrs, "ИдФайлЭП");
					// The value is added with no emptiness check, unlike taxcode.
					this.attScanSignNames.add(attrValue);
				}
			}
		}

		protected internal override void processExtraEndElement(string sName, string textValue)
		{
			if (String.instancehelper_equals(sName, "ИдФайлЭП"))
			{
				// An ИдФайлЭП element under any other parent is ignored.
				string parent = this.getParent();
				if (String.instancehelper_equals(parent, "ДокФорм"))
				{
					this.attSignNames.add(textValue);
					return;
				}
			}
			else if (String.instancehelper_equals(sName, "ИмяФайл"))
			{
				// An ИмяФайл under any parent other than ДокСкан is ignored.
				string parent2 = this.getParent();
				if (String.instancehelper_equals(parent2, "ДокСкан"))
				{
					this.attScanNames.add(textValue);
					return;
				}
			}
			else if (String.instancehelper_equals(sName, "ИдФайлОсн") || String.instancehelper_equals(sName, "ИмяФайлДокОсн"))
			{
				// Either element overwrites origFileName, so the last one in the file wins.
				this.origFileName = textValue;
			}
		}

		protected internal override void setStopTag()
		{
			// Replaces the inherited stopTag with this fixed value.
			this.stopTag = "******";
		}

		public string origFileName;

		public int docCount;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attXMLNames;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attScanNames;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attSignNames;

		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		public List attScanSignNames;
	}
}
