/*
 * Parses a mask into a tree of checkers. getNextToken splits the text into separators, bracketed
 * groups and plain tokens, and buildChecker folds them into branch ('|') and comma-list (',')
 * checkers. Both methods share the cursor fields pos, len and mask, which buildChecker sets before
 * reading tokens.
 */
using System;
using com.rennefen.mns.formatchecker.intf;

namespace com.rennefen.mns.formatchecker.mask
{
	public class MaskCheckerBuilder : java.lang.Object, IMaskCheckerBuilder
	{
		/// <summary>
		/// Upper-cases the mask, drops spaces and tabs, turns ';' into ',', and maps Cyrillic Е, К
		/// and Т to their Latin lookalikes.
		/// </summary>
		public static System.String trimMask(System.String mask)
		{
			mask = java.lang.String.instancehelper_toUpperCase(mask);
			mask = java.lang.String.instancehelper_replace(mask, '\t', ' ');
			mask = java.lang.String.instancehelper_replace(mask, (java.lang.CharSequence) " ", (java.lang.CharSequence) "");
			mask = java.lang.String.instancehelper_replace(mask, (java.lang.CharSequence) ";", (java.lang.CharSequence) ",");
			mask = java.lang.String.instancehelper_replace(mask, 'Е', 'E');
			mask = java.lang.String.instancehelper_replace(mask, 'К', 'K');
			mask = java.lang.String.instancehelper_replace(mask, 'Т', 'T');
			return mask;
		}

		public virtual System.String getNextToken()
		{
			if (pos >= len)
			{
				return null;
			}
			int ch = java.lang.String.instancehelper_charAt(this.mask, pos);
			if (ch == 124 || ch == 44)
			{
				pos++;
				return java.lang.String.instancehelper_substring(this.mask, pos - 1, pos);
			}
			int oldPos = pos;
			// A '(' is read with a depth counter up to its matching ')', so "(A(B))" comes back
			// whole; running out of text first throws.
			if (ch == 40)
			{
				pos++;
				for (int brackets = 1; brackets > 0; )
				{
					if (pos >= len)
					{
						System.String msg = "Отсутствует закрывающая скобка";
						throw new java.lang.Exception(msg);
					}
					ch = java.lang.String.instancehelper_charAt(this.mask, pos);
					if (ch == 40)
						brackets++;
					if (ch == 41)
						brackets--;
					pos++;
				}
				return java.lang.String.instancehelper_substring(this.mask, oldPos, pos);
			}
			// A plain token runs up to and including the next ')', or to the end of the mask.
			while (pos < len)
			{
				ch = java.lang.String.instancehelper_charAt(this.mask, pos);
				pos++;
				if (ch == 41)
				{
					return java.lang.String.instancehelper_substring(this.mask, oldPos, pos);
				}
			}
			return java.lang.String.instancehelper_substring(this.mask, oldPos);
		}

		/// <summary>
		/// Synchronized because it resets the shared cursor fields.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual IMaskChecker buildChecker(System.String mask)
		{
			IMaskChecker res = null;
			BranchMaskChecker orChecker = null;
			CommaListMaskChecker commaChecker = null;
			this.mask = mask;
			pos = 0;
			len = java.lang.String.instancehelper_length(mask);
			while (pos < len) 
			{
				System.String token = getNextToken();
				if (token == null)
				{
					break;
				}
				if (java.lang.String.instancehelper_equals(token, (object) "|"))
				{
					// On the first '|', a branch group is started. Inside a comma list the list
					// supplies it; otherwise it begins with the checker built so far, if any.
					if (orChecker == null)
					{
						if (commaChecker != null)
						{
							orChecker = commaChecker.substituteLastCheckerWithBranch();
						}
						else
						{
							orChecker = new BranchMaskChecker();
							if (res != null)
							{
								orChecker.addBranch(res);
							}
						}
						continue;
					}
				}
				else
				{
					if (java.lang.String.instancehelper_equals(token, (object) ","))
					{
						if (commaChecker == null)
						{
							commaChecker = new CommaListMaskChecker();
							if (orChecker != null)
							{
								commaChecker.addChecker(orChecker);
							}
							else
							{
								commaChecker.addChecker(res);
							}
						}
						// Clearing the group makes a later '|' start afresh, e.g. "(A)|(B),(C)"
						// gives a list holding the branch A|B and then C.
						orChecker = null;
						continue;
					}
					if (java.lang.String.instancehelper_startsWith(token, "(") && java.lang.String.instancehelper_endsWith(token, ")"))
					{
						// A separate builder parses the inner text without its outer brackets, so
						// this builder's cursor stays untouched.
						MaskCheckerBuilder subBuilder = new MaskCheckerBuilder();
						res = subBuilder.buildChecker(java.lang.String.instancehelper_substring(token, 1, java.lang.String.instancehelper_length(token) - 1));
					}
					else
					{
						res = com.rennefen.mns.formatchecker.standardmask.StandardMatcherFactory.getChecker(token);
					}
					if (orChecker != null)
					{
						orChecker.addBranch(res);
						continue;
					}
					if (commaChecker != null)
					{
						commaChecker.addChecker(res);
					}
				}
			}
			// A comma list is returned first, else a branch group, else the single checker; an
			// empty mask yields null.
			if (commaChecker != null)
			{
				return commaChecker;
			}
			if (orChecker != null)
			{
				return orChecker;
			}
			return res;
		}

		public MaskCheckerBuilder()
		{
		}

		internal int pos;
		internal int len;
		internal System.String mask;
	}

}
