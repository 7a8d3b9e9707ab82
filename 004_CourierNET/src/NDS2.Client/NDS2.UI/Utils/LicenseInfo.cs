/*
 * Holds license data parsed from an XML byte array and formats it for display. The constructor
 * reads the Period dates, the product and its Edition attribute, and the subscriber fields.
 * showLicenseInfo combines these with optional extra parameters parsed from ExtraInfo, or with an
 * expiry notice. transform is a byte-wise XOR pass done in place over a buffer.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.GUI;

namespace Courier.NET.Utils {
    public class LicenseInfo {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string Product { get; set; }
        public string Edition { get; set; }
        public string ExtraInfo { get; set; }
        public string AbnCode { get; set; }
        public string AbnName { get; set; }
        public string AbnSubjIdentifier { get; set; }
        public string AbnType { get; set; }
        public string SerialNumber { get; set; }
        public string FileName { get; set; }

        public LicenseInfo() {
        }

        /// <summary>
        /// Period dates must match dd.MM.yyyy exactly, or ParseExact throws; only the first Period
        /// and Product elements are used.
        /// </summary>
        public LicenseInfo(byte[] content) {
            var en = System.Globalization.CultureInfo.GetCultureInfo("En-US");
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(content));

            XmlNode node = doc.GetElementsByTagName("Period")[0];
            From = DateTime.ParseExact(XmlUtil.getAttrValue(node, "From"), "dd.MM.yyyy", en);
            To = DateTime.ParseExact(XmlUtil.getAttrValue(node, "To"), "dd.MM.yyyy", en);
            Product = XmlUtil.getNodeInnerText(doc, "Product", "*");
            // Any exception while reading the Edition attribute, such as a missing Product
            // element, is swallowed, leaving Edition null.
            try {
                Edition = XmlUtil.getAttrValue(doc.GetElementsByTagName("Product")[0], "Edition");
            }
            catch {
                ;
            }
            AbnSubjIdentifier = XmlUtil.getNodeInnerText(doc, "AbnSubjIdentifier", "*");
            ExtraInfo = XmlUtil.getNodeInnerText(doc, "ExtraInfo", "*");
            AbnCode = XmlUtil.getNodeInnerText(doc, "AbnCode", "*");
            AbnType = XmlUtil.getNodeInnerText(doc, "AbnType", "*");
            AbnName = XmlUtil.getNodeInnerText(doc, "AbnName", "*");
            SerialNumber = XmlUtil.getNodeInnerText(doc, "SerialNumber", "*");
        }

        /// <summary>
        /// Each byte is XORed with the low byte of a running value updated before each byte; since
        /// the key sequence depends only on position, applying it twice restores the input, and the
        /// passed array itself is changed and returned.
        /// </summary>
        public static byte[] transform(byte[] buffer) {
            long ch = 300172;
            for (int i = 0; i < buffer.Length; ++i) {
                ch = ch * 257 % 99991;
                buffer[i] = (byte)(buffer[i] ^ (ch & 0xFF));
            }

            return buffer;
        }

        protected string verboseExtraParams() {
            StringBuilder sb = new StringBuilder();
            var extraParamString = (ExtraInfo ?? "").Trim();
            // ExtraInfo is read as key:value properties; a null value is treated as empty, and
            // only MaxUsers is shown, e.g. "MaxUsers:10" gives "Максимальное количество
            // пользователей: 10".
            var extraParams = SimplePropertiesReader.readProperties(new MemoryStream(Encoding.GetEncoding(1251).GetBytes(extraParamString)), ':', null);
            verboseExtraParam(sb, extraParams, "MaxUsers", "Максимальное количество пользователей");
            return sb.ToString();
        }

        private static void verboseExtraParam(StringBuilder sb, System.Collections.Generic.Dictionary<string, string> extraParams, string key, string readableName) {
            string value;
            // Keys that are absent or have a blank value add no line.
            if (extraParams.TryGetValue(key, out value) && !string.IsNullOrWhiteSpace(value)) {
                sb.AppendLine(readableName + ": " + value);
            }
        }


        public void showLicenseInfo() {
            var verboseExtraParams = this.verboseExtraParams();
            String edition = this.Edition;
            if (!String.IsNullOrEmpty(edition))
                edition = "\r\nРедакция продукта: " + edition;

            if (!string.IsNullOrEmpty(verboseExtraParams)) verboseExtraParams = "\r\n" + verboseExtraParams;

            var diff = this.To;
            // Expired means To is strictly before today, so a license ending today is still valid;
            // the expiry notice replaces the extra-parameter lines.
            if (diff.CompareTo(DateTime.Now.Date) < 0) {
                verboseExtraParams = "\r\nЛицензия просрочена!";
            }

            CourierGUI.Instance.showMessage("ЛИЦЕНЗИЯ\r\nПродукт: " + this.Product + " \r\nСрок действия: с " + this.From.ToString("dd.MM.yyyy") + " по " + To.ToString("dd.MM.yyyy") +
                                            "\r\nАбонент: " + this.AbnCode + " " + this.AbnSubjIdentifier + " " + this.AbnType + " " + this.AbnName + edition + verboseExtraParams);
        }
    }
}
