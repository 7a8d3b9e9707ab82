/*
 * Models one chapter in a tree of chapters that make up a document schema. Each chapter holds
 * requisite blocks and an ordered list of subchapters. It answers ordering questions: whether it
 * may open or close its parent's sequence, and whether it may come directly after a given chapter.
 * addBlock and addSubchapter set the child's back-link to this chapter. mayBeFirst, mayBeLast,
 * getChapterNum and isSuitableAfter all rely on that parent link and on this chapter appearing in
 * the parent's subchapter list.
 */
#pragma warning disable 109
namespace com.rennefen.mns.formatchecker
{
	public class MNSChapter : global::java.lang.Object, com.rennefen.mns.formatchecker.intf.IChapter
	{
		public virtual bool isRepeatable()
		{
			return repeatable;
		}
		
		/// <summary>
		/// Walks the parent's subchapters from the start. If it reaches this chapter before any
		/// mandatory sibling, nothing required has to come first. Exclusive and root chapters
		/// always qualify. Example: with siblings [A optional, B mandatory, C], A and B return
		/// true, and C returns false because B is reached first. If this chapter is not in the
		/// list, the result is false.
		/// </summary>
		public virtual bool mayBeFirst()
		{
			if (exclusive || parentChapter == null)
				return true;
			{
				global::java.util.Iterator chapIter = parentChapter.getSubchapters().iterator();
				while (chapIter.hasNext())
				{
					com.rennefen.mns.formatchecker.intf.IChapter ch = (com.rennefen.mns.formatchecker.intf.IChapter)chapIter.next();
					if ((object)ch == (object)this)
						return true;
					if (ch.isMandatory())
						return false;
				}
			}
			//ошибка - глава не включена в список подглав???
			return false;
		}
		
		/// <summary>
		/// Position in the parent's subchapter list, found with indexOf and so compared by equals.
		/// A root chapter reports 0.
		/// </summary>
		public virtual int getChapterNum()
		{
			if (parentChapter == null)
				return 0;
			else
				return parentChapter.getSubchapters().indexOf(this);
		}
		
		/// <summary>
		/// Decides whether this chapter may directly follow previousChapter. A repeatable chapter
		/// may follow itself. Siblings are judged by their order and the mandatory siblings between
		/// them. Chapters with different parents are judged by recursing up one or both sides
		/// through their parents. The recursion climbs only when the lower chapter may close or
		/// open its parent.
		/// </summary>
		public virtual bool isSuitableAfter(com.rennefen.mns.formatchecker.intf.IChapter previousChapter)
		{
			if ((object)previousChapter == (object)this && isRepeatable())
				return true;
			com.rennefen.mns.formatchecker.intf.IChapter previousChapterParent = previousChapter.getParentChapter();
			if ((object)previousChapterParent == (object)parentChapter)
			{
				// An exclusive chapter never follows a sibling, though the self-repeat case above
				// still lets it follow itself.
				if (exclusive)
					return false;
				// для начала надо проверить - если мы последняя в repeatable, то, наверное, следующая глава-сестра
				if (parentChapter != null && parentChapter.isRepeatable() && previousChapter.mayBeLast() && mayBeFirst())
					return true;
				// далее, надо проверить, чтобы поглавия следовали по порядку потому что
				// глава 2 не может следовать за главой 1, если есть обязательные главы между 1 и 2
				int prevPos = previousChapter.getChapterNum();
				int curPos = getChapterNum();
				// An earlier sibling, or this chapter again when it is not repeatable, falls
				// through to the final false. Example: with siblings [A, B mandatory, C], C after
				// A checks index 1, finds B mandatory and fails. C after B has nothing to check
				// and succeeds.
				if (curPos > prevPos)
				{
					//Проверяем, нет ли обязательных между prevPos&&curPos
					int i = prevPos + 1;
					while (i < curPos)
					{
						com.rennefen.mns.formatchecker.intf.IChapter c = ((com.rennefen.mns.formatchecker.intf.IChapter)parentChapter.getSubchapters().get(i));
						if (c.isMandatory())
							return false;
						i++;
					}
					return true;
				}
			}
			else
			{
				// иначе - глава-внук, главы-сыновья...
				//надо проверить "местную иерархию" - вдруг мы нашли ближайшую старшую главу?
				if (previousChapter.mayBeLast() || mayBeFirst())
				{
					// смотрим прабабушкины родные поглавия
					if (previousChapter.mayBeLast() && previousChapterParent != null)
					{
						// Previous side climbs: if the previous chapter can close its parent, that
						// parent stands in for it.
						if (isSuitableAfter(previousChapterParent))
							return true;
					}
					// смотрим родные поглавия бабушки
					if (mayBeFirst() && parentChapter != null)
					{
						// This side climbs: if this chapter can open its parent, the parent is
						// tested against the previous chapter.
						if (parentChapter.isSuitableAfter(previousChapter))
							return true;
					}
					// смотрим родные поглавия родителей
					if (parentChapter != null && previousChapterParent != null && previousChapter.mayBeLast() && mayBeFirst())
					{
						// Both sides climb at once, so the two parents are compared as siblings or
						// further up.
						if (parentChapter.isSuitableAfter(previousChapterParent))
							return true;
					}
				}
			}
			return false;
		}
		
		public MNSChapter(global::java.lang.Long id, string name, string signalReq, bool mandatory, bool repeatable, com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema)
		{
			int mandatory_boolean = (mandatory) ? 1 : 0;
			int repeatable_boolean = (repeatable) ? 1 : 0;
			blocks = null;
			h = false;
			subchapters = null;
			parentChapter = null;
			this.schema = null;
			exclusive = false;
			this.id = id;
			this.name = name;
			this.signalReq = signalReq;
			this.mandatory = mandatory_boolean != 0;
			this.repeatable = repeatable_boolean != 0;
			this.schema = schema;
		}
		
		public virtual string getName()
		{
			return name;
		}
		
		public virtual global::java.lang.Long getId()
		{
			return id;
		}
		
		public virtual bool isMandatory()
		{
			return mandatory;
		}
		
		public virtual string getSignalRequisite()
		{
			return signalReq;
		}
		
		public virtual global::java.util.List getBlocks()
		{
			return blocks;
		}
		
		/// <summary>
		/// The list is created on first use, so getBlocks returns null until a block is added. The
		/// block is also linked back to this chapter.
		/// </summary>
		public virtual void addBlock(com.rennefen.mns.formatchecker.intf.IRequisiteBlock block)
		{
			if (blocks == null)
				blocks = new global::java.util.ArrayList(4);
			blocks.add(block);
			block.setChapter(this);
		}
		
		public virtual bool hasSubchapters()
		{
			return h;
		}
		
		public virtual global::java.util.List getSubchapters()
		{
			return subchapters;
		}
		
		/// <summary>
		/// Sets the child's parent before appending, so the child's ordering methods can find this
		/// chapter. getSubchapters stays null until the first add.
		/// </summary>
		public virtual void addSubchapter(com.rennefen.mns.formatchecker.intf.IChapter chapter)
		{
			if (subchapters == null)
				subchapters = new global::java.util.ArrayList(2);
			chapter.setParentChapter(this);
			subchapters.add(chapter);
		}
		
		public virtual void addSubchapterFirst(com.rennefen.mns.formatchecker.intf.IChapter chapter)
		{
			if (subchapters == null)
				subchapters = new global::java.util.ArrayList(2);
			chapter.setParentChapter(this);
			// Inserting at index 0 shifts every existing subchapter's getChapterNum up by one.
			subchapters.add(0, chapter);
		}
		
		public virtual com.rennefen.mns.formatchecker.intf.IChapter getParentChapter()
		{
			return parentChapter;
		}
		
		public virtual void setParentChapter(com.rennefen.mns.formatchecker.intf.IChapter parentChapter)
		{
			this.parentChapter = parentChapter;
		}
		
		public virtual com.rennefen.mns.formatchecker.intf.IMNSDocSchema getSchema()
		{
			return schema;
		}
		
		/// <summary>
		/// Mirror of mayBeFirst, scanning the parent's subchapters from the end. A mandatory
		/// sibling found after this chapter means it cannot close the sequence.
		/// </summary>
		public virtual bool mayBeLast()
		{
			if (exclusive || parentChapter == null)
				return true;
			global::java.util.List ch = parentChapter.getSubchapters();
			int chSize = ch.size();
			// НУЖНО НЕ ЗАБЫВАТЬ - subchapters - это список дочерних глав, не обязательно только для текущей главы!!
			for (int i = chSize - 1; i >= 0; --i)
			{
				com.rennefen.mns.formatchecker.intf.IChapter c = (com.rennefen.mns.formatchecker.intf.IChapter)ch.get(i);
				if ((object)c == (object)this)
					return true;
				if (c.isMandatory())
					return false;
			}
			//ошибка - глава не включена в список подглав???
			return false;
		}
		
		public virtual bool isExclusive()
		{
			return exclusive;
		}
		
		public virtual void setExclusive(bool exclusive)
		{
			int exclusive_boolean = (exclusive) ? 1 : 0;
			this.exclusive = exclusive_boolean != 0;
		}
		
		protected internal global::java.util.List blocks;
		
		protected internal bool h;
		
		protected internal global::java.util.List subchapters;
		
		protected internal com.rennefen.mns.formatchecker.intf.IChapter parentChapter;
		
		protected internal com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema;
		
		protected internal bool exclusive;
		
		protected internal global::java.lang.Long id;
		
		protected internal string name;
		
		protected internal string signalReq;
		
		protected internal bool mandatory;
		
		protected internal bool repeatable;
	}
}
