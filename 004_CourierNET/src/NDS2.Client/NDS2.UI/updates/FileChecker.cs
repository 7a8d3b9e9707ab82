/*
 * Checks installed file versions online against a published check list and shows problems in the
 * update form. check locks the form's buttons and switches it to the check list view, then runs
 * the base checkFileVersions. downloadCheckList and addErrorToList supply the check list and the
 * error output to that base check. Form must be set before check is called.
 */
using MelveLin.util;
using Courier.NET.engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace Courier.NET.updates {
    public class FileChecker : FileVersionChecker {

        public OnlineUpdateForm Form { get; set; }
        public string ProgramDirectory { get; set; }

        /// <summary>
        /// The buttons are unlocked again in finally even if the check throws; the swap between the
        /// two list views is left as it is.
        /// </summary>
        public void check(string appVersion) {
            Form.loadUpdatesBtn.Enabled = false;
            Form.installUpdatesBtn.Enabled = false;
            Form.checkFilesButton.Enabled = false;
            Form.updatesListView.Visible = false;
            Form.checkListView.Visible = true;
            Form.checkListView.Items.Clear();
            RennefenLogger.info("Online-сверка версий файлов...");
            try {
                base.checkFileVersions(appVersion, false);
            } catch {
                throw;
            } finally {
                Form.loadUpdatesBtn.Enabled = true;
                Form.installUpdatesBtn.Enabled = true;
                Form.checkFilesButton.Enabled = true;
            }
        }

        /// <summary>
        /// With no form attached, errors go to the base implementation instead of the list view.
        /// </summary>
        protected override void addErrorToList(FileInfo fileInfo, string desc) {
            if (Form != null) {
                var item = new ListViewItem(new[] {fileInfo.fileName, desc});
                Form.checkListView.Items.Add(item);
                RennefenLogger.warn(fileInfo.fileName + ": " + desc);
            } else {
                base.addErrorToList(fileInfo, desc);
            }
        }

        /// <summary>
        /// Proxy settings are applied before the request; the response must be a ZIP archive
        /// containing checklist.xml.
        /// </summary>
        protected override CheckList downloadCheckList() {
            UpdatesLoader.setProxySettings();
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Path.Combine(CourierEngine.Instance.UpdatesURL, "checklist.zip"));
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            using (Stream stream = response.GetResponseStream()) {
                List<MemoryFile> list = ZipUtils.unzipToMemory(stream, new List<string> {"checklist.xml"});
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // Only checklist.xml is extracted, so list[0] is that entry; if it is missing,
                // this throws.
                doc.Load(new MemoryStream(list[0].Content));
                CheckList result = CheckList.fromXml(doc);
                // The root's Version and DBVersion attributes are stored for the base checker
                // alongside the parsed list.
                AppVersion = XmlUtil.getAttrValue(doc.DocumentElement, "Version");
                DBVersion = XmlUtil.getAttrValue(doc.DocumentElement, "DBVersion");
                return result;
            }
        }

        public FileChecker() {
        }
    }
}
