/*
 * Header reader with a fixed stop tag that copies ИННЮЛ, КПП and НаимОрг from the СвПрУчЦБ element
 * into the inherited inn, kpp and payerName fields.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using org.xml.sax;
using com.rennefen.mns.formatchecker.intf;
namespace com.rennefen.mns.xmlchecker
{
	[Modifiers(Modifiers.Super)]
	internal sealed class INSCHETHeaderReader : MNSXMLHeaderReader
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		[LineNumberTable(new byte[]
		{
			159, 161, 103
		})]
		public INSCHETHeaderReader(com.rennefen.mns.formatchecker.MNSFormatCache formatCache)
			: base(formatCache)
		{
		}

		/// <summary>
		/// Replaces the base choice of stop tag with a fixed value.
		/// </summary>
		protected internal override void setStopTag()
		{
			stopTag = "******";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 171, 112, 113, 113, 145
		})]
		protected internal override void processExtraStartElement(string sName, Attributes attrs)
		{
			// Only this one element is read; any other name leaves the inherited fields as they
			// were.
			if (String.instancehelper_equals(sName, "СвПрУчЦБ"))
			{
				inn = getAttrValue(attrs, "ИННЮЛ");
				kpp = getAttrValue(attrs, "КПП");
				payerName = getAttrValue(attrs, "НаимОрг");
			}
		}
	}
}
