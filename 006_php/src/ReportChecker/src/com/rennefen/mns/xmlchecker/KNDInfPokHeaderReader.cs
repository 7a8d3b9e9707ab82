/*
 * Header reader for files rooted at ИнфПок. It keeps the no-period header reading of its base
 * class and only points both the document tag and the stop tag at ИнфПок.
 */
using com.rennefen.mns.formatchecker;
using MNSFormatCache = com.rennefen.mns.formatchecker.MNSFormatCache;
using System.Runtime.CompilerServices;
using IKVM.Attributes;

namespace com.rennefen.mns.xmlchecker
{
    public class KNDInfPokHeaderReader : MNSXMLHeaderReaderNoPeriod
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 162, 105, 107, 107 })]
        public KNDInfPokHeaderReader(MNSFormatCache formatCache) : base(formatCache)
        {
            this.DocumentTag = "ИнфПок";
            this.stopTag = "ИнфПок";
        }
    }
}
