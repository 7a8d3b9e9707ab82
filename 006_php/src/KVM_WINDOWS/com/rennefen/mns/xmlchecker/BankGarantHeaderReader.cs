/*
 * Reads a bank guarantee notice header on top of the no-period reader. Each element passed to
 * processExtraStartElement is matched by exact tag name. The matches copy the bank's ИНН, the
 * guarantee, contract and notice numbers, the signer's name and the legal entity's name into
 * fields shared with the base reader. Every call also sets stopTag to "СвБанк", so unmatched
 * elements change nothing else.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using org.xml.sax;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class BankGarantHeaderReader : MNSXMLHeaderReaderNoPeriod
	{
		public string NumDogovorGarant;

		public string NumGarant;

		public string NumUved;

		[MethodImpl(MethodImplOptions.NoInlining)]

		[LineNumberTable(new byte[]
		{
			159, 165, 233, 56, 107, 107, 235, 71
		})]
		public BankGarantHeaderReader(com.rennefen.mns.formatchecker.MNSFormatCache formatCache)
			: base(formatCache)
		{
			// These start empty rather than null, so a file without УведПravОсв leaves them as
			// empty strings.
			NumDogovorGarant = "";
			NumGarant = "";
			NumUved = "";
		}

		[LineNumberTable(new byte[] 
		{
			159, 170, 107, 112, 118, 112, 113, 113, 
			118, 127, 2, 116, 159, 58, 112, 145
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void processExtraStartElement(string sName, Attributes attrs)
		{
			stopTag = "СвБанк";
			if (String.instancehelper_equals(sName, "СвБанк"))
			{
				senderINN = getAttrValue(attrs, "ИННБанк");
			}
			else if (String.instancehelper_equals(sName, "УведПравОсв"))
			{
				NumGarant = getAttrValue(attrs, "НомГар");
				NumDogovorGarant = getAttrValue(attrs, "НомДогГар");
				NumUved = getAttrValue(attrs, "НомУвед");
			}
			else
			{
				if ((String.instancehelper_equals(sName, "ФИОРукБанк") || String.instancehelper_equals(sName, "ФИООтвБанк"))
					&& String.instancehelper_equals(getParent(), "Подписант"))
				{
					// Joins the three name parts with bare commas: Фамилия, Имя and Отчество
					// values A, B and C give "A,B,C".
					signerFIO = new StringBuilder().append(getAttrValue(attrs, "Фамилия")).append(",").append(getAttrValue(attrs, "Имя"))
						.append(",")
						.append(getAttrValue(attrs, "Отчество"))
						.ToString();
				}
				else if (String.instancehelper_equals(sName, "НПЮЛ"))
				{
					payerName = getAttrValue(attrs, "НаимЮЛ");
				}
			}
		}
	}
}
