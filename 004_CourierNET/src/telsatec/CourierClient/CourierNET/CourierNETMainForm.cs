/*
 * Handles the main window's menus, document lists, tray icon and timers. Most handlers forward an
 * action code to the CourierEngine singleton or call the gui helper. Both document lists share two
 * flags: a mouse or key press sets ignoreDocSelectEvents, and the matching release clears it and
 * replays one selection-changed call if selectionEventsHappened was set in between. Automatic mail
 * checking is driven by timer1, whose tick starts a background thread running checkMailbox;
 * engine.mailCheckThread marks a check in progress, and the interval saved by setAutoCheckMail is
 * read back to re-enable the timer. The Run registry key controls autostart of a separate
 * mail-watcher utility, which Form1_FormClosed may launch on exit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using CourierLib;
using CourierLib.GUI;
using MelveLin.GUI;
using MelveLin.util;
using MelveLin.engine;
using MelveLin.transport;
using Courier.NET.DB;
using MelveLin;
using Courier.NET.VisualComponents;
using Courier.NET.GUI;
using Courier.NET.engine;
using CourierLib.util;
using Courier.NET.Plugins;
using CourierNETLib;
using CourierNETLib.GUI;

namespace Courier.NET
{
    public partial class CourierNETMainForm : Form, IGenericArmMainForm
    {
        private void fileExchangeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The engine resolves the action code string to an action; which code runs depends on
            // the engine's action list.
            CourierEngine.Instance.performAction("MAIL_FILE");
        }

        // Обработка событий групповой выборки
        private void DocList_MouseDown(object sender, MouseEventArgs e)
        {
            // Suppresses per-item selection handling while the button is held; DocList_MouseUp
            // clears the flag again.
            ignoreDocSelectEvents = true;
        }

        private void DocList_MouseUp(object sender, MouseEventArgs e)
        {
            // Resets the flag set in DocList_MouseDown, then consumes the pending flag before
            // replaying, so a burst of selection changes leads to one call.
            ignoreDocSelectEvents = false;
            if (selectionEventsHappened)
            {
                selectionEventsHappened = false;
                // The replay passes null event arguments, so the handler must not depend on its
                // EventArgs when called this way.
                DocList_ItemSelectionChanged(this, null);
            }
        }

        private void DocList_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard selection is bracketed the same way as mouse selection, with DocList_KeyUp
            // doing the replay.
            ignoreDocSelectEvents = true;
        }

        private void DocList_KeyUp(object sender, KeyEventArgs e)
        {
            ignoreDocSelectEvents = false;
            if (selectionEventsHappened)
            {
                selectionEventsHappened = false;
                DocList_ItemSelectionChanged(this, null);
            }
        }

        private void CryptoProItem_MouseEnter(object sender, EventArgs e)
        {
            StateLabel.Text = "Панель настроек Crypto Pro, хранилища сертификатов, криптографические службы";
        }

        private void DBInfoBtn_MouseEnter(object sender, EventArgs e)
        {
            StateLabel.Text = DBInfoBtnToolTipText;
        }

        private void RASLabel_MouseEnter(object sender, EventArgs e)
        {
            // The RAS entry setting picks the hint wording: empty or missing gives the network
            // connection text, any value gives the remote connection text.
            string rasEntryName = CourierEngine.Instance.getSetting("Connection", "RASEntry");
            string helpTxt = "Щелкните по этой ссылке для получения информации по ";
            helpTxt += String.IsNullOrEmpty(rasEntryName) ? "сетевому соединению" : "удаленным соединениям";
            StateLabel.Text = helpTxt;
        }

        private void DotNetVersLabel_MouseEnter(object sender, EventArgs e)
        {
            StateLabel.Text = "Щелкните по этой ссылке для получения информации о системе";
        }

        private void CryptoProItem_MouseLeave(object sender, EventArgs e)
        {
            StateLabel.Text = "";
        }

        /// <summary>
        /// Mirrors DocList_MouseUp for the related-documents list, sharing the same two flags but
        /// replaying RelatedDocList_ItemSelectionChanged.
        /// </summary>
        private void RelatedDocList_MouseUp(object sender, MouseEventArgs e)
        {
            ignoreDocSelectEvents = false;
            if (selectionEventsHappened)
            {
                selectionEventsHappened = false;
                RelatedDocList_ItemSelectionChanged(this, null);
            }
        }

        private void RelatedDocList_KeyUp(object sender, KeyEventArgs e)
        {
            ignoreDocSelectEvents = false;
            if (selectionEventsHappened)
            {
                selectionEventsHappened = false;
                RelatedDocList_ItemSelectionChanged(this, null);
            }
        }

        private void signInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CourierEngine.Instance.checkCurrentDocSignatures();
        }

        private void показатьXmlContentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IGenericArmDocument doc = gui.getSelectedDocument();
            if (doc == null) return;
            // The name is built from the temp path and the document id; id 42 gives
            // ".../xmlcontent42.xml", so repeated views of one document overwrite the same file.
            String fName = GenericArmEngine.TempPath + @"/xmlcontent" + doc.Id.ToString() + ".xml";
            String xmlC = doc.getDocContentXML();
            // Content without a leading "<?" declaration gets a windows-1251 declaration
            // prepended, matching the code page used below when writing it.
            if (!xmlC.StartsWith("<?")) xmlC = "<?xml version=\"1.0\" encoding=\"windows-1251\"?>" + xmlC;
            // If "utf-16" occurs anywhere after the first character, as in a UTF-16 declaration,
            // the file is written as UTF-16; otherwise it is written in code page 1251, so the
            // bytes agree with the declared encoding.
            File.WriteAllText(fName, xmlC, xmlC.IndexOf("utf-16") > 0 ? Encoding.Unicode : Encoding.GetEncoding(1251));
            gui.openUrl(fName);
        }

        private void показатьDocHeadersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CourierDocument doc = gui.getSelectedDocument() as CourierDocument;
            if (doc == null) return;
            String fName = GenericArmEngine.TempPath + @"/headers" + doc.Id.ToString() + ".txt";
            String txt = "";
            // Loads every header record whose HEADER_DOC_ID equals doc.Id (bound to @param1),
            // ordered by HEADER_NAME; each record becomes one "name=value" line.
            List<CourierDocHeaders> lst = AGenericDBRecord.getAll<CourierDocHeaders>("HEADER_DOC_ID=@param1","HEADER_NAME",doc.Id);
            foreach (CourierDocHeaders hd in lst)
            {
                txt += hd.headerName + "=" + hd.headerValue + "\r\n";
            }
            File.WriteAllText(fName, txt, Encoding.GetEncoding(1251));
            gui.openUrl(fName);
        }

        private void упрощенныйИнтерфейсдляНачинающихToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Flips the menu check first and then applies it; setSimpleMode assigns the same value
            // to Checked again.
            this.simpleModeItem.Checked = !this.simpleModeItem.Checked;
            setSimpleMode(this.simpleModeItem.Checked);
        }

        protected void setSimpleMode(bool simpleMode)
        {
            // Defaults to reloading the GUI; call the two-argument overload with false to only
            // switch the flag and labels.
            setSimpleMode(simpleMode, true);
        }

        /// <summary>
        /// Переключает режим упрощенного интерфейса для начинающих
        /// </summary>
        public void setSimpleMode(bool simpleMode, bool reloadGUI)
        {
            // Syncing the check here keeps the menu right when the mode is switched from the link
            // label or set from other code.
            simpleModeItem.Checked = simpleMode;
            // Stored in the application settings object; it reaches disk when
            // Settings.Default.Save runs, which Form1_FormClosed does.
            CourierNETLib.Properties.Settings.Default.SimpleMode = simpleMode;

            // Reassigns the engine field from the singleton so this method works even if it is
            // called before the field is set.
            engine = CourierEngine.Instance;
            engine.IsSimpleMode = simpleMode;

            if (simpleMode)
            {
                this.simpleModeLabel.Text = "Упрощенный режим";
                this.simpleModeLinkLabel.Text = "Переключиться в стандартный";
            }
            else
            {
                this.simpleModeLabel.Text = "Стандартный режим";
                this.simpleModeLinkLabel.Text = "Переключиться в упрощенный";
            }

            // Callers that rebuild the interface themselves can pass false to avoid a second
            // reload.
            if (reloadGUI) engine.reloadGUI();
        }

        private void simpleModeLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Toggles from the engine's current mode rather than the menu check, so the link
            // always flips whatever mode the engine holds.
            setSimpleMode(!engine.IsSimpleMode);
        }

        private void посмотретьРезультатыToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The entered identifier is appended as the id query parameter to the site address
            // stored under FSS/FSSSite.
            String fileId = GenericArmGUI.getSimpleTextInputFromUser("Введите идентификатор файла", "","", 0);
            gui.openUrl(engine.getSetting("FSS","FSSSite")+"/fss/statusreport?service=3&id="+fileId);
        }

        private void обработатьОтветToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String file = GenericArmGUI.showOpenFileDlg("Выберите ответ СФР", "Файлы СФР|*.*");
            if (String.IsNullOrEmpty(file)) return;
            byte[] encryptedContent = File.ReadAllBytes(file);
            // Decryption uses the thumbprint of the first of the organization's encryption
            // certificates, so at least one must exist, together with the certificate stored under
            // FSS/Cert.
            var unzippedContent = FSSUtils.receiveAnswer(encryptedContent,
                engine.LocalOrganization.getMyCertificatesForCrypting()[0].Thumbprint,
                engine.getSetting("FSS", "Cert"));
            // Output goes into an "unzipped" subfolder beside the chosen file; CreateDirectory
            // does nothing if it already exists, and files with the same names are overwritten.
            String dir = Path.GetDirectoryName(file) + @"\unzipped\";
            Directory.CreateDirectory(dir);
            // Path.GetFileName strips any folder part from each entry name, so every extracted
            // file lands directly in that subfolder.
            foreach (MelveLin.util.MemoryFile mf in unzippedContent) File.WriteAllBytes(dir+Path.GetFileName(mf.FileName), mf.Content);
            gui.showMessage("Контейнер расшифрован, ЭП проверена. Файлы сохранены в подкаталог unzipped!");
        }

        private void показатьЗначенияПолейБДToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CourierDocument doc = gui.getSelectedDocument() as CourierDocument;
            if (doc == null) return;
            // Uses the same temp name as the headers dump, so for one document the two views
            // overwrite each other's file.
            String fName = GenericArmEngine.TempPath + @"/headers" + doc.Id.ToString() + ".txt";
            String txt = "";
            foreach (var kvp in doc.dbFields)
            {
                // A null value yields "key=" because the null-conditional call returns null and
                // concatenation treats null as empty.
                txt += kvp.Key + "=" + (kvp.Value?.ToString()) + "\r\n";
            }

            txt += "\r\nПлагины:\r\n";


            // Each plugin lookup has its own try so a failing lookup just drops its line while the
            // rest still print; a lookup returning null prints the label with nothing after it.
            try
            {
                txt += "CreateDocPlugin:" + CourierEngine.Instance.PluginsManager.getCreateDocPlugin(doc.docType, doc.Code, doc.version)?.GetType() + "\r\n";
            }
            catch { }


            try
            {
                txt += "DocFormPlugin:" + CourierEngine.Instance.PluginsManager.getDocFormPlugin(doc.docType, doc.Code, doc.version)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "DocPlugin:" + CourierEngine.Instance.PluginsManager.getDocPlugin(doc)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "CheckDocPlugin:" + CourierEngine.Instance.PluginsManager.getCheckDocPlugin(doc)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "EditDocPlugin:" + CourierEngine.Instance.PluginsManager.getEditDocPlugin(doc)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "ExchangeDocPlugin:" + CourierEngine.Instance.PluginsManager.getExchangeDocPlugin(doc)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "ExportDocPlugin:" + CourierEngine.Instance.PluginsManager.getExportDocPlugin(doc)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "ImportDocPlugin:" + CourierEngine.Instance.PluginsManager.getImportDocPlugin(doc.docType, doc.Code, doc.version)?.GetType() + "\r\n";
            }
            catch { }

            try
            {
                txt += "SignDocPlugin:" + CourierEngine.Instance.PluginsManager.getSignDocPlugin(doc)?.GetType() + "\r\n";
            }
            catch { }

            File.WriteAllText(fName, txt, Encoding.GetEncoding(1251));
            gui.openUrl(fName);
        }

        private void toolStripMenuItem35_Click(object sender, EventArgs e)
        {
            // Runs the browser document's COPY command, copying the current selection in the
            // preview area to the clipboard.
            PreviewArea.Document.ExecCommand("COPY", false, null);
        }

        private String getSelectionText()
        {
            // Returns the whole document text of the preview, not only the selected part.
            return PreviewArea.DocumentText;
        }

        private void HomeBtn_Click(object sender, EventArgs e)
        {
            gui.selectFolder("DOCMAIN");
        }

        private void ForumBtn_Click(object sender, EventArgs e)
        {
            // Shows the wait page in the preview first, so something is displayed while the
            // support page loads.
            gui.showPleaseWaitInBrowser();
            gui.openUrl(GenericArmEngine.SupportForum);
        }

        private void FAQBtn_Click(object sender, EventArgs e)
        {
            gui.showPleaseWaitInBrowser();
            gui.openUrl(GenericArmEngine.SupportFAQ);
        }

        private void openInExtBrowserBtn_Click(object sender, EventArgs e)
        {
            // Only proceeds when the label text starts with "http"; the address actually opened is
            // the preview area's current URL, not the label text.
            if (!URLLabel.Text.ToLower().StartsWith("http")) return;
            GenericArmEngine.viewInShell(PreviewArea.Url.AbsoluteUri);
        }

        private void мойЛогинИПарольНаФорумеТехподдержкиToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string login = "", password = "";
            // Both values come back through out parameters; only the password is put on the
            // clipboard below.
            getForumLoginAndPassword(out login, out password);
            gui.showMessage("Ваш логин на форуме: " + login + "\r\nВаш пароль на форуме: " + password + "\r\n(пароль скопирован в буфер обмена)");
            Clipboard.SetText(password);
        }

        private void URLLabel_DoubleClick(object sender, EventArgs e)
        {
            // Copies the label's tooltip text rather than its visible Text.
            Clipboard.SetText(URLLabel.ToolTipText);
        }

        private void использоватьСтандартноеВсплывающееМенюдляОпытныхПользователейToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PreviewArea.IsWebBrowserContextMenuEnabled = true;
        }

        private void newsloadLabel_Click(object sender, EventArgs e)
        {
            // A red foreground is what triggers the warning; checkMailbox also paints the label
            // red while an automatic check is running.
            if (newsloadLabel.ForeColor == Color.Red)
            {
                gui.showWarningMessage("Если при проверке новостей или обновлений произошел сбой - это может обозначать как отсутствие выхода в сеть или не настроенный прокси, так и временные технические проблемы на сервере новостей и обновлений.\r\nВ любом случае, рекомендуется отслеживать появление свежих обновлений и новостей о продукте.");
            }
            newsloadLabel.Visible = false;
        }

        private void копироватьСтраницуЦеликомToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(PreviewArea.DocumentText);
        }

        private void trayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // A single click on the tray icon behaves exactly like clicking the balloon tip,
            // including running the MAIL action.
            trayIcon_BalloonTipClicked(sender, e);
        }

        private void trayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                // Brings back the first open form and hides the tray icon; any exception here, for
                // example with no open forms, is ignored so the MAIL action still runs.
                Application.OpenForms[0].Activate();
                trayIcon.Visible = false;
            }
            catch (Exception)
            {

            }

            CourierEngine.Instance.performAction("MAIL");
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Skips ticks until the engine is ready, and while a check thread is still
                // registered in engine.mailCheckThread, so a tick does not start a second check on
                // top of a running one.
                if (engine == null || !isEngineOK) return;
                if (engine.mailCheckThread != null) return;
                String rasEntryName = CourierEngine.Instance.getSetting("Connection", "RASEntry");
                // Automatic checks run only when no RAS dial-up entry is configured and the MAIL
                // action is currently enabled.
                if (String.IsNullOrEmpty(rasEntryName) && GenericArmEngine.ActionList.getAction("MAIL").ActionEnabled)
                {
                    Thread mailCheckThread = new Thread(checkMailbox);
                    mailCheckThread.IsBackground = true;
                    // Registered before Start so the next tick sees it at once; checkMailbox
                    // clears it in its finally block.
                    engine.mailCheckThread = mailCheckThread;
                    mailCheckThread.Start();
                }
            }
            catch (Exception x)
            {
                RennefenLogger.warn("Ошибка отработки таймера автопроверки почты: " + x.Message);
                // On any failure the timer stops, and a background thread waits 600000 ms (10
                // minutes) before re-applying the saved interval on the UI thread; an interval of
                // 0 keeps it off, and a missing setting falls back to 15.
                timer1.Enabled = false;
                Thread retryThread = new Thread(delegate()
                {
                    System.Threading.Thread.Sleep(600000);
                    try
                    {
                        gui.Invoke(new MethodInvoker(delegate
                        {
                            // setAutoCheckMail also writes the interval back and saves settings,
                            // so the retry leaves the stored value unchanged.
                            setAutoCheckMail(this.engine.getIntSetting("MailServer", "AutoCheckInterval", 15));
                        }));
                    }
                    catch { }
                });
                retryThread.IsBackground = true;
                retryThread.Start();
            }
        }

        private void checkMailbox()
        {
            try
            {
                // The method runs on a background thread, so all control changes go through
                // Invoke; the timer is disabled for the duration so ticks do not pile up behind a
                // slow check.
                gui.Invoke(new MethodInvoker(delegate
                {
                    timer1.Enabled = false;
                    newsloadLabel.Text = "Автопроверка почты";
                    newsloadLabel.Visible = true;
                    newsloadLabel.ForeColor = Color.Red;
                    newsloadLabel.BackColor = Color.Yellow;
                    AutoMailCheckBtn.Enabled = false;
                }));
                try
                {
                    // Exceptions from the action are logged and swallowed so the UI restore below
                    // always follows the check.
                    CourierEngine.Instance.performAction("AUTOCHECKMAIL",this.AutoMailCheckBtn);
                }
                catch (Exception x)
                {
                    RennefenLogger.error("Ошибка автопроверки почтового ящика", x);
                }
                gui.Invoke(new MethodInvoker(delegate
                {
                    newsloadLabel.Visible = false;
                    newsloadLabel.ForeColor = Color.Blue;
                    newsloadLabel.BackColor = Color.Transparent;
                    AutoMailCheckBtn.Enabled = true;
                    // Re-enables the timer unless the stored interval string is exactly "0"; a
                    // missing setting defaults to "15" and enables it, and timer1.Interval keeps
                    // the value set by setAutoCheckMail.
                    timer1.Enabled = engine.getSetting("MailServer", "AutoCheckInterval", "15") != "0";
                }));
            }
            finally
            {
                // Cleared in finally so that even if Invoke throws, for example on a disposed
                // form, later ticks are not blocked forever.
                engine.mailCheckThread = null;
            }
        }

        public bool isCompactViewNeededW()
        {
            // For example, a width of 1000 asks for the compact view and 1024 does not.
            return this.Width < 1024;
        }

        private void Form1_ResizeEnd(object sender, EventArgs e)
        {
            if (gui != null) gui.resizeWarningsLabel();
            this.updateRASStatusLabelInfo();
        }

        private void неПроверятьПочтовыйЯщикАвтоматическиToolStripMenuItem_Click(object sender, EventArgs e)
        {
            setAutoCheckMail(0);
        }

        private void setAutoCheckMail(int interval)
        {
            // Guard set by AutoMailCheckBtn_DropDownOpening while it syncs the menu checks; calls
            // during that window change nothing and save nothing.
            if (isAutoMailCheckMenuOpening) return;
            if (interval == 0)
            {
                timer1.Enabled = false;
                AutoMailCheckBtn.Text = "Нет";
                AutoMailCheckBtn.ForeColor = Color.Gray;
            }
            else
            {
                // Converts minutes to milliseconds: 15 gives 900000 ms and 30 gives 1800000 ms.
                timer1.Interval = interval * 60 * 1000;
                timer1.Enabled = true;
                AutoMailCheckBtn.Text = interval.ToString() + "мин";
                AutoMailCheckBtn.ForeColor = Color.Green;
            }
            // Saved immediately, because the timer retry, checkMailbox and the drop-down all read
            // the interval back from settings.
            this.engine.setSetting("MailServer", "AutoCheckInterval", interval.ToString());
            this.engine.saveSettings();
        }

        private void проверятьПочтовыйЯщикРазВПолчасаToolStripMenuItem_Click(object sender, EventArgs e)
        {
            setAutoCheckMail(30);
        }

        private void autocheck15_Click(object sender, EventArgs e)
        {
            setAutoCheckMail(15);
        }

        private void AutoCheck1Item_Click(object sender, EventArgs e)
        {
            setAutoCheckMail(1);
        }

        private void AutoMailCheckBtn_DropDownOpening(object sender, EventArgs e)
        {
            isAutoMailCheckMenuOpening = true;
            // Reads the saved interval with a default of 15; a stored value other than 0, 1, 15 or
            // 30 leaves every interval item unchecked.
            int interval = this.engine.getIntSetting("MailServer", "AutoCheckInterval", 15);
            AutoCheck1Item.Checked = (interval == 1);
            autocheck15Item.Checked = (interval == 15);
            autocheck30Item.Checked = (interval == 30);
            noAutoCheckItem.Checked = (interval == 0);
            AutorunMailcheckUtilItem.Checked = isAutorunMailcheckUtilEnabled();
            isAutoMailCheckMenuOpening = false;
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                Application.OpenForms[0].Activate();
                trayIcon.Visible = false;
            }
            catch (Exception)
            {

            }
        }

        private static string getMailcheckAutorunKey()
        {
            // Removes dots from the application code name and appends "MailboxWatcher"; a code
            // name "A.B" yields "ABMailboxWatcher", giving each application its own autostart
            // value.
            var regkeyName = CourierLauncher.getMainAppCodeName().Replace(".", "");
            regkeyName += "MailboxWatcher";
            return regkeyName;
        }

        public bool isAutorunMailcheckUtilEnabled()
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                // Returns false both when the Run key cannot be opened and when this application's
                // value is absent.
                return rk != null && rk.GetValue(getMailcheckAutorunKey()) != null;
            }
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // After a fatal-error shutdown nothing below runs, including the watcher launch and
            // the settings save.
            if (CourierGUI.isFatalErrorShutDown) return;
            this.trayIcon.Visible = false;

            // The watcher is launched only when the form is not restarting for an update and its
            // autostart value is present.
            if (gui != null && !CourierGUI.isRestartingForUpdateApp && isAutorunMailcheckUtilEnabled())
            {
                System.Threading.Mutex m = new System.Threading.Mutex(false, CourierLauncher.getMainAppCodeName() + ".MailWatcher");
                // The named mutex detects a running watcher: if WaitOne acquires it within 1
                // second nobody holds it, so it is released at once and the utility is started; if
                // the wait times out, a watcher is taken to be running and nothing is started.
                bool wasWatcherAlreadyRunning = !m.WaitOne(1000, false);
                if (!wasWatcherAlreadyRunning)
                {
                    m.ReleaseMutex();
                    System.Diagnostics.Process.Start(CourierEngine.MAILCHECK_UTIL_EXE_NAME);
                }
            }
            try
            {
                // Saves the serialized extra parameters together with the other settings such as
                // SimpleMode; failures are swallowed so closing is never interrupted.
                CourierNETLib.Properties.Settings.Default.ExtraParams = saveExtraSettings(engine.ExtraParams);
                CourierNETLib.Properties.Settings.Default.Save();
            }
            catch
            {

            }
        }

        private void flashTimer_Tick(object sender, EventArgs e)
        {
            // Flashing stops as soon as the tray icon is hidden or the engine is not in a good
            // state.
            if (!trayIcon.Visible || !isEngineOK)
            {
                flashTimer.Enabled = false;
                return;
            }
            flashCounter++;
            // Past flashCntMax ticks the timer stops only on a tick where the normal form icon is
            // showing, so flashing always ends on the normal icon.
            if (flashCounter > flashCntMax && trayIcon.Icon==this.Icon)
            {
                flashTimer.Enabled = false;
                trayIcon.Icon = this.Icon;
                return;
            }
            // Alternates each tick: one tick shows the form icon, the next shows the error icon
            // when the balloon tip icon is Error and the mail icon otherwise.
            oddIconTick = !oddIconTick;
            try
            {
                if (oddIconTick) trayIcon.Icon = this.Icon;
                else
                {
                    // The icons are built lazily from the cached 16-pixel images on first use and
                    // kept in fields for later ticks.
                    if (errorTrayIcon == null) errorTrayIcon = Icon.FromHandle(GenericArmGUI.iconsCache.getIcon("courier_mailerror.png", 16).GetHicon());
                    if (mailTrayIcon == null) mailTrayIcon = Icon.FromHandle(GenericArmGUI.iconsCache.getIcon("courier_mail.png", 16).GetHicon());
                    if (exchangeTrayIcon == null) exchangeTrayIcon = Icon.FromHandle(GenericArmGUI.iconsCache.getIcon("gg_connecting.png", 16).GetHicon());
                    this.trayIcon.Icon = trayIcon.BalloonTipIcon == ToolTipIcon.Error ? errorTrayIcon : mailTrayIcon;
                }
            }
            catch { }
            // Pumps messages so the tray icon change is painted right away.
            Application.DoEvents();
        }

        private void AutorunMailcheckItem_Click(object sender, EventArgs e)
        {
            // Ignored while the drop-down syncs its checks; otherwise the item's current Checked
            // state decides whether the autostart value is added or removed.
            if (isAutoMailCheckMenuOpening) return;
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                String regkeyName = getMailcheckAutorunKey();
                if (AutorunMailcheckUtilItem.Checked)
                {
                    // The registered command is the full path of the utility inside the
                    // application's startup folder.
                    String cmd = Application.StartupPath + "\\" + CourierEngine.MAILCHECK_UTIL_EXE_NAME;
                    // An existing value is left as it is and not overwritten.
                    if (rk.GetValue(regkeyName) == null)
                    {
                        rk.SetValue(regkeyName, cmd);
                    }
                    if (regkeyName != CourierEngine.MAILCHECK_UTIL_REGKEY_NAME_DEFAULT)
                    {
                        //Нужно удалить старый ключ автозапуска, от предыдущего формата автозапуска - где все проекты писали имена в общий ключ автозапуска
                        object oldKeyValue = rk.GetValue(CourierEngine.MAILCHECK_UTIL_REGKEY_NAME_DEFAULT);
                        // Only a shared value pointing at this same executable, compared
                        // case-insensitively, is removed, so values that other installations wrote
                        // there stay untouched.
                        if (oldKeyValue != null && oldKeyValue.ToString().Equals(cmd, StringComparison.OrdinalIgnoreCase))
                        {
                            rk.DeleteValue(CourierEngine.MAILCHECK_UTIL_REGKEY_NAME_DEFAULT, false);
                            RennefenLogger.info("Удалили старый общий ключ автозапуска утилиты мониторинга почты");
                        }
                    }
                    gui.showMessage("Утилита мониторинга почтового ящика добавлена в автозапуск.\r\nТеперь Вы сможете оперативно узнавать о неполученных сообщениях. Чтобы отменить ее запуск, снимите этот флажок.");
                }
                else
                {
                    // Passing false makes DeleteValue do nothing rather than throw when the value
                    // is absent.
                    rk.DeleteValue(regkeyName, false);
                    gui.showMessage("Утилита мониторинга почтового ящика убрана из автозапуска.\r\nВы должны самостоятельно отслеживать свой почтовый ящик, регулярно запуская АРМ и соединяясь с Сервером (серверами) Обмена.");
                }
            }
        }

        private void DoclistPopupMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool isTrueExist = false;
            // The menu is cancelled when nothing is selected or the action bar is disabled, and
            // below also when every non-separator item is disabled; the first enabled item ends
            // the scan.
            if (DocList.SelectedItems.Count == 0 || !isActionBarIsEnabled)
            {
                e.Cancel = true;
                return;
            }
            foreach (ToolStripItem i in DoclistPopupMenu.Items)
            {
                if (i is ToolStripSeparator) continue;
                if (i.Enabled)
                {
                    isTrueExist = true;
                    break;
                }
            }
            e.Cancel = !isTrueExist;
        }

        private void сохранитьToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            engine.performAction("SAVE_INCOMING_CONTAINER");
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            showFloatFilter();
        }

        public static void showFloatFilter()
        {
            // Without a current list view there is nothing to filter, so no form is shown.
            if (CourierGUI.Instance.currentListView == null) return;
            ColumnFiltersForm filtersForm = ColumnFiltersForm.filtersForm;
            // Reuses the existing static filter form if one exists; otherwise a new
            // ExpertFilterForm is created.
            if (filtersForm == null) filtersForm = new ExpertFilterForm();
            // Refreshed from the current list view on every call, so the filters follow whichever
            // list is active.
            filtersForm.refreshFiltersSet(CourierGUI.Instance.currentListView, true);
            // Shown owned by the main form when hidden, or just brought to front when already
            // visible.
            if (!filtersForm.Visible) filtersForm.Show(GenericArmGUI.mainForm);
            else filtersForm.Activate();
        }

        private void тестоваяФормаБазовогоДокументаToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (CourierExtDocForm f = new CourierExtDocForm())
            {
                f.ShowDialog();
            }
        }

        private void тест1110009503ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Issues a CREATEDOC action with fixed type, code and version arguments.
            engine.performAction("CREATEDOC UT229 1110009 5.03");
        }

        private void тест1111052501ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            engine.performAction("CREATEDOC UT229 1111052 5.01");
        }

        private void поискToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            // The menu check drives both the filter box visibility and the FilterBtn state,
            // keeping the two in step.
            FilterBox.Visible = поискToolStripMenuItem.Checked;
            FilterBtn.Checked = поискToolStripMenuItem.Checked;
        }

        private void запускСкриптаАвтоматизацииToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string file = GenericArmGUI.showOpenFileDlg("Выберите файл скрипта","Файлы скриптов|courierScript*.txt");
            if (String.IsNullOrEmpty(file)) return;
            // All lines are read up front; blank lines and lines starting with ";" are skipped,
            // the rest are trimmed, logged and dispatched in order.
            String[] lines = File.ReadAllLines(file);
            AutoScripterSettings.IsAutoScripterCancelled = false;
            try
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    String ln = lines[i];
                    // The cancel flag is checked before each line, and it is reset at start and on
                    // both normal and failed finish.
                    if (AutoScripterSettings.IsAutoScripterCancelled)
                    {
                        break;
                    }
                    if (String.IsNullOrWhiteSpace(ln) || ln.StartsWith(";"))
                        continue;
                    string command = ln.Trim();
                    if (command.StartsWith("PAUSE "))
                    {
                        // "PAUSE n" sleeps n milliseconds on the UI thread, so "PAUSE 2000"
                        // freezes the window for 2 seconds; a bad number makes Int32.Parse throw,
                        // which ends the script through the catch below.
                        Thread.Sleep(Int32.Parse(command.Substring(6)));
                    }
                    RennefenLogger.info("=======" + command + "========");
                    // Commands starting with "#" go to performWebAction and all others to
                    // performAction.
                    if (command.StartsWith("#"))
                        engine.performWebAction(command);
                    else
                        engine.performAction(command);
                    // Lets queued UI messages run between commands so the window repaints during
                    // long scripts.
                    Application.DoEvents();
                }
                AutoScripterSettings.IsAutoScripterCancelled = false;
                gui.showMessage("Исполнение скрипта закончено!");
            }
            catch (Exception x)
            {
                // Any exception stops the remaining lines, resets the cancel flag and reports the
                // error.
                AutoScripterSettings.IsAutoScripterCancelled = false;
                GenericArmGUI.getInstance().showErrorMessage("Ошибка отработки скрипта автоматизации", x);
            }

        }

        private void CourierNETMainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // While gui.docListUnderFilling is set, navigation keys pressed in the focused tree
            // are swallowed so the tree selection cannot move mid-fill.
            if (MainTreeView.Focused && gui.docListUnderFilling && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Home || e.KeyCode == Keys.End))
            {
                e.Handled = true;
            }
        }

        private void PreviewArea_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.O)
            {
                // Ctrl+O in the preview area starts the IMPORT action instead of reaching the
                // browser control.
                e.IsInputKey = true;
                engine.performAction("IMPORT");
                return;
            }
        }

        private void просмотрПечатнойФормыToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The viewer accepts only files matching NO_*.xml, while the editor below accepts any
            // .xml file; both receive the file name and its full bytes.
            String fileName = GenericArmGUI.showOpenFileDlg("Выберите XML файл НБО", "Файлы XML НБО|NO_*.xml");
            if (String.IsNullOrEmpty(fileName)) return;
            MelveLin.mns.MNSFileViewerUtil.viewFile(
                                Path.GetFileName(fileName),
                                File.ReadAllBytes(fileName),
                                true, "");
        }

        private void редактированиеПечатнойФормыXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String fileName = GenericArmGUI.showOpenFileDlg("Выберите XML файл НБО", "Файлы XML НБО|*.xml");
            if (String.IsNullOrEmpty(fileName)) return;
            MelveLin.mns.MNSFileViewerUtil.editXMLMNSFile(
                                Path.GetFileName(fileName),
                                File.ReadAllBytes(fileName),
                                true);
        }

        private void отправитьПисьмоВСлужбуПоддержкиToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SupportUtils.sendMailToSupport("Обращение", "[Вставьте описание Вашей проблемы здесь...]");
        }

        private void ServiceToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
            // The transfer item is shown only in developer mode.
            transferToGP3MenuItem.Visible = GenericArmEngine.devMode;
            if (transferToGP3MenuItem.Visible)
            {
                string gp3DomainName = this.engine.getSetting("GP3", "DomainName", "gpk.nalog.ru").ToLower();
                // It is enabled only when the organization's email, compared in lower case, ends
                // with "@" plus the domain from GP3/DomainName, with a built-in default when that
                // setting is missing.
                transferToGP3MenuItem.Enabled = this.engine.LocalOrganization.email.ToLower().EndsWith("@" + gp3DomainName);
            }
        }
    }
}
