/*
 * Compares the program and its files against a reference list. downloadCheckList loads
 * checklist.xml, sets AppVersion and DBVersion from its root, and builds a CheckList.
 * checkFileVersions then compares the program version and each listed file's version resource
 * against it, passing every mismatch to addErrorToList. Subclasses can override both virtual
 * methods to change the source of the list and the reporting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace MelveLin.util
{
    /// <summary>
    /// Эталонный список файлов программы (checklist.xml: CheckList@Version,DBVersion, File@Name,Version).
    /// </summary>
    public class CheckList
    {
        public List<FileVersionChecker.FileInfo> Files = new List<FileVersionChecker.FileInfo>();

        public static CheckList fromXml(XmlDocument doc)
        {
            CheckList list = new CheckList();
            // Only File elements directly under the CheckList root are taken.
            foreach (XmlNode f in doc.SelectNodes("/CheckList/File"))
                list.Files.Add(new FileVersionChecker.FileInfo { fileName = XmlUtil.getAttrValue(f, "Name"), version = XmlUtil.getAttrValue(f, "Version") });
            return list;
        }
    }

    /// <summary>
    /// Сверка версий файлов программы с эталонным списком. Список берётся из checklist.xml каталога программы;
    /// наследники загружают его с сервера обновлений (downloadCheckList) и выводят расхождения (addErrorToList).
    /// </summary>
    public class FileVersionChecker
    {
        public class FileInfo
        {
            public string fileName;
            public string version;
        }

        /// <summary>только exe и dll</summary>
        public bool quickTest;
        /// <summary>версия программы и БД по эталонному списку</summary>
        public string AppVersion { get; set; }
        public string DBVersion { get; set; }
        /// <summary>
        /// Errors accumulate over calls; nothing shown here clears the list.
        /// </summary>
        public List<string> Errors = new List<string>();

        protected virtual CheckList downloadCheckList()
        {
            XmlDocument doc = new XmlDocument();
            // The list is read from the program's base directory, and AppVersion and DBVersion are
            // set as a side effect before the files are parsed.
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "checklist.xml"));
            AppVersion = XmlUtil.getAttrValue(doc.DocumentElement, "Version");
            DBVersion = XmlUtil.getAttrValue(doc.DocumentElement, "DBVersion");
            return CheckList.fromXml(doc);
        }

        protected virtual void addErrorToList(FileInfo fileInfo, string desc)
        {
            Errors.Add(fileInfo.fileName + ": " + desc);
            RennefenLogger.warn(fileInfo.fileName + ": " + desc);
        }

        /// <summary>true, если версия программы не ниже эталонной и все файлы на месте в нужных версиях</summary>
        public bool checkFileVersions(string appVersion, bool quick)
        {
            // quickTest forces quick mode even when the caller passes false.
            quick |= quickTest;
            CheckList list = downloadCheckList();
            bool ok = true;
            Version have, need;
            // The check runs only if the reference version parses, and an unparsable installed
            // version counts as outdated. Version compares undefined parts as -1, so installed
            // "1.2" is below a required "1.2.0".
            if (Version.TryParse(AppVersion ?? "", out need) && (!Version.TryParse(appVersion ?? "", out have) || have < need))
            {
                addErrorToList(new FileInfo { fileName = "Версия программы", version = AppVersion }, "установлена " + appVersion + ", актуальная " + AppVersion);
                ok = false;
            }
            foreach (FileInfo f in list.Files)
            {
                // Quick mode skips everything except .exe and .dll, compared ignoring case.
                if (quick && !f.fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !f.fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) continue;
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f.fileName);
                if (!File.Exists(path)) { addErrorToList(f, "файл отсутствует"); ok = false; continue; }
                // FileVersion is null for a file without a version resource, which is reported
                // whenever the listed version parses.
                string ver = FileVersionInfo.GetVersionInfo(path).FileVersion;
                if (Version.TryParse(f.version ?? "", out need) && (!Version.TryParse(ver ?? "", out have) || have < need))
                {
                    addErrorToList(f, "версия " + ver + ", требуется " + f.version);
                    ok = false;
                }
            }
            // Checking continues past the first mismatch, so every problem is reported before
            // false is returned.
            return ok;
        }
    }
}
