/*
 * Declares a template matcher that implements ITemplateMatcher and has only a no-argument
 * constructor, with no members of its own.
 */
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.intf;
using IKVM.Attributes;
using java.lang;
using java.text;

namespace com.rennefen.mns.formatchecker.mask
{
	[Implements(new string[]
	{
		"com.rennefen.mns.formatchecker.intf.ITemplateMatcher"
	})]
	public class Period_DateTemplateMatcher : Object, ITemplateMatcher
	{
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(15)]
		public Period_DateTemplateMatcher()
		{
		}
	}
}
