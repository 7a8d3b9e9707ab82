/*
 * Checks one block of text lines against the block's ordered list of expected requisites and
 * appends MNSFormatError entries to a shared log. Each line is parsed into a name and value. The
 * line is matched forward from a cursor, currentReqPos, that advances as requisites are found.
 * Requisites passed over must be skippable, or the line is reported. After the lines, any
 * remaining required requisites and the end marker are checked. Block start and end scripts run
 * around the whole pass. checkBlock sets the block, requisites and cursor fields that the private
 * helpers read.
 */
#pragma warning disable 109
namespace com.rennefen.mns.formatchecker
{
	public class MNSOrderedBlockChecker : global::java.lang.Object, com.rennefen.mns.formatchecker.intf.IMNSRequisiteBlockChecker
	{
		public MNSOrderedBlockChecker(com.rennefen.mns.formatchecker.intf.IMNSFormChecker formChecker, global::java.util.List log)
		{
			currentReqPos = 0;
			this.formChecker = formChecker;
			this.log = log;
		}
		/// <summary>
		/// Index into requisites of the next expected requisite; a line may only match at or after
		/// this index.
		/// </summary>
		protected internal int currentReqPos;
		
		public virtual void checkBlock(global::java.util.List lines, string blockEndMark, int startLineNum, com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap reqValues, com.rennefen.mns.formatchecker.intf.IRequisiteBlock block)
		{
			// Reset per block, because one checker instance is reused across blocks and the
			// helpers read this field.
			currentReqPos = 0;
			// вызвали скрипт начала блока
			this.block = block;
			requisites = block.getRequisites();
			int linesCount = lines.size();
			com.rennefen.mns.formatchecker.intf.IMNSConditionScript script = block.getBlockStartScript();
			runBlockScript(script, startLineNum);
			// проверяем текст построчно
			{
				// Stops before the last line, which is compared with the end marker rather than
				// parsed as a requisite.
				for (int i = 0; i < linesCount - 1; ++i)
				{
					string lineText = ((string)lines.get(i));
					if (global::java.lang.String.instancehelper_length(lineText) == 0)
						log.add(new com.rennefen.mns.formatchecker.MNSFormatError("", "EMPTY_LINE", "Обнаружена пустая строка (недопустима внутри документа)", (startLineNum + i)
							));
					else
					{
						com.rennefen.mns.formatchecker.util.MNSReqAndValue r = new com.rennefen.mns.formatchecker.util.MNSReqAndValue(lineText);
						// Optional collection of every parsed pair, with later lines overwriting
						// earlier ones of the same name. The short overload passes null.
						if ((object)reqValues != null)
							reqValues.put(r.getName(), r.getValue());
						checkRequisite(r, (startLineNum + i) + 1);
					}
				}
			}
			// проверяем наличие недостающих реквизитов
			lookForMissedRequisites(currentReqPos, ((linesCount + startLineNum) + 1));
			// проверяем маркер конца блока
			if (!global::java.lang.String.instancehelper_equals(((string)lines.get(linesCount - 1)), blockEndMark))
				log.add(new com.rennefen.mns.formatchecker.MNSFormatError("", "NO_MARKER", new global::java.lang.StringBuilder("Не обнаружен маркер конца блока ").append(blockEndMark
					).toString(), linesCount + startLineNum));
			// вызвали скрипт конца блока
			script = block.getBlockEndScript();
			// The end script is reported at the marker's line, startLineNum + linesCount.
			runBlockScript(script, startLineNum + linesCount);
		}
		
		/// <summary>
		/// A null script is ignored. A non-empty result string from the form checker is treated as
		/// the error text.
		/// </summary>
		protected internal virtual void runBlockScript(com.rennefen.mns.formatchecker.intf.IMNSConditionScript script, int lineNum)
		{
			if (script != null)
			{
				string testResult = formChecker.doCheck(script);
				if (global::java.lang.String.instancehelper_length(testResult) > 0)
					log.add(new com.rennefen.mns.formatchecker.MNSFormatError("", "SCRIPT_ERROR", testResult, lineNum));
			}
		}
		
		/// <summary>
		/// Scans requisites from the cursor for one whose name equals the line's name, ignoring
		/// case. Each non-matching requisite on the way goes through skipNonmandatoryReqs. That
		/// call either lets the scan continue, or throws the BREAK message to end the scan for this
		/// line. If the scan runs out without a match or a break, the cursor stays where it was.
		/// </summary>
		private void checkRequisite(com.rennefen.mns.formatchecker.util.MNSReqAndValue pair, int lineNum)
		{
			string name = pair.getName();
			string val = pair.getValue();
			// начинаем перебирать список реквизитов
			for (int i = currentReqPos; i < requisites.size(); ++i)
			{
				com.rennefen.mns.formatchecker.intf.IRequisite requisite = (com.rennefen.mns.formatchecker.intf.IRequisite)requisites.get(i);
				if (global::java.lang.String.instancehelper_equalsIgnoreCase(requisite.getName(), name))
				{
					// реквизит найден по имени, проверяем значение
					try
					{
						// добавим в список значений реквизитов для внешнего использования
						if (requisite.isNeededInScript())
							formChecker.getImportantRequisites().put(name, val);
						requisite.checkValue(val, formChecker, lineNum);
					}
					catch (global::System.Exception x)
					{
						// Only exceptions that map to java.lang.Exception are turned into
						// WRONG_VALUE entries; anything else propagates.
						global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
						if ((object)ex == null)
						{
							throw;
						}
						log.add(new com.rennefen.mns.formatchecker.MNSFormatError(requisite.getName(), "WRONG_VALUE", global::java.lang.Throwable.instancehelper_getMessage(ex), lineNum));
					}
					// к следующему реквизиту
					currentReqPos = i + 1;
					// Moving the cursor past the match means later lines cannot match requisites
					// before it in order.
					break;
				}
				else
				{
					try
					{
						skipNonmandatoryReqs(name, lineNum, requisite);
					}
					catch (global::System.Exception x)
					{
						global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
						if ((object)ex == null)
						{
							throw;
						}
						// BREAK ends the scan for this line because an error has already been
						// logged. Any other exception is logged and the scan moves to the next
						// requisite.
						if (global::java.lang.String.instancehelper_equals(global::java.lang.Throwable.instancehelper_getMessage(ex), BREAK))
							break;
						else
							log.add(new com.rennefen.mns.formatchecker.MNSFormatError(name, "ERROR", new global::java.lang.StringBuilder("Общая ошибка:").append(global::java.lang.Throwable.instancehelper_getMessage(ex)).toString(), lineNum)
								);
					}
				}
			}
		}
		
		/// <summary>
		/// Runs from the final cursor to the end of requisites. A requisite whose evaluated
		/// mandatory type is 0 or 1 is reported as missing at the line after the block.
		/// </summary>
		private void lookForMissedRequisites(int startPos, int lineNum)
		{
			for (int i = startPos; i < requisites.size(); ++i)
			{
				com.rennefen.mns.formatchecker.intf.IRequisite requisite = (com.rennefen.mns.formatchecker.intf.IRequisite)requisites.get(i);
				int testResult = requisite.evalMandatoryType(formChecker);
				if (testResult == 0 || testResult == 1)
				{
					// необходимо добавить ошибку - не хватает реквизита!
					string mandatoryName = "";
					// Only the label depends on the declared type; types other than 0, 1 and 3
					// leave it empty.
					switch (requisite.getMandatoryType())
					{
						case 0:
							mandatoryName = "обязательный";
							break;
						
						case 1:
							mandatoryName = "предписанный";
							break;
						
						case 3:
							mandatoryName = new global::java.lang.StringBuilder("условный (обязательный по условию [").append(formChecker.getCondition(requisite.getName())
								).append("])").toString();
							break;
					}
					log.add(new com.rennefen.mns.formatchecker.MNSFormatError(requisite.getName(), "NO_REQ", new global::java.lang.StringBuilder("Не обнаружен ").append(mandatoryName
						).append(" реквизит ").append(requisite.getName()).toString(), lineNum));
				}
			}
		}
		
		/// <summary>
		/// Decides whether the expected requisite may be passed over while looking for reqName. A
		/// name unknown to the schema's map, or one owned by another block, logs WRONG_REQ and
		/// throws BREAK. The exception is when this block's list also holds that name, compared
		/// case-sensitively. In that case, or when the evaluated type is 2, it returns normally and
		/// scanning continues.
		/// </summary>
		private void skipNonmandatoryReqs(string reqName, int lineNum, com.rennefen.mns.formatchecker.intf.IRequisite requisite)
		{
			int testResult = requisite.evalMandatoryType(formChecker);
			// проверим, не принадлежит ли перескакиваемый реквизит другому блоку?
			global::java.util.Map allReqs = block.getChapter().getSchema().getReqBlockMap();
			com.rennefen.mns.formatchecker.intf.IRequisiteBlock blockRequisiteBelongsTo = (com.rennefen.mns.formatchecker.intf.IRequisiteBlock)allReqs.get(reqName);
			if (blockRequisiteBelongsTo == null)
			{
				log.add(new com.rennefen.mns.formatchecker.MNSFormatError(reqName, "WRONG_REQ", new global::java.lang.StringBuilder("Неизвестный реквизит '").append(reqName).append("' (проверьте регистр букв, наличие пробелов и т.д.)"
					).toString(), lineNum));
				throw new global::java.lang.Exception(BREAK);
			}
			else
			{
				if ((object)blockRequisiteBelongsTo != (object)block)
				{
					// может, тот же текстовый блок по объявлению встречается еще раз?
					{
						// The schema map holds one block per name, so a name shared with this
						// block would otherwise look foreign.
						global::java.util.Iterator reqIter = block.getRequisites().iterator();
						while (reqIter.hasNext())
						{
							com.rennefen.mns.formatchecker.intf.IRequisite curReq = (com.rennefen.mns.formatchecker.intf.IRequisite)reqIter.next();
							if (global::java.lang.String.instancehelper_equals(curReq.getName(), reqName))
								return ;
						}
					}
					log.add(new com.rennefen.mns.formatchecker.MNSFormatError(reqName, "WRONG_REQ", new global::java.lang.StringBuilder("Реквизит ").append(reqName).append(" принадлежит другому блоку (возможно, отсутствует разделитель ###)"
						).toString(), lineNum));
					throw new global::java.lang.Exception(BREAK);
				}
				if (testResult != 2)
				{
					//не подходит при любых условиях! ошибка!
					log.add(new com.rennefen.mns.formatchecker.MNSFormatError(reqName, "WRONG_REQ", new global::java.lang.StringBuilder("Реквизит ").append(reqName).append(" должен располагаться в другом месте данного блока (проверьте порядок реквизитов, он важен)."
						).toString(), lineNum));
					// для дальнейшей обработки...
					for (int j = 0; j < requisites.size(); ++j)
					{
						// Moves the cursor just past the first requisite with the line's name,
						// even if that is backwards. Example: with requisites [A, B, C] and the
						// cursor at 2, a line A fails on C, finds A at index 0, and sets the
						// cursor to 1.
						if (global::java.lang.String.instancehelper_equalsIgnoreCase(((com.rennefen.mns.formatchecker.intf.IRequisite)requisites.get(j)).getName(), reqName
							))
						{
							currentReqPos = j + 1;
							throw new global::java.lang.Exception(BREAK);
						}
					}
				}
			}
		}
		
		protected internal com.rennefen.mns.formatchecker.intf.IRequisiteBlock block;
		
		/// <summary>
		/// Uses "###" as the end marker and keeps no value map.
		/// </summary>
		public virtual void checkBlock(global::java.util.List lines, int startLineNum, com.rennefen.mns.formatchecker.intf.IRequisiteBlock block)
		{
			checkBlock(lines, "###", startLineNum, null, block);
		}
		
		// требования к порядку реквизитов
		protected internal global::java.util.List requisites;
		
		protected internal com.rennefen.mns.formatchecker.intf.IMNSFormChecker formChecker;
		
		protected internal global::java.util.List log;
		
		/// <summary>
		/// Exception message used only as a signal between skipNonmandatoryReqs and checkRequisite.
		/// </summary>
		protected internal const string BREAK = "BREAK";
	}
}
