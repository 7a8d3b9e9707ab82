/*
 * Base import plugin: holds the state one import run shares (target recipient list, imported
 * documents and attachments, encoding, FLK error handling) and the default recipient selection and
 * error-confirmation dialogs that subclasses build on. import itself only reports that importing
 * is not implemented, so each document type overrides it and fills importedDocs and
 * importedAttachments, which the getters return. Recipients are loaded by getAvailableRecipients
 * from the abonent filter and sort order given by two overridable methods, listed into a combo box
 * by fillRecipientsList, and chooseDefaultRecipient then selects by position in rcpts.
 * askToIgnoreErrors decides whether format-check errors stop the import and records ignored ones
 * in FLKWarnings.
 */
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET;
using Courier.NET.DB;
using Courier.NET.GUI;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Courier.NET.engine
{
    public class DefaultImportDocPlugin : GenericDocPlugin, IImportDocPlugin
    {
        protected CourierAbonent recipient;
        
        public string internalName = null;
        public String FullFileName = null;
        public byte[] content = null;

        /// <summary>
        /// Format-check errors gathered during import, passed to askToIgnoreErrors.
        /// </summary>
        protected List<com.rennefen.mns.formatchecker.intf.IMNSFormatError> errors = null;
        /// <summary>
        /// Must hold the same list, in the same order, as the one used to fill the recipient combo
        /// box, because chooseDefaultRecipient maps its positions to combo indexes.
        /// </summary>
        protected List<CourierAbonent> rcpts = null;
        protected bool silentMode = false;
        protected bool noFLKMode = false;

        /// <summary>
        /// Used by askToIgnoreErrors to decode file bytes for the error view; defaults to code page
        /// 1251.
        /// </summary>
        protected Encoding encoding = Encoding.GetEncoding(1251);
        public int? parentDocId = null;
        protected string docstr = null;

        /// <summary>
        /// Accumulates one line per file whose check errors the user chose to ignore.
        /// </summary>
        protected string FLKWarnings = "";

        public string ExtraParams = "";

        public List<CourierDocument> importedDocs = new List<CourierDocument>();
        public List<string> importedAttachments = new List<string>();

        public virtual bool import(String filename)
        {
            engine.getGUI().showErrorMessage("Для данного типа документов импорт не реализован!");
            return false;
        }

        public virtual string getXmlContent()
        {
            return "";
        }

        public virtual List<CourierDocument> getImportedDocs()
        {
            return importedDocs;
        }

        public virtual List<string> getImportedAttachments()
        {
            return importedAttachments;
        }

        public virtual String getFileDialogFilter()
        {
            return "Любые файлы|*.*";
        }

        protected virtual String getTargetAbonentsQuery()
        {
            // Only abonents that are neither deleted nor blocked; SQLFALSE comes from the database
            // adapter so the literal suits the database in use.
            return "ABN_DELETED=" + engine.dbAdapter.SQLFALSE + " AND ABN_BLOCKED=" + engine.dbAdapter.SQLFALSE;
        }

        protected virtual bool askToIgnoreErrors(List<com.rennefen.mns.formatchecker.intf.IMNSFormatError> errors, byte[] content, string filename = "")
        {
            // Silent mode accepts the errors without any dialog.
            if (silentMode) return true;

            // During an automatic script no dialog can be answered, so the errors are turned into
            // an exception; at most 10 are listed, e.g. with 25 errors ten "line:col: description"
            // lines are followed by a total of 25, while with exactly 10 no total line is added.
            if (AutoScripterSettings.IsAutoScriptRunning)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                int num = 0;
                foreach (var err in errors)
                {
                    sb.AppendLine(err.getErrorLine().ToString() + ":" + err.getErrorCol().ToString() + ": " + err.getErrorDesc());
                    num++;
                    if(num >= 10 && errors.Count > num)
                    {
                        sb.AppendLine("Всего ошибок: " + errors.Count.ToString() + ", для получения полного списка запустите ФЛК в ручном режиме!");
                        break;
                    }
                }

                throw new Exception("ОШИБКИ ФЛК" + Environment.NewLine + sb.ToString());
            }

            if (String.IsNullOrEmpty(filename))
                filename = internalName;
            String text = "";
            // Files over 1048576 bytes are shown only by their first 1048577 bytes to keep the
            // error view responsive.
            if (content.Length > 1048576)
            {
                //Файл может быть слишком большим на отображении... предположительно больше 1 мегабайта
                text = this.encoding.GetString(content, 0, 1048577);
            }
            else
            {
                text = this.encoding.GetString(content);
            }
            using (CheckResultForm1 frm = new CheckResultForm1(text, errors))
            {
                frm.Text = "Результат проверки " + filename;
                // Closing the result form with anything but OK rejects the import without asking
                // further.
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
            }
            bool confirm = this.engine.getGUI().showWarningDlg("Импортировать файл, игнорируя ошибки (не рекомендуется)?");
            // Only a confirmed override is recorded, with the file name cut to 32 characters.
            if(confirm)
                FLKWarnings += "Ошибки ФЛК игнорированы для " + TextUtils.truncateFileName(Path.GetFileName(filename), 32) + "\r\n";
            return confirm;
        }

        public virtual bool isExcludedFromAutoImportAsMainDocument(string filename)
        {
            return false;
        }

        protected virtual String getTargetAbonentsSorting()
        {
            return "ABN_CODE, ABN_NAME";
        }

        public override List<CourierAbonent> getAvailableRecipients()
        {
            List<CourierAbonent> abons = new List<CourierAbonent>();

            // This first instance only runs the query; each row below gets a fresh object so the
            // list entries stay distinct.
            CourierAbonent abn = new CourierAbonent(this.engine.getDBConnection());
            using (DbDataReader dr = abn.getAll(getTargetAbonentsQuery(), getTargetAbonentsSorting()))
            {
                try
                {
                    while (dr.Read())
                    {
                        abn = new CourierAbonent(this.engine.getDBConnection());
                        abn.read(dr);
                        // When domain checking is on, abonents whose e-mail domain differs from
                        // the local organization's are skipped.
                        if (checkRecipientEmailDomain && !TextUtils.isEmailDomainMatches(this.engine.LocalOrganization.email, abn.email))
                        {
                            //нелокализованному получателю нельзя отправлять письмо
                            continue;
                        }
                        abons.Add(abn);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка получения списка абонентов: " + ex.Message);
                }
                dr.Close();
            }

            return abons;
        }

        /// <summary>печатная форма импортируемого файла: файл сохраняется во временный каталог и открывается в окне просмотра</summary>
        public virtual void showPrintForm(string name, byte[] data)
        {
            // Only the file-name part of name is kept, so a file of the same name already in the
            // temporary folder is overwritten.
            string path = Path.Combine(Courier.NET.engine.CourierEngine.TempPath, Path.GetFileName(name));
            File.WriteAllBytes(path, data);
            Courier.NET.engine.CourierEngine.Instance.getGUI().openUrl(path);
        }

        public virtual bool isAvailableForAbonent(CourierAbonent abn, out string errorMessage)
        {
            errorMessage = "";
            // Only abonents of type "НП" are accepted; errorMessage stays empty in either case.
            return abn.type.Equals("НП");
        }

        protected override List<CourierAbonent> fillRecipientsList(ComboBox combo)
        {
            List<CourierAbonent> abons = getAvailableRecipients();

            foreach (CourierAbonent abn in abons)
            {
                // Entries look like "code name <email>", the e-mail part left out when empty;
                // items are added in list order so combo index equals list index.
                string email = String.IsNullOrEmpty(abn.email) ? "" : " <" + abn.email + ">";
                int na = combo.Items.Add(abn.code + " " + abn.Name + email);
            }

            if (combo.Items.Count > 0)
            {
                try
                {
                    // The first recipient is preselected; a failure to set the selection is
                    // ignored.
                    combo.SelectedIndex = 0;
                }
                catch { }
            }

            return abons;
        }

        protected virtual String generateInternalFileName(String filename)
        {
            return filename;
        }

        protected virtual void checkImportAvailability()
        {
        }

        protected virtual void chooseDefaultRecipient(ComboBox combo)
        {
            // The default recipient is the abonent whose code equals the local organization's
            // "КодНО" property; if none matches, the current selection is left as is.
            String defaultRecipientCode = engine.LocalOrganization.getExtProperty("КодНО");

            // rcpts is dereferenced without a null check, so it must be filled before this is
            // called.
            for (int i = 0; i < rcpts.Count; i++)
            {
                CourierAbonent cf = rcpts[i];
                if (cf.code == defaultRecipientCode)
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
        }


        public virtual bool isMultiFile()
        {
            return false;
        }

        public virtual void onSelectedRecipientChanged(int index)
        {

        }

        public virtual Type getFileParsingFilterType()
        {
            return null;
        }

        protected virtual XmlDocument generateXmlContent()
        {
            // Starts from the document's standard XML headers and marks the document node's
            // "Источник" attribute as IMPORTED.
            XmlDocument newDoc = document.generateXmlHeaders();
            XmlUtil.setAttrValue(document.getDocumentXmlNode(newDoc), "Источник", "IMPORTED");

            return newDoc;
        }
    }
}
