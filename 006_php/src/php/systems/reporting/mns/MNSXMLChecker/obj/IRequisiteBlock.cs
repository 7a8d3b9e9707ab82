/*
 * A numbered group of requisites that belongs to one IChapter and has start and end condition
 * scripts. isSuitableAfter, isFirst and isLast give its placement rules, and containsRequisite
 * looks up a name.
 */
using IKVM.Attributes;
using java.util;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IRequisiteBlock
	{
		int getBlockNum();

		IChapter getChapter();

		void setChapter(IChapter ic);

		void addRequisite(IRequisite ir);

		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IRequisite;>;")]
		List getRequisites();

		void setBlockStartScript(IMNSConditionScript imnscs);

		IMNSConditionScript getBlockStartScript();

		void setBlockEndScript(IMNSConditionScript imnscs);

		IMNSConditionScript getBlockEndScript();

		bool isSuitableAfter(IRequisiteBlock irb);

		bool containsRequisite(string str);

		bool isFirst();

		bool isLast();
	}
}
