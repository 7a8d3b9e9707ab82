/*
 * Builds the in-memory model of one form version from its XML description file: nested chapters,
 * requisite blocks, requisites, per-requisite condition scripts, aftercheck scripts, and a graph
 * of the transitions allowed between blocks. loadDescription drives the whole process, and it
 * returns early when an XSD schema name has already been set. Otherwise it reads the file and
 * recurses through loadChapterContent, which creates requisites through newRequisite and scripts
 * through newScript. One identifiers list is handed to every script, and the names collected in it
 * later mark requisites. buildArcs then numbers blocks by their position in blocks, and
 * isCorrectSequence answers transition questions only from the arcKeys that buildArcs filled.
 */
using System.Xml;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.script;
using com.rennefen.mns.formatchecker.util;

namespace com.rennefen.mns.formatchecker
{
	/// <summary>
	/// Описание формата одной версии КНД (по lifespan.xml). Для текстовых форматов loadDescription() читает
	/// XDesc/&lt;КНД&gt;_&lt;версия&gt;.xml:
	/// &lt;form&gt; &lt;chapter name mandatory repeatable exclusive signal&gt; &lt;block start end complex&gt;
	/// &lt;req name type(О|П|Н|У) mask cond fixed taboo template lov/&gt; ... &lt;/block&gt; вложенные chapter &lt;/chapter&gt;
	/// &lt;aftercheck complex&gt;скрипт&lt;/aftercheck&gt; &lt;/form&gt;
	/// и строит по нему разделы, блоки, реквизиты, скрипты условий и дуги графа допустимых переходов между блоками.
	/// </summary>
	public class MNSDocSchema : java.lang.Object, IMNSDocSchema
	{
		/// <summary>Узел графа: начало или конец формы.</summary>
		public const int FORM_BOUND = -1;

		protected internal string knd;
		protected internal string version;
		protected internal java.util.Date start;
		protected internal java.util.Date finish;
		protected internal MNSFormatCache schemaCache;
		protected internal string xsdSchemaName;
		protected internal string allowedPrefixes;
		protected internal bool relayAllowed;
		protected internal java.util.Set allowedPeriods;
		protected internal bool loaded;
		protected internal IChapter rootChapter;
		/// <summary>
		/// Maps a requisite name to the first block that declared it. The name is compared
		/// case-insensitively, and a block that declares the same name later does not replace the
		/// first one.
		/// </summary>
		protected internal CaseInsensitiveHashMap reqBlockMap = new CaseInsensitiveHashMap();
		/// <summary>
		/// Maps a requisite name to its cond script. Unlike reqBlockMap, a later requisite with the
		/// same name replaces the earlier script.
		/// </summary>
		protected internal CaseInsensitiveHashMap conditionScripts = new CaseInsensitiveHashMap();
		protected internal java.util.List afterchecks = new java.util.ArrayList();
		/// <summary>
		/// Holds blocks in document order. A block's index here is its node number in arcs and
		/// arcKeys, so the order must not change after buildArcs.
		/// </summary>
		protected internal java.util.List blocks = new java.util.ArrayList();
		protected internal java.util.List arcs = new java.util.ArrayList();
		/// <summary>
		/// Holds keys of the form "from&gt;to", so an arc from the form start to block 0 is stored
		/// as "-1&gt;0". isCorrectSequence looks transitions up here.
		/// </summary>
		protected internal java.util.Set arcKeys = new java.util.HashSet();
		/// <summary>
		/// Caches value lists by name. The map key is case-sensitive, but each list's contents are
		/// matched case-insensitively.
		/// </summary>
		protected internal java.util.Map lovs = new java.util.HashMap();
		/// <summary>
		/// Gives each chapter its id. The root gets 0, and subchapters follow in depth-first
		/// document order.
		/// </summary>
		protected internal long chapterCount;

		public MNSDocSchema(string knd, string version, java.util.Date start, java.util.Date finish, MNSFormatCache schemaCache)
		{
			this.knd = knd;
			this.version = version;
			this.start = start;
			this.finish = finish;
			this.schemaCache = schemaCache;
		}

		public virtual void loadDescription()
		{
			// A form checked by XSD gets no chapters, blocks or arcs. isCorrectSequence then finds
			// no arc for any pair of blocks.
			if (xsdSchemaName != null)
			{
				loaded = true; // XML-формат: проверяется по XSD-схеме
				return;
			}
			// With knd "X" and version "3", the file read is <folder>/X_3.xml.
			string fileName = schemaCache.getXsdFolder() + "/" + knd + "_" + version + ".xml";
			if (!System.IO.File.Exists(fileName))
				throw new java.lang.Exception("не найден файл описания формата " + fileName);
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			java.util.List identifiers = new java.util.ArrayList();
			// Where subchapters pass their mandatory and repeatable attributes, the root passes
			// true and false.
			rootChapter = new MNSChapter(new java.lang.Long(chapterCount++), doc.DocumentElement.GetAttribute("name"), null, true, false, this);
			loadChapterContent(doc.DocumentElement, rootChapter, identifiers);
			// Only aftercheck elements that are direct children of the root element are read, and
			// each keeps its own complex flag.
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("aftercheck"))
				afterchecks.add(newScript(e.InnerText, e.GetAttribute("complex") == "true", identifiers));
			// реквизиты, упомянутые в скриптах, запоминаются при проверке для jsHelper.getValue
			for (java.util.Iterator it = blocks.iterator(); it.hasNext(); )
				for (java.util.Iterator reqs = ((IRequisiteBlock)it.next()).getRequisites().iterator(); reqs.hasNext(); )
				{
					IRequisite req = (IRequisite)reqs.next();
					// A requisite is matched against every collected identifier without regard to
					// case, so "inn" marks a requisite named "INN".
					for (int i = 0; i < identifiers.size(); i++)
						if (req.getName().Equals((string)identifiers.get(i), System.StringComparison.OrdinalIgnoreCase))
							req.setNeededInScript(true);
				}
			// This step must come after all blocks have been loaded, because it works on the
			// indexes in blocks.
			buildArcs();
			loaded = true;
		}

		protected internal virtual void loadChapterContent(XmlElement element, IChapter chapter, java.util.List identifiers)
		{
			// Child nodes are taken in document order, and that order fixes the block numbering.
			// Text and comment nodes are skipped.
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
					continue;
				if (e.Name == "block")
				{
					MNSRequisiteBlock block = new MNSRequisiteBlock(chapter);
					chapter.addBlock(block);
					blocks.add(block);
					// One complex flag applies to both the start script and the end script of the
					// block.
					bool complex = e.GetAttribute("complex") == "true";
					if (e.HasAttribute("start"))
						block.setBlockStartScript(newScript(e.GetAttribute("start"), complex, identifiers));
					if (e.HasAttribute("end"))
						block.setBlockEndScript(newScript(e.GetAttribute("end"), complex, identifiers));
					foreach (XmlElement r in e.SelectNodes("req"))
						block.addRequisite(newRequisite(r, block, identifiers));
				}
				else if (e.Name == "chapter")
				{
					// mandatory is true unless the attribute is exactly "false". repeatable and
					// exclusive are true only for an exact "true", so "True" counts as false.
					MNSChapter sub = new MNSChapter(new java.lang.Long(chapterCount++), e.GetAttribute("name"), e.GetAttribute("signal"),
						e.GetAttribute("mandatory") != "false", e.GetAttribute("repeatable") == "true", this);
					sub.setExclusive(e.GetAttribute("exclusive") == "true");
					chapter.addSubchapter(sub);
					loadChapterContent(e, sub, identifiers);
				}
			}
		}

		protected internal virtual IRequisite newRequisite(XmlElement r, IRequisiteBlock block, java.util.List identifiers)
		{
			string name = r.GetAttribute("name");
			// The type letter is looked up in the Cyrillic "ОПНУ" and, failing that, in the Latin
			// "OPNU". So "П" and "P" both give 1, and a missing attribute defaults to "О", which
			// gives 0.
			int type = "ОПНУ".IndexOf(r.HasAttribute("type") ? r.GetAttribute("type") : "О");
			if (type < 0)
				type = "OPNU".IndexOf(r.GetAttribute("type"));
			if (type < 0)
				throw new java.lang.Exception("неверный тип обязательности реквизита " + name);
			// A missing mask attribute gives an empty string, which is trimmed before the cache
			// supplies the checker.
			ExtendedMNSRequisite req = new ExtendedMNSRequisite(name, type, schemaCache.getCheckerForMask(mask.MaskCheckerBuilder.trimMask(r.GetAttribute("mask"))));
			if (r.HasAttribute("fixed"))
				req.setFixedValue(r.GetAttribute("fixed"));
			if (r.HasAttribute("taboo"))
				req.setTaboo(r.GetAttribute("taboo"));
			if (r.HasAttribute("template"))
				req.setTemplate(r.GetAttribute("template"));
			if (r.HasAttribute("lov"))
			{
				req.setLovName(r.GetAttribute("lov"));
				// The value list is loaded here, at load time. A missing .lov file therefore
				// aborts the whole loadDescription.
				req.setLov(getLov(r.GetAttribute("lov")));
			}
			if (r.HasAttribute("cond"))
				conditionScripts.put(name, newScript(r.GetAttribute("cond"), false, identifiers));
			if (reqBlockMap.get(name) == null)
				reqBlockMap.put(name, block);
			return req;
		}

		protected internal virtual IMNSConditionScript newScript(string text, bool complex, java.util.List identifiers)
		{
			// The text is trimmed before compiling.
			MNSConditionScript script = new MNSConditionScript(text.Trim(), identifiers);
			script.setComplex(complex);
			return script;
		}

		/// <summary>Справочник XDesc/&lt;имя&gt;.lov (по значению в строке), без учета регистра.</summary>
		protected internal virtual java.util.Set getLov(string name)
		{
			// Each list file is read only once per schema. Later requisites that name the same
			// list share the cached set.
			java.util.Set lov = (java.util.Set)lovs.get(name);
			if (lov != null)
				return lov;
			string fileName = schemaCache.getXsdFolder() + "/" + name + ".lov";
			if (!System.IO.File.Exists(fileName))
				throw new java.lang.Exception("не найден справочник " + fileName);
			lov = new CaseInsensitiveHashSet();
			// The file is read as code page 1251. Each line is trimmed, blank lines are dropped,
			// and every remaining line becomes one allowed value.
			foreach (string line in System.IO.File.ReadAllLines(fileName, System.Text.Encoding.GetEncoding(1251)))
				if (line.Trim().Length > 0)
					lov.add(line.Trim());
			lovs.put(name, lov);
			return lov;
		}

		/// <summary>Дуги графа: начало формы -> блок, блок -> блок, блок -> конец формы.</summary>
		protected internal virtual void buildArcs()
		{
			// Every ordered pair of blocks is tested, including a block with itself, so with n
			// blocks isSuitableAfter runs n² times. An arc's exclusive flag comes from the chapter
			// of its target block, and arcs into the form end are never exclusive.
			for (int i = 0; i < blocks.size(); i++)
			{
				IRequisiteBlock b = (IRequisiteBlock)blocks.get(i);
				if (b.isFirst() && mayStartForm(b.getChapter()))
					addArc(FORM_BOUND, i, b.getChapter().isExclusive());
				if (b.isLast() && mayEndForm(b.getChapter()))
					addArc(i, FORM_BOUND, false);
				for (int j = 0; j < blocks.size(); j++)
				{
					IRequisiteBlock next = (IRequisiteBlock)blocks.get(j);
					if (next.isSuitableAfter(b))
						addArc(i, j, next.getChapter().isExclusive());
				}
			}
		}

		protected internal virtual void addArc(int node1, int node2, bool exclusive)
		{
			arcs.add(new MNSGraphArc(node1, node2, exclusive));
			arcKeys.add(node1 + ">" + node2);
		}

		protected internal virtual bool mayStartForm(IChapter chapter)
		{
			IChapter parent = chapter.getParentChapter();
			// Recurses upward through the parents. Take root > A > B: B may start the form if
			// B.mayBeFirst(), A.getBlocks() is null and A itself may start the form. mayEndForm
			// applies no such condition on the parent's blocks.
			return chapter == rootChapter || chapter.mayBeFirst() && (parent == rootChapter || parent.getBlocks() == null && mayStartForm(parent));
		}

		protected internal virtual bool mayEndForm(IChapter chapter)
		{
			IChapter parent = chapter.getParentChapter();
			return chapter == rootChapter || chapter.mayBeLast() && (parent == rootChapter || mayEndForm(parent));
		}

		public virtual bool isCorrectSequence(IRequisiteBlock previous, IRequisiteBlock next)
		{
			// A block that is missing from blocks also yields -1, and is then looked up as if it
			// were the form bound.
			int node1 = previous == null ? FORM_BOUND : blocks.indexOf(previous);
			int node2 = next == null ? FORM_BOUND : blocks.indexOf(next);
			// When both arguments are null the result is false, even though no "-1>-1" arc is ever
			// built.
			return !(previous == null && next == null) && arcKeys.contains(node1 + ">" + node2);
		}

		public virtual java.util.List getArcs()
		{
			return arcs;
		}

		public virtual IRequisiteBlock getBlockForRequisite(string name)
		{
			return (IRequisiteBlock)reqBlockMap.get(name);
		}

		public virtual IMNSConditionScript getConditionScript(string requisite)
		{
			return (IMNSConditionScript)conditionScripts.get(requisite);
		}

		public virtual bool isValueInLOV(string lovName, string value)
		{
			java.util.Set lov = (java.util.Set)lovs.get(lovName);
			// Only lists already loaded through getLov are consulted, so an unknown list name
			// gives false.
			return lov != null && lov.contains(value);
		}

		public virtual void setAllowedPeriods(string periods)
		{
			// For example, "21, 31," gives {"21","31"}. A null argument gives an empty set, which
			// isPeriodAllowed treats as allowing every period.
			allowedPeriods = new java.util.HashSet();
			if (periods != null)
				foreach (string p in periods.Split(','))
					if (p.Trim().Length > 0)
						allowedPeriods.add(p.Trim());
		}

		/// <summary>Без списка periods в lifespan.xml допустим любой период.</summary>
		public virtual bool isPeriodAllowed(string period)
		{
			// A period is compared exactly, with case taken into account.
			return allowedPeriods == null || allowedPeriods.isEmpty() || allowedPeriods.contains(period);
		}

		public virtual java.util.Set getAllowedPeriods() { return allowedPeriods; }
		public virtual string getVersion() { return version; }
		public virtual string getKnd() { return knd; }
		public virtual java.util.Date getStart() { return start; }
		public virtual java.util.Date getFinish() { return finish; }
		public virtual string getXsdSchemaName() { return xsdSchemaName; }
		public virtual void setXsdSchemaName(string name) { xsdSchemaName = name; }
		public virtual string getAllowedPrefixes() { return allowedPrefixes; }
		public virtual void setAllowedPrefixes(string prefixes) { allowedPrefixes = prefixes; }
		public virtual bool isRelayAllowed() { return relayAllowed; }
		public virtual void setRelayAllowed(bool relayAllowed) { this.relayAllowed = relayAllowed; }
		public virtual java.util.List getAfterchecks() { return afterchecks; }
		public virtual MNSFormatCache getSchemaCache() { return schemaCache; }
		public virtual bool isLoaded() { return loaded; }
		public virtual IChapter getRootChapter() { return rootChapter; }
		public virtual java.util.Map getReqBlockMap() { return reqBlockMap; }
	}
}
