/*
 * File type that differs from its base only by turning on isPeriodCheckedByCurrrentDate and
 * starting typeInfo as empty. Both constructors, one taking a file name and one taking raw bytes,
 * set the same two values after the base constructor runs.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using java.lang;
using org.xml.sax;

namespace com.rennefen.mns.xmlchecker
{
    public class SFFile5 : MNSXMLFile50
    {
        public string typeInfo;

        [LineNumberTable(new byte[] { 159, 160, 235, 60, 235, 69, 103 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SFFile5(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
            : base(filename, shortName, mnsFormatCache)
        {
            this.typeInfo = "";
            this.isPeriodCheckedByCurrrentDate = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 166, 235, 54, 235, 75, 103 })]
        public SFFile5(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
            : base(content, shortName, mnsFormatCache)
        {
            this.typeInfo = "";
            this.isPeriodCheckedByCurrrentDate = true;
        }
    }

}
