/*
 * Checks one requisite block against a list of string values and an int. The second overload also
 * takes a string and a case-insensitive map of string values.
 */
using IKVM.Attributes;
using java.util;
using com.rennefen.mns.formatchecker.util;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMNSRequisiteBlockChecker
	{
		/// <summary>
		/// The list holds strings, per the Signature attribute.
		/// </summary>
		[Signature("(Ljava/util/List<Ljava/lang/String;>;ILcom/rennefen/mns/formatchecker/intf/IRequisiteBlock;)V")]
		void checkBlock(List l, int i, IRequisiteBlock irb);

		[Signature("(Ljava/util/List<Ljava/lang/String;>;Ljava/lang/String;ILcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;Lcom/rennefen/mns/formatchecker/intf/IRequisiteBlock;)V")]
		void checkBlock(List l, string str, int i, CaseInsensitiveHashMap cihm, IRequisiteBlock irb);
	}
}
