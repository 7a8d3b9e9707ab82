/*
 * File type that starts typeInfo empty and checks the period against the current date for every
 * file name except those starting with UT_UVKNRSD, matched case-insensitively. The factory
 * likewise treats that prefix apart from other UT_ names.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using java.lang;
using org.xml.sax;

namespace com.rennefen.mns.xmlchecker
{
    public class UT229File5 : MNSXMLFile50
    {
        public string typeInfo;

        [LineNumberTable(new byte[] { 159, 160, 235, 60, 235, 69, 127, 3 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UT229File5(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
            : base(filename, shortName, mnsFormatCache)
        {
            this.typeInfo = "";
            // For example, "ut_uvknrsd_5.xml" upper-cases to a match and turns the current-date
            // check off, while "UT_OTHER.xml" keeps it on.
            this.isPeriodCheckedByCurrrentDate = (!java.lang.String.instancehelper_startsWith(java.lang.String.instancehelper_toUpperCase(shortName), "UT_UVKNRSD") ? true : false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 166, 235, 54, 235, 75, 127, 3 })]
        public UT229File5(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
            : base(content, shortName, mnsFormatCache)
        {
            this.typeInfo = "";
            this.isPeriodCheckedByCurrrentDate = (!java.lang.String.instancehelper_startsWith(java.lang.String.instancehelper_toUpperCase(shortName), "UT_UVKNRSD") ? true : false);
        }
    }

}
