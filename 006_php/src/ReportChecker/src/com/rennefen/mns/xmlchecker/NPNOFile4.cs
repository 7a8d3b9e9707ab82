/*
 * File type whose handling of the root start element reads the file id, form version and type
 * attributes, checks the id against the file name and builds the schema file name. It does nothing
 * when an element ends and accepts any document period.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using java.lang;
using org.xml.sax;

namespace com.rennefen.mns.xmlchecker
{
    
    public class NPNOFile4 : MNSXMLFile401
    {
        public string typeInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 162, 235, 60, 235, 69 })]
        public NPNOFile4(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache) : base(filename, shortName, mnsFormatCache)
        {
            this.typeInfo = "";
        }

        [LineNumberTable(new byte[] { 159, 167, 235, 55, 235, 74 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NPNOFile4(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache) : base(content, shortName, mnsFormatCache)
        {
            this.typeInfo = "";
        }

        [LineNumberTable(new byte[] { 159, 172, 112, 108, 113, 113, 127, 11, 
		191, 18, 191, 27 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal override void processStartElement(string sName, Attributes attrs)
        {
            // Only the root Файл element is inspected; every other start element is ignored here.
            if (java.lang.String.instancehelper_equals(sName, "Файл"))
            {
                string attrValueSafe = MNSXMLFile.getAttrValueSafe(attrs, "ИдФайл");
                this.version = MNSXMLFile.getAttrValueSafe(attrs, "ВерсФорм");
                this.typeInfo = MNSXMLFile.getAttrValueSafe(attrs, "ТипИнф");
                // The file name must equal ИдФайл plus ".xml", ignoring case. So ИдФайл "ABC"
                // matches "abc.XML" but not "ABC_1.xml".
                if (!java.lang.String.instancehelper_equalsIgnoreCase(this.shortName, new StringBuilder().append(attrValueSafe).append(".xml").toString()))
                {
                    this.errorLogger.logError(0, 0, new StringBuilder().append("Значение ИдФайл [").append(attrValueSafe).append("] должно совпадать с именем файла без расширения!").toString());
                }
                // The schema name is built as ТипИнф_ВерсФорм.xsd; for example, ТипИнф "T" with
                // ВерсФорм "4.01" gives "T_4.01.xsd". It is set even when the id check above
                // failed.
                this.schemaFileName = new StringBuilder().append(this.typeInfo).append("_").append(this.version).append(".xsd").toString();
            }
        }

        protected internal override void processEndElement(string parent, string sName, string value)
        {
        }

        public override bool checkDocPeriod(MNSXML40DocHeader dh)
        {
            // Always true, so no period check rejects documents of this type.
            return true;
        }
    }

}
