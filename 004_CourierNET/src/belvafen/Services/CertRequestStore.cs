/*
 * Keeps a list of certificate reissue requests in an XML file, one element per request, with
 * attributes for owner details, state, portal GUID and account id. The parsed document lives in
 * the static xml field that every method shares. Most readers load it lazily, some first creating
 * the file with an empty certList root, and every change saves the whole document back to
 * settingsFileName. Requests move through the state constants, and states listed in BAD_STATES
 * count as declined, so thumbprint lookups skip them unless asked not to.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using MelveLin.util;
using Courier.NET.engine;

namespace Courier.NET.Services
{
    public class CertRequestStore
    {
        /// <summary>
        /// The path lies inside CertRequestForm.CertRequestDir, which createStoreXml creates before
        /// the first save.
        /// </summary>
        public static string settingsFileName = CertRequestForm.CertRequestDir + "/cerStorage.xml";

        /// <summary>
        /// isDeclined tests membership in this list, and getCertNode and IsContains skip requests
        /// in these states by default.
        /// </summary>
        public static readonly List<string> BAD_STATES = new List<string>() 
        { 
            ERROR, 
            DECLINED, 
            EXPIRED, 
        };

        /// <summary>
        /// Null until the first load, then shared by all methods; later changes to the file on disk
        /// are not reread.
        /// </summary>
        protected static XmlDocument xml = null;

        public static XmlDocument getCertRequestsXML()
        {
            if(xml == null)
            {
                xml = new XmlDocument();
                if (!File.Exists(settingsFileName))
                    createStoreXml();
                xml.Load(settingsFileName);
            }
            return xml;
        }

        public static void createStoreXml()
        {
            XmlDocument tmpXml = new XmlDocument();
 
            tmpXml = new XmlDocument();
            // getFileInfoToSend selects children of /certList, so the root name must match.
            XmlNode nodee = tmpXml.CreateElement("certList");
            
            tmpXml.AppendChild(nodee);
            // Creating the directory first keeps Save from failing when the folder does not exist
            // yet.
            Directory.CreateDirectory(CertRequestForm.CertRequestDir);
            tmpXml.Save(settingsFileName);
        }


        /// <summary>
        /// States are stored as these exact strings in the state attribute and compared with ==, so
        /// the values must not change once files exist.
        /// </summary>
        public const string CREATED = "Создан";
        public const string PREPARED = "Подготовлен";
        public const string SENT = "Отправлен";
        public const string RECEIVED = "Получен";
        public const string INSTALLED = "Установлен";
        public const string ERROR = "Ошибка";
        public const string DECLINED = "Отказ";
        public const string DEFERRED = "Отложен";
        public const string EXPIRED = "Просрочен";

       
        /// <summary>
        /// Always appends a new element named from the thumbprint, even if a request for the same
        /// certificate exists, so the store can hold several requests per certificate.
        /// </summary>
        public static void appendCer(X509Certificate2 cert, string contactFio = null, string contactEmail = null, string contactPhone = null, string accountType = "Certificate")
        {
            if (xml == null)
            {
                xml = new XmlDocument();
                if (!File.Exists(settingsFileName))
                    createStoreXml();
                xml.Load(settingsFileName);
            }

            XmlElement root = (XmlElement)xml.DocumentElement;
            XmlNode node = xml.CreateElement("CertInfo_" + cert.Thumbprint);
            Dictionary<string, string> asn = ASN1Parser.parse(cert.Subject);
			XmlUtil.setAttrValue(node, "fio", ASN1Parser.getName(asn));
			XmlUtil.setAttrValue(node, "snils", ASN1Parser.getSnils(asn));
			XmlUtil.setAttrValue(node, "ogrn", ASN1Parser.getOgrn(asn));
			String orgname = ASN1Parser.getCompany(asn);
			// Falls back to the personal name when the subject has no company name.
			if (String.IsNullOrWhiteSpace(orgname))
				orgname = ASN1Parser.getName(asn);
			XmlUtil.setAttrValue(node, "orgname", orgname);
			XmlUtil.setAttrValue(node, "ogrnip", "");

            XmlUtil.setAttrValue(node, "thumbprint", cert.Thumbprint);
			XmlUtil.setAttrValue(node, "serial", cert.GetSerialNumberString());
			// date uses the current culture's short format, while certEndDate uses the invariant
			// yyyy-MM-dd.
			XmlUtil.setAttrValue(node,"date", DateTime.Now.ToShortDateString());
			XmlUtil.setAttrValue(node, "certEndDate", cert.NotAfter.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            XmlUtil.setAttrValue(node, "state", CertRequestStore.CREATED);
            XmlUtil.setAttrValue(node, "accountType", accountType);
            // The local organization id is stored so showThisCert can hide requests made under
            // another account.
            XmlUtil.setAttrValue(node, "accountId", CourierEngine.Instance.LocalOrganization.Id.ToString());
            // The contact node is written only when a name is given; phone and email are dropped
            // otherwise.
            if(!String.IsNullOrWhiteSpace(contactFio))
                generateContactInfoNode(node, contactFio, contactPhone, contactEmail);
			root.AppendChild(node);
			xml.Save(settingsFileName);
        }


		/// <summary>
		/// Adds one ContactInfo child holding fio and phone, with the email attribute left out when
		/// blank.
		/// </summary>
		public static void generateContactInfoNode(XmlNode root, String fio, String phone, String email = null)
		{
			XmlNode node = root.OwnerDocument.CreateElement("ContactInfo");
			XmlUtil.setAttrValue(node, "fio", fio);
			XmlUtil.setAttrValue(node, "phone", phone);
			if (!String.IsNullOrWhiteSpace(email))
				XmlUtil.setAttrValue(node, "email", email);
			root.AppendChild(node);
		}


		public static String getCerContactInfo(String param, string thumbprint)
		{
			// Returns empty when the store was never loaded, instead of loading it.
			if (xml == null)
				return "";
			XmlNode cerNode = getCertNode(thumbprint);
			if (cerNode == null)
				return "";
			// Expects the contact info to be the first child, as appendCer writes it; any
			// exception while reading the attribute gives an empty string.
			XmlNode contactNode = cerNode.ChildNodes[0];
            try
            {
                return XmlUtil.getAttrValue(contactNode, param);
            }
            catch (Exception)
            {
                return "";
            }
		}


        public static void changeCerStatus(string state, string thumbprint)
        {
            // Passing false prefers an active request but falls back to a declined one, so a
            // declined request can still change state.
            XmlNode node = getCertNode(thumbprint, false);
            if (node == null)
                throw new Exception("Не найден тэг с информацией о перевыпуске сертификата по отпечатку " + thumbprint);
            node.Attributes.GetNamedItem("state").Value = state;
			// The date is written day first, unlike certEndDate.
			XmlUtil.setAttrValue(node, "stateChangeDate", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            node.OwnerDocument.Save(settingsFileName);
            RennefenLogger.info("Статус запроса на перевыпуск сертификата " + thumbprint + " изменен на " + state);
        }

        /// <summary>
        /// Only a non-declined request can get a GUID; otherwise the exception is thrown.
        /// </summary>
        public static void appendGiud(string guid, string thumbprint)
        {
            XmlNode node = getCertNode(thumbprint);
            if (node == null)
                throw new Exception("Не найден тэг с информацией о перевыпуске сертификата по отпечатку " + thumbprint);
            XmlUtil.setAttrValue(node, "guid", guid);
            node.OwnerDocument.Save(settingsFileName);
        }

        /// <summary>
        /// With excludeDeclined false, the recursive call first looks for the latest non-declined
        /// match, and only if none exists does the loop accept a declined one. Example: requests A
        /// in state Отказ, then B in state Создан, both for one thumbprint, give B either way; with
        /// only A, false gives A and true gives null.
        /// </summary>
        public static XmlNode getCertNode(string thumbprint, bool excludeDeclined = true)
        {
            getCertRequestsXML();
            if (!excludeDeclined)
            {
                XmlNode declinedNode = getCertNode(thumbprint, true);
                if (declinedNode != null)
                    return declinedNode;
            }
            // Scans backwards so the most recently appended match wins; thumbprints compare
            // ignoring case, and a child without a thumbprint attribute throws.
            for (int i = xml.DocumentElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                var node = xml.DocumentElement.ChildNodes[i];
                if (node.Attributes.GetNamedItem("thumbprint").Value.Equals(thumbprint, StringComparison.OrdinalIgnoreCase) && (!excludeDeclined || !isDeclined(node)))
                    return node;
            }

            return null;
        }

        public static string getThumbprint(XmlNode node)
        {
            return node.Attributes.GetNamedItem("thumbprint").Value;
        }

        public static string cerStatus(XmlNode node)
        {
            return node.Attributes.GetNamedItem("state").Value;
        }

        public static string getCerEndDate(XmlNode node)
        {
            return node.Attributes.GetNamedItem("certEndDate").Value;
        }

        /// <summary>
        /// Unlike getCertNode, compares thumbprints with case-sensitive ==, and only whether a
        /// match exists matters.
        /// </summary>
        public static bool IsContains(string thumbprint, bool excludeDeclined = true)
        {
            getCertRequestsXML();
            XmlNode nodef = null;
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Attributes.GetNamedItem("thumbprint").Value == thumbprint)
                {
                    if (excludeDeclined && isDeclined(node))
                    {
                        continue;
                    }
                    nodef = node;
                    break;
                }
            }

            return nodef != null;
        }

        public static bool isDeclined(XmlNode node)
        {
			String state = XmlUtil.getAttrValue(node, "state");
            return isDeclined(state);
        }

        public static bool isDeclined(String state)
        {
            return BAD_STATES.Contains(state);
        }

        /// <summary>
        /// Loads without creating the file; the node must be a direct child of the cached
        /// document's root.
        /// </summary>
        public static void removeCer(XmlNode node)
        {
            if (xml == null)
            {
                xml = new XmlDocument();
                xml.Load(settingsFileName);
            }

            xml.DocumentElement.RemoveChild(node);
            xml.Save(settingsFileName);
        }

        /// <summary>
        /// Collects thumbprints of requests in the PREPARED or SENT state that the current account
        /// may see; a missing file makes the load throw.
        /// </summary>
        public static List<String> getFileInfoToSend()
        {
            if (xml == null)
            {
                xml = new XmlDocument();
                xml.Load(settingsFileName);
            }

            List<String> resultList = new List<String>();
            foreach (XmlNode node in xml.SelectSingleNode("/certList").ChildNodes)
            {
                String state = XmlUtil.getAttrValue(node, "state");
                if(state == CertRequestStore.PREPARED || state == CertRequestStore.SENT)
                {
                    if(showThisCert(node))
                    {
                        resultList.Add(XmlUtil.getAttrValue(node, "thumbprint"));
                    }
                }
            }
            return resultList;
        }

        public static bool showThisCert(XmlNode node)
        {
            // True when the stored account id equals the local organization id or is 0, or when
            // the local organization holds the certificate. Example: stored 5, local 7 and no such
            // certificate gives false.
            if (!(CourierEngine.Instance.LocalOrganization.Id != getCertAccountId(node) && getCertAccountId(node) != 0)
                || CourierEngine.Instance.LocalOrganization.getCertificateByThumbprint(XmlUtil.getAttrValue(node, "thumbprint")) != null)
            {
                return true;
            }
            return false;
        }

        private static int getCertAccountId(XmlNode node)
        {
            checkStorageAccess();
            // A missing accountId reads as 0, which showThisCert treats as visible to any account.
            return XmlUtil.getIntAttrValue(node, "accountId", 0);
        }

        private static void checkStorageAccess()
        {
            // Loads lazily like getCertRequestsXML but does not create a missing file.
            if (xml == null)
            {
                xml = new XmlDocument();
                xml.Load(settingsFileName);
            }
        }

        public static string getFioFromStorage(XmlNode node)
        {
            checkStorageAccess();
            return XmlUtil.getAttrValue(node, "fio");
        }

        public static string getGuid(XmlNode node)
        {
            checkStorageAccess();
            return XmlUtil.getAttrValue(node, "guid");
        }

        public static string getAccountTypeInfo(XmlNode node)
        {
            checkStorageAccess();
            return XmlUtil.getAttrValue(node, "accountType");
        }

        public static string getCerOwnerInfo(XmlNode node)
        {
            checkStorageAccess();
            return XmlUtil.getAttrValue(node, "orgname");
        }
    }
}
