/*
 * Describes one external program from a settings element and starts it as a separate process from
 * the folder its file lies in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>Внешняя утилита из settings.xml: Util Name Title Description File Args AbnType Icon</summary>
    public class UtilityRunner
    {
        public string name, title, description, fname, args, abnType, iconFileName;

        public UtilityRunner(XmlNode node)
        {
            name = XmlUtil.getAttrValue(node, "Name");
            title = XmlUtil.getAttrValue(node, "Title", name);
            description = XmlUtil.getAttrValue(node, "Description");
            // Environment variables such as %ProgramFiles% in File are expanded once, here.
            fname = Environment.ExpandEnvironmentVariables(XmlUtil.getAttrValue(node, "File"));
            args = XmlUtil.getAttrValue(node, "Args");
            abnType = XmlUtil.getAttrValue(node, "AbnType");
            iconFileName = XmlUtil.getAttrValue(node, "Icon");
        }

        public bool isFileAvailable() { return File.Exists(fname); }

        /// <summary>Запускает утилиту в ее каталоге; wait - дождаться завершения. null - утилиты нет</summary>
        public Process runUtil(bool wait)
        {
            if (!isFileAvailable()) { RennefenLogger.warn("Нет файла утилиты " + name + ": " + fname); return null; }
            // The working directory is the file's own folder; a relative File is first resolved
            // against the current directory. Missing Args becomes an empty string.
            ProcessStartInfo si = new ProcessStartInfo(fname, args ?? "") { WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(fname)) };
            Process p = Process.Start(si);
            // With wait, the calling thread blocks until the program exits.
            if (wait) p.WaitForExit();
            return p;
        }
    }
}
