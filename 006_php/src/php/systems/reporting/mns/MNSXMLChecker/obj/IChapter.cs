/*
 * Describes one node of a chapter tree in a document schema. Each chapter holds requisite blocks
 * and ordered subchapters, links back to its parent and its schema, and states where it may stand
 * through isSuitableAfter, mayBeFirst and mayBeLast.
 */
using IKVM.Attributes;
using java.lang;
using java.util;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IChapter
	{
		string getName();

		Long getId();

		bool isRepeatable();

		bool isMandatory();

		string getSignalRequisite();

		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IRequisiteBlock;>;")]
		List getBlocks();

		void addBlock(IRequisiteBlock irb);

		bool hasSubchapters();

		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IChapter;>;")]
		List getSubchapters();

		void addSubchapter(IChapter ic);

		void addSubchapterFirst(IChapter ic);

		IChapter getParentChapter();

		void setParentChapter(IChapter ic);

		IMNSDocSchema getSchema();

		bool isSuitableAfter(IChapter ic);

		bool mayBeFirst();

		bool mayBeLast();

		int getChapterNum();

		bool isExclusive();

		void setExclusive(bool b);
	}
}
