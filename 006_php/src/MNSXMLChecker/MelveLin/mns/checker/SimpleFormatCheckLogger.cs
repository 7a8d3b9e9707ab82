/*
 * Collects format-check results in memory. logError, logFatalError and logSystemError each wrap
 * the message in an MNSFormatError and append it to one errors list. addDiagMsg appends plain
 * strings to a separate diag list. The getters hand back these live lists themselves, not copies.
 */
using System;
using IKVM.Attributes;
using IKVM.Runtime;
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.xmlchecker;
using java;
using java.util;

using ImplementsAttribute = IKVM.Attributes.ImplementsAttribute;



namespace MelveLin.mns.checker
{
	
	[Implements(new System.String[]{"com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf"})]
	public class SimpleFormatCheckLogger:System.Object, MNSXMLCheckerLoggerIntf
	{
		[Signature("Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		protected internal java.util.List errors;
		
		[Signature("Ljava/util/List<Ljava/lang/String;>;")]
		protected internal java.util.List diag;
		
		public SimpleFormatCheckLogger()
		{
			errors = new java.util.ArrayList();
			diag = new java.util.ArrayList();
		}
		
		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		public virtual java.util.List getErrors()
		{
			return errors;
		}
		
		public virtual void  logError(int row, int col, string msg)
		{
			// Uses an empty requisite and the ERROR code, and leaves the error non-critical.
			MNSFormatError err = new MNSFormatError("", com.rennefen.mns.formatchecker.MNSFormatError.ERROR, msg, row, col);
			errors.add(err);
		}
		
		[Signature("()Ljava/util/List<Ljava/lang/String;>;")]
		public virtual java.util.List getDiagInfo()
		{
			return diag;
		}
		
		public virtual void  logWarning(int row, int col, string msg)
		{
		}
		
		public virtual void  logFatalError(int row, int col, string msg)
		{
			// Fatal and system errors differ from logError only by their code and the critical
			// flag; system errors always carry row and column 0.
			MNSFormatError err = new MNSFormatError("", "FATAL", msg, row, col);
			err.setCritical(true);
			errors.add(err);
		}
		
		public virtual void  logSystemError(string msg)
		{
			MNSFormatError err = new MNSFormatError("", "SYSTEMERROR", msg, 0, 0);
			err.setCritical(true);
			errors.add(err);
		}
		
		public virtual bool isDocumentCorrect()
		{
			// Any logged entry, critical or not, makes the document incorrect; diagnostic messages
			// never count.
			bool ret = errors.size() <= 0;
			return ret;
		}
		
		public virtual void  addDiagMsg(string msg)
		{
			diag.add(msg);
		}
	}

	
}
