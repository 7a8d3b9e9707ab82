/*
 * Adds optional value rules on top of the base requisite check: a required fixed value, a
 * forbidden value, a list of allowed values and a named template. The base checkValue calls
 * extendedCheck after its space checks and before the mask check, so any rule here that throws
 * stops the mask from ever being checked. Each rule lives in a field that starts null, which
 * leaves the rule inactive until its setter is called. A broken rule throws java.lang.Exception
 * with a Russian message naming the field.
 */
using System;
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.standardmask;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker
{
    public class ExtendedMNSRequisite : MNSRequisite
    {
        /// <summary>
        /// The single forbidden value, compared with exact, case-sensitive equality.
        /// </summary>
        protected internal string taboo;

        /// <summary>
        /// Template name. extendedCheck acts only on "Address", "KBK" and "OKATO", and ignores any
        /// other text.
        /// </summary>
        protected internal string template;

        protected internal string fixedValue;

        /// <summary>
        /// Allowed values. The check looks up the upper-cased input, so entries must be stored in
        /// upper case to match. Example: with {"RUB"}, the input "rub" passes.
        /// </summary>
        [Signature("Ljava/util/Set<Ljava/lang/String;>;")]
        protected internal java.util.Set lov;

        /// <summary>
        /// Only stored and returned. extendedCheck does not read it.
        /// </summary>
        protected internal string lovName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 179, 235, 48, 103, 103, 103, 103, 231, 77 })]
        public ExtendedMNSRequisite(string name, int mandatoryType, IMaskChecker checker) : base(name, mandatoryType, checker)
        {
            taboo = null;
            template = null;
            fixedValue = null;
            lov = null;
            lovName = null;
        }

        public virtual string getFixedValue()
        {
            return fixedValue;
        }

        public virtual string getTaboo()
        {
            return taboo;
        }

        public virtual void setTaboo(string taboo)
        {
            this.taboo = taboo;
        }

        public virtual string getTemplate()
        {
            return template;
        }

        public virtual void setTemplate(string template)
        {
            this.template = template;
        }

        public virtual void setFixedValue(string fixedValue)
        {
            this.fixedValue = fixedValue;
        }

        [Signature("()Ljava/util/Set<Ljava/lang/String;>;")]
        public virtual java.util.Set getLov()
        {
            return lov;
        }

        [Signature("(Ljava/util/Set<Ljava/lang/String;>;)V")]
        public virtual void setLov(java.util.Set lov)
        {
            this.lov = lov;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Throws(new string[] { "java.lang.Exception" })]
        [LineNumberTable(new byte[] { 28, 107, 113, 191, 58, 129, 107, 191, 59, 107, 191, 59, 107, 117, 102, 104, 114, 122, 121, 117, 180 })]
        protected internal override void extendedCheck(string val, IMNSFormChecker formChecker, int lineNum)
        {
            // A fixed value overrides every other rule. On a match the method returns at once, so
            // the taboo value, the list and the template are never checked.
            if (fixedValue != null)
            {
                if (!java.lang.String.instancehelper_equals(fixedValue, val))
                {
                    string msg = new java.lang.StringBuilder().append("Значение поля '").append(name).append("' должно быть '").append(fixedValue).append("' (найдено - '")
                        .append(val)
                        .append("')")
                        .toString();
                    throw new java.lang.Exception(msg);
                }
                return;
            }
            if (taboo != null && java.lang.String.instancehelper_equals(val, taboo))
            {
                string msg2 = new java.lang.StringBuilder().append("Значение поля '").append(name).append("', равное '").append(taboo).append("', запрещено.")
                    .toString();
                throw new java.lang.Exception(msg2);
            }
            if (lov != null && !lov.contains(java.lang.String.instancehelper_toUpperCase(val)))
            {
                string msg3 = new java.lang.StringBuilder().append("Значение '").append(val).append("' поля ").append(name).append(" не входит в список допустимых значений.")
                    .toString();
                throw new java.lang.Exception(msg3);
            }
            // With no template there is nothing left to check.
            if (template == null)
            {
                return;
            }
            if (java.lang.String.instancehelper_equals(template, "Address"))
            {
                // AddressChecker.checkValue returns null when the address passes and its error
                // text otherwise. That text becomes the exception message unchanged.
                string text = new AddressChecker().checkValue(val);
                if (text != null)
                {
                    string msg4 = text;
                    throw new java.lang.Exception(msg4);
                }
            }
            else if (java.lang.String.instancehelper_equals(template, "KBK"))
            {
                // KBK and OKATO values are not validated here. They are handed to the form checker
                // together with the line number, and dropped when no form checker is given.
                if (formChecker != null)
                {
                    formChecker.addKBKToList(lineNum, name, val);
                }
            }
            else if (java.lang.String.instancehelper_equals(template, "OKATO") && formChecker != null)
            {
                formChecker.addOKATOToList(lineNum, name, val);
            }
        }

        public virtual string getLovName()
        {
            return lovName;
        }

        public virtual void setLovName(string lovName)
        {
            this.lovName = lovName;
        }
    }
}
