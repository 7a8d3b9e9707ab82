/*
 * Imports documents through an import plugin picked from a space- or tab-separated parameter:
 * document type, format, format version, source folder, file mask and extra parameters. Without a
 * folder the user picks files in a dialog. With a folder, the folder is scanned by mask and by an
 * optional parsing filter. Scanned images are checked first. A plugin that is not multi-file gets
 * a fresh instance per file and imports files one by one. A multi-file plugin gets a single call
 * with all names joined by "|". During auto-script runs each file is moved afterwards to a
 * Processed or ERROR subfolder next to it, with a log file. The result is true if at least one
 * import succeeded, and a single new document may be handed to the document wizard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.Utils;

namespace Courier.NET.standard_actions
{
    [Plugin]
    public class StandardImportDocAction : IActionPluginExt
    {
        /// <summary>
        /// When set, its Id becomes parentDocId of each per-file plugin instance. The multi-file
        /// path does not use it.
        /// </summary>
        public CourierDocument parentDoc = null;
        public bool execute(GenericArmEngine engine, string parameter){
			return execute(engine as CourierEngine, parameter);
		}
		
		public bool execute(CourierEngine engine, string parameter)
        {
            // An empty parameter only opens the import help page and reports false.
            if (String.IsNullOrEmpty(parameter))
            {
                ((CourierGUI)engine.getGUI()).openUrl(Application.StartupPath + "/html/importdocument.htm");
                return false;
            }

            // A tab, if present, is the separator, so the fields may contain spaces, such as a
            // folder path.
            char parChr = parameter.Contains("\t") ? '\t' : ' ';
            string[] pars = parameter.Split(parChr);

            String importDocType = "";
            String importFormat = "";
            String importFormatVersion = "";
            String importFolder = "";
            String mask = "*.*";
            String extraParams = "";
            // Missing trailing fields throw on indexing and are ignored; fields already read keep
            // their values. Example: "NALOG XML" gives type "NALOG", format "XML", and default
            // version "", folder "", mask "*.*" and extras "". "*" means any format or version;
            // "." means no folder, so the file dialog is used.
            try
            {
                importDocType = pars[0];
                importFormat = pars[1];
                if (importFormat.Equals("*")) importFormat = "";
                importFormatVersion = pars[2];
                if (importFormatVersion.Equals("*")) importFormatVersion = "";
                importFolder = pars[3];
                if (importFolder.Equals(".")) importFolder = "";
                mask = pars[4];
                extraParams = pars[5];
            }
            catch (Exception) { }

			// This instance answers availability, filter and multi-file questions and performs the
			// multi-file import. Single-file imports use fresh instances instead.
			IImportDocPlugin plugin = engine.PluginsManager.getImportDocPlugin(importDocType, importFormat, importFormatVersion);
            CourierAbonent localOrg = engine.LocalOrganization;
            String notAvailReason = "";
            if (!plugin.isAvailableForAbonent(localOrg, out notAvailReason))
            {
                // A default message naming the parameter and the sender organization is used when
                // the plugin gives no reason.
                if (string.IsNullOrEmpty(notAvailReason)) notAvailReason = "Импорт данного типа (" + parameter + ") документов недоступен для выбранной организации-отправителя " + localOrg.type + " " + localOrg.code + " " + localOrg.Name;
                ((CourierGUI)engine.getGUI()).showWarningMessage(notAvailReason);
                return false;
            }


            // The default mask is replaced by patterns taken from the plugin's dialog filter,
            // which needs the plugin to be a DefaultImportDocPlugin.
            if (mask == "*.*") mask = FileUtils.getMaskFromFilter((plugin as DefaultImportDocPlugin).getFileDialogFilter());
            bool multi = plugin.isMultiFile();
            Type parsingFltType = plugin.getFileParsingFilterType();
            // Hook that subclasses can override before file selection; empty here.
            customizeParsingFilterPlugin();
            string[] files = string.IsNullOrEmpty(importFolder)? selectFiles(plugin, multi, parsingFltType) : selectFromFolder(importFolder, mask, parsingFltType);

            // Null means the dialog was cancelled. An empty array means the folder scan found no
            // suitable files.
            if (files == null || files.Length == 0) return false;

            // Any problem found in the chosen files needs user consent before the import goes on;
            // declining returns false.
            Dictionary<string, string> risks = ImageChecker.checkImagesPack(new List<string>(files));
            if (risks.Count > 0)
            {
                if (!CourierEngine.Instance.getGUI().showWarningDlg(
                    "Некоторые файлы отсканированных документов не прошли проверку на соответствие требованиям ФНС:\r\n"
                    + ImageChecker.dictionaryToString(risks) + " Все равно выполнить импорт файлов?",
                    "Найдены некорректные сканы документов!")) return false;
            }


            bool result = false;
            List<CourierDocument> importedDocs = new List<CourierDocument>();
            if (!multi)
            {
                // The file dialogs may return several names even for a single-file plugin, so
                // importing all of them is confirmed once.
                if (files.Length > 1 && !engine.getGUI().showConfirmDlg("Вы выбрали более одного файла. Импортировать все выбранные?"))
                {
                    return false;
                }

                
                for (int i = 0; i < files.Length; i++)
                {
                    // Each file starts a new local warning list. The move helpers read it into the
                    // .warnings or .errorlog file for that file.
                    RennefenLogger.LocalWarningsAndErrors = new List<RennefenLogger.LogEntry>();

                    String filename = files[i];

                    // Checked before each file, so a running auto-script can stop the batch
                    // between files.
                    if (AutoScripterSettings.isAutoScripterOperationShouldBreak()) break;

                    bool res = false;
                    {
                        // A new plugin per file keeps one file's state from leaking into the next.
                        // parentDocId and ExtraParams are set again each time.
                        DefaultImportDocPlugin plugin1 = engine.PluginsManager.getImportDocPlugin(importDocType, importFormat, importFormatVersion) as DefaultImportDocPlugin; //получаем свежий экземпляр плагина. 
                        if (plugin1 != null)
                        {
                            if (parentDoc != null) plugin1.parentDocId = parentDoc.Id;
                            plugin1.ExtraParams = extraParams;
                        }

                        // Files the plugin refuses as main documents are skipped without moving
                        // them. They are only logged in auto-script runs, and a warning is shown
                        // otherwise.
                        if (plugin1.isExcludedFromAutoImportAsMainDocument(filename))
                        {
                            if (AutoScripterSettings.IsAutoScriptRunning) {
                                RennefenLogger.infoDevMode("Пропускаем неосновной документ " + filename);
                            }
                            else {
                                CourierGUI.Instance.showWarningMessage("Файл " + filename + " не может быть импортирован как основной документ (возможно, его можно приложить как вложение)"); 
                            }
                            continue;
                        }

                        RennefenLogger.info("Импортируем файл " + filename);
                        string errMsg = "";
                        try
                        {
                            res = plugin1.import(filename);
                            if (res) RennefenLogger.info("Файл " + filename + " импортирован успешно!");
                            else RennefenLogger.warn("Файл " + filename + " НЕ ИМПОРТИРОВАН!");
                        }
                        catch (Exception e) { res = false; errMsg = e.Message; CourierGUI.Instance.showErrorMessage("Ошибка импорта файла " + filename, e); }
                        // Moving files only in auto-script runs leaves interactively chosen files
                        // where they are.
                        if (AutoScripterSettings.IsAutoScriptRunning)
                        {
                            if (res) moveImportedDocsToProcessed(filename, plugin1);
                            else moveImportedDocsToError(filename, plugin1, errMsg);
                        }

                        // Acts as a logical OR over files. Example: fail, succeed, fail gives
                        // true.
                        result = result ? true : res;   //если хотя бы 1 файл импортирован успешно - результат будет ПОЛОЖИТЕЛЬНЫМ
                        if (res)
                        {
                            importedDocs.Add((CourierDocument)plugin1.getDocument());
                        }
                        else {
                            // After a failure the user may stop the batch. No question is asked
                            // after the last file.
                            if (i < (files.Length - 1) && false == CourierGUI.Instance.showWarningDlg("Продолжить импорт оставшихся файлов?")) break;
                        }
                    }
                    
                }
            }
            else {
                // Example: files a.xml and b.xml become "a.xml|b.xml|", trailing separator
                // included.
                String list = "";
                foreach (String s in files) list = list + s + "|";
                
                result = plugin.import(list);

                if (result)
                {
                    // If the plugin collected no documents, its current document is added so the
                    // list holds at least one entry.
                    if ((plugin as DefaultImportDocPlugin).getImportedDocs().Count == 0) (plugin as DefaultImportDocPlugin).getImportedDocs().Add((CourierDocument)plugin.getDocument());
                    importedDocs = ((DefaultImportDocPlugin)plugin).getImportedDocs();
                }
            }

            // The wizard runs only for exactly one imported document, with GUI/WizardMode true
            // (default "true", case-insensitive) and no auto-script running. The loop therefore
            // runs once, with i 0 and askForStart true.
            if (result && engine.getSetting("GUI", "WizardMode", "true").Equals("true", StringComparison.OrdinalIgnoreCase) && (importedDocs.Count == 1) && !AutoScripterSettings.IsAutoScriptRunning)
            {
                for (int i = 0; i < importedDocs.Count; i++)
                {
                    CourierDocument doc = importedDocs[i];

                    string state = doc.state;
                    // Documents already in STORED state are left out of the wizard.
                    if (state == "STORED") continue; //автоматически обработанные документы формата 1 (без реквизитов) помощник не подхватывает - они уже в правильном состоянии (STORED)

                    CourierDocWizard wiz = new CourierDocWizard(doc);
                    wiz.askForStart = (i == 0);
                    if (!wiz.Run())
                    {

                        if (i < (importedDocs.Count - 1) && !CourierGUI.Instance.showConfirmDlg("Запустить Помощника для оставшихся файлов?")) break;

                    }

                }
                plugin = null;
            }
            // Clears the per-file warning list once the import flow reaches its end.
            RennefenLogger.LocalWarningsAndErrors = null;
            return result;
		}

        /// <summary>
        /// Moves a successfully imported file and its found attachments into a Processed subfolder.
        /// Warnings collected for the file go to a .warnings file there. Example: C:\in\a.xml moves
        /// to C:\in\Processed\a.xml, and warnings go to C:\in\Processed\a.warnings.
        /// </summary>
        private void moveImportedDocsToProcessed(string filename, DefaultImportDocPlugin plugin)
        {
            RennefenLogger.info("Перемещаем в обработанные");
            String importFolder = Path.GetDirectoryName(filename);
            String procFolder = importFolder + "\\Processed";
            moveProcessedFiles(filename, plugin, importFolder, procFolder);
            string warnings = RennefenLogger.getLocalWarningsAndErrorsLog(true);
            if (!String.IsNullOrEmpty(warnings))
            {
                 File.WriteAllText(procFolder + "\\" + Path.GetFileNameWithoutExtension(filename) + ".warnings", warnings, System.Text.Encoding.GetEncoding(1251));
            }
        }

        /// <summary>
        /// Creates the target folder if needed and moves the main file, replacing any file of the
        /// same name. Then each attachment of the plugin's document whose FileName exists in the
        /// import folder is moved the same way. Attachments not found there are skipped.
        /// </summary>
        private static void moveProcessedFiles(string filename, DefaultImportDocPlugin plugin, string importFolder, string procFolder)
        {
            if (!Directory.Exists(procFolder)) Directory.CreateDirectory(procFolder);
            String moveTo = procFolder + "\\" + Path.GetFileName(filename);
            if (File.Exists(moveTo)) File.Delete(moveTo);
            RennefenLogger.infoDevMode("Переносим файл " + filename);

            File.Move(filename, moveTo);
            if (plugin != null && (plugin.getDocument() as CourierDocument) != null)
            {
                List<CourierAttachment> attachs = (plugin.getDocument() as CourierDocument).getAttachments();
                if (attachs != null)
                {
                    foreach (CourierAttachment att in attachs)
                    {
                        String fn = importFolder + "\\" + att.FileName;
                        RennefenLogger.infoDevMode("Переносим вложение " + att.FileName);
                        if (File.Exists(fn))
                        {
                            moveTo = procFolder + "\\" + Path.GetFileName(fn);
                            if (File.Exists(moveTo)) File.Delete(moveTo);
                            File.Move(fn, moveTo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a failed file and its attachments into an ERROR subfolder. The exception message
        /// and any collected warnings are combined into a .errorlog file, which is written only if
        /// the text is not empty.
        /// </summary>
        private void moveImportedDocsToError(string filename, DefaultImportDocPlugin plugin, string errMsg)
        {
            RennefenLogger.warn("Перемещаем в ОШИБОЧНЫЕ");
            String importFolder = Path.GetDirectoryName(filename);
            String procFolder = importFolder + "\\ERROR";

            moveProcessedFiles(filename, plugin, importFolder, procFolder);

            string warnings = RennefenLogger.getLocalWarningsAndErrorsLog(true);
            if (!String.IsNullOrEmpty(warnings)) errMsg = errMsg + "\r\nИные предупреждения, выдававшиеся по ходу импорта:\r\n" + warnings;

            if (!String.IsNullOrEmpty(errMsg))  File.WriteAllText(procFolder + "\\" + Path.GetFileNameWithoutExtension(filename) + ".errorlog", errMsg, System.Text.Encoding.GetEncoding(1251));
        }

		/// <summary>
		/// Lists files in the folder for each ";"-separated mask. Example: "*.xml;*.zip" is scanned
		/// twice, in that order. When a parsing filter type is given, one filter instance is
		/// created and used for every file. A file is kept only if it parses and its content is
		/// judged suitable. Results of all masks are appended without removing repeats.
		/// </summary>
		protected virtual string[] selectFromFolder(string folder, string mask, Type parsingFilterType) {

            List<string> files = new List<string>();
            IFileParsingFilter fltParser = parsingFilterType == null ? null : (IFileParsingFilter)Activator.CreateInstance(parsingFilterType);
            RennefenLogger.info("Просмотр каталога " + folder + " по маске " + mask);
            string[] masks = mask.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string nextMask in masks) {
                //https://msdn.microsoft.com/en-US/library/ms143316(v=vs.80).aspx

                IEnumerable<string> directories = Directory.EnumerateFiles(folder, nextMask);
				List<string> nextFolderValidFiles = new List<string>();
                foreach (string fname in directories) {
					//не-файлы, в случае directory.EnumerateFiles, не попадают, поэтому проверку делать и не нужно.
                    if (fltParser != null && !fltParser.parse(fname)) {
                        continue; //до обработки наружу даем только файлы, успешно проходящие парсинг фильтром, если parsingFilterType был задан
                    }

                    if (fltParser != null && !fltParser.isContentSuitable()) continue;
					
					nextFolderValidFiles.Add(fname);
                }
				files.AddRange(nextFolderValidFiles);

            }
            String logmess =  "Найдено " + files.Count + " файлов";
            RennefenLogger.info(logmess);
            return files.ToArray();
		}
		
		/// <summary>
		/// Without a parsing filter, shows the standard multi-select dialog, titled by the multi
		/// flag. With one, shows ExtChooseFileDlg, always in multi-select mode, which checks files
		/// with that filter type. Returns null if the dialog is cancelled.
		/// </summary>
		protected virtual string[] selectFiles(IImportDocPlugin plugin, bool multi, Type parsingFilterType) {
            string[] FileNames = null;
			if (parsingFilterType == null){
		        FileNames = GenericArmGUI.showMultiselectOpenFileDlg(multi ? 
                                                                        "Импорт файлов (для выбора нескольких используйте Ctrl и Shift)" :
                                                                        "Импорт файла",
					                    								plugin.getFileDialogFilter()
                                                                    );
			}
			else {
				ExtChooseFileDlg dlg = new ExtChooseFileDlg();
				dlg.IsMultiSelect=true;
                if (dlg.execute(plugin.getFileDialogFilter(), parsingFilterType))
                {
                    FileNames = dlg.FileNames.ToArray();
                }
			}
            return FileNames;
		}

        /// <summary>
        /// Empty by default. Called once per execute, just before files are selected.
        /// </summary>
        protected virtual void customizeParsingFilterPlugin() { }

        /// <summary>
        /// The action is offered only with a valid current license and a local organization whose
        /// type is not "Нотариат".
        /// </summary>
        public bool isAvailableInCurrentMode()
        {
            CourierEngine engine = CourierEngine.Instance;
            if (!engine.checkCurrentLicense())
            {
                return false;
            }
            return !CourierEngine.Instance.LocalOrganization.type.Equals("Нотариат");
        }
    }
}
