/*
 * Models one entry of an update list: its type, versions, size, MD5, date and description.
 * UpdateList.fromXml turns each /UpdateList/Update node into an Update via Update.fromXml, in
 * document order. CheckFileVersion compares a file's computed MD5 with the value from the list.
 */
using System.Xml;
using System;
using System.IO;
using System.Security.Cryptography;
using MelveLin.util;
using System.Globalization;
using System.Collections.Generic;

namespace Courier.NET.updates {
    public class Update {

        public string Type { get; set; }
        public string Version { get; set; }
        public int Size { get; set; }
        public string MD5 { get; set; }
        public DateTime Date { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }
        public string FileName { get; set; }
        public string DescFile { get; set; }
        public string Description { get; set; }
        public static Update fromXml(XmlNode node) {
            IFormatProvider ruRu = new CultureInfo("ru-RU", true);
            Update result = new Update();
            try {
                // A date not in dd.MM.yyyy form is logged and replaced with the current time, so
                // one bad date does not reject the whole entry.
                result.Date = DateTime.ParseExact(XmlUtil.getAttrValue(node, "Date"), "dd.MM.yyyy", ruRu);
            } catch (Exception ex) {
                MelveLin.util.RennefenLogger.warn("Ошибка парсинга даты [" + XmlUtil.getAttrValue(node, "Date") + "] в файле обновления: " + ex.Message);
                result.Date = DateTime.Now;
            }
            result.DescFile = XmlUtil.getAttrValue(node, "descfile");
            // Line breaks are removed and the text trimmed, giving a single-line description.
            result.Description = node.InnerText.Replace("\r\n", "").Trim();
            result.FileName = XmlUtil.getAttrValue(node, "Filename");
            result.MD5 = XmlUtil.getAttrValue(node, "MD5");
            result.MinVersion = XmlUtil.getAttrValue(node, "MinVersion");
            result.MaxVersion = XmlUtil.getAttrValue(node, "MaxVersion");
            // Size has no fallback: a missing or non-numeric value throws and stops
            // UpdateList.fromXml.
            result.Size = int.Parse(XmlUtil.getAttrValue(node, "Size"));
            result.Type = XmlUtil.getAttrValue(node, "Type");
            result.Version = XmlUtil.getAttrValue(node, "Version");            
            return result;
        }

        public static string CreateMD5(string file)
        {
            var provider = System.Security.Cryptography.MD5.Create();
            var hash = "";
            using (FileStream stream = File.OpenRead(file))
            {
                // Gives 32 uppercase hex characters with no dashes.
                hash = BitConverter.ToString(provider.ComputeHash(stream)).Replace("-", "");
            }

            return hash;
        }

        public bool CheckFileVersion(string file) {
            // The comparison is ordinal and case-sensitive, so the MD5 attribute only matches when
            // written in uppercase hex.
            if (CreateMD5(file) != this.MD5) return false;
            return true;
        }
    }

    public class UpdateList : List<Update> {

        public static UpdateList fromXml(XmlDocument document) {
            UpdateList result = new UpdateList();
            // An empty or differently rooted document yields an empty list.
            foreach (XmlNode node in document.SelectNodes("/UpdateList/Update"))
                result.Add(Update.fromXml(node));
            return result;
        }
    }
}
