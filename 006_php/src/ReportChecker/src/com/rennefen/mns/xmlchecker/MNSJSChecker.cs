/*
 * Gives scripts run through Mozilla Rhino a set of validation helpers and access to the current
 * XML parse state. Under Rhino's convention, a method named jsFunction_x becomes the script
 * function x, and jsConstructor receives the script-side constructor argument. The object wraps an
 * MNSXMLScriptChecker, which supplies the current element's attributes, text and path, the
 * namespace map, the lists of values and the XML file that messages are logged to. Format checks
 * hand off to prebuilt mask checkers and return a message string, where an empty string means the
 * checker had nothing to report. jsConstructor must run before any method that reads the checker
 * field, or those calls fail on a null reference.
 */
using System;
using java.lang;
using java.util;
using org.mozilla.javascript;
using IKVM.Attributes;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.xmlchecker
{

    [Serializable]
    public class MNSJSChecker : ScriptableObject
    {
        /// <summary>
        /// Set only by jsConstructor and null until then, so every script call that touches the
        /// parse state depends on the constructor having run.
        /// </summary>
        internal com.rennefen.mns.xmlchecker.MNSXMLScriptChecker checker;

        /// <summary>
        /// The two INN checkers share the same second argument and differ only in the first: 10 for
        /// innULChecker and 12 for innFLChecker.
        /// </summary>
        internal com.rennefen.mns.formatchecker.mask.INNChecker innULChecker;

        internal com.rennefen.mns.formatchecker.mask.INNChecker innFLChecker;

        internal com.rennefen.mns.formatchecker.mask.KPPChecker kppChecker;

        internal com.rennefen.mns.formatchecker.mask.OGRNChecker ogrnChecker;

        internal com.rennefen.mns.formatchecker.mask.OGRNIPChecker ogrnipChecker;

        internal com.rennefen.mns.formatchecker.mask.DateMaskChecker dateChecker;

        internal com.rennefen.mns.formatchecker.mask.DateMaskChecker pastDateChecker;

        internal com.rennefen.mns.formatchecker.mask.RusXorLatChecker rusXorLatChecker;

        /// <summary>
        /// Holds key-tab-value strings recorded by jsFunction_isUnique. Nothing here clears it, so
        /// uniqueness is tracked across every call made on this instance.
        /// </summary>
        internal HashSet uniqueValues;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 161, 104, 103, 110, 110, 107, 107, 
		107, 112, 150, 113 })]
        public MNSJSChecker()
        {
            this.checker = null;
            this.innULChecker = new com.rennefen.mns.formatchecker.mask.INNChecker(10, true);
            this.innFLChecker = new com.rennefen.mns.formatchecker.mask.INNChecker(12, true);
            this.kppChecker = new com.rennefen.mns.formatchecker.mask.KPPChecker();
            this.ogrnChecker = new com.rennefen.mns.formatchecker.mask.OGRNChecker();
            this.ogrnipChecker = new com.rennefen.mns.formatchecker.mask.OGRNIPChecker();
            this.dateChecker = new com.rennefen.mns.formatchecker.mask.DateMaskChecker("dd.MM.yyyy");
            // new Date() is taken once, when this object is built, so the value passed as the
            // third argument stays at the construction moment for as long as the instance lives.
            this.pastDateChecker = new com.rennefen.mns.formatchecker.mask.DateMaskChecker("dd.MM.yyyy", null, new Date());
            this.rusXorLatChecker = new com.rennefen.mns.formatchecker.mask.RusXorLatChecker(true, "");
            this.uniqueValues = new HashSet();
        }

        [LineNumberTable(new byte[] { 159, 175, 108 })]
        public virtual void jsConstructor(object checker)
        {
            // The argument is cast, so anything that is not an MNSXMLScriptChecker throws an
            // InvalidCastException here rather than at a later call.
            this.checker = (com.rennefen.mns.xmlchecker.MNSXMLScriptChecker)checker;
        }

        public override string getClassName()
        {
            // Rhino uses this string as the class name scripts see and construct.
            return "MNSJSChecker";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 183, 109 })]
        public virtual string jsFunction_checkINNUL(string inn)
        {
            // Returns the checker's message for inn, or an empty string when the checker returns
            // null. The other single-value checks below follow the same pattern, each with its own
            // checker, so scripts always get a string back.
            string b = this.innULChecker.checkValue(inn);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 188, 109 })]
        public virtual string jsFunction_checkINNFL(string inn)
        {
            string b = this.innFLChecker.checkValue(inn);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 1, 109 })]
        public virtual string jsFunction_checkKPP(string kpp)
        {
            string b = this.kppChecker.checkValue(kpp);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 6, 109 })]
        public virtual string jsFunction_checkOGRN(string ogrn)
        {
            string b = this.ogrnChecker.checkValue(ogrn);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 11, 109 })]
        public virtual string jsFunction_checkOGRNIP(string ogrn)
        {
            string b = this.ogrnipChecker.checkValue(ogrn);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 16, 109 })]
        public virtual string jsFunction_checkDate(string date)
        {
            string b = this.dateChecker.checkValue(date);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 21, 109 })]
        public virtual string jsFunction_checkPastDate(string date, bool logErrors)
        {
            // Uses pastDateChecker, whose third constructor argument was fixed when this object
            // was created.
            string b = this.pastDateChecker.checkValue(date);
            if (b == null)
            {
                return "";
            }
            return b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 123, 67, 109, 108, 108, 159, 14, 46, 125 })]
        public virtual string jsFunction_checkRusXorLatText(string text, bool numbersAllowed, string symbols)
        {
            // The shared rusXorLatChecker is reconfigured on every call. The lock keeps the two
            // setters, the check and the message read together, so another thread cannot change
            // the settings or the stored message between check and getErrorMessage.
            lock (this.rusXorLatChecker)
            {
                this.rusXorLatChecker.setAllowedSymbols(symbols);
                this.rusXorLatChecker.setNumbersAllowed(numbersAllowed);
                if (this.rusXorLatChecker.check(text))
                {
                    return "";
                }
                return this.rusXorLatChecker.getErrorMessage();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 35, 108, 108, 104, 108 })]
        public virtual string jsFunction_getAttr(string name)
        {
            // Returns an empty string both when the checker has no current attribute set and when
            // the named attribute is absent, so a script cannot tell these two cases apart.
            org.xml.sax.Attributes attributes = this.checker.getAttrs();
            if (attributes == null)
            {
                return "";
            }
            string value = attributes.getValue(name);
            if (value == null)
            {
                return "";
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(93)]
        public virtual string jsFunction_getTagValue()
        {
            return this.checker.getTagValue();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 47, 127, 2, 115, 109 })]
        public virtual bool jsFunction_isUnique(string key, string value)
        {
            // Joins key and value with a tab and records the pair. For example, isUnique("a", "1")
            // returns true the first time and false on every later call with the same pair, while
            // isUnique("b", "1") is still true because the key differs.
            string item = new StringBuilder().append(key).append("\t").append(value).toString();
            if (this.uniqueValues.contains(item))
            {
                return false;
            }
            this.uniqueValues.add(item);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(104)]
        public virtual string jsFunction_getFullPath()
        {
            return this.checker.getCurrentFullPath();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 58, 113 })]
        [Throws(new string[] { "java.lang.Exception" })]
        public virtual void jsFunction_logError(string msg)
        {
            // This method and the two after it pass the message to the XML file's error,
            // fatalError or warning method respectively.
            this.checker.getXmlFile().error(msg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Throws(new string[] { "java.lang.Exception" })]
        [LineNumberTable(new byte[] { 62, 113 })]
        public virtual void jsFunction_logFatalError(string msg)
        {
            this.checker.getXmlFile().fatalError(msg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 66, 113 })]
        public virtual void jsFunction_logWarning(string msg)
        {
            this.checker.getXmlFile().warning(msg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 70, 124, 108 })]
        public virtual string jsFunction_getNamespaceURI(string prefix)
        {
            // Looks the prefix up in the file's namespace map and returns an empty string instead
            // of null for an unknown prefix.
            string text = (string)this.checker.getXmlFile().getNamespaces().get((object)prefix);
            if (text == null)
            {
                text = "";
            }
            return text;
        }

        [LineNumberTable(126)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool jsFunction_equalsIgnoreCase(string s1, string s2)
        {
            return java.lang.String.instancehelper_equalsIgnoreCase(s1, s2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 80, 119, 102, 113, 102, 127, 21, 162 })]
        [Throws(new string[] { "java.lang.Exception" })]
        public virtual bool jsFunction_isInLOV(string s1, string s2)
        {
            // s1 is the value and s2 is the list name. The checker's own lists are searched first,
            // so a local list shadows a global one with the same name. Only when neither holds s2
            // is an error logged on the XML file and false returned, so to the script a missing
            // list looks the same as a value that is not in the list.
            Set set = (Set)this.checker.getLOVs().get((object)s2);
            if (set == null)
            {
                set = (Set)MNSXMLScriptChecker.getGlobalLOVs().get((object)s2);
                if (set == null)
                {
                    this.checker.getXmlFile().error(new StringBuilder().append("Не обнаружен справочник [").append(s2).append("]").toString());
                    return false;
                }
            }
            return set.contains(s1);
        }

        [HideFromJava]
        protected MNSJSChecker(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
