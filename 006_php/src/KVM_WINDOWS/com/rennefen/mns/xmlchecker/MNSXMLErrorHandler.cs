/*
 * SAX ErrorHandler whose warning, error and fatalError callbacks all have empty bodies. A parser
 * that reports problems through it gets control back with nothing logged and nothing thrown from
 * here.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using com.rennefen.mns.xmlchecker;
using org.xml.sax;
namespace com.rennefen.mns.xmlchecker
{
	[Implements(new string[]
	{
		"org.xml.sax.ErrorHandler"
	})]
	public class MNSXMLErrorHandler : global::java.lang.Object, ErrorHandler
	{
		[LineNumberTable(new byte[]
		{
			159, 165, 102
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MNSXMLErrorHandler()
		{
		}

		[IKVM.Attributes.Throws(new string[]
		{
			"org.xml.sax.SAXException"
		})]
		public virtual void warning(SAXParseException exception)
		{
		}

		[IKVM.Attributes.Throws(new string[]
		{
			"org.xml.sax.SAXException"
		})]
		public virtual void error(SAXParseException exception)
		{
		}

		[IKVM.Attributes.Throws(new string[]
		{
			"org.xml.sax.SAXException"
		})]
		public virtual void fatalError(SAXParseException exception)
		{
		}
	}
}
