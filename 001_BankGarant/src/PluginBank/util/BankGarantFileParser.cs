/*
 * Loads a bank-guarantee XML document, from bytes or from a file, and copies the root's
 * identifier, number, issue and expiry dates and sum into public fields. checkFile1 drives the
 * whole check. It calls parse, then compares the term of each "СведенияМарки" obligation with the
 * guarantee expiry, then appends schema validation errors. checkFile turns that error list into
 * strings. The fields and the loaded document are shared state that each parse overwrites.
 */
using System;
using System.Collections.Generic;
using MelveLin.util;
using com.rennefen.mns.formatchecker.intf;
using Courier.NET.engine;
using Courier.NET.DB;
using System.Xml;
using Courier.NET;
using MelveLin.mns;
using System.Globalization;
using System.Xml.Schema;
using MelveLin;

namespace CourierPluginBank.util
{
    public class BankGarantFileParser
    {
        /// <summary>
        /// Set by parse. ParseExact leaves no time part, so comparisons between these dates work on
        /// whole days.
        /// </summary>
        public DateTime GarantIssueDate;
        public DateTime GarantExpireDate;

        public string IdDoc = "";
        public string GarantNumber = "";
        public string Sum = "";

        /// <summary>
        /// Russian culture used with the fixed "yyyy-MM-dd" pattern for every date read in this
        /// class.
        /// </summary>
        private CultureInfo ci = new CultureInfo("Ru-ru");

        public XmlDocument xml = new XmlDocument();

        /// <summary>
        /// Resolved under "XDesc/" in checkFile1; subclasses replace it in their constructor to
        /// pick another schema.
        /// </summary>
        protected string xsdName = "БанкГарантия_v2_Schema.xsd";

        /// <summary>
        /// When content is given it is loaded and filename is ignored.
        /// </summary>
        public void parse(string filename, byte[] content = null)
        {
            if (content != null)
            {
                xml.Load(new System.IO.MemoryStream(content));
            }
            else
                xml.Load(filename);

            XmlElement root = xml.DocumentElement;

            IdDoc = XmlUtil.getAttrValue(root, "ИдДокум");
            GarantNumber = XmlUtil.getAttrValue(root, "НомерГарант");
            // A value not in yyyy-MM-dd form throws here and stops parsing. IdDoc and GarantNumber
            // are then already updated, while the dates and Sum keep their previous values.
            GarantIssueDate = DateTime.ParseExact(XmlUtil.getAttrValue(root, "ДатаВыдачи"), "yyyy-MM-dd", ci);
            GarantExpireDate = DateTime.ParseExact(XmlUtil.getAttrValue(root, "СрокДейст"), "yyyy-MM-dd", ci);
            Sum = XmlUtil.getAttrValue(root, "Сумма");
        }

        /// <summary>
        /// Returns "" when the sub-element is absent, so the caller can still put it into messages.
        /// </summary>
        private string getSubTagAttr(XmlNode node, string subTag, string attr)
        {
            XmlNode sub = XmlUtil.getFirstSubnodeByTag(node, subTag);
            if (sub == null)
                return "";
            return XmlUtil.getAttrValue(sub, attr);
        }

        public List<IMNSFormatError> checkFile1(string filename, byte[] content = null)
        {
            List<IMNSFormatError> errors = new List<IMNSFormatError>();
            
            // The bytes are read once so that the parse and the XSD check work on the same data.
            if (content == null)
                content = System.IO.File.ReadAllBytes(filename);

            // Any load or parse failure becomes one general error, and the schema check below
            // still runs.
            try
            {
                parse(filename, content);
                XmlNodeList marks = xml.GetElementsByTagName("СведенияМарки");
                foreach( XmlNode mark in marks )
                {
                    // Read outside the inner try so that the catch message can still name the
                    // obligation.
                    string linkID = getSubTagAttr(mark, "РеквОбязат", "НомОбязат");
                    try
                    {
                        DateTime expireDate = DateTime.ParseExact(XmlUtil.getAttrValue(mark, "СрокОбязат"), "yyyy-MM-dd", ci);
                        // The obligation date plus three months (clamped to month end) plus one
                        // day. Example: 2023-01-31 gives 2023-04-30, then 2023-05-01.
                        DateTime expectedExpireDate = expireDate.AddMonths(3).AddDays(1);
                        // A weekend date moves to the following Monday. Example: 2024-03-01 gives
                        // 2024-06-02, a Sunday, which becomes 2024-06-03.
                        if (expectedExpireDate.DayOfWeek == DayOfWeek.Saturday)
                            expectedExpireDate = expectedExpireDate.AddDays(2);
                        else if (expectedExpireDate.DayOfWeek == DayOfWeek.Sunday)
                            expectedExpireDate = expectedExpireDate.AddDays(1);

                        // Only a strictly earlier guarantee expiry is an error; an equal date
                        // passes.
                        if (GarantExpireDate.CompareTo(expectedExpireDate) < 0)
                        {
                            errors.Add(new SimpleMNSFormatError
                            {
                                requisite = "СрокОбязат",
                                desc = "Срок гарантии " + GarantExpireDate.ToString("dd.MM.yyyy") + " меньше ожидаемого " + expectedExpireDate.ToString("dd.MM.yyyy") + ", исходя из срока обязательства №" + linkID + " " + expireDate.ToString("dd.MM.yyyy")
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad mark is recorded and the loop goes on to the next mark.
                        errors.Add(new SimpleMNSFormatError { desc = "Ошибка проверки срока действия марки №" + linkID + ": " + ex.Message });
                    }
                }
            }
            catch (Exception e)
            {
                errors.Add(new SimpleMNSFormatError { desc = "Общая ошибка разбора файла для дополнительных проверок: " + e.Message});
            }

            // Schema errors always come after the term-check errors, whether or not parsing
            // succeeded.
            errors.AddRange(XmlUtil.xsdCheck1(content, "XDesc/" + xsdName));

            return errors;
        }

        public List<string> checkFile(string filename, byte[] content = null)
        {
            return XmlUtil.getErrorsAsStringList(checkFile1(filename, content));
        }

    }
}
