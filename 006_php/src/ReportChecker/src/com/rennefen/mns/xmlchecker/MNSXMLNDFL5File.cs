/*
 * Report file type that adds one count check to its base. When the root Файл element closes, a
 * document count above 3000 is logged as an error.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using java.lang;
using org.xml.sax;

namespace com.rennefen.mns.xmlchecker
{
    
    public class MNSXMLNDFL5File : MNSXMLFile50
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 158, 105 })]
        public MNSXMLNDFL5File(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache) : base(filename, shortName, mnsFormatCache)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 162, 105 })]
        public MNSXMLNDFL5File(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache) : base(content, shortName, mnsFormatCache)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 167, 112, 112, 223, 23 })]
        protected internal override void processEndElement(string parent, string sName, string value)
        {
            // realDocNum is read only when Файл closes: 3000 passes and 3001 is reported. The
            // error is logged at position 0,0 because it concerns the whole file.
            if (java.lang.String.instancehelper_equals(sName, "Файл") && this.realDocNum > 3000)
            {
                this.errorLogger.logError(0, 0, new StringBuilder().append("Количество документов равно ").append(this.realDocNum).append(" и превышает допустимые 3000.").toString());
            }
        }
    }
}
