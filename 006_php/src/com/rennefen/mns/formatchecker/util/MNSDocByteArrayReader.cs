namespace com.rennefen.mns.formatchecker.util
{
	/// <summary>
	/// Построчное чтение файла текстового формата ФНС (версии 2.xx/3.xx) в кодировке CP866.
	/// Строки "Реквизит:Значение"; блок заканчивается строкой ###, форма - @@@, файл - ===.
	/// Номер строки (getLineNum) - число уже прочитанных строк.
	/// </summary>
	public class MNSDocByteArrayReader
	{
		public const string BLOCK_END = "###";
		public const string FORM_END = "@@@";
		public const string FILE_END = "===";

		protected internal string[] lines;
		protected internal int pos;
		protected internal int markPos;

		public MNSDocByteArrayReader(byte[] content)
		{
			string text = System.Text.Encoding.GetEncoding(866).GetString(content);
			lines = text.Replace("\r\n", "\n").Split('\n');
			int count = lines.Length;
			if (count > 0 && lines[count - 1].Length == 0)
				System.Array.Resize(ref lines, count - 1);
		}

		public static bool startsWithIgnoreCase(string line, string prefix)
		{
			return line != null && line.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase);
		}

		protected internal static bool isMarker(string line)
		{
			return line == BLOCK_END || line == FORM_END || line == FILE_END;
		}

		public virtual int getLineNum()
		{
			return pos;
		}

		/// <summary>
		/// Читает строки блока вместе с завершающим маркером. Маркер в начале - блок из одного маркера.
		/// В конце файла - пустой список.
		/// </summary>
		public virtual java.util.List readNextBlock()
		{
			markPos = pos;
			java.util.List block = new java.util.ArrayList();
			while (pos < lines.Length)
			{
				string line = lines[pos++];
				block.add(line);
				if (isMarker(line))
					break;
			}
			return block;
		}

		public virtual string peekLineCP866()
		{
			return pos < lines.Length ? lines[pos] : null;
		}

		public virtual string getLastLine()
		{
			return pos > 0 ? lines[pos - 1] : null;
		}

		public virtual void mark()
		{
			markPos = pos;
		}

		/// <summary>Возврат к отметке mark() или к началу последнего прочитанного блока.</summary>
		public virtual void rollBack()
		{
			pos = markPos;
		}

		/// <summary>Заголовок файла (первый блок), не сдвигая позицию чтения.</summary>
		public virtual CaseInsensitiveHashMap sniffMainHeader()
		{
			return sniffHeader();
		}

		/// <summary>Заголовок формы (ближайший блок), не сдвигая позицию чтения.</summary>
		public virtual CaseInsensitiveHashMap sniffFormHeader()
		{
			return sniffHeader();
		}

		protected internal virtual CaseInsensitiveHashMap sniffHeader()
		{
			CaseInsensitiveHashMap map = new CaseInsensitiveHashMap();
			for (int i = pos; i < lines.Length && !isMarker(lines[i]); i++)
			{
				if (lines[i].Length == 0)
					continue;
				MNSReqAndValue rv = new MNSReqAndValue(lines[i]);
				if (map.get(rv.getName()) == null)
					map.put(rv.getName(), rv.getValue());
			}
			return map;
		}

		/// <summary>
		/// Пропускает строки до конца формы (@@@ включительно) или до конца файла (=== остается);
		/// для версий 2.xx - также до начала следующей формы (ПризФОтч) или документа (ИдДок).
		/// </summary>
		public virtual void skipTillNextHeader(bool isVersion3)
		{
			bool first = true;
			while (pos < lines.Length)
			{
				string line = lines[pos];
				if (line == FILE_END)
					return;
				if (!isVersion3 && !first && (startsWithIgnoreCase(line, "ПризФОтч:") || startsWithIgnoreCase(line, "ИдДок:")))
					return;
				pos++;
				first = false;
				if (line == FORM_END)
					return;
			}
		}
	}
}
