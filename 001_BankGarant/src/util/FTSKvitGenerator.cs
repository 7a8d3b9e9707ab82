/*
 * Builds a KVIT receipt for one file. The receipt holds the local organization identifier, the
 * file name and size under tags built from tagSuffix, and a result flag. One error record is added
 * on failure, then the date, time, operator name and operator phone.
 */
using System;
using System.Xml;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.engine;

namespace CourierPluginBank.util
{
    public static class FTSKvitGenerator
    {
        public static XmlDocument generateKvit(string tagSuffix, string filename, int fileSize, string errCode, string errMsg)
        {
            CourierEngine engine = CourierEngine.Instance;

            XmlDocument kvitDoc = new XmlDocument();
            XmlElement root = XmlUtil.AppendNode(kvitDoc, "KVIT", null);
            XmlUtil.setAttrValue(root, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            XmlUtil.setAttrValue(root, "xmlns:xsd", "http://www.w3.org/2001/XMLSchema");

            XmlUtil.AppendNode(root, "REGN", engine.LocalOrganization.subjectIdentifier);

            XmlUtil.AppendNode(root, tagSuffix, filename);
            // Concatenating with "" turns the int size into text.
            XmlUtil.AppendNode(root, "SIZE_" + tagSuffix, fileSize + "");

            // Success only when errMsg is exactly empty; a null message counts as failure and
            // yields REZ 1.
            bool ok = errMsg == "";
            XmlUtil.AppendNode(root, "REZ_" + tagSuffix, ok ? "0" : "1");
            if (!ok)
            {
                // Suffix "ARH" gives ERRORS_ES and any other suffix gives ERRORS_ED. Exactly one
                // record is written, hence nRec and RecId are both 1.
                XmlElement errs = XmlUtil.AppendNode(root, "ERRORS_" + (tagSuffix == "ARH" ? "ES" : "ED"), null);
                XmlUtil.setAttrValue(errs, "nRec", "1");
                errs = XmlUtil.AppendNode(errs, "ERR_REC", null);
                XmlUtil.setAttrValue(errs, "RecId", "1");
                XmlUtil.AppendNode(errs, "KOD_ERR", errCode);
                XmlUtil.AppendNode(errs, "NAM_ERR", errMsg);
            }

            // "/" in the format is the culture's date separator, so a dotted result such as
            // "05.03.2024" is forced into "05/03/2024".
            XmlUtil.AppendNode(root, "DATE_KVIT", DateTime.Now.ToString("dd/MM/yyyy").Replace(".", "/"));
            XmlUtil.AppendNode(root, "TIME_KVIT", DateTime.Now.ToString("HH:mm:ss"));
            XmlUtil.AppendNode(root, "OPER", engine.User.name);

            // Uses the user's own phone when set, otherwise the "FTS"/"OperPhoneNumber" setting
            // with its default.
            var operPhoneNumber = String.IsNullOrEmpty(engine.User.phone) ? engine.getSetting("FTS","OperPhoneNumber", "+70000000000") : engine.User.phone;
            XmlUtil.AppendNode(root, "TEL_OPER", operPhoneNumber);

            return kvitDoc;
        }

    }
}
