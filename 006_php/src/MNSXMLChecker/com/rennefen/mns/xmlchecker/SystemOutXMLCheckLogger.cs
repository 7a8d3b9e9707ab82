/*
 * Logger that prints check messages to standard output and keeps one flag saying whether the
 * document is still correct. The flag starts true, and any error, fatal error or system error
 * clears it for good; warnings and diagnostic messages leave it alone. Because nothing resets it,
 * one instance serves one document, which is how the checker code above creates them.
 */
using System;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.xmlchecker
{
	[Implements(new string[]
	{
		"com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf"
	})]
	public class SystemOutXMLCheckLogger : java.lang.Object, MNSXMLCheckerLoggerIntf
	{
		[LineNumberTable(new byte[]
		{
			159, 156, 104
		})]
		public SystemOutXMLCheckLogger()
		{
			this.isDocCorrect = true;
		}
		
		[LineNumberTable(new byte[]
		{
			159, 166, 111, 107, 103, 111,
			139, 111, 107, 111, 103
		})]
		public virtual void logError(int row, int col, string msg)
		{
			java.lang.System.@out.print("Ошибка в строке ");
			java.lang.System.@out.print(row);
			// The position is printed only for a positive column, so callers passing 0, as the
			// format-checker path does, get a line with the row only.
			if (col > 0)
			{
				java.lang.System.@out.print(": позиция ");
				java.lang.System.@out.print(col);
			}
			java.lang.System.@out.print(":");
			java.lang.System.@out.print(msg);
			java.lang.System.@out.print("\r\n");
			this.isDocCorrect = false;
		}
		
		[LineNumberTable(new byte[]
		{
			159, 185, 111, 107, 103, 111,
			139, 111, 107, 111
		})]
		public virtual void logWarning(int row, int col, string msg)
		{
			java.lang.System.@out.print("Предупреждение в строке ");
			java.lang.System.@out.print(row);
			if (col > 0)
			{
				java.lang.System.@out.print(": позиция ");
				java.lang.System.@out.print(col);
			}
			java.lang.System.@out.print(":");
			java.lang.System.@out.print(msg);
			java.lang.System.@out.print("\r\n");
		}
		
		[LineNumberTable(new byte[]
		{
			11, 159, 47, 103
		})]
		public virtual void logFatalError(int row, int col, string msg)
		{
			// Unlike logError, this always prints the position, even when col is 0.
			java.lang.System.@out.print(new StringBuilder().append("Ошибка в строке ").append(row).append(": позиция ").append(col).append(":[FATAL]").append(msg).append("\r\n").toString());
			this.isDocCorrect = false;
		}
		
		[LineNumberTable(new byte[]
		{
			21, 111, 107, 111, 103
		})]
		public virtual void logSystemError(string msg)
		{
			java.lang.System.@out.print("Системная ошибка: ");
			java.lang.System.@out.print(msg);
			java.lang.System.@out.print("\r\n");
			this.isDocCorrect = false;
		}
		
		public virtual bool isDocumentCorrect()
		{
			return this.isDocCorrect;
		}
		
		[LineNumberTable(new byte[]
		{
			33, 107
		})]
		public virtual void addDiagMsg(string msg)
		{
			java.lang.System.@out.print(msg);
		}
		
		// True until an error, fatal error or system error is logged; never set back.
		protected internal bool isDocCorrect;
	}
}
