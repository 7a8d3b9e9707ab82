/*
 * Header reader, picked by the factory for ON_ZVLRPOK names, that collects extra header values
 * from start elements. It reads payer identity from СвКонтракт1, the document number and date from
 * СвЗвл, and a sender's full name from ФИО under ОтпрФЛ. getSignerFIO then prefers the name from
 * the signature tag. It falls back to that sender name only for a 12-character INN with sender
 * type "1".
 */
using System;
using java.lang;
using java.util;
using org.xml.sax;
using com.rennefen.mns.formatchecker;
using System.Runtime.CompilerServices;
using IKVM.Attributes;

namespace com.rennefen.mns.xmlchecker
{
    public class TCZayavHeaderReader : MNSXMLHeaderReaderNoPeriod
    {
        protected internal string senderName;

        /// <summary>
        /// tcDocNum and tcDocDate stay null until an СвЗвл element is read, and their getters
        /// return that null.
        /// </summary>
        private string tcDocNum;

        private Date tcDocDate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 167, 233, 57, 235, 72 })]
        public TCZayavHeaderReader(MNSFormatCache formatCache) : base(formatCache)
        {
            this.senderName = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 172, 112, 118, 113, 113, 150, 113, 
		113, 145, 155, 112, 113, 182, 127, 22, 191, 58 })]
        protected internal override void processExtraStartElement(string sName, Attributes attrs)
        {
            if (java.lang.String.instancehelper_equals(sName, "СвКонтракт1"))
            {
                // The version is compared as text, not as a number: "5.06" and "5.1" both select
                // the R1 attribute names, while "5.04" selects the older ones.
                if (java.lang.String.instancehelper_compareTo(this.formatVersionAttr, "5.05") >= 0)
                {
                    this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИдНомПокР1");
                    this.kpp = MNSXMLHeaderReader.getAttrValue(attrs, "КПППокР1");
                    this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "НаимПокР1");
                }
                else
                {
                    this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИдНомПок1");
                    this.kpp = MNSXMLHeaderReader.getAttrValue(attrs, "КПППок1");
                    this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "НаимПок1");
                }
                // A missing KPP becomes an empty string; inn and payerName are kept exactly as
                // getAttrValue returned them.
                if (this.kpp == null)
                {
                    this.kpp = "";
                }
            }
            else if (java.lang.String.instancehelper_equals(sName, "СвЗвл"))
            {
                this.tcDocNum = attrs.getValue("НомерДокНП");
                this.tcDocDate = MNSXMLHeaderReader.getSafeDateAttrValue(attrs, "ДатаДокНП");
            }
            else if (java.lang.String.instancehelper_equals(sName, "ФИО") || java.lang.String.instancehelper_equals(sName, "ФИО"))
            {
                // Only a ФИО whose parent is ОтпрФЛ counts. The parts are joined with single
                // spaces and trimmed, so an empty last part leaves no trailing space.
                if (java.lang.String.instancehelper_equals(this.getParent(), "ОтпрФЛ"))
                {
                    this.senderName = java.lang.String.instancehelper_trim(new StringBuilder().append(MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Имя")).append(" ")
                        .append(MNSXMLHeaderReader.getAttrValue(attrs, "Отчество")).toString());
                }
            }
        }

        public virtual string getTcDocNum()
        {
            return this.tcDocNum;
        }

        public virtual Date getTcDocDate()
        {
            return this.tcDocDate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 23, 123, 167, 127, 8, 103 })]
        public override string getSignerFIO()
        {
            // A non-empty name from the signature tag wins. Without one, inn "123456789012" with
            // senderType "1" gives senderName, while a 10-character inn gives an empty string.
            if (this.signerFIOInPodpTag != null && !java.lang.String.instancehelper_isEmpty(this.signerFIOInPodpTag))
            {
                return this.signerFIOInPodpTag;
            }
            if (java.lang.String.instancehelper_length(this.inn) == 12 && java.lang.String.instancehelper_equals(this.senderType, "1"))
            {
                return this.senderName;
            }
            return "";
        }
    }
}
