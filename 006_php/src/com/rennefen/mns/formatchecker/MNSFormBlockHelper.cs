/*
 * Walks a block of name:value lines with a cursor, checking that expected requisites and fixed
 * lines appear in order and that values match their masks. Each read method inspects the line at
 * currentReqNum and appends MNSFormatError entries to the shared log instead of throwing. Most of
 * them then advance the cursor, so callers read in the block's expected order and inspect the log
 * afterwards. Values that are read are also copied into the optional map.
 */
namespace com.rennefen.mns.formatchecker
{
	
	using IMaskChecker = com.rennefen.mns.formatchecker.intf.IMaskChecker;
	using MaskCheckerBuilder = com.rennefen.mns.formatchecker.mask.MaskCheckerBuilder;
	using CaseInsensitiveHashMap = com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap;
	using MNSDocByteArrayReader = com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader;
	using MNSReqAndValue = com.rennefen.mns.formatchecker.util.MNSReqAndValue;
	public class MNSFormBlockHelper
	{
		
		/// <summary>
		/// With initLineNum 10 and the cursor at 0 this gives 11; getCurrentLineNum1 omits the +1
		/// and gives 10.
		/// </summary>
		public virtual int getCurrentLineNum()
		{
			return initLineNum + currentReqNum + 1;
		}
		
		protected internal int currentReqNum = 0;
		protected internal java.util.List lines;
		protected internal int initLineNum;
		protected internal CaseInsensitiveHashMap map;
		protected internal java.util.List log;
		
		
		protected internal com.rennefen.mns.formatchecker.intf.IMNSFormatChecker checker;
		
		/// <summary>
		/// Scans from the block's first line for a line starting with name plus a colon, compared
		/// case-insensitively. On a hit the cursor moves to that line; when nothing matches it
		/// returns null and leaves the cursor unchanged.
		/// </summary>
		protected internal virtual MNSReqAndValue findMissedRequisite(string name)
		{
			string lowerCaseName = name + ":";
			for (int i = 0; i < lines.size(); i++)
			{
				string line = (string) lines.get(i);
				if (MNSDocByteArrayReader.startsWithIgnoreCase(line, lowerCaseName))
				{
					MNSReqAndValue reqValue = new MNSReqAndValue(line);
					currentReqNum = i;
					return reqValue;
				}
			}
			return null;
		}
		
		public MNSFormBlockHelper(java.util.List lines, int initLineNum, CaseInsensitiveHashMap map, java.util.List log, com.rennefen.mns.formatchecker.intf.IMNSFormatChecker checker)
		{
			this.lines = lines;
			this.initLineNum = initLineNum;
			this.map = map;
			this.log = log;
			this.checker = checker;
		}
		
		public virtual string readExpectedRequisite(string name, int mandatoryType, string mask)
		{
			if (currentReqNum >= lines.size())
			{
				log.add(new MNSFormatError(name, "WRONG_STRUCT", "Неожиданный конец блока, ожидался реквизит " + name, getCurrentLineNum()));
				return null;
			}
			MNSReqAndValue reqValue = new MNSReqAndValue((string) lines.get(currentReqNum));
			if (!string.Equals(reqValue.getName(), name, System.StringComparison.OrdinalIgnoreCase))
			{
				// Types 2 and 3 allow the requisite to be absent: null is returned, nothing is
				// logged and the cursor stays put, so the same line is offered to the next read.
				if (mandatoryType == 2 || mandatoryType == 3)
				{
					return null;
				}
				// Other types search the whole block; a hit elsewhere is accepted with a
				// WRONG_ORDER entry, and the cursor jumps to it.
				reqValue = findMissedRequisite(name);
				if (reqValue == null)
				{
					log.add(new MNSFormatError(name, "NO_REQ", "Пропущен реквизит " + name, getCurrentLineNum()));
					return null;
				}
				log.add(new MNSFormatError(name, "WRONG_ORDER", "Нарушен порядок в блоке: реквизит " + name + " обнаружен не на месте", getCurrentLineNum()));
			}
			// The name is stored as written in the line, which may differ in case from the
			// requested name.
			if (map != null)
			{
				map.put(reqValue.getName(), reqValue.getValue());
			}
			IMaskChecker mcc = null;
			try
			{
				MNSFormatCache schemaCache = checker.getSchemaCache();
				// The trimmed mask is the key into the schema cache.
				mask = MaskCheckerBuilder.trimMask(mask);
				mcc = schemaCache.getCheckerForMask(mask);
			}
			catch (System.Exception e)
			{
				log.add(new MNSFormatError(name, "ERROR", "Ошибка построения матчера по маске:" + e.Message, getCurrentLineNum()));
			}
			string value = reqValue.getValue();
			try
			{
				// The check is skipped only for mandatoryType 1 with an empty value. A message
				// from checkValue is rethrown so that it is logged as WRONG_VALUE.
				if (mandatoryType != 1 || value.Length != 0)
				{
					string mess = mcc.checkValue(value);
					if (mess != null)
					{
						throw new System.Exception(mess);
					}
				}
			}
			catch (System.Exception e)
			{
				log.add(new MNSFormatError(name, "WRONG_VALUE", "Ошибка в значении реквизита " + name + ": " + e.Message, getCurrentLineNum()));
			}
			// The cursor advances and the value is returned even when the mask check failed, since
			// failures are only logged.
			currentReqNum++;
			return value;
		}
		
		public virtual string peekLine()
		{
			if (currentReqNum >= lines.size())
			{
				// At the end of the block this returns "" without logging anything.
				return "";
			}
			return (string) lines.get(currentReqNum);
		}
		
		public virtual bool readExpectedLine(string expectedLine, bool isEndOfBlock)
		{
			if (currentReqNum >= lines.size())
			{
				log.add(new MNSFormatError("", "WRONG_STRUCT", "Неожиданный конец блока, ожидалась строка '" + expectedLine + "'", getCurrentLineNum()));
				return false;
			}
			string strLine = (string) lines.get(currentReqNum);
			// A mismatching line is logged and skipped, so the next read looks at the following
			// line.
			if (!(strLine.Equals(expectedLine)))
			{
				log.add(new MNSFormatError("", "WRONG_VALUE", "Ожидалась строка: '" + expectedLine + "', обнаружено: '" + strLine + "'", getCurrentLineNum()));
				currentReqNum++;
				return false;
			}
			// The matched line must also be the block's last; otherwise WRONG_STRUCT is logged and
			// the cursor does not advance.
			if (isEndOfBlock)
			{
				if (currentReqNum < lines.size() - 1)
				{
					log.add(new MNSFormatError("", "WRONG_STRUCT", "Ожидался конец блока, обнаружено: '" + (string) lines.get(currentReqNum) + "'", getCurrentLineNum()));
					return false;
				}
			}
			currentReqNum++;
			return true;
		}
		
		public virtual bool readExpectedReqValue(string expectedReq, string expectedValue, bool isEndOfBlock)
		{
			string expectedLine = expectedReq + ":" + expectedValue;
			if (currentReqNum >= lines.size())
			{
				log.add(new MNSFormatError("", "WRONG_STRUCT", "Неожиданный конец блока, ожидалась строка '" + expectedLine + "'", getCurrentLineNum()));
				return false;
			}
			string strLine = (string) lines.get(currentReqNum);
			// The line is compared case-insensitively, but its value must also match in exact
			// case: for an expected "Code:AB", the line "CODE:AB" passes and "Code:ab" fails.
			if (!string.Equals(strLine, expectedLine, System.StringComparison.OrdinalIgnoreCase) || !(strLine.EndsWith(expectedValue, System.StringComparison.Ordinal)))
			{
				log.add(new MNSFormatError("", "WRONG_VALUE", "Ожидалась строка: '" + expectedLine + "', обнаружено: '" + strLine + "'", getCurrentLineNum()));
				currentReqNum++;
				return false;
			}
			if (isEndOfBlock)
			{
				if (currentReqNum < lines.size() - 1)
				{
					log.add(new MNSFormatError("", "WRONG_STRUCT", "Ожидался конец блока, обнаружено: '" + (string) lines.get(currentReqNum) + "'", getCurrentLineNum()));
					return false;
				}
			}
			currentReqNum++;
			return true;
		}
		
		public virtual int getCurrentLineNum1()
		{
			return initLineNum + currentReqNum;
		}
	}
	
}
