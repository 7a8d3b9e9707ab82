/*
 * Walks one document through signing, encryption and sending, showing each stage in a non-modal
 * form. Each stage resets and re-fetches the document's plugin, then loops while the plugin still
 * offers that stage's action, letting the user abort on failure. Every normal exit selects the
 * folder matching how far the document got and most also refresh folder hot counts. Run returns
 * true when the document was sent or the user chose to send it later. It returns false otherwise,
 * including after any exception.
 */
namespace Courier.NET.engine
{
    using System;
    using Courier.NET.DB;
    using Courier.NET.GUI;

    using System.Windows.Forms;
    using MelveLin.GUI;

    /// <summary>
    /// Помошник для автоматической подписи/отправки документов. К сожалению,
    /// явное использование WindowsForm из этого места.
    /// </summary>
    public class CourierDocWizard
    {
        /// <summary>
        /// Set at construction from the GUI singleton, which is assumed to be a CourierGUI.
        /// </summary>
        private CourierGUI gui = (CourierGUI)GenericArmGUI.getInstance();
        private IDocumentPlugin plugin = null;
        private CourierDocument doc = null;
        private CourierEngine engine = CourierEngine.Instance;
        public bool askForStart = true;
        public bool showSuccessMsg = true;

        public CourierDocWizard(CourierDocument doc)
        {
            this.plugin = doc.getDocPlugin();
            this.doc = doc;
            // Hides the final success message for the one organization type named in the
            // comparison.
            showSuccessMsg = this.engine.LocalOrganization.type != "АлкоКлиент"; // для этого типа клиента не показывать
        }

        protected bool warnOnAbort()
        {
            return gui.showWarningDlg("Прекратить работу Помощника (дальнейшие операции Вам придется выполнить вручную)?");
        }

        public bool Run()
        {
            string[] hotFolders = null;
            try
            {
                // These are the folders whose hot counts are refreshed on exit. If the WIZARD
                // action or its folder list cannot be read, this stays null and refreshHotCount
                // receives null.
                hotFolders = GenericArmGUI.ActionList.getAction("WIZARD").UpdateHotCountFolders.ToArray(); // для обновления жирного состояния папок после мастера
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                // The form is disposed on every return from inside this block.
                using (DocWizardForm wizard = new DocWizardForm())
                {
                    // The first open form becomes the wizard window's owner.
                    wizard.Owner = Application.OpenForms[0];
                    wizard.Show();

                    wizard.setState("Запуск Мастера", "Пожалуйста, убедитесь, что необходимые для подписи/шифрования ключевые носители вставлены в дисковод/USB-разъем, а отправляемые файлы не содержат ошибок.", "ktip.png", 64);
                    // Lets the form paint before the modal confirmation blocks the UI thread.
                    Application.DoEvents();
                    if (this.askForStart && !gui.showConfirmDlg("Запустить Мастер упрощенной отправки документа (подпись/шифрование/отправка)?"))
                    {
                        gui.showMessage("Если Вы не хотите больше видеть предложение запуска Мастера, Вы можете отключить эту опцию в Настройках");
                        gui.selectGUIFolder("DRAFT", null);
                        gui.MainFoldersTree.refreshHotCount(hotFolders);
                        return false;
                    }

                    this.doc.resetDocPlugin();
                    this.plugin = doc.getDocPlugin();
                    // Signing repeats while SIGN is offered and the document is neither in the
                    // plugin's signed state nor CRYPTED. One pass may not reach the signed state.
                    while (plugin.isActionEnabled("SIGN") && doc.state != ((this.plugin as DefaultDocumentPlugin).getSignedDocState()) && doc.state != "CRYPTED")
                    {
                        wizard.setState("Подпись документа", "Различные типы документов требуют разного набора полномочий ЭП. Если имеющихся в распоряжении текущего пользователя актуальных сертификатов недостаточно, работа Помощника будет прервана.", "signature.png");
                        // Signature count and state are recorded to detect a pass that changed
                        // nothing.
                        int sig = doc.getSignatures().Count;
                        string state = doc.state;
                        if (this.plugin.multiDocContext != null) this.plugin.multiDocContext.Clear();
                        // If the user declines to abort after a failed SIGN, the loop simply tries
                        // again.
                        if (!this.plugin.performAction("SIGN"))
                        {
                            if (warnOnAbort())
                            {
                                // путь к возможному исправлению
                                gui.MainFoldersTree.refreshHotCount(hotFolders);
                                gui.selectGUIFolder("DRAFT", null);
                                return false;
                            }
                        }
                        // Covers a pass with no new signature and no state change, for example two
                        // signatures before and after. Declining to abort here also repeats the
                        // loop.
                        if (sig == doc.getSignatures().Count && state == doc.state)
                        {
                            if (gui.showWarningDlg("Скорее всего, Вы пытаетесь подписать документ одним и тем же сертификатом, либо полномочий Ваших личных сертификатов недостаточно для создания полного набора ЭП.\r\nПрекратить работу Помощника (дальнейшие операции Вам придется выполнить вручную)?"))
                            {
                                gui.MainFoldersTree.refreshHotCount(hotFolders);
                                gui.selectGUIFolder("SIGNING", null);
                                return false;
                            }

                        }
                    }

                    // Stops unless the document is SIGNED or CRYPTED, or encryption is already
                    // offered, so an unsigned document is not taken further.
                    if (!(doc.state == "SIGNED" || doc.state == "CRYPTED") && !plugin.isActionEnabled("CRYPT")) // если подсказали подписать, подписали с неверными сертификатами - покажем сообщение, чтобы отсановить дальнейшие манипуляции
                    {
                        gui.showWarningMessage("Документ не подписан. Работа Помощника будет остановлена. Вы можете продолжить в любой момент после устранения проблем.");
                        return false;
                    }

                    this.doc.resetDocPlugin();
                    this.plugin = this.doc.getDocPlugin() as DefaultDocumentPlugin;
                    // Encryption repeats until the state becomes CRYPTED or CRYPT is no longer
                    // offered. A declined abort retries.
                    while (this.plugin.isActionEnabled("CRYPT") && doc.state != "CRYPTED")
                    {
                        wizard.setState("Подготовка к отправке", "На этом этапе документ упаковывается и шифруется, после чего формируется контейнер для отправки. Сертификаты контрагента должны быть актуальными (по сроку действия, статусу отзыва и т.д.)", "encrypted.png");
                        if (!this.plugin.performAction("CRYPT"))
                        {
                            if (warnOnAbort())
                            {
                                gui.MainFoldersTree.refreshHotCount(hotFolders);
                                gui.selectGUIFolder("SIGNED", null);
                                return false;
                            }
                        }
                    }
                    this.doc.resetDocPlugin();
                    this.plugin = this.doc.getDocPlugin() as DefaultDocumentPlugin;

                    // Declining to send now still counts as success; the document is left in
                    // CRYPTED for a later exchange.
                    if (!gui.showConfirmDlg("Документ подписан и подготовлен к отправке.\r\nОтправить его прямо сейчас (будет установлено соединение с Сервером Обмена)?"))
                    {
                        gui.MainFoldersTree.refreshHotCount(hotFolders);
                        gui.selectGUIFolder("CRYPTED", null);
                        return true;
                    }
                    // Checked after the question because the encryption loop can end without
                    // reaching CRYPTED.
                    if (doc.state != "CRYPTED")
                    {
                        gui.showWarningMessage("Документ не подготовлен к отправке. Работа Помощника будет остановлена. Вы можете продолжить в любой момент после устранения проблем.");
                        return false;
                    }
                    wizard.setState("Прием и отправка сообщений", "На данном этапе клиентское приложение соединяется с Сервером Обмена для приема/передачи сообщений.", "mail.png");
                    // The exchange runs as the engine's MAIL action. refresh reloads the state so
                    // the SENT check sees its result.
                    engine.performAction("MAIL");
                    doc.refresh();
                    if (doc.state != "SENT")
                    {
                        gui.MainFoldersTree.refreshHotCount(hotFolders);
                        gui.selectGUIFolder("CRYPTED", null);
                        return false;
                    }
                    if (showSuccessMsg)
                    {
                        string msg = "Ваше сообщение успешно отправлено! Для получения ответных квитанций выполните обмен с сервером спустя некоторое время.";
                        gui.showMessage(msg);
                    }
                    gui.selectGUIFolder("SENT", null);
                    gui.MainFoldersTree.refreshHotCount(hotFolders);
                    return true;
                }
            }
            catch (Exception e)
            {
                this.engine.getGUI().showErrorMessage("Во время работы помощника произошла ошибка, дальнейшие действия над документом производите вручную.", e);
                // After an error, hot counts are refreshed without the folder list and the user is
                // taken back to DRAFT.
                gui.MainFoldersTree.refreshHotCount();
                gui.selectGUIFolder("DRAFT", null);
                return false;
            }
        }
    }//class
}
