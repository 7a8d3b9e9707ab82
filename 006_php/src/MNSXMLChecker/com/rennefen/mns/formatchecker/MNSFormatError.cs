/*
 * Holds one format-check finding: requisite, error code, description, line, column and a critical
 * flag. The code may be one of the constants below or another string; the logger passes FATAL and
 * SYSTEMERROR. Constructors without a column store 0, and those without a flag leave critical
 * false through InitBlock. setCritical can change the flag later, and scalarError wraps a single
 * error in a list for callers that return lists.
 */
using System;
using ImplementsAttribute = IKVM.Attributes.ImplementsAttribute;

using com.rennefen.mns.formatchecker.intf;

using List = java.util.List;
using SignatureAttribute = IKVM.Attributes.SignatureAttribute;

namespace com.rennefen.mns.formatchecker
{
	
	[Implements(new System.String[]{"com.rennefen.mns.formatchecker.intf.IMNSFormatError"})]
	public class MNSFormatError:System.Object, IMNSFormatError 
	{
		// Every constructor calls this first so critical starts false; the constructors taking a
		// flag overwrite it afterwards.
		private void  InitBlock()
		{
			critical = false;
		}
		
		
		public const string EMPTY_LINE = "EMPTY_LINE";			// пустая строка
		public const string NO_REQ = "NO_REQ";					// нет требуемого реквизита
		public const string WRONG_REQ = "WRONG_REQ";			// недопустимый реквизит
		public const string WRONG_STRUCT = "WRONG_STRUCT";		// нарушение структуры документа
		public const string WRONG_HEADER = "WRONG_HEADER";		// ошибка в шапке документа
		public const string WRONG_ORDER = "WRONG_ORDER";		// нарушен порядок записи реквизитов в строке
		public const string WRONG_VALUE = "WRONG_VALUE";		// недопустимое значению реквизита
		public const string WRONG_MARKER = "WRONG_MARKER";
		public const string ERROR = "ERROR";					// системная ошибка
		public const string SCRIPT_ERROR = "SCRIPT_ERROR";		// программная ошибка
		
		
		protected internal bool critical; // можем ли отправлять документ с такой ошибкой
		
		protected internal string requisite;
		
		protected internal string errorCode;
		
		protected internal int errorLine;
		
		protected internal string errorDesc;
		
		protected internal int errorCol;
		
		// Column defaults to 0 and critical to false.
		public MNSFormatError(string requisite, string errorCode, string errorDesc, int errorLine)
		{
			InitBlock();
			this.requisite = requisite;
			this.errorCode = errorCode;
			this.errorLine = errorLine;
			this.errorDesc = errorDesc;
			this.errorCol = 0;
		}
		
		public MNSFormatError(string requisite, string errorCode, string errorDesc, int errorLine, int errorCol)
		{
			InitBlock();
			this.requisite = requisite;
			this.errorCode = errorCode;
			this.errorLine = errorLine;
			this.errorDesc = errorDesc;
			this.errorCol = errorCol;
		}
		
		public virtual void  setCritical(bool crytical)
		{
			// Going through an int gives the same result as assigning the flag directly.
			int crytical_int = crytical?1:0;
			this.critical = crytical_int != 0;
		}
		
		// Builds a one-element list holding a non-critical error with column 0.
		[Signature("(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;I)Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		public static List scalarError(string requisite, string errorCode, string errorDesc, int errorLine)
		{
			java.util.ArrayList ret = new java.util.ArrayList(1);
			ret.add(new MNSFormatError(requisite, errorCode, errorDesc, errorLine));
			return ret;
		}
		
		// Same as the four-argument constructor but takes critical from the flag, with the column
		// still 0.
		public MNSFormatError(string requisite, string errorCode, string errorDesc, int errorLine, bool crytical)
		{
			int crytical_int = crytical?1:0;
			InitBlock();
			this.requisite = requisite;
			
			this.errorCode = errorCode;
			this.errorLine = errorLine;
			this.errorDesc = errorDesc;
			
			this.errorCol = 0;
			
			this.critical = crytical_int != 0;
		}
		
		public MNSFormatError(string requisite, string errorCode, string errorDesc, int errorLine, int errorCol, bool crytical)
		{
			int crytical_int = crytical?1:0;
			InitBlock();
			this.requisite = requisite;
			
			this.errorCode = errorCode;
			this.errorLine = errorLine;
			this.errorDesc = errorDesc;
			this.errorCol = errorCol;
			
			this.critical = crytical_int != 0;
		}
		
		public virtual string getRequisite()
		{
			return requisite;
		}
		
		public virtual string getErrorCode()
		{
			return errorCode;
		}
		
		public virtual string getErrorDesc()
		{
			return errorDesc;
		}
		
		public virtual int getErrorLine()
		{
			return errorLine;
		}
		
		public virtual int getErrorCol()
		{
			return errorCol;
		}
		// Returns the flag set by a constructor or setCritical, false by default.
		public virtual bool isCrytical()
		{
			return critical;
		}
	}
}
