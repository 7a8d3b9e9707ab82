/*
 * Turns a condition written with named fields and word operators into JavaScript, compiles it once
 * with Rhino and runs it later against a context and scope supplied by the caller.
 * parseConditionScript rewrites the tokens and records each field name it meets in the caller's
 * list. The constructor compiles the result, and the evaluate methods run it for a boolean, for a
 * string or for side effects.
 */
using System;
using System.Text;
using com.rennefen.mns.formatchecker.intf;
using Context=org.mozilla.javascript.Context;
using Script=org.mozilla.javascript.Script;
using Scriptable=org.mozilla.javascript.Scriptable;

namespace com.rennefen.mns.formatchecker.script 
{
	public class MNSConditionScript : java.lang.Object, IMNSConditionScript
	{
		protected internal Script script;
		protected internal System.String condition;
		protected internal bool complex;

		public MNSConditionScript(System.String conditionScript, java.util.List foundIdentifiers)
		{
			script = null;
			condition = null;
			complex = false;
			condition = conditionScript;
			System.String ret = parseConditionScript(conditionScript, foundIdentifiers);

			// Each Context.enter is matched by one Context.exit, on the failure path before
			// rethrowing, so the thread does not stay inside a Rhino context.
			Context context = Context.enter();
			context.setOptimizationLevel(MNSXMLChecker.jsOptimizationLevel);
			try
			{
				script = context.compileString(ret, "Скрипт условия присутствия", 1, null);
			}
			catch (java.lang.Exception te)
			{
				Context.exit();
				// The translated script is appended in brackets to show what was actually
				// compiled.
				System.String excMessage = new java.lang.StringBuilder().append(te.getMessage()).append(" [").append(ret).append("]").toString();
				throw new java.lang.Exception(excMessage);
			}
			Context.exit();
		}

		public static System.String parseConditionScript(System.String conditionScript, java.util.List foundIdentifiers)
		{
			MNSScriptTokenizer tokenizer = new MNSScriptTokenizer(conditionScript);
			System.Text.StringBuilder script = new System.Text.StringBuilder();
			while (true) 
			{
				System.String token = tokenizer.nextToken();
				if (token == null)
				{
					break;
				}
				// An empty token ends the parse, just as null does.
				if (java.lang.String.instancehelper_length(token) == 0)
				{
					break;
				}
				// Every token, quoted or not, has its double quotes replaced by single quotes.
				token = java.lang.String.instancehelper_replace(token, '"', '\'');
                // When isQuoteTrigger reports true, the token is copied without the keyword and
                // field rewriting below.
                if (tokenizer.isQuoteTrigger())
                {
                    script.Append(token);
                    continue;
                }
				// A token whose first character code is 1040 or above (Cyrillic capital A onward)
				// is a field name; it is recorded and read through jsHelper, so a field T becomes
				// jsHelper.getValue('T').
				if (java.lang.String.instancehelper_charAt(token, 0) >= 1040)
				{
					foundIdentifiers.add(token);
                    token = "jsHelper.getValue('"+token + "')";
				}
                else if (java.lang.String.instancehelper_equals(token, "or"))
                {
                    token = "||";
                }
                else if (java.lang.String.instancehelper_equals(token, "and"))
                {
                    // Tokens are joined with no separator, so "and" and "xor" get surrounding
                    // spaces; for two booleans, != acts as exclusive or.
                    token = " && ";
                }
                else if (java.lang.String.instancehelper_equals(token, "xor"))
                {
                    token = " != ";
                }
                else if (java.lang.String.instancehelper_equals(token, "not"))
                {
                    token = "!";
                }
                else if (java.lang.String.instancehelper_equals(token, "empty"))
                {
                    token = "jsHelper.isEmpty";
                }
                else if (java.lang.String.instancehelper_equals(token, "logError"))
                {
                    token = "jsHelper.logError";
                }
                else if (java.lang.String.instancehelper_equals(token, "setValue"))
                {
                    token = "jsHelper.setValue";
                }
                script.Append(token);
			}
			return script.ToString();
		}

		/// <summary>
		/// An uncompiled script counts as false; otherwise the cast requires a java.lang.Boolean
		/// result.
		/// </summary>
		public virtual bool evaluateCondition(Context cx, Scriptable scope)
		{
			if (script == null)
			{
				return false;
			}
			else
			{
				return ((java.lang.Boolean)script.exec(cx, scope)).booleanValue();
			}
		}

		public virtual System.String evaluateString(Context cx, Scriptable scope)
		{
			if (script == null)
			{
				return "";
			}
			else
			{
				return (System.String)script.exec(cx, scope);
			}
		}

		public virtual void  runComplexScript(Context cx, Scriptable scope)
		{
			if (script == null)
			{
				return ;
			}
			else
			{
				script.exec(cx, scope);
				return ;
			}
		}

		public virtual System.String getCondition()
		{
			return condition;
		}

		public virtual bool isComplex()
		{
			return complex;
		}

		public virtual void  setComplex(bool complex)
		{
			this.complex = complex;
		}
	}
}
