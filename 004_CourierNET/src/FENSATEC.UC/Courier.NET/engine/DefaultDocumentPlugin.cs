/*
 * Implements the default behaviour of a document in the exchange client: it decides which actions
 * are visible, enabled and advertised for the current document, then carries the chosen action
 * out. The decisions depend on the document's state string, its direction (incoming or outgoing)
 * and whether it belongs to the current local organization. performAction reloads the document and
 * repeats the isActionEnabled test. It then dispatches on the action name to helpers that change
 * state through document calls and write history items. It also sets GoToFolder and
 * HotCountFoldersToRefresh for the caller to read afterwards. The shared multiDocContext
 * dictionary carries user choices across the documents of one batch: the save folder, the unsign
 * reason and an auto-chosen certificate. Outgoing documents move DRAFT → CHECKED → SIGNING/SIGNED
 * → CRYPTED → SENT, with DELETED and SEND_BLOCKED as side states, and virtual hooks let subclasses
 * change the state names, encoding and attachment rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.GUI;

using MelveLin.GUI;

namespace Courier.NET.engine
{
    public partial class DefaultDocumentPlugin : GenericDocPlugin, IDocumentPlugin
    {
        /// <summary>
        /// Overlay icon indexes; getOverlayIconIndex in this class returns OVERLAY_IMG_NONE, so -1
        /// means no overlay image is drawn.
        /// </summary>
        public const int OVERLAY_IMG_NONE = -1;
        public const int OVERLAY_IMG_OK = 0;
        public const int OVERLAY_IMG_ERR = 1;
        public const int OVERLAY_IMG_WARNING = 2;
        public const int OVERLAY_IMG_QUESTION = 3;

        /// <summary>
        /// isEditApplicable gates EDIT and DELETE_ATTACHMENT in isActionEnabled.
        /// isEditDescApplicable is the only gate of performEditDescription.
        /// </summary>
        protected bool isEditApplicable = true;
        protected bool isEditDescApplicable = false;
        /// <summary>
        /// Besides gating CHECK, this flag picks the UNDELETE target state (DRAFT when true,
        /// CHECKED when false) and forces CHECKED after a successful UNSIGN when false.
        /// </summary>
        protected bool isFormatCheckApplicable = true;

        /// <summary>
        /// Category strings passed to performReplyRetro by the REPLY_RETRO_YES and REPLY_RETRO_NO
        /// branches of performAction.
        /// </summary>
        public const string CatRetro_ACCEPT = "принятьРетроконверсию";
        public const string CatRetro_REJECT = "отвергнутьРетроконверсию";

        /// <summary>
        /// Every action is visible by default; whether it can run is decided separately by
        /// isActionEnabled.
        /// </summary>
        public virtual bool isActionVisible(string actionName)
        {
            return true;
        }

        /// <summary>
        /// Returns false, so ATTACH stays disabled for this plugin even in DRAFT or CHECKED unless
        /// a subclass overrides this.
        /// </summary>
        protected virtual bool isAttachAvailable()
        {
            return false;
        }

        /// <summary>
        /// Compares the action name ordinally against a fixed set and returns false for any unknown
        /// name. Before any name test, actions flagged local-org-only are refused when the document
        /// belongs to another organization. Example: an unread incoming document gives MARK_READ
        /// true and MARK_UNREAD false, and after setRead the two answers swap.
        /// </summary>
        public virtual bool isActionEnabled(string actionName)
        {
            bool isLocalOrg = document.isForLocalOrg();
            if (!isLocalOrg)
            {
                var action = MelveLin.engine.GenericArmEngine.ActionList.getAction(actionName);
                if (action != null && action.IsAvailableInLocalOrgOnly()) return false;
            }
            // Viewing and saving are allowed in every state, subject only to the
            // local-organization filter above.
            if (actionName.Equals("VIEW") || actionName.Equals("VIEW_ATTACHMENT") ||
                actionName.Equals("SAVE") || actionName.Equals("SAVEAS"))
            {
                return true;
            }
            else if (actionName.Equals("MARK_READ"))
            {
                return document.isIncoming && document.isUnread();
            }
            else if (actionName.Equals("MARK_UNREAD"))
            {
                return document.isIncoming && !document.isUnread();
            }
            else if (actionName.Equals("CHECK"))
            {
                // Format checking applies only to outgoing documents that are not service
                // messages, and only when the plugin enables it.
                return isFormatCheckApplicable && !document.isServiceMessage && !document.isIncoming;
            }
            else if (actionName.Equals("CHECK_SIGNATURES"))
            {
                // Signature checking is offered once a document has left drafting; deleted and
                // STORED documents are excluded.
                return !document.state.Equals("DRAFT") && !document.state.Equals("CHECKED") &&
                    !document.state.Equals("DELETED") && !document.state.Equals("STORED");
            }
            else if (actionName.Equals("EDIT"))
            {
                // Editing needs an outgoing document of the local organization still in DRAFT or
                // CHECKED. A signed document must first be unsigned, and UNSIGN puts it back into
                // one of these states.
                return isEditApplicable &&!document.isIncoming && isLocalOrg && (document.state.Equals("DRAFT") || document.state.Equals("CHECKED"));
            }
            else if (actionName.Equals("ATTACH"))
            {
                // Attachments can only be added to outgoing documents that are still unsigned; the
                // final say belongs to isAttachAvailable.
                if (document.isIncoming) {
                    return false;
                }
                else if (!document.state.Equals("DRAFT") && !document.state.Equals("CHECKED"))
                {
                    return false;
                }
                return isAttachAvailable();
            }
            else if (actionName.Equals("SIGN"))
            {
                // SIGNING is included so that further signatures can be added when performSignDoc
                // found the signature set incomplete.
                return isLocalOrg && !document.isIncoming && ((document.state.Equals("DRAFT") || document.state.Equals("CHECKED")) || document.state.Equals("SIGNING"));
            }
            else if (actionName.Equals("CRYPT") || actionName.Equals("SIGN_EXTRA"))
            {
                // Encryption and an extra signature are only possible on a fully signed document
                // of the local organization.
                return document.state.Equals("SIGNED") && isLocalOrg;
            }
            else if (actionName.Equals("SEND"))
            {
                return document.state.Equals("CRYPTED") && isLocalOrg;
            }
            else if (actionName.Equals("UNSIGN"))
            {
                // Signatures can be withdrawn from outgoing non-service documents that are
                // signing, signed or encrypted. In devMode this also applies to DRAFT and CHECKED.
                return !document.isServiceMessage &&
                    !document.isIncoming && ((document.state.Equals("SIGNED") || document.state.Equals("SIGNING")
                    || document.state.Equals("CRYPTED")) || (GenericArmEngine.devMode && (document.state.Equals("DRAFT") || document.state.Equals("CHECKED"))));
            }
            else if (actionName.Equals("UNSIGN_MY")) {
                return false; 
            }
            else if (actionName.Equals("DELETE"))
            {
                // Incoming documents can never be deleted. Outgoing ones can be deleted from any
                // state before sending.
                if (document.isIncoming) return false;
                return document.state.Equals("DRAFT") || document.state.Equals("CHECKED")
                    || document.state.Equals("SIGNING") || document.state.Equals("SIGNED")
                    || document.state.Equals("CRYPTED");
            }
            else if (actionName.Equals("UNDELETE") || actionName.Equals("PURGE"))
            {
                // Restoring and purging apply only to documents already in the recycle state
                // DELETED.
                return document.state.Equals("DELETED");
            }
            else if (actionName.Equals("PROCESS_AGAIN"))
            {
                // Besides the explicit action, VIEW and VIEW_ATTACHMENT use this answer to decide
                // whether to offer reprocessing before opening the document.
                return (document.state.Equals("PROCESSING_ERROR") || document.state.Equals("RECEIVED")) && isLocalOrg;
            }
			else if (actionName.Equals("SAVE_INCOMING_CONTAINER"))
            {
                return document.isIncoming && GenericArmEngine.devMode;
            }
			else if (actionName.Equals("SAVE_FROM_STORE"))
            {
                return (GenericArmEngine.devMode);					
            }
            else if (actionName.Equals("SEND_AGAIN"))
            {
                // Resending is a devMode action for SENT documents whose extended state is empty
                // or ERROR.
                return (GenericArmEngine.devMode && document.state.Equals("SENT") && (string.IsNullOrEmpty(document.extState) || document.extState.Equals("ERROR")));
            }
            else if (actionName.Equals("DELETE_ATTACHMENT"))
            {
                return isEditApplicable && !document.isIncoming && (document.state.Equals("DRAFT") || document.state.Equals("CHECKED"));
            }
            else if (actionName.Equals("ARCHIVEDOC")) {
                // Already archived documents stay enabled because performArchiveAction toggles the
                // flag, so the same action takes them out of the archive.
                return this.document.isArchived || this.document.state.Equals("SENT") || (document.isIncoming && !document.isUnread());
            }
            else if (actionName.Equals("WIZARD"))
            {
                // The wizard is only offered when exactly one document is selected in the list.
                if (engine.getGUI().getSelectedDocs().Count == 1)
                {
                    return (this.document.state == "DRAFT" || this.document.state == "CHECKED" || this.document.state == "SIGNING" || this.document.state == "SIGNED") && isLocalOrg;
                }
                else return false;
            }
            else if (actionName.Equals("SET_GROUP")) {
                // The group can only be set on the first document of a chain, which is the one
                // whose relatedOriginalDocId equals its own Id.
                return document.relatedOriginalDocId == document.Id && engine.isUserGroupModeAllowed();
            }
            else if (actionName.Equals("GO_TO_LOCAL_ORG"))
            {
                return !isLocalOrg;
            }
            else if (actionName.Equals("BLOCK_SEND")) {
                return document.state == "CRYPTED" && GenericArmEngine.devMode;
            }
            else if (actionName.Equals("UNBLOCK_SEND")) {
                return document.state == "SEND_BLOCKED" && GenericArmEngine.devMode;
            }
            else if (actionName.Equals("MARK_AS_SENT")) {
                // MARK_AS_SENT works on a blocked document in any mode, but on a CRYPTED one only
                // in devMode.
                return document.state == "SEND_BLOCKED" || (document.state == "CRYPTED" && GenericArmEngine.devMode);
            }
            else return false;
        }

        /// <summary>
        /// Marks the action suggested as the next step for the current state, for example SIGN when
        /// CHECKED or SIGNING and CRYPT when SIGNED. Apart from ATTACH, these tests do not repeat
        /// the local-organization or direction checks of isActionEnabled.
        /// </summary>
        public virtual bool isActionAdvertised(string actionName)
        {
            if (actionName.Equals("VIEW") || actionName.Equals("SAVE"))
            {
                return true;
            }
            else if (actionName.Equals("EDIT") || actionName.Equals("CHECK"))
            {
                return document.state.Equals("DRAFT");
            }
            else if (actionName.Equals("CHECK_SIGNATURES"))
            {
                // Checking signatures is suggested only for incoming documents that have left
                // drafting and are not deleted.
                return document.isIncoming && document.state != "DRAFT" && document.state != "CHECKED" &&
                    document.state != "DELETED";
            }
            else if (actionName.Equals("SIGN"))
            {
                return document.state.Equals("CHECKED") || document.state.Equals("SIGNING");
            }
            else if (actionName.Equals("CRYPT"))
            {
                return document.state.Equals("SIGNED");
            }
            else if (actionName.Equals("SEND"))
            {
                return document.state.Equals("CRYPTED");
            }
            else if (actionName.Equals("PROCESS_AGAIN"))
            {
                return document.state.Equals("PROCESSING_ERROR");
            }
            else if (actionName.Equals("WIZARD"))
            {
                if (engine.getGUI().getSelectedDocs().Count == 1)
                {
                    return this.document.state == "DRAFT" || this.document.state == "CHECKED" || this.document.state == "SIGNING" || this.document.state == "SIGNED";
                }
                else return false;
            }
            else if (actionName.Equals("ATTACH"))
            {
                // ATTACH is advertised exactly when it is enabled.
                return isActionEnabled("ATTACH");
            }
            else return false;
        }

        /// <summary>
        /// Default document type stored with every attachment; subclasses can choose it per file.
        /// </summary>
        protected virtual string getAttacmentDocType(string file)
        {
            return "Вложение";
        }

        /// <summary>
        /// A null file name from the dialog means the user cancelled, and nothing is attached.
        /// </summary>
        protected virtual void performAttachAction()
        {
            var file = MelveLin.GUI.GenericArmGUI.showOpenFileDlg("Выберите файл для вложения", "");
            if (file != null) attachFile(file);
        }

        protected virtual bool isFileAttacheable(string file)
        {
            return true;
        }

        /// <summary>
        /// Stores the file against the document, bumps lastEditedDate, reloads the new attachment
        /// by id, runs the afterAddAttachment hook, writes history and refreshes the attachment
        /// list. Any exception is shown to the user and logged rather than rethrown. Steps that
        /// already succeeded, such as storing the file, therefore stay in effect.
        /// </summary>
        public virtual void attachFile(string file)
        {
            try
            {
                if (!isFileAttacheable(file)) return;
                int attId = document.attachFile(file, getAttacmentDocType(file));
                document.lastEditedDate = DateTime.Now;
                document.update();
                CourierAttachment att = new CourierAttachment();
                // Reloading by the returned id gives the hook and the history message the stored
                // FileName.
                att.getById(attId);
                afterAddAttachment(att);
                document.addDocHistoryItem("INFO", "ATTACH", "Добавлено вложение: "+att.FileName);
                engine.getGUI().fillAttachmentsList(document);
            }
            catch (Exception e)
            {
                CourierGUI.Instance.showWarningMessage("Ошибка добавления вложения:\r\n" + e.Message, null);
                RennefenLogger.error("Ошибка добавления вложения " + file, e);
            }
        }

        /// <summary>
        /// The parameter "CONTAINER" saves the transport container. Any other value is split on
        /// space, comma or semicolon into flags for saveDocument. Example: "WITHSIGN,WITHATT"
        /// becomes ["WITHSIGN", "WITHATT"]. Empty entries from doubled separators are harmless
        /// because only IndexOf is used on the list.
        /// </summary>
        protected void performSaveAction(string parameter, bool saveAs)
        {
            if (parameter.Equals("CONTAINER"))
            {
                saveTransportContainer();
            }
            else
            {
                List<string> paramList = parameter.Split(" ,;".ToArray()).ToList();
                string filename = document.filename;
                string savename;
                if (saveAs)
                {
                    // Save-as asks for a file name, filtering the dialog by the extension of the
                    // document's own file.
                    savename = MelveLin.GUI.GenericArmGUI.showSaveFileDlg("Сохранение файла",
                    "Файлы|*" + Path.GetExtension(filename), filename);
                    if (savename == null) return;
                }
                else
                {
                    // A plain save asks for a folder once per batch and stores it in
                    // multiDocContext under "SaveDir" for the following documents. If the user
                    // cancels, a bare object is stored instead. For later documents `v as string`
                    // then yields null and they return without asking again.
                    string savedir = "";
                    object v;
                    if (!multiDocContext.TryGetValue("SaveDir", out v))
                    {
                        using (FolderBrowserDialog dlg = new FolderBrowserDialog() { Description = "Укажите каталог для сохранения" })
                            if (dlg.ShowDialog() != DialogResult.OK)
                            {
                                multiDocContext["SaveDir"] = new object();
                                return;
                            }
                            else
                            {
                                savedir = dlg.SelectedPath;
                                if (savedir.StartsWith(Application.StartupPath))
                                {
                                    // Saving into the application's startup folder or below is
                                    // refused by throwing, which ends this save and is left to the
                                    // caller to report.
                                    throw new Exception("Во избежание порчи данных или ПО запрещается сохранять файлы внутрь рабочего каталога и подкаталогов!");
                                }
                                multiDocContext["SaveDir"] = savedir;
                            }
                    }
                    else
                    {
                        savedir = v as string;
                        if (savedir == null) return;
                    }
                    // The file is written under the document's own name inside the chosen folder.
                    savename = Path.Combine(savedir, Path.GetFileName(document.filename));
                    
                }
                saveDocument(paramList, savename);
            }
        }

        /// <summary>
        /// Writes the main content, then, depending on the flags, signatures as name.sign1,
        /// name.sign2 and so on, and attachments beside it. Under WITHALL each attachment's
        /// signatures are written too. A counter feeds the final message. Example: a document with
        /// 2 signatures and 1 attachment with 1 signature, saved with WITHALL, gives 1 + 2 + 1 + 1
        /// = 5 files.
        /// </summary>
        public void saveDocument(List<string> paramList, string savename)
        {
            string filename = document.filename;
            string basedir = Path.GetDirectoryName(savename);
            
            var content = document.getDocContent();

            // The startup-folder check is repeated here because saveDocument is public and can
            // receive a path that did not come through performSaveAction.
            if (savename.StartsWith(Application.StartupPath))
            {
                throw new Exception("Во избежание порчи данных или ПО запрещается сохранять файлы внутрь рабочего каталога и подкаталогов!");
            }

            // Renaming an XML file needs confirmation; the comparison ignores case, so a change in
            // letter case alone does not prompt. Declining throws RegularExceptionWithMessage
            // tagged "INFO", which ends the save before any file is written.
            if (!filename.Equals(Path.GetFileName(savename), StringComparison.CurrentCultureIgnoreCase) &&
                filename.ToLower().EndsWith(".xml"))
            {
                if (!engine.getGUI().showWarningDlg("Изменение имени файла может привести к ошибке его импорта, т.к. некоторые части имени соответствуют идентификатору отправителя, получателя и другой служебной информации.\r\nСохранить изменения?", null))
                    throw new RegularExceptionWithMessage("Действие отменено", "INFO");
            }

            File.WriteAllBytes(savename, content);
            int savedFilesCount = 1;

            if (paramList.IndexOf("WITHSIGN") >= 0 || paramList.IndexOf("WITHALL") >= 0)
            {
                List<CourierSignature> sigs = document.getSignatures(false, false);
                int i = 1;
                foreach (CourierSignature sig in sigs)
                {
                    File.WriteAllBytes(savename + ".sign" + (i++), sig.File);
                    ++savedFilesCount;
                }
            }
            if (paramList.IndexOf("WITHATT") >= 0 || paramList.IndexOf("WITHALL") >= 0)
            {
                List<CourierAttachment> attachments = document.getAttachments();
                foreach (CourierAttachment attachment in attachments)
                {
                    // Attachments are written under their bare file name into the folder of the
                    // main file.
                    string attFilename = basedir + Path.DirectorySeparatorChar + Path.GetFileName(attachment.FileName);
                    File.WriteAllBytes(attFilename, attachment.getFile());
                    ++savedFilesCount;
                    // Attachment signatures are saved only for WITHALL; WITHATT alone writes just
                    // the attachment files.
                    if (paramList.IndexOf("WITHALL") >= 0)
                    {
                        int i = 1;
                        var lstSign = attachment.getSignatures();
                        foreach (CourierSignature sig in lstSign)
                        {
                            File.WriteAllBytes(attFilename + ".sign" + (i++), sig.File);
                            ++savedFilesCount;
                        }
                    }
                }
            }

            // A history entry is written only in corporate mode, while the success message with
            // the file count is always shown.
            if (CourierEngine.CorporateMode) document.addDocHistoryItem("INFO", "SAVE", "Документ сохранен на диск" + (paramList.Count > 0 ? "" : " (" + TextUtils.getCommaSeparatedList(paramList, false, " ") + ")"));
            this.engine.getGUI().showMessage("Операция завершена успешно, сохранен(о) " + TextUtils.verboseFileNum(savedFilesCount), null);
        }

        /// <summary>
        /// Default name under which the transport container is kept in the file store: the document
        /// file name plus ".zip".
        /// </summary>
        protected virtual string getTransportContainerNameInFilestore()
        {
            return document.filename + ".zip";
        }

        /// <summary>
        /// Suggests the MailAttachmentName header as the file name and falls back to the file-store
        /// name when the header is empty. The content is read from the file store, first under the
        /// store name. If that fails and the names differ, it tries the header name and then the
        /// header name plus ".zip". A missing container or a read error is shown as an error and
        /// ends the action before any file is written.
        /// </summary>
        protected virtual void saveTransportContainer()
        {
            string name = getTransportContainerNameInFilestore();
            string filename = document.getHeader("MailAttachmentName");
            if (string.IsNullOrEmpty(filename)) filename = name;
            string savename = MelveLin.GUI.GenericArmGUI.showSaveFileDlg("Сохранение файла",
                "Файлы|*" + Path.GetExtension(filename), filename);
            if (savename == null) return;
            string basedir = Path.GetDirectoryName(savename);
            byte[] content = null;
            try
            {
                content = engine.Filestore.readFile(document.Id, name, false);
                if (content == null && name != filename)
                {
                    name = document.getHeader("MailAttachmentName");
                    content = engine.Filestore.readFile(document.Id, filename, false);
                    if (content == null) content = engine.Filestore.readFile(document.Id, filename + ".zip", false);
                }
                if (content == null) throw new Exception("Контейнер не обнаружен.");
            }
            catch (Exception e)
            {
                engine.getGUI().showErrorMessage("Не удалось обнаружить файл контейнера! Возможно, он еще не создан (см. статус документа) или отсутствует по технологии обмена.", e);
                return;
            }
            // The startup-folder check runs after the container has been read, and throws instead
            // of showing a message.
            if (savename.StartsWith(Application.StartupPath))
            {
                throw new Exception("Во избежание порчи данных или ПО запрещается сохранять файлы внутрь рабочего каталога и подкаталогов!");
            }
            File.WriteAllBytes(savename, content);
            engine.getGUI().showMessage("Файл успешно сохранен!", null);
        }

        /// <summary>
        /// Windows-1251 is the default text encoding; performCheckAction falls back to it when the
        /// encoding cannot be read from the content.
        /// </summary>
        public virtual Encoding getDocumentEncoding()
        {
            return Encoding.GetEncoding(1251);
        }

        /// <summary>
        /// Reloads the document by Id first, so that the enabled test and the action both see the
        /// current database row, then refuses disabled actions with false. GoToFolder starts from
        /// the action list entry, and branches may override it or clear it. Most branches return
        /// true on success and false when the user cancels or a step fails.
        /// </summary>
        public virtual bool performAction(string actionName, string parameter, params object[] targets)
        {
            var action = GenericArmEngine.ActionList.getAction(actionName);
            document.getById(document.Id);
            if (!isActionEnabled(actionName)) return false;
            if (action != null)
            {
                GoToFolder = action.GoToFolder;
            }
            if (actionName.Equals("VIEW"))
            {
                // For a document received with an error, the user is offered reprocessing instead
                // of viewing; accepting runs performProcessAgain and ends the VIEW action there.
                if (isActionEnabled("PROCESS_AGAIN")
                    && engine.getGUI().showWarningDlg("Данный документ, судя по статусу, был принят с ошибкой.\r\n"
                    + "В зависимости от типа ошибки (например, не удалось расшифровать или проверить ЭП) Вам либо не удастся просмотреть его, либо Вы не будете уверены в юрзначимости содержимого, и так далее.\r\n"
                    + "Попытаться переобработать документ прямо сейчас?", null))
                {
                    performProcessAgain();
                    return true;
                }
                // The edit plugin does the actual viewing and shares multiDocContext with this
                // plugin. It is asked about adding signature information only when it is a
                // DefaultEditDocPlugin that supports this.
                IEditDocPlugin ep = engine.PluginsManager.getEditDocPlugin(document);
                ep.multiDocContext = multiDocContext;
                if (ep is DefaultEditDocPlugin)
                {
                    DefaultEditDocPlugin dep = ep as DefaultEditDocPlugin;
                    if (dep.isAddingSignaturesInfoToXmlAvailable())
                    {
                        dep.IsAddingSignaturesToViewNeeded = CourierGUI.Instance.showConfirmDlgYesNo("Добавить в печатное представление информацию об ЭП, которыми подписан данный документ?", null);
                    }
                }
                try
                {
                    // The parameter "TEXT" selects the plain-text view; any other value selects
                    // the normal view.
                    if (parameter.Equals("TEXT"))
                    {
                        ep.viewDocAsText();
                    }
                    else
                    {
                        ep.view();
                    }
                    if (CourierEngine.CorporateMode) document.addDocHistoryItem("INFO", "VIEW", "Документ просмотрен");
                }
                catch (Exception e)
                {
                    // If viewing an unread document fails, the user may clear its unread flag.
                    // Refusing returns false; agreeing falls through to setRead below. For a read
                    // document the error is only shown.
                    if (document.isUnread())
                    {
                        if (!CourierGUI.Instance.showErrorDlg("Ошибка просмотра документа: " + e.Message + "\r\nВы можете сбросить флаг \"Не прочитан\", если желаете разрешить для этого документа перенос в архив.Производите эту операцию лишь в крайнем случае, для документов, которые невозможно корректно переобработать.\r\nСнять флаг\"Не прочитан\"?")) return false;
                    }
                    else
                    {
                        CourierGUI.Instance.showErrorMessage("Ошибка просмотра документа", e);
                    }
                }
                // The batch abort flag is taken from the edit plugin, and GoToFolder is cleared so
                // that viewing does not move the user to another folder.
                multiDocAbort = ep.multiDocAbort;
                GoToFolder = null;

                // Once viewed, an unread document is marked read. The selected list row gets the
                // list's normal font, and the selection handler is re-run so the panels update.
                // Errors in this cosmetic step are swallowed. Hot counts for the unread folders
                // are refreshed, and the current folder is reselected if it is one of them.
                if (document.isUnread())
                {                    
                    document.setRead();
                    try
                    {
                        CourierNETMainForm mainForm = GenericArmGUI.mainForm as CourierNETMainForm;
                        if (GenericArmGUI.DocList.Visible)
                        {
                            GenericArmGUI.DocList.SelectedItems[0].Font = GenericArmGUI.DocList.Font;
                            mainForm.DocList_ItemSelectionChanged(mainForm.DocList, null);
                        }
                        else
                        {
                            (GenericArmGUI.mainForm as CourierNETMainForm).RelatedDocList.SelectedItems[0].Font = GenericArmGUI.DocList.Font;
                            mainForm.RelatedDocList_ItemSelectionChanged(mainForm.RelatedDocList, null);
                        }
                    }
                    catch { }
                    MelveLin.GUI.GenericArmGUI.getInstance().MainFoldersTree.refreshHotCount("UNREAD_MESSAGES", "INCOMING_FZ229");
                    string currentFolder = CourierGUI.Instance.currentFolder.name;
                    if (currentFolder == "UNREAD_MESSAGES" || currentFolder == "INCOMING_FZ229") CourierGUI.Instance.selectFolder(CourierGUI.Instance.currentFolder.name);
                }
                return true;
            }
            else if (actionName.Equals("VIEW_ATTACHMENT"))
            {
                if (isActionEnabled("PROCESS_AGAIN")
                    && engine.getGUI().showWarningDlg("Данный документ, судя по статусу, был принят с ошибкой.\r\n"
                    + "В зависимости от типа ошибки (например, не удалось расшифровать или проверить ЭП) Вам либо не удастся просмотреть его, либо Вы не будете уверены в юрзначимости содержимого, и так далее.\r\n"
                    + "Попытаться переобработать документ прямо сейчас?", null))
                {
                    performProcessAgain();
                    return true;
                }
                // Exactly one target is expected. It is cast with `as`, so a target of another
                // type gives a null attachment.
                if (targets.Length != 1) return false;
                IEditDocPlugin ep = engine.PluginsManager.getEditDocPlugin(document);
                ep.multiDocContext = multiDocContext;
                CourierAttachment att = targets[0] as CourierAttachment;
                if (parameter.Equals("TEXT"))
                {
                    ep.viewAttachmentAsText(att);
                }
                else
                {
                    // The signature-information question is asked only for non-text views and only
                    // when the plugin supports it for this attachment's file name.
                    DefaultEditDocPlugin epc = ep as DefaultEditDocPlugin;
                    if (epc != null && epc.isAddingSignaturesInfoToXmlAvailable(att.FileName))
                    {
                        epc.IsAddingSignaturesToViewNeeded = CourierGUI.Instance.showConfirmDlgYesNo("Добавить в печатное представление информацию об ЭП, которыми подписано данное вложение?", null);
                    }
                    ep.viewAttachment(att, parameter);
                }
                if (CourierEngine.CorporateMode) document.addDocHistoryItem("INFO", "VIEW", "Вложение просмотрено (" + att.FileName + ")");
                multiDocAbort = ep.multiDocAbort;
                GoToFolder = null;
                return true;
            }
            else if (actionName.Equals("EDIT"))
            {
                // The parameter "DESC" edits only the description and leaves the content editor
                // unused.
                if (parameter == "DESC")
                {                    
                    bool performEditStatus =  performEditDescription();
                    if (performEditStatus)                    
                        MelveLin.GUI.GenericArmGUI.getInstance().selectGUIFolder(action.GoToFolder, document.Id);                    
                    return performEditStatus;
                }
                // In multi-user mode the extended state "EDITING" marks the document during
                // editing and is cleared on each exit path below.
                IEditDocPlugin ep = engine.PluginsManager.getEditDocPlugin(document);
                ep.multiDocContext = multiDocContext;
                if (this.engine.dbAdapter.isMultiUser) document.updateDocExtState("EDITING");
                // After each accepted edit the document is checked silently with a Cancel button
                // enabled. OK, or None when there was no error dialog, ends editing with true.
                // Cancel or any other dialog result reopens the editor, and when the editor itself
                // is closed without saving the method returns false.
                while (ep.edit())
                {
                    DialogResult dialogResult = DialogResult.Cancel;
                    performCheckAction(null, true, true, out dialogResult);

                    MelveLin.GUI.GenericArmGUI.getInstance().selectGUIFolder(action.GoToFolder, document.Id);                    
                    if (dialogResult == DialogResult.OK || dialogResult == DialogResult.None)
                        {
                            if (this.engine.dbAdapter.isMultiUser) document.updateDocExtState("");
                            return true;
                        }
                }
                if (this.engine.dbAdapter.isMultiUser) document.updateDocExtState("");                
                multiDocAbort = ep.multiDocAbort;
                return false;
            }
            else if (actionName.Equals("ATTACH"))
            {
                performAttachAction();
                return true;
            }
            else if (actionName.Equals("REPLY"))
            {
                performReplyAction();
                return true;
            }
            else if (actionName.Equals("REPLY_RETRO_YES"))
            {
                if (MelveLin.GUI.GenericArmGUI.getInstance().showWarningDlg("Вы подтверждаете соответствие полученных сведений ранее представленным Вами отчетам в СФР.\r\nДокумент будет подписан Вашей подписью.\r\nИнспекция будет уведомлена о приеме автоматически.", "Внимание", null))
                {
                    performReplyRetro(CatRetro_ACCEPT);
                    return true;
                }
                else return false;
            }
            else if (actionName.Equals("REPLY_RETRO_NO"))
            {
                if (MelveLin.GUI.GenericArmGUI.getInstance().showWarningDlg("Вы отказываетесь подтвердить соответствие полученных сведений ранее представленным Вами отчетам в СФР.\r\nИнспекция будет уведомлена об отказе автоматически.", "Внимание", null))
                {
                    performReplyRetro(CatRetro_REJECT);
                    return true;
                }
                else return false;
            }
            else if (actionName.Equals("DELETE_ATTACHMENT"))
            {
                // The parameter carries the attachment id; int.Parse throws on a non-numeric
                // value.
                performDeleteAttachmentAction(int.Parse(parameter));
                return true;
            }
            else if (actionName.Equals("SAVE"))
            {
                performSaveAction(parameter, false);
                return true;
            }
            else if (actionName.Equals("SAVEAS"))
            {
                performSaveAction(parameter, true);
                return true;
            }
            else if (actionName.Equals("ARCHIVEDOC"))
            {
                performArchiveAction(parameter);
                return true;
            }
            else if (actionName.Equals("MARK_READ"))
            {
                // The parameter "CHAIN" marks the whole chain read; any other value marks only
                // this document.
                performMarkReadAction(parameter);
                GoToFolder = action.GoToFolder;
                setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                return true;
            }
            else if (actionName.Equals("MARK_UNREAD"))
            {
                performMarkUnreadAction();
                GoToFolder = action.GoToFolder;
                setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                document.addDocHistoryItem("INFO", "VIEW", "Документ помечен непросмотренным");
                return true;
            }
            else if (actionName.Equals("CHECK"))
            {                
                DialogResult dr;
                // The cast to CourierAction assumes the action list entry is of that type; the
                // dialog result is not needed for an explicit check.
                return performCheckAction((CourierAction)action, false, false, out dr);
            }
            else if (actionName.Equals("CHECK_SIGNATURES"))
            {
                engine.checkCurrentDocSignatures();
                return true;
            }
            else if (actionName.Equals("SIGN") || actionName.Equals("SIGN_EXTRA"))
            {
                // A 40-character parameter is looked up as a CERT_SIGN_STAMP of the current user.
                // A found certificate is cached under "AUTOCHOSENCERT <flags>", so performSignDoc
                // signs without showing the chooser. Lookup errors are ignored, and the chooser is
                // then shown as usual.
                if (!string.IsNullOrWhiteSpace(parameter) && parameter.Length == 40)
                {
                    try
                    {
                        string k = "AUTOCHOSENCERT " + permittedSignFlags.ToString();
                        if (!multiDocContext.ContainsKey(k))
                        {
                            var cert = AGenericDBRecord.get<CourierCert>("CERT_USER_ID=@param1 && CERT_SIGN_STAMP=@param2", new object[] { this.engine.User.Id, parameter });
                            if (cert != null) multiDocContext[k] = cert;
                        }
                    }
                    catch {}
                }
                return performSignDoc();
            }
            else if (actionName.Equals("UNSIGN"))
            {
                // The reason for withdrawing signatures is asked once per batch and kept in
                // multiDocContext under "UnsignReason". Cancelling the input asks whether to go on
                // without a reason. Agreeing stores a placeholder, and refusing returns false.
                ISignDocPlugin sdp = engine.PluginsManager.getSignDocPlugin(document);
                sdp.multiDocContext = multiDocContext;
                object uReason = null;
                if (!multiDocContext.TryGetValue("UnsignReason", out uReason))
                {
                    // The progress form is hidden before the input dialog is shown.
                    GenericArmGUI.hideProgressForm();
                    uReason = GenericArmGUI.getSimpleTextInputFromUser("Укажите причину отзыва ЭП, для внесения в Журнал", "", "", 100);
                    if (uReason == null) {
                        if (!GenericArmGUI.getInstance().showWarningDlg("Отозвать ЭП без указания причины?", null)) return false;
                        uReason = "[Не указана]";
                    }
                    multiDocContext.Add("UnsignReason", uReason);
                }

                // After the sign plugin withdraws the signatures, the document's own signatures
                // are removed. Its earlier state is then restored from the XML header written by
                // performSignDoc in the form "STATE[ EXTSTATE]". Example: "CHECKED EDITING"
                // restores state CHECKED and extState EDITING. Only DRAFT and CHECKED are accepted
                // as restored states.
                if (sdp.unsign())
                {
                    document.unsign();
                    if (!isFormatCheckApplicable) document.state = "CHECKED";

                    //Применяем старый статус.
                    var xDoc = document.getDocumentXmlNode();
                    var xsd = document.getXmlDocHeader(xDoc, "СтатусДоПодп");
                    if (!string.IsNullOrWhiteSpace(xsd))
                    {
                        string[] xsds = xsd.Split(' ');
                        try
                        {
                            if (xsds[0] == "DRAFT" || xsds[0] == "CHECKED")
                            {
                                document.state = xsds[0];
                                if (xsds.Length > 1) document.extState = xsds[1];
                            }
                        }
                        catch { }
                    }
                    // The restored state is saved in one update before the folder targets and the
                    // warning-level history entry with the reason are set.
                    document.update();

                    GoToFolder = action.GoToFolder;
                    setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                    document.addDocHistoryItem("WARN", "UNSIGN", "Отзыв ЭП. Причина: " + uReason.ToString());
                    return true;
                }
                else return false;
            }
            else if (actionName.Equals("CRYPT"))
            {
                // Folder and hot-count targets are set only when encryption succeeded; errors from
                // performCryptDoc propagate as exceptions.
                bool result = performCryptDoc();
				if (result) {
                    GoToFolder = action.GoToFolder;
                    setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());                
                }
                return result;
            }
            else if (actionName.Equals("DELETE"))
            {
                bool result = performDelete(parameter);
                if (result)
                {
                    GoToFolder = action.GoToFolder;
                    setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                }
                return result;
            }
            else if (actionName.Equals("PURGE"))
            {
                return performPurge(action);
            }
            else if (actionName.Equals("UNDELETE"))
            {
                // A restored document goes back to DRAFT when format checking applies, so it must
                // be checked again; otherwise it goes to CHECKED.
                string newState = isFormatCheckApplicable ? "DRAFT" : "CHECKED";
                document.updateDocState(newState);
                document.addDocHistoryItem("INFO", "UNDELETE", "Документ восстановлен из корзины");
                GoToFolder = action.GoToFolder;
                setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                return true;
            }
            else if (actionName.Equals("PROCESS_AGAIN"))
            {
                performProcessAgain();                
                GoToFolder = action.GoToFolder;
                setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                return true;
            }
            else if (actionName.Equals("SAVE_INCOMING_CONTAINER"))
            {
                performSaveIncomingContainerAction();
                return true;
            }
            else if (actionName.Equals("SAVE_FROM_STORE"))
            {
                performSaveFileFromStoreAction();
                return true;
            }
            else if (actionName.Equals("SEND_AGAIN"))
            {
                // The SENT state is checked again here, and a dialog is shown before the send flag
                // is reset.
                if (!document.state.Equals("SENT"))
                {
                    engine.getGUI().showWarningDlg("Это действие применимо только к сообщениям, имеющим статус \"Отправлено\"!", null);
                    return false;
                }
                else if (!engine.getGUI().showWarningDlg("Сбросить флаг отправки для файла " + document.filename + "?\r\n(Рекомендуется проконсультироваться со Службой Поддержки)", null))
                    return false;
                else
                {
                    // Returning the document to CRYPTED with an empty extended state queues it
                    // again, as the message to the user states.
                    document.updateDocState("CRYPTED", "");
                    document.addDocHistoryItem("INFO", "SEND_AGAIN", "Файл поставлен в очередь на повторную отправку");
                    engine.getGUI().showMessage("Файл " + document.filename + " будет отправлен в ближайшем сеансе связи!", null);
                    engine.getGUI().selectFolder(action.GoToFolder);
                    GoToFolder = action.GoToFolder;
                    setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
                    return true;
                }
            }
            else if (actionName.Equals("WIZARD")) 
            {
                // The wizard is built from the document selected in the GUI rather than from this
                // plugin's document; isActionEnabled ensures only one is selected.
                var wizard = new CourierDocWizard((CourierDocument)CourierEngine.Instance.getGUI().getSelectedDocument());
                wizard.askForStart = false;
                return wizard.Run();
            }
            else if (actionName.Equals("SEND"))
            {
                // Sending is delegated to the engine's MAIL action for all queued documents.
                return engine.performAction("MAIL");
            }
            else if (actionName.Equals("SET_GROUP")) {
                performSetAccessGroup();
                return true;
            }
            else if (actionName.Equals("GO_TO_LOCAL_ORG"))
            {
                return performSwitchToLocalOrg();
            }
            else if (actionName.Equals("BLOCK_SEND"))
            {
                document.addDocHistoryItem("WARN", "MAIL", "Вручную БЛОКИРОВАЛИ отправку документа");
                document.updateDocState("SEND_BLOCKED");
                return true;
            }
            else if (actionName.Equals("UNBLOCK_SEND"))
            {
                document.addDocHistoryItem("WARN", "MAIL", "Вручную разблокировали отправку документа");
                document.updateDocState("CRYPTED");
                return true;
            }
            else if (actionName.Equals("MARK_AS_SENT")) {
                document.addDocHistoryItem("WARN", "MAIL", "Вручную выставили статус ОТПРАВЛЕН (документ не отправлялся через АРМ)");
                document.updateDocState("SENT");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The document's own organization is the receiver for incoming and the sender for outgoing
        /// documents, and it must be of the same type as the current local organization. The user
        /// is reloaded by login under that organization, the organization is switched and saved as
        /// lastAbnId in the settings, and the GUI is reloaded. The folder and document id are
        /// captured before the reload so the same view can be restored afterwards.
        /// </summary>
        private bool performSwitchToLocalOrg()
        {
            CourierGUI gui = CourierGUI.Instance;
            CourierAbonent newLocalOrg = AGenericDBRecord.getById<CourierAbonent>(document.isIncoming ? document.receiverAbnId : document.senderAbnId);
            if (newLocalOrg.type != engine.LocalOrganization.type)
            {
                gui.showWarningMessage("Тип локальной организации для этого документа не совпадает с текущей!", null);
                return false;
            }
            else
            {
                MelveLin.engine.GenericArmFolder folder = gui.currentFolder;
                int docId = document.Id;
                CourierUser cu = new CourierUser();
                cu.getByLogin(engine.User.login, newLocalOrg.Id);
                engine.setUserWithoutRelogin(cu);
                engine.setLocalOrganization(newLocalOrg);
                CourierNETLib.Properties.Settings.Default.lastAbnId = newLocalOrg.Id;
                CourierNETLib.Properties.Settings.Default.Save();
                engine.reloadGUI();
                gui.lastSelectedDocId = docId;
                gui.selectFolder(folder.name);
                return true;
            }
        }

        /// <summary>
        /// The user picks a group, then confirms a change covering every document that shares this
        /// chain's relatedOriginalDocId, ordered by DOC_ID. Only documents whose group differs are
        /// updated, and a null group or a refusal leaves everything unchanged.
        /// </summary>
        protected virtual void performSetAccessGroup() {
            CourierUserGroup group = document.selectGroupForPrimaryDocument(true, false);
            if (group == null) return;
            List<CourierDocument> chain = AGenericDBRecord.getAll<CourierDocument>(
                "DOC_ORIG_REL_DOC_ID=@param1", "DOC_ID", new object[] { document.relatedOriginalDocId });
            if (!CourierGUI.Instance.showWarningDlg(string.Format("Изменить группу доступа для документа {0} и всей цепочки документооборота ({1}) на '{2}'?",
                document.filename, TextUtils.verboseDocNum(chain.Count), group.Name), null)) return;
            foreach (CourierDocument doc in chain)
            {
                if (doc.groupId != group.Id)
                {
                    doc.setDocGroup(group.Id);
                }
            }
            this.engine.getGUI().refreshDocList1();
        }

        /// <summary>
        /// Signatures are removed and the document is moved to DELETED. Service messages are first
        /// confirmed and then also flagged DOC_PURGED at once, so they skip the recycle step.
        /// Declining that confirmation returns false with no change.
        /// </summary>
        protected virtual bool performDelete(string parameter)
        {
            if (document.isServiceMessage &&
                !engine.getGUI().showWarningDlg("Служебное сообщение " + document.filename + " будет удалено мимо корзины (полное удаление).\r\nУдалить?", null)) return false;

            document.unsign();
            document.updateDocState("DELETED");
            document.addDocHistoryItem("INFO", "DELETE", "Документ перемещен в корзину");
            if (document.isServiceMessage)
            {
                document.isPurged = true;
                document.updateColumnValue("DOC_PURGED", document.isPurged);
                document.addDocHistoryItem("INFO", "PURGE", "Документ полностью удален");
                engine.getGUI().refreshDocList1();
            }
            return true;
        }

        /// <summary>
        /// Matches the extended state either exactly or with an "UNREAD " prefix; for example
        /// "UNREAD ERROR" matches the argument "ERROR".
        /// </summary>
        protected bool isDocInExtStatesIncludingUnread(params string[] extStates) {
            foreach (string state in extStates) {
                if (document.extState == state || document.extState == "UNREAD " + state) return true;       
            }
            return false;
        }

        /// <summary>
        /// Removes signatures, sets the purge flag, deletes the main file from the file store and
        /// deletes every attachment. The document row itself is only updated with DOC_PURGED and is
        /// not deleted here.
        /// </summary>
        private bool performPurge(MelveLin.engine.GenericArmAction action)
        {
            document.unsign();
            document.isPurged = true;
            document.updateColumnValue("DOC_PURGED", document.isPurged);
            document.addDocHistoryItem("INFO", "PURGE", "Документ полностью удален");
            this.engine.Filestore.deleteFile(document.Id, document.filename);
            List<CourierAttachment> atts = document.getAttachments();
            foreach (CourierAttachment att in atts)
            {
                att.delete();
            }
            GoToFolder = action.GoToFolder;
            setHotCountFoldersToRefresh(action.UpdateHotCountFolders.ToArray());
            this.engine.getGUI().refreshDocList1();
            return true;
        }

        private void performMarkReadAction(string parameter)
        {
            if (parameter == "CHAIN")
            {
                // The chain covers incoming documents addressed to the current local organization
                // that share this chain's original id and whose state contains PROCESSED. Only
                // those still unread are changed and get a history entry.
                var lstChain = AGenericDBRecord.getAll<CourierDocument>(
                    "DOC_RECIPIENT_ABN_ID=@param1 AND DOC_ORIG_REL_DOC_ID=@param2 AND DOC_INCOMING=1 AND DOC_STATE LIKE '%PROCESSED%'",
                    "DOC_ID", new object[] { this.engine.LocalOrganization.Id, document.relatedOriginalDocId });
                foreach (CourierDocument doc in lstChain)
                {
                    if (doc.isUnread())
                    {
                        doc.setRead();
                        doc.addDocHistoryItem("INFO", "VIEW", "Документ помечен просмотренным");
                    }
                }
            }
            else
            {
                // A single outgoing document gets only the history entry, because only incoming
                // documents carry the read flag here.
                if (document.isIncoming) document.setRead();
                document.addDocHistoryItem("INFO", "VIEW", "Документ помечен просмотренным");
            }
        }

        private void performMarkUnreadAction()
        {
            if (document.isIncoming) document.setUnread();
        }

        /// <summary>
        /// loadIncomingContainerFile also returns, through zipname, the name under which the
        /// container was found, and that name is suggested in the save dialog.
        /// </summary>
        protected virtual void performSaveIncomingContainerAction()
        {
            string zipname = document.filename;
            byte[] bb = loadIncomingContainerFile(ref zipname);
            if (bb == null) throw new Exception("Не удалось найти контейнер для сохранения!");
            string savename = MelveLin.GUI.GenericArmGUI.showSaveFileDlg("Сохранение файла",
                "*.*|Все Файлы", zipname);
            if (string.IsNullOrEmpty(savename)) return;
            File.WriteAllBytes(savename, bb);
            CourierGUI.Instance.showMessage("Файл успешно сохранен!", null);
        }

        /// <summary>
        /// Lists every file stored for the document in a selection dialog, reads the chosen one and
        /// saves it where the user says. Cancelling either dialog ends the action quietly.
        /// </summary>
        private void performSaveFileFromStoreAction()
        {
            List<string> list = CourierEngine.Instance.Filestore.getAssociatedFilenames(document.Id, "");
            string fname = null;
            using (var dlg = new SelectListItemForm())
            {
                dlg.fillColumns("Наименование");
                foreach (var file in list)
                {
                    var item = new ListViewItem(file);
                    item.Tag = file;
                    dlg.list.Items.Add(item);
                }
                fname = dlg.selectItem() as string;
            }
            if (string.IsNullOrEmpty(fname)) return;
            byte[] bb = CourierEngine.Instance.Filestore.readFile(document.Id, fname, true);
            string savename = MelveLin.GUI.GenericArmGUI.showSaveFileDlg("Сохранение файла",
                "*.*|Все Файлы", fname);
            if (string.IsNullOrEmpty(savename)) return;
            File.WriteAllBytes(savename, bb);
            CourierGUI.Instance.showMessage("Файл успешно сохранен!", null);
        }

        /// <summary>
        /// Users who are neither admins nor granted "CRYPT" in their role get false, with a log
        /// warning and no state change. Otherwise the exchange plugin computes the recipient
        /// certificates and prepares the document, and only success moves it to CRYPTED. Any
        /// exception clears CryptUtils.LastChosenCertForDecrypt and is rethrown wrapped. For
        /// RegularExceptionWithMessage the inner message is added to the text.
        /// </summary>
        protected virtual bool performCryptDoc()
        {
            try
            {
				if (!engine.User.isAdmin() && !engine.User.getUserRole(false).grantedActionsMap.ContainsKey("CRYPT")) {
					RennefenLogger.warn("У пользователя нет прав на шифрование. Смотрите права роли.");
					return false;
				}
				
                IExchangeDocPlugin edp = engine.PluginsManager.getExchangeDocPlugin(document);
                X509Certificate2Collection recipientCerts = edp.calcRecipientCerts(true);
                edp.multiDocContext = multiDocContext;
                if (!edp.prepareToSend(recipientCerts)) return false;

                document.updateDocState("CRYPTED");
            }
            catch (RegularExceptionWithMessage e)
            {
                CryptUtils.LastChosenCertForDecrypt = "";
                throw new Exception("Ошибка подготовки документа к отправке: " + e.Message, e);
            }
            catch (Exception e)
            {
                CryptUtils.LastChosenCertForDecrypt = "";
                throw new Exception("Ошибка подготовки документа к отправке", e);
            }
            return true;
        }

        /// <summary>
        /// Empty or cancelled input returns false without touching the document; otherwise the
        /// description, edit date and history are updated.
        /// </summary>
        protected virtual bool performEditDescription()
        {
            if (!isEditDescApplicable)
            {
                CourierGUI.Instance.showWarningMessage("Для данного типа документов редактирование описания не предусмотрено!", null);
                return false;
            }
            var newDesc = MelveLin.GUI.GenericArmGUI.getSimpleTextInputFromUser("Введите новое описание документа", document.description, "", 0);
            if (string.IsNullOrEmpty(newDesc)) return false;
            document.description = newDesc;
            document.lastEditedDate = DateTime.Now;
            document.update();
            document.addDocHistoryItem("INFO", "EDIT", "Отредактировано описание документа");
            GoToFolder = "*";
            return true;
            
        }

        /// <summary>
        /// Uses the certificate cached in multiDocContext for this batch if there is one; otherwise
        /// the user picks one from a list filtered by chooseCertHandlerCondition. When the list was
        /// filtered, the pick is cached for later documents. A certificate that has already signed
        /// this document is refused with a message.
        /// </summary>
        protected virtual bool performSignDoc()
        {
            ISignDocPlugin sdp = engine.PluginsManager.getSignDocPlugin(document);
            List<CourierSignature> signatures = document.getSignatures(false, false);
            bool filteredCertArray = false;
            CourierCert cert = null;
            var autoChosenArg = "AUTOCHOSENCERT " + permittedSignFlags.ToString();
            if (multiDocContext != null)
            {
                object v;
                if (multiDocContext.TryGetValue(autoChosenArg, out v))
                    cert = (CourierCert)v;
            }
            if (cert == null)
                cert = chooseCertificate("Выберите сертификат для подписи",
                    new LoadCertHandler((ListViewItem listItem, CourierCert listCert, X509Certificate2 x509cert) =>
                        chooseCertHandlerCondition(signatures, listItem, listCert)),
                    out filteredCertArray);
            if (cert == null) return false;
            if (filteredCertArray && !multiDocContext.ContainsKey(autoChosenArg)) multiDocContext.Add(autoChosenArg, cert);
            if (document.isDocSignedByCert(cert.Thumbprint))
            {
                engine.getGUI().showErrorMessage("Документ уже подписан ЭП " + cert.OwnerFIO + (filteredCertArray ? ", но его полномочий недостаточно для отправки документа.\r\nПредположительно, документ должен быть дополнительно подписан кем-то еще." : ""));
                return false;
            }
            sdp.multiDocContext = multiDocContext;
            if (sdp.sign(cert))
            {
                // The state before signing is written into the XML content only from DRAFT or
                // CHECKED, so on a second signature in SIGNING the header from the first signature
                // is kept. UNSIGN reads this header to restore the state.
                if (document.state == "CHECKED" || document.state == "DRAFT")
                {
                    string st = document.state;
                    if (!string.IsNullOrWhiteSpace(document.extState)) st = st + " " + document.extState;
                    XmlNode docNode = document.getDocumentXmlNode();                    
                    document.addXmlDocHeader(docNode, "СтатусДоПодп", st, false);                    
                    document.updateDocContentXML(docNode.OwnerDocument);
                }
                // A complete signature set moves the document to getSignedDocState with
                // DOC_SIGN_DATE and clears extState. An incomplete set leaves it in SIGNING so
                // more signatures can follow. Either way the folder and hot-count targets are set
                // here.
                if (sdp.checkSignaturesSet())
                {
                    document.updateDocStateWithDate(getSignedDocState(), "DOC_SIGN_DATE");
                    if (!string.IsNullOrEmpty(document.extState)) document.updateDocExtState("");
                    GoToFolder = "SIGNED";
                    if (isAutoCryptSigned())
                    {
                        // With AutoCryptSigned on, encryption follows at once. If performCryptDoc
                        // returns false, for example without the CRYPT right, the document stays
                        // in the signed state.
                        performCryptDoc();
                        setHotCountFoldersToRefresh("DRAFT", "EDITING", "SIGNING", "SIGNED", "CRYPTED", "DRAFT_ALL");
                    }
                    else
                    {
                        setHotCountFoldersToRefresh("DRAFT", "EDITING", "SIGNING", "SIGNED", "DRAFT_ALL");
                    }
                }
                else
                {
                    document.updateDocState("SIGNING", "");
                    GoToFolder = "SIGNING";
                    setHotCountFoldersToRefresh("DRAFT", "EDITING", "SIGNING", "DRAFT_ALL");
                }
                return true;
            }
            else
            {
                // A failed or cancelled signing passes the sign plugin's batch abort flag on to
                // the caller.
                multiDocAbort = sdp.multiDocAbort;
                return false;
            }
        }

        protected virtual bool isAutoCryptSigned()
        {
            // Reads Cryptography/AutoCryptSigned from the engine settings; it defaults to false
            // when the setting is missing.
            return engine.getBoolSetting("Cryptography", "AutoCryptSigned", false);
        }

        /// <summary>
        /// Clears the engine's list of expired certificates ignored by the user and finds the
        /// stored incoming container. The document filename is then set to the container name
        /// before the exchange plugin processes it again. A missing container shows an error and
        /// returns false. The error text from a DefaultExchangeDocPlugin is shown after a failure,
        /// and also after a success when it is not empty.
        /// </summary>
        protected virtual bool performProcessAgain()
        {
            engine.expiredCertsIgnoredByUser.Clear();
            IExchangeDocPlugin edp = engine.PluginsManager.getExchangeDocPlugin(document);
            string zipname = document.filename;
            byte[] bb = loadIncomingContainerFile(ref zipname);
            if (bb == null)
            {
                MelveLin.GUI.GenericArmGUI.getInstance().showErrorMessage("Не обнаружен исходный полученный контейнер, переобработка невозможна!");
                return false;
            }
            document.filename = zipname;
            bool result = edp.processIncoming(bb);
            this.engine.getGUI().MainFoldersTree.refreshHotCount();
            string errorMsg = "";
            if (edp is DefaultExchangeDocPlugin)
            {
                errorMsg = (edp as DefaultExchangeDocPlugin).errorMsgForIncoming;
            }
            this.engine.getGUI().selectFolder(this.engine.getGUI().currentFolder.name);
            if (!result)
                this.engine.getGUI().showWarningMessage("Сообщение " + document.filename + " переобработано с ошибкой:\r\n" + errorMsg, null);
            else if (!string.IsNullOrEmpty(errorMsg))
                this.engine.getGUI().showWarningMessage("В ходе переобработки сообщения " + document.filename + " возникли следующие возможные проблемы:\r\n" + errorMsg, null);
            return result;
        }

        protected virtual byte[] loadIncomingContainerFile(ref string zipname)
        {
            // Search order: the MailAttachmentName header, the same name plus ".zip", filename
            // plus ".zip", filename without extension plus ".zip", then any stored file that looks
            // like an original container. Example: "report.xml" with no header tries
            // "report.xml.zip" and then "report.zip". On return, zipname holds the name that was
            // found, or the last name tried when nothing was found.
            zipname = document.getXmlDocHeader(document.getDocumentXmlNode(), "MailAttachmentName");
            byte[] bb = null;
            if (!string.IsNullOrEmpty(zipname))
            {
                RennefenLogger.info("Пытаемся найти исходный контейнер с именем " + zipname);
                bb = engine.Filestore.readFile(document.Id, zipname, false);
                if (bb == null)
                {
                    zipname = zipname + ".zip";
                    RennefenLogger.info("Пытаемся найти исходный контейнер с именем (двойное zip) " + zipname);
                    bb = engine.Filestore.readFile(document.Id, zipname, false);
                }
            }
            if (bb == null)
            {
                zipname = document.filename + ".zip";
                bb = engine.Filestore.readFile(document.Id, zipname, false);
            }
            if (bb == null)
            {
                zipname = Path.GetFileNameWithoutExtension(document.filename) + ".zip";
                bb = engine.Filestore.readFile(document.Id, zipname, false);
            }
            if (bb == null)
            {
                findOriginalIncomingContainer(ref zipname, ref bb);
            }
            return bb;
        }

        /// <summary>
        /// Takes the first stored file whose lower-cased name starts with "fns" and ends with
        /// ".zip". bb and zipname are changed only when such a file exists.
        /// </summary>
        protected virtual void findOriginalIncomingContainer(ref string zipname, ref byte[] bb)
        {
            List<string> files = engine.Filestore.getAssociatedFilenames(document.Id, "");
            foreach (string file in files)
            {
                string lower = file.ToLower();
                if (lower.StartsWith("fns") && lower.EndsWith(".zip"))
                {
                    zipname = file;
                    RennefenLogger.info("Нашли предположительно контейнер: " + zipname);
                    bb = engine.Filestore.readFile(document.Id, zipname, false);
                    break;
                }
            }
        }

        /// <summary>
        /// Attachments of type "доверенность", and those rejected by isAttachmentDeletable, are
        /// refused with a warning. After a deletion the remaining attachments are counted,
        /// excluding type 'описание'. When none remain, DOC_HAS_ATTACHMENT is cleared in memory and
        /// in the DOCS table.
        /// </summary>
        protected virtual void performDeleteAttachmentAction(int attId)
        {
            CourierAttachment att = new CourierAttachment();
            att.getById(attId);
            if (att.attDocType.Equals("доверенность"))
            {
                CourierGUI.Instance.showWarningMessage("Доверенности из списка вложений удалять нельзя!\r\nОтсутствие доверенности (в случае УП) приведет к гарантированному отказу в приеме документа Налоговым Органом.", null);
            }
            else if (!isAttachmentDeletable(att))
            {
                CourierGUI.Instance.showWarningMessage("Данный тип вложений удалять нельзя!", null);
            }
            else
            {
                att.delete();
                int attCount = DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOC_ATTACHMENTS WHERE ATT_DOC_ID=@param1 AND ATT_DOC_TYPE<>'описание'", new object[] { document.Id });
                if (attCount == 0)
                {
                    document.hasAttachments = false;
                    DBHelper.execute("UPDATE DOCS SET DOC_HAS_ATTACHMENT=0 WHERE DOC_ID=@param1", new object[] { document.Id });
                }
                // Re-saving the unchanged state updates the last-edited date, and the folder is
                // then reselected with the same document so the GUI shows the change.
                document.updateDocStateAndLastEditedDate(document.state);
                GenericArmGUI gui = GenericArmGUI.getInstance();
                gui.selectGUIFolder(gui.currentFolder.name, gui.lastSelectedDocId);
            }
        }

        protected virtual bool isAttachmentDeletable(CourierAttachment att)
        {
            return true;
        }

        public void runWizard()
        {
            // The wizard runs when GUI/WizardMode is "true" (case-insensitive, default "true"). A
            // successful run refreshes the hot counts and the document list.
            if (engine.getSetting("GUI", "WizardMode", "true").Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                CourierDocWizard wizard = new CourierDocWizard(document);
                if (wizard.Run())
                {
                    this.engine.getGUI().MainFoldersTree.refreshHotCount();
                    this.engine.getGUI().refreshDocList();
                }
            }
        }

        protected virtual void performArchiveAction(string parameter)
        {
            // Toggles the flag, so the same action both archives a document and takes it back out.
            document.isArchived = !document.isArchived;
            document.update();
            document.addDocHistoryItem("INFO", "ARCHIVEDOC", "Документ " + (document.isArchived ? "перемещен в архив" : "извлечен из архива"));
            GoToFolder = "*";
        }

        protected virtual bool performCreateByExample()
        {
            // Creates a DRAFT copy with a GUID-based file name, the same type, code, version and
            // parties, and the same chain links. The XML node is built before the file name,
            // description and content hooks run. The row is inserted before the XML content and
            // file are written, because both need the new clone's Id.
            CourierDocument clone = new CourierDocument(this.engine.getDBConnection(), this.engine);
            clone.init(document.docType, document.Code, document.version,
                TextUtils.getGUIDNoDashes() + ".xml", document.description + " (клон)",
                document.senderAbnId, document.receiverAbnId, "DRAFT");
            clone.relatedOriginalDocId = document.relatedOriginalDocId;
            clone.relatedDocId = document.relatedDocId;
            var cloneNode = generateClonedXmlDocNode(clone);
            
            clone.state = "DRAFT";
            clone.filename = generateClonedFileName(clone);
            clone.description = generateClonedDescription(clone);
            var cont = generateClonedContent(clone);
            
            clone.insert();
            clone.insertDocContentXML(cloneNode.OwnerDocument);
            this.engine.Filestore.writeFile(clone.Id, clone.filename, cont);
            
            clone.addDocHistoryItem("INFO", "ARCHIVEDOC", "Документ создан на основе " + document.filename);
            return true;
        }

        protected virtual XmlNode generateClonedXmlDocNode(CourierDocument clone)
        {
            // The inner XML of the original is copied first and the "Источник" header is added
            // afterwards, so the copy does not overwrite it.
            var doc = clone.generateXmlHeaders();
            var cloneNode = clone.getDocumentXmlNode(doc);
            var origNode = document.getDocumentXmlNode();
            cloneNode.InnerXml = origNode.InnerXml;
            clone.addXmlDocHeader(cloneNode, "Источник", "CREATED", true);
            return cloneNode;
        }

        protected virtual string generateClonedDescription(CourierDocument clone)
        {
            return document.description;
        }

        protected virtual byte[] generateClonedContent(CourierDocument clone)
        {
            return document.getFile();
        }

        /// <summary>
        /// Sets the folders whose hot counts the caller should refresh after performAction; this
        /// replaces the previous array.
        /// </summary>
        public void setHotCountFoldersToRefresh(params string[] folders)
        {
            HotCountFoldersToRefresh = folders;
        }

        /// <summary>
        /// Folder the caller should move to after the action; null means stay. It is set by
        /// performAction and its helpers.
        /// </summary>
        public string GoToFolder { get; set; }

        public string[] HotCountFoldersToRefresh { get; set; }

        /// <summary>
        /// The document type string itself serves as the key of the type icon.
        /// </summary>
        public string getDocTypeIcon()
        {
            return document.docType;
        }

        public string getDocStateIcon()
        {
            return null;
        }

        public int getOverlayIconIndex()
        {
            return OVERLAY_IMG_NONE;
        }

        /// <summary>
        /// A batch action is recognized by a "MULTI_DOC_ID_LIST" entry in multiDocContext.
        /// </summary>
        protected bool isMultiDocAction()
        {
            return multiDocContext.ContainsKey("MULTI_DOC_ID_LIST");
        }

        /// <summary>
        /// Compares this document's Id with the first id in the batch list. A missing entry, or one
        /// that is not a List&lt;int&gt;, gives false.
        /// </summary>
        protected bool isFirstInMultiDocBatch()
        {
            object v;
            if (!multiDocContext.TryGetValue("MULTI_DOC_ID_LIST", out v)) return false;
            List<int> l = v as List<int>;
            if (l == null) return false;
            return l.First() == document.Id;
        }

        /// <summary>
        /// Same test against the last id of the batch list, so a batch of one is both first and
        /// last.
        /// </summary>
        protected bool isLastInMultiDocBatch()
        {
            object v;
            if (!multiDocContext.TryGetValue("MULTI_DOC_ID_LIST", out v)) return false;
            List<int> l = v as List<int>;
            if (l == null) return false;
            return l.Last() == document.Id;
        }

        /// <summary>
        /// Empty hook run by attachFile after an attachment is stored and reloaded.
        /// </summary>
        public virtual void afterAddAttachment(CourierAttachment att)
        {

        }

        public virtual void afterDeleteAttachment(CourierAttachment att)
        {

        }

        /// <summary>
        /// By default the original file name of an attachment is its stored FileName.
        /// </summary>
        public virtual string getAttOrigFilename(CourierAttachment att)
        {
            return att.FileName;
        }

        /// <summary>
        /// The DRAFT/CHECKED test is captured before checking, and only such documents change
        /// state. A pass moves them to getCheckedDocState and a failure moves them to DRAFT.
        /// Documents that are not checked get true, with a message unless silentIfOK is set. A
        /// failure with an empty or null error list returns false without a dialog. Otherwise the
        /// faulty content is shown with its errors, and dialogResult reports the button the user
        /// pressed.
        /// </summary>
        protected virtual bool performCheckAction(CourierAction action, bool silentIfOK, bool showCancelBtn, out DialogResult dialogResult)
        {
            dialogResult = DialogResult.None;
            bool draft = document.state.Equals("DRAFT") || document.state.Equals("CHECKED");
            
            ICheckDocPlugin cdp = engine.PluginsManager.getCheckDocPlugin(document);
            cdp.multiDocContext = multiDocContext;
            if (!isFormatCheckApplicable || document.isIncoming)
            {
                if (!silentIfOK) this.engine.getGUI().showWarningMessage("Для данного документа проверка не предусмотрена", null);
                return true;
            }
            else if (cdp.check())
            {
                if (draft)
                {
                    document.updateDocState(getCheckedDocState(), "");
                    if (action != null) GoToFolder = action.GoToFolder;
                }
                if (!silentIfOK) this.engine.getGUI().showMessage("Ошибок не обнаружено!", null);
                multiDocAbort = cdp.multiDocAbort;
                return true;
            }
            else
            {
                List<com.rennefen.mns.formatchecker.intf.IMNSFormatError> lst = cdp.getErrorList();
                if (lst == null || lst.Count == 0) return false;
                if (draft)
                {
                    document.updateDocState("DRAFT", "");
                    if (action != null) GoToFolder = action.GoToFolder;
                }
                byte[] content = document.getDocContent();
                string filename = document.filename;
                // When the error is in an attachment, its content is shown instead. Attachments
                // over 1048576 bytes (1 MiB) are cut to their first MiB after a warning.
                if (cdp.incorrectAttachment != null)
                {
                    filename = cdp.incorrectAttachment.FileName;
                    if (cdp.incorrectAttachment.Size > 1048576)
                    {
                        CourierGUI.Instance.showWarningMessage("Вложение, в котором найдены ошибки, имеет большой размер - будет загружен первый мегабайт!", null);
                        using (Stream str = cdp.incorrectAttachment.getFileStream())
                        {
                            content = FileUtils.ReadNoMoreThan(str, 1048576);
                        }
                    }
                    else content = cdp.incorrectAttachment.getFile();
                }
                // The encoding is read from the content's XML declaration, and getDocumentEncoding
                // is kept if detection throws.
                Encoding enc = getDocumentEncoding();
                try
                {
                    enc = XmlUtil.getXmlEncodingFast(content);
                }
                catch { }
                using (CheckResultForm1 dlg = new CheckResultForm1(enc.GetString(content), lst))
                {
                    dlg.Text = filename;
                    dlg.cancelBtn.Enabled = showCancelBtn;
                    dialogResult = dlg.ShowDialog();
                }

                // After the error dialog the check still counts as failed, so the result is false
                // whatever the user pressed.
                return false;
            }
        }

        /// <summary>
        /// Default state after a successful format check; subclasses can rename it.
        /// </summary>
        public virtual string getCheckedDocState() {
            return "CHECKED";
        }

        /// <summary>
        /// Default state set by performSignDoc once the signature set is complete.
        /// </summary>
        public virtual string getSignedDocState() {
            return "SIGNED";
        }
    }
}
