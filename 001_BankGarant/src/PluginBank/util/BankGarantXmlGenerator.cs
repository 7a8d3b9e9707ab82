/*
 * Builds the outgoing bank-guarantee XML. It creates a "Гарантия" root in the configured
 * namespace, adds the document id from the form and a guarantor block filled from the local
 * organization, then lets the form append its own data. Finally it reorders the beneficiary and
 * principal sections. Subclasses change only the namespace, which is read when the XML is
 * generated rather than when the object is built.
 */
using System;
using Courier.NET.engine;
using System.Xml;
using System.Xml.Linq;
using MelveLin.util;
using Courier.NET.DB;

namespace CourierPluginBank.util
{
    public class BankGarantXmlGenerator : BasicFormatXMLGenerator
    {
        protected forms.FTSBGForm form;
        protected CourierDocument document;
        protected string idFile;

        /// <summary>
        /// Read inside generateXMLForTransport1, so a subclass constructor that assigns it after
        /// the base constructor still takes effect.
        /// </summary>
        protected string mainDocNamespace = "urn:cbr-garant:gar3:v0.3..3";

        public BankGarantXmlGenerator(forms.FTSBGForm form, CourierDocument document)
            : base()
        {
            this.form = form;
            this.document = document;
        }

        public override XmlDocument generateXMLForTransport()
        {
            return generateXMLForTransport1();
        }

        protected virtual XmlDocument generateXMLForTransport1()
        {
            // The string converts implicitly to XNamespace; only its NamespaceName is used, for
            // the plain XmlDocument.
            XNamespace ns = mainDocNamespace;
            XmlDocument ret = new XmlDocument();
            XmlElement root = ret.CreateElement("Гарантия", ns.NamespaceName);
            ret.AppendChild(root);
            XmlUtil.setAttrValue(root, "ИдДокум", form.IdDocumLabel.getValue());

            // The guarantor block is in place before the form writes its part of the tree.
            addBankInfo(root);
            form.generateXMLForTransport(root);
            XmlNode beneficiarNode = XmlUtil.getFirstSubnodeByTag(root, "СведенияБенефициар");
            XmlNode principalNode = XmlUtil.getFirstSubnodeByTag(root, "СведенияПринципал");
            // InsertAfter moves the already attached beneficiary node so that it directly follows
            // the principal node. Nothing changes if either node is missing.
            if (beneficiarNode != null && principalNode != null)
                root.InsertAfter(beneficiarNode, principalNode);

            return ret;
        }

        protected void addBankInfo(XmlElement root)
        {
            CourierAbonent org = CourierEngine.Instance.LocalOrganization;

            XmlElement gnode = XmlUtil.AppendNode(root, "СведенияГарант", null);
            // Falls back to the short name when the full name is null or empty.
            string name = org.getExtProperty("FullName");
            if (string.IsNullOrEmpty(name))
                name = org.Name;
            XmlUtil.setAttrValueIfNull(gnode, "НаимГарант", name);
            XmlUtil.setAttrValueIfNull(gnode, "НаимГарантСокр", org.Name);
            XmlUtil.setAttrValueIfNull(gnode, "ОКПОГарант", org.getExtProperty("OKPO"));
            XmlUtil.setAttrValueIfNull(gnode, "ИННГарант", org.CardId);
            XmlUtil.setAttrValueIfNull(gnode, "ОГРН", org.getExtProperty("OGRN"));
            XmlUtil.setAttrValueIfNull(gnode, "БИК", org.code);
            XmlUtil.setAttrValueIfNull(gnode, "НомКорСчет", org.getExtProperty("CorrSchetNum"));

            XmlElement adrnode = XmlUtil.AppendNode(gnode, "АдресГаранта", null);
            XmlUtil.setAttrValueIfNull(adrnode, "Индекс", org.getExtProperty("Address/Index"));
            // Country code and name are fixed rather than read from the organization.
            XmlUtil.setAttrValueIfNull(adrnode, "КодСтраны", "RU");
            XmlUtil.setAttrValueIfNull(adrnode, "НаимСтраны", "Российская Федерация");
            XmlUtil.setAttrValueIfNull(adrnode, "КодОКАТО", org.getExtProperty("Address/OKATO"));
            XmlUtil.setAttrValueIfNull(adrnode, "НаселПункт", org.getExtProperty("Address/NasPunkt"));
            XmlUtil.setAttrValueIfNull(adrnode, "УлицаДомОфис", org.getExtProperty("Address/StreetAddr"));

            XmlElement licnode = XmlUtil.AppendNode(gnode, "Лицензия", null);
            XmlUtil.setAttrValueIfNull(licnode, "НомЛиц", org.getExtProperty("LicenseNum"));
            string date = org.getExtProperty("LicenseDate");
            // Example: "15.03.2010" becomes "2010-03-15". A value of any other length is written
            // unchanged.
            if (date.Length == 10)        //ожидаемый формат даты - "dd.MM.yyyy", преобразуем в "yyyy-MM-dd"
                date = date.Substring(6) + "-" + date.Substring(3, 2) + "-" + date.Substring(0, 2);
            XmlUtil.setAttrValueIfNull(licnode, "ДатаЛиц", date);
        }

    }
}
