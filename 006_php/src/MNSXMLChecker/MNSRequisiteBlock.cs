/*
 * Keeps one chapter's requisites in insertion order, plus a case-insensitive name set for lookups,
 * and decides whether this block may directly follow another block. Block position is not stored:
 * it is recomputed from the owning chapter's block list on every call.
 */
using System;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.util;

namespace com.rennefen.mns.formatchecker
{
	public class MNSRequisiteBlock : java.lang.Object, IRequisiteBlock
	{
		protected internal IMNSConditionScript blockStartScript;
		protected internal IMNSConditionScript blockEndScript;
		protected internal java.util.ArrayList requisites;
		/// <summary>
		/// Mirrors the names in requisites so containsRequisite is a case-insensitive lookup;
		/// addRequisite fills both, keeping them in step.
		/// </summary>
		protected internal CaseInsensitiveHashSet reqSet;
		protected internal IChapter chapter;

		public MNSRequisiteBlock(IChapter chapter)
		{
			blockStartScript = null;
			blockEndScript = null;
			requisites = new java.util.ArrayList(5);
			reqSet = new CaseInsensitiveHashSet(7);
			this.chapter = chapter;
		}

		/// <summary>
		/// Gives -1 when the chapter's list does not hold this block.
		/// </summary>
		public virtual int getBlockNum()
		{
			java.util.List blocks = chapter.getBlocks();
			return blocks.indexOf(this);
		}

		public virtual bool isFirst()
		{
			java.util.List blocks = chapter.getBlocks();
			return ((blocks.indexOf(this)) == 0 ? true : false);
		}

		public virtual java.util.List getRequisites()
		{
			return requisites;
		}

		public virtual bool containsRequisite(System.String name)
		{
			return reqSet.contains(name);
		}

		public virtual void addRequisite(IRequisite req)
		{
			requisites.add(req);
			reqSet.add(req.getName());
		}

		public virtual IChapter getChapter()
		{
			return chapter;
		}

		public virtual void setChapter(IChapter chapter)
		{
			this.chapter = chapter;
		}

		public virtual bool isLast()
		{
			java.util.List blocks = chapter.getBlocks();
			// With an empty list, lastIndexOf gives -1 and size()-1 is also -1, so the block
			// counts as last.
			return ((blocks.lastIndexOf(this)) != blocks.size() - 1 ? false : true);
		}

		/// <summary>
		/// Within one chapter, block 2 fits after block 1, and the last block wraps to the first
		/// only if the chapter is repeatable. Across chapters, only a last-to-first step qualifies,
		/// and this chapter then decides.
		/// </summary>
		public virtual bool isSuitableAfter(IRequisiteBlock previousBlock)
		{
			IChapter prevChapter = previousBlock.getChapter();
			if (prevChapter == chapter)
			{
				int prevBlockNum = previousBlock.getBlockNum();
				int thisBlockNum = getBlockNum();
				if (thisBlockNum == prevBlockNum + 1)
				{
					return true;
				}
				if (chapter.isRepeatable() && previousBlock.isLast() && isFirst())
				{
					return true;
				}
			}
			else
			{
				if (previousBlock.isLast() && isFirst())
				{
					int flag = chapter.isSuitableAfter(prevChapter) ? 1 : 0;
					return flag != 0;
				}
			}
			return false;
		}

		public virtual IMNSConditionScript getBlockStartScript()
		{
			return blockStartScript;
		}

		public virtual IMNSConditionScript getBlockEndScript()
		{
			return blockEndScript;
		}

		public virtual void setBlockStartScript(IMNSConditionScript script)
		{
			blockStartScript = script;
		}

		public virtual void setBlockEndScript(IMNSConditionScript script)
		{
			blockEndScript = script;
		}
	}
}
