/*
 * Carries the data gathered for one payer: the case-insensitive map of values passed to the
 * constructor, a list of form header maps, and lists of line values collected for KBK and OKATO.
 * The form and line-value lists start empty and are returned by reference, so callers fill them
 * through the getters. The setters replace the KBK or OKATO list outright. Nothing is checked or
 * computed here; the class only holds data for the code that reads and checks forms.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker.doc
{
    public class SimpleMNSPayer : java.lang.Object
    {
        /// <summary>
        /// An outer list whose items are inner lists of MNSLineReqValue. Nothing in this class adds
        /// to it.
        /// </summary>
        [Signature("Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;")]
        protected internal java.util.List kbkLists;

        [Signature("Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;")]
        protected internal java.util.List okatoLists;

        /// <summary>
        /// Stored exactly as given to the constructor, which makes no null check.
        /// </summary>
        [Signature("Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;")]
        protected internal com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info;

        /// <summary>
        /// Filled by callers through getFormHeaders. Unlike the KBK and OKATO lists, it has no
        /// setter.
        /// </summary>
        [Signature("Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;>;")]
        protected internal java.util.List forms;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;)V")]
        [LineNumberTable(new byte[] { 159, 171, 232, 57, 108, 236, 71, 103, 108 })]
        public SimpleMNSPayer(com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info)
        {
            // A capacity of 1 is only the starting size. ArrayList grows as items are added.
            kbkLists = new java.util.ArrayList(1);
            okatoLists = new java.util.ArrayList(1);
            this.info = info;
            forms = new java.util.ArrayList(1);
        }

        [Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;>;")]
        public virtual java.util.List getFormHeaders()
        {
            return forms;
        }

        [Signature("()Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;")]
        public virtual com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap getInfo()
        {
            return info;
        }

        [Signature("()Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;")]
        public virtual java.util.List getKbkLists()
        {
            return kbkLists;
        }

        [Signature("(Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;)V")]
        public virtual void setKbkLists(java.util.List kbkLists)
        {
            this.kbkLists = kbkLists;
        }

        [Signature("()Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;")]
        public virtual java.util.List getOkatoLists()
        {
            return okatoLists;
        }

        [Signature("(Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;)V")]
        public virtual void setOkatoLists(java.util.List okatoLists)
        {
            this.okatoLists = okatoLists;
        }
    }
}
