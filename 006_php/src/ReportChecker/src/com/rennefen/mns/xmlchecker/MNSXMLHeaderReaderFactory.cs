/*
 * Picks the header reader for an XML report from its file name alone. Only the name part of the
 * path is used; it is upper-cased and tested against fixed prefixes in order, and the first match
 * wins. Names that match no prefix fall back to the plain MNSXMLHeaderReader.
 */
using System;
using java.io;
using java.lang;
using com.rennefen.mns.formatchecker;
using IKVM.Attributes;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.xmlchecker
{
    public class MNSXMLHeaderReaderFactory : java.lang.Object
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 158, 103, 108, 121, 121, 121, 127, 
		33, 105, 127, 17, 105, 121, 159, 49, 105 })]
        public static MNSXMLHeaderReader createHeaderReader(string filename, MNSFormatCache cache)
        {
            File file = new File(filename);
            // Upper-casing makes the prefix tests case-insensitive. For example,
            // "dir/on_sfakt_1.xml" becomes "ON_SFAKT_1.XML", matches ON_SFAKT_ and gets
            // MNSXMLHeaderReaderNoPeriod.
            string text = java.lang.String.instancehelper_toUpperCase(file.getName());
            if (java.lang.String.instancehelper_startsWith(text, "ON_ZVLRPOK"))
            {
                return new TCZayavHeaderReader(cache);
            }
            if (java.lang.String.instancehelper_startsWith(text, "ON_OPDOCNO_"))
            {
                return new SFOpisHeaderReader(cache);
            }
            if (java.lang.String.instancehelper_startsWith(text, "ON_INSCHET_"))
            {
                return new INSCHETHeaderReader(cache);
            }
            if (java.lang.String.instancehelper_startsWith(text, "ON_SFAKT_") || java.lang.String.instancehelper_startsWith(text, "ON_KORSFAKT_") || java.lang.String.instancehelper_startsWith(text, "DP_") || java.lang.String.instancehelper_startsWith(text, "IU_"))
            {
                return new MNSXMLHeaderReaderNoPeriod(cache);
            }
            if (java.lang.String.instancehelper_startsWith(text, "ON_SCHFDOPPOK_") || java.lang.String.instancehelper_startsWith(text, "ON_KORSCHFDOPPOK_") || java.lang.String.instancehelper_startsWith(text, "ON_NSCHFDOPPOK_"))
            {
                return new KNDInfPokHeaderReader(cache);
            }
            // UT_UVKNRSD must be tested before the generic UT_ prefix below, or such files would
            // get UT229HeaderReader.
            if (java.lang.String.instancehelper_startsWith(text, "UT_UVKNRSD"))
            {
                return new MNSXMLHeaderReader(cache);
            }
            // This broad group, ON_ above all, would catch every more specific ON_ prefix above
            // it, so it has to stay after them. ON_ZVLRPOK names reach TCZayavHeaderReader only
            // because they are tested first.
            if (java.lang.String.instancehelper_startsWith(text, "UT_") || java.lang.String.instancehelper_startsWith(text, "SR_") || java.lang.String.instancehelper_startsWith(text, "ON_") || java.lang.String.instancehelper_startsWith(text, "NO_PERZV_") || java.lang.String.instancehelper_startsWith(text, "KO_PERAVTUSTRRAS_"))
            {
                return new UT229HeaderReader(cache);
            }
            return new MNSXMLHeaderReader(cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(14)]
        public MNSXMLHeaderReaderFactory()
        {
        }
    }
}
