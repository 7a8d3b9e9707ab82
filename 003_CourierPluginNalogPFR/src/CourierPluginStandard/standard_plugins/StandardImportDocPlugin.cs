using System;
using System.IO;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.util;
using System.Windows.Forms;
using Courier.NET.standard_plugins;
using MelveLin.GUI;
using System.Xml;
using System.Text;
using MelveLin.engine;

namespace CourierPluginStandard.standard_plugins
{
    /// <summary>
    /// Стандартный плугин для импорта документов в программу "Курьер".
    /// Выполняет все очевидные и предусмотренные действия - такие как валидация, проверка, отображение формы импорта документа, вызов обработчика событий импорта и сохраняет данные о документе.
    /// </summary>
    public class StandardImportDocPlugin : DefaultImportDocPlugin
    {
        /// <summary>
        /// Показывать ли сторонние (не сертифицированные, например) формы просмотра документа (печатные формы).
        /// </summary>
        protected bool isPreviewDocEnabled = true;
        
        /// <summary>
        /// В случае если какие-то плагины будут безоговорочно подставлять чекбокс признака прохождения ФЛК - то нельзя разрешать просмотр печатки (нарушение целостности)!
        /// </summary>
        protected bool docChecked = false;

        /// <summary>
        /// Исходное полное имя файла импорта
        /// </summary>
        protected String originalFileName;


        /// <summary>
        /// Returns false on any refusal, error or cancel. Returns true only after the document row,
        /// the stored file and the XML content have been written, in that order.
        /// </summary>
        public override bool import(String filename)
        {
            checkRecipientEmailDomain = false;
            originalFileName = filename;
            using (DefaultImportDocForm form = new DefaultImportDocForm())
            {
                form.checkWithTesterLink.Visible = false;
                if (!isPreviewDocEnabled) form.previewDocLabel.Enabled = false;
                form.EditFileNameBtn.Enabled = false;
                form.plugin = this;
                docstr = null;
                form.MsgTextBox.BackColor = System.Drawing.Color.BlanchedAlmond;
                form.Text = getFormTitle();

                //заполнение выпадающего списка возможных получателей документа
                rcpts = fillRecipientsList(form.RcptBox);
                // An empty recipient list stops the import before the file is read.
                if (rcpts.Count == 0)
                {
                    engine.getGUI().showErrorMessage("Не найдено абонентов для такого типа сообщений (скорее всего, не заведен абонент - портал ФСС)!");
                    return false;
                }

                content = File.ReadAllBytes(filename);
                // A zero-length file is rejected before parseAndCheck sees it.
                if (content.Length == 0)
                {
                    engine.getGUI().showErrorMessage("Файл не может быть нулевой длины!");
                    return false;
                }
                
                // Derived plugins run their format checks here. A false result ends the import
                // without any message from this method.
                if (!parseAndCheck(filename))
                    return false;

                String fileBasename = Path.GetFileName(filename);

                try
                {
                    // form.plugin is already set, so this change raises
                    // RcptBox_SelectedIndexChanged. onSelectedRecipientChanged may therefore run
                    // twice: once from the event and once just below. Any error from the
                    // assignment is swallowed, and the index then stays as it was, possibly -1.
                    form.RcptBox.SelectedIndex = 0;
                }
                catch
                {
                }
                onSelectedRecipientChanged(form.RcptBox.SelectedIndex);


                /* генерируем новое внутреннее имя для файла - должно быть ГЛОБАЛЬНО уникальным! Ничего страшного страшного, что первоначальное имя потеряно -
                 * оно передается как описание документа и запоминается в таблице! */
                internalName = generateInternalFileName(fileBasename);

                // The check counts non-purged documents that have the same internal name and come
                // from this local organization. A match only asks for confirmation; it does not
                // refuse the import.
                int hasFileWithSuchNameAndStateAlreadyImported = DBHelper.executeScalar<int>("select count(*) from DOCS where DOC_FILENAME=@param1 and DOC_PURGED=CAST(0 as bit) AND DOC_SENDER_ABN_ID=@param2",new object[]{internalName, engine.LocalOrganization.Id});
                if (hasFileWithSuchNameAndStateAlreadyImported > 0)
                {
                    if (!engine.getGUI().showWarningDlg("Документ с таким именем уже импортировался - импортировать повторно?")) return false;
                }

                // docstr was reset to null above. A derived parseAndCheck may fill it; otherwise
                // the raw bytes are decoded with encoding.
                if (docstr == null) docstr = encoding.GetString(content);

                //форматирование для более красивого вывода содержимого в формочке импорта
                try
                {
                    XmlDocument tmpdoc = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while the file
                    // is loaded.
                    tmpdoc.XmlResolver = null;
                    tmpdoc.Load(new MemoryStream(content));
                    docstr = tmpdoc.OuterXml;
                }
                catch
                {
                    /*не XML например; ведь некоторые типы документов не просто разбираются XML-парсером*/
                }

                // The preview is capped at 4096 characters. For example, a 10000-character
                // document shows its first 4096 characters plus a note. The text is appended to
                // whatever the box already holds.
                form.MsgTextBox.Text += docstr.Length > 4096 ? docstr.Substring(0, 4096) + "\r\n[Выведены первые 4кб файла]" : docstr;
                form.SubjectBox.Text = generateDescription();
                form.FileInfoPanel.Text = "Файл: " + fileBasename;
                form.FileNameBox.Text = internalName;
                bool shown = false;
                while (!shown)
                {
                    // In silent mode, or while an auto-script runs, the dialog is skipped and the
                    // preselected recipient and generated name are used.
                    if (!silentMode && !AutoScripterSettings.IsAutoScriptRunning && form.ShowDialog() != DialogResult.OK)
                    {
                        form.Dispose();
                        return false;
                    }

                    // docChecked starts false, so unless a derived class sets it the user must
                    // confirm. This question is asked even when the dialog itself was skipped.
                    if (!docChecked && !engine.getGUI().showWarningDlg("В документе обнаружены ошибки. Все равно продолжить импорт (не рекомендуется) ?"))
                    {
                        return false;
                    }

                    // The recipient and internal name are read back from the form, so any changes
                    // made in the dialog are applied.
                    recipient = rcpts[form.RcptBox.SelectedIndex];
                    internalName = form.FileNameBox.Text;
                    
                    try
                    {
                        // checkImportAvailability refuses an import by throwing. Its message is
                        // shown and nothing has been written yet.
                        checkImportAvailability();
                        shown = true;
                    }
                    catch (Exception e)
                    {
                        engine.getGUI().showErrorMessage("Файл не может быть импортирован", e);
                        form.Dispose();
                        return false;
                    }
                }

                document = new CourierDocument(engine.getDBConnection(), engine);
                // The state becomes the plugin's checked state when docChecked is true, and DRAFT
                // otherwise.
                initDocument(internalName, docChecked);

                document.insert();

                ICourierFilestore filestore = CourierEngine.Instance.getFileStore();
                // The file is stored under the Id assigned by insert(), so the insert must come
                // first.
                filestore.writeFile(document.Id, internalName, content); //кладем на диск полное содержимое документа

                //формируем структурированное отображение общих данных о НБО в базе, а также ссылки на файлы
                XmlDocument xmlContent = generateXmlContent();

                // A false result ends the import with false. The row and file written above are
                // left in place.
                if (!document.insertDocContentXML(xmlContent)) return false;

                document.addDocHistoryItem("INFO", "IMPORT", "Документ импортирован из файла " + filename);
                if (!docChecked)
                    document.addDocHistoryItem("WARN", "CHECK", "Импортированный документ не прошел форматно-логический контроль!");

                // The draft counters are refreshed and the new document is marked as the last
                // selected one.
                engine.getGUI().MainFoldersTree.refreshHotCount(new String[] { "DRAFT", "DRAFT_ALL" });
                engine.getGUI().lastSelectedDocId = document.Id;
            }
            
            return true;
        }

        /// <summary>
        /// Возвращает заголовок формы импорта (перекрывается в плугинах-наследниках!)
        /// </summary>
        /// <returns></returns>
        protected virtual string getFormTitle()
        {
            return "Импорт файла";
        }

        /// <summary>
        /// Собственно инициализация документа. Может переопределяться в наследниках, но не забываем вызывать parent-инициализацию.
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="docChecked"></param>
        protected virtual void initDocument(String fname, bool docChecked)
        {
            String subj = generateDescription();
            // Overrides must call this base method, because document.init runs only here.
            document.init(docType, code, version, fname, subj, engine.LocalOrganization.Id, recipient.Id, docChecked ? (document.getDocPlugin() as DefaultDocumentPlugin).getCheckedDocState() : "DRAFT");
            document.description = subj;
        }

        /// <summary>
        /// Возвращает описание документа (click-through description).
        /// </summary>
        /// <returns></returns>
        protected virtual string generateDescription()
        {
            return "";
        }

        /// <summary>
        /// Проводим формателогичный контроль любого типа документа - расширяется в конкретных плагинах-наследниках.
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <returns>Успех проверки</returns>
        protected virtual bool parseAndCheck(String filename)
        {
            return true;
        }

        /// <summary>
        /// Создаем структуру данных об импортируемом документе (заголовки КО). В случае неуспешной проверки документа - данные сохраняются как есть (возможность последующей работы с документом).
        /// </summary>
        /// <returns>XML-дерево разобранных КО</returns>
        protected override XmlDocument generateXmlContent()
        {
            XmlDocument doc = document.generateXmlHeaders();
            XmlNode docnode = document.getDocumentXmlNode(doc);
            // Marks the document's XML node as imported. addExtraHeaders runs afterwards, when the
            // document fields are already set.
            XmlUtil.setAttrValue(docnode, "Источник", "IMPORTED");
            addExtraHeaders(docnode);
            return doc;
        }

        /// <summary>
        /// Добавление дополнительной информации в XML-отображение импортируемого документа - будет вызываться после генерации ХМЛ-отображения документа в generateXmlContent(), т.е. когда поля в документе уже инициализированы
        /// </summary>
        /// <param name="docnode">Указатель на документ, куда можно будет добавить свои атрибуты (ключевое слово = Документ)</param>
        protected virtual void addExtraHeaders(System.Xml.XmlNode docnode)
        {
        }


    }
}
