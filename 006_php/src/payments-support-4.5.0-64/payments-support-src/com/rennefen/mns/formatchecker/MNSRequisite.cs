/*
 * Holds one named form field with its mandatory type and mask checker, and validates a value for
 * it. It throws java.lang.Exception with a Russian message at the first broken rule. checkValue
 * runs its steps in a fixed order: it exempts empty values, checks for leading and trailing
 * spaces, calls the subclass hook extendedCheck, then applies the mask checker, tolerating the
 * placeholders "-" and "0". It writes the static CurrentRequisiteType, which
 * AbstractMaskChecker.checkValue reads during the same call, so every instance shares that state.
 */
using System;
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.standardmask;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker
{
    [Implements(new string[] { "com.rennefen.mns.formatchecker.intf.IRequisite" })]
    public class MNSRequisite : java.lang.Object, IRequisite
    {
        // Hook for subclasses. It runs after the space checks and before the mask check, and does
        // nothing here.
        [Throws(new string[] { "java.lang.Exception" })]
        protected internal virtual void extendedCheck(string val, IMNSFormChecker formChecker, int lineNum)
        {
        }

        // One of the TYPE_ constants below. Type 3 is resolved to 0 or 2 by evalMandatoryType.
        protected internal int mandatoryType = 0;

        // Only stored and returned.
        protected internal bool neededInScript = false;

        protected internal string name;

        protected internal IMaskChecker checker;

        public const int TYPE_O = 0;

        public const int TYPE_P = 1;

        public const int TYPE_N = 2;

        public const int TYPE_U = 3;

        // Static and shared by every requisite. checkValue sets it to the mandatory type of the
        // requisite being checked before the mask checker runs.
        public static int CurrentRequisiteType = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 187, 232, 50, 103, 231, 78, 103, 103, 103 })]
        public MNSRequisite(string name, int mandatoryType, IMaskChecker checker)
        {
            this.mandatoryType = 0;
            neededInScript = false;
            this.name = name;
            this.checker = checker;
            this.mandatoryType = mandatoryType;
        }

        public virtual string getName()
        {
            return name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 14, 113 })]
        public virtual string getMask()
        {
            // A missing checker gives an empty mask rather than a null dereference.
            if (checker == null)
            {
                return "";
            }
            return checker.getMask();
        }

        public virtual IMaskChecker getMaskChecker()
        {
            return checker;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Throws(new string[] { "java.lang.Exception" })]
        [LineNumberTable(new byte[] { 35, 103, 115, 203, 112, 223, 21, 112, 223, 21, 105, 107, 191, 21, 109, 134, 119, 127, 1, 108, 127, 19, 129, 127, 1, 193, 159, 43, 112, 112, 113, 159, 24, 140 })]
        public virtual void checkValue(string val, IMNSFormChecker formChecker, int lineNum)
        {
            int num = java.lang.String.instancehelper_length(val);
            // An empty value of type 1 is accepted with no checks at all. Empty values of other
            // types go on and are judged by the mask.
            if (num == 0 && mandatoryType == 1)
            {
                return;
            }
            // This must be set before checker.checkValue, which reads it to decide whether an
            // empty value passes.
            CurrentRequisiteType = mandatoryType;
            if (java.lang.String.instancehelper_endsWith(val, " "))
            {
                string msg = new java.lang.StringBuilder().append("Значение реквизита ").append(name).append(" содержит хвостовые пробелы (т.е., 'невидимые' пробелы в конце строки - их легко обнаружить, выбрав нужную строку в редакторе и нажав клавишу End)").toString();
                throw new java.lang.Exception(msg);
            }
            if (java.lang.String.instancehelper_startsWith(val, " "))
            {
                string msg2 = new java.lang.StringBuilder().append("Значение реквизита ").append(name).append(" содержит пробелы перед значением (между наименованием реквизита, двоеточием и значением не должно быть пробелов).").toString();
                throw new java.lang.Exception(msg2);
            }
            // This is called before the null-checker test, so the extended rules still apply when
            // the mask is missing.
            extendedCheck(val, formChecker, lineNum);
            if (checker == null)
            {
                string msg3 = new java.lang.StringBuilder().append("Ошибка в описании формата реквизита ").append(name).append(": неверная маска.").toString();
                throw new java.lang.Exception(msg3);
            }
            string text = checker.checkValue(val);
            if (text != null)
            {
                // For types 0 and 3, two placeholders can pass despite a mask failure: "-" when
                // the mask text contains T or K, and "0" when the checker is an NMaskChecker.
                // Example: "-" against mask "N(5)" still fails, because that mask has neither
                // letter.
                if (mandatoryType == 0 || mandatoryType == 3)
                {
                    if (java.lang.String.instancehelper_equals(val, "-") || java.lang.String.instancehelper_equals(val, "0"))
                    {
                        string text2 = checker.getMask();
                        if (java.lang.String.instancehelper_equals(val, "-"))
                        {
                            if (java.lang.String.instancehelper_indexOf(text2, "T") >= 0 || java.lang.String.instancehelper_indexOf(text2, "K") >= 0)
                            {
                                return;
                            }
                        }
                        if (java.lang.String.instancehelper_equals(val, "0") && checker is NMaskChecker)
                        {
                            return;
                        }
                    }
                }
                string text3 = new java.lang.StringBuilder().append("Неверное значение реквизита ").append(name).append(": ").append(text).append(". Найдено значение: '").append(val).append("', форматная маска поля: ")
                    .append(checker.getMask())
                    .toString();
                // The mask description is added in brackets only when it is nonempty, e.g.
                // "...форматная маска поля: N(5) [Целое число, длиной не более 5 символов]".
                if (checker is com.rennefen.mns.formatchecker.mask.AbstractMaskChecker)
                {
                    string maskDescription = ((com.rennefen.mns.formatchecker.mask.AbstractMaskChecker)checker).getMaskDescription();
                    if (java.lang.String.instancehelper_length(maskDescription) > 0)
                    {
                        text3 = new java.lang.StringBuilder().append(text3).append(" [").append(maskDescription).append("]").toString();
                    }
                }
                string msg4 = text3;
                throw new java.lang.Exception(msg4);
            }
        }

        public virtual int getMandatoryType()
        {
            return mandatoryType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 100, 115 })]
        public virtual int evalMandatoryType(IMNSFormChecker formChecker)
        {
            // Types other than 3 are returned unchanged. For type 3 the form checker is asked by
            // field name, giving 0 when the condition holds and 2 when it does not. formChecker is
            // used only in that case.
            if (mandatoryType != 3)
            {
                return mandatoryType;
            }
            if (!formChecker.evalMandatoryCondition(name))
            {
                return 2;
            }
            return 0;
        }

        public virtual bool isNeededInScript()
        {
            return neededInScript;
        }

        public virtual void setNeededInScript(bool neededInScript)
        {
            int num = (neededInScript ? 1 : 0);
            this.neededInScript = (num != 0);
        }
    }
}
