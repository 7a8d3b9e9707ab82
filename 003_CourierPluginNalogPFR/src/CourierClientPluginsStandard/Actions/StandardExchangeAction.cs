/*
 * Runs a mail exchange with a server for one or several local subscriber accounts, with execute as
 * the plugin entry point. execute takes a named system mutex and resets the per-run state kept in
 * instance fields. It then either walks every account bound to the current user login (parameter
 * "ALL", "GENERATEAUTOCHECKXML", "CHECKMAIL" or "CHECKMAILBOX") or handles only the current
 * account, and calls exchangeSession for each one. exchangeSession initialises the server
 * settings, shows a progress form and calls exchange, which opens a session, sends and/or
 * receives, processes received documents, may send a second time, and then closes the session. The
 * transport steps (openExchangeSession, receiveMail, transferOutcomingDocuments,
 * closeExchangeSession and others) are virtual and do nothing but report success in this class.
 * Results pile up in the subject lists, the errors list and checkMailBoxResultMsg, which execute
 * turns into a summary box, a tray balloon and a folder selection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.GUI;
using DotRas;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MelveLin.transport;
using Courier.NET.GUI;
using Courier.NET.Utils;
using System.IO;
using System.Media;

namespace Courier.NET.standard_actions
{
    /// <summary>
    /// The instance fields carry the state of one execute call across all helper methods. execute
    /// resets most of them at its start, and the named mutex keeps two runs in different processes
    /// from overlapping.
    /// </summary>
    [Plugin]
    public class StandardExchangeAction : IActionPlugin
    {
        public static bool IsExchangeActive = false;

        /// <summary>
        /// Icon keys passed to writeToLog. ICON_ERROR and ICON_WARN also make writeToLog add the
        /// message to errors, so these two decide what later counts as a failed session.
        /// </summary>
        protected const string ICON_INFO = "documentinfo";
        protected const string ICON_WARN = "messagebox_warning";
        protected const string ICON_OK = "ok";
        protected const string ICON_ERROR = "no";

        protected const string FILENAME_SEPARATOR = "_";

        /// <summary>
        /// Progress form, created anew by each exchangeSession. writeToLog checks it for null,
        /// while most other helpers use it directly.
        /// </summary>
        protected MailExchangeForm mailform = null;
        /// <summary>
        /// Filled only inside writeToLog's posted delegate for error and warning icons.
        /// exchangeSession, setAutoMailCheckErrorMsg and fillAutocheckResInfo read it, and only
        /// execute clears it, so entries from earlier accounts of the same run stay in it.
        /// </summary>
        protected List<string> errors = new List<string>();
        protected List<string> log = new List<string>();

        protected List<CourierDocument> receivedDocuments = new List<CourierDocument>();

        /// <summary>
        /// Set in exchange after incoming processing, true when outgoing CRYPTED documents still
        /// exist for the current organisation.
        /// </summary>
        private bool sendConfirmations = false;

        /// <summary>
        /// Both subject lists are replaced at each execute start. Their counts choose the folder in
        /// updateGUIFolders, and their contents are grouped into ResultMsg.
        /// </summary>
        public List<String> sentMsgSubjects = new List<String>();
        public List<String> receivedMsgSubjects = new List<String>();

        protected CourierEngine engine;
        
        protected string ExchServerDescription = "";        
        public XmlDocument checkMailConfigXml = null;        
        /// <summary>
        /// Dial-up phonebook entry name; empty or "LAN" makes openRASConnection skip dialing.
        /// </summary>
        protected string RASEntryName = "";
        /// <summary>
        /// Set by openRASConnection and cleared by closeRASConnection. execute calls
        /// closeExchangeSession once more if it is still non-null after all accounts.
        /// </summary>
        public RasConnection ras = null;

        protected string proxyType = "";
        protected string proxyHost = "";
        protected int proxyPort = 3128;
        protected string proxyLogin = "";
        protected string proxyPwd = "";

        /// <summary>
        /// True during the multi-account loop. It keeps closeRASConnection from hanging up between
        /// accounts, makes the progress form appear and close without fading, and is false again
        /// before execute decides on the tray notice.
        /// </summary>
        public bool dontHangUpModem = false;
        /// <summary>
        /// When false, the summary box is shown only if something was sent or received.
        /// </summary>
        protected bool showMsgIfNothingTransferred = true;

        public bool isGUIFoldersUpdateNeeded = true;
        private string _exchServerName;
        /// <summary>
        /// Set by initExchangeEngine for each account. A null value leaves the summary text empty
        /// at its start.
        /// </summary>
        public string ExchangeServerName
        {
            get { return _exchServerName; }
            set { _exchServerName = value; }
        }
        /// <summary>
        /// True for "CHECKMAIL" and "CHECKMAILBOX". It hides the form and dialogs, skips incoming
        /// processing and GUI refresh, and routes errors into the log and checkMailBoxResultMsg.
        /// </summary>
        protected bool checkMailboxOnly = false;

        /// <summary>
        /// True for "GENERATEAUTOCHECKXML". exchangeSession then returns right after
        /// initExchangeEngine, with no transfer and no form.
        /// </summary>
        public bool generateConfigOnly = false;

        /// <summary>
        /// Text collected per account, with entries separated by CRLF. execute shows it in the tray
        /// balloon only for the "CHECKMAIL" parameter.
        /// </summary>
        public string checkMailBoxResultMsg = "";

        protected bool isMultiAccountExchange = false;
        /// <summary>
        /// Account being exchanged. initIncomingDocument uses its Id as recipient, and the result
        /// texts use its Name and type.
        /// </summary>
        protected CourierAbonent currentAccount = null;

        public bool ShowMsgBoxForResult = true;
        /// <summary>
        /// Always rebuilt at the end of a run, even when no box is shown, so callers can read it
        /// with ShowMsgBoxForResult set to false.
        /// </summary>
        public string ResultMsg = "";

        /// <summary>
        /// Shown after the mutex is released whenever it is non-empty; execute never clears it.
        /// </summary>
        public string ExtraNoticeMsg = "";

        /// <summary>
        /// Allows exchange to run sendMail a second time after incoming processing.
        /// </summary>
        protected bool sendConfirmationsInTheSameSession = true;        

        /// <summary>
        /// Null means the user has not been asked yet. execute never resets it, so the first answer
        /// given to an instance is reused by its later "ALL" runs.
        /// </summary>
        public bool? isExchangeForAllConfirmed = null;


        /// <summary>
        /// IActionPlugin execute
        /// </summary>
        /// <param name="engine">GenericArmEngine engine</param>
        /// <param name="parameter">string parameter</param>
        /// <returns>bool</returns>
        public bool execute(GenericArmEngine engine, string parameter)
        {
            // Forwards to the virtual CourierEngine overload; the 'as' cast passes null for any
            // other engine type.
            return execute(engine as CourierEngine, parameter);
        }
              
        /// <summary>
        /// Получить дополнительное условие выборки отсылаемых исходящих документов
        /// </summary>
        /// <returns>Дополнительное условие</returns>
        protected virtual string getExtraFilterForOutcomingDocs()
        {
            // The returned text is appended right after "DOC_SENDER_ABN_ID=<id>" in both sendMail
            // and exchange, so an override has to begin with a connective such as " AND ...".
            return "";
        }
      
        /// <summary>
        /// Показать сообщение об ошибке
        /// </summary>
        /// <param name="msg">string message</param>
        /// <param name="ex">Exception exception</param>
        protected void showErrorMessage(string msg, Exception ex)
        {
            // Interactive runs show a GUI error. Mailbox checks and config generation log instead:
            // in developer mode to the logger with the exception, otherwise to the exchange log
            // with ICON_ERROR, which also records the text in errors.
            if (!this.checkMailboxOnly && !this.generateConfigOnly)
                ((CourierGUI)engine.getGUI()).showErrorMessage(msg, ex);
            else if (GenericArmEngine.devMode)
            {
                RennefenLogger.error(msg, ex);
            }
            else
            {
                writeToLog(msg + ": " + ex.Message, ICON_ERROR);
            }
        }

        /// <summary>
        /// Показать сообщение об ошибке
        /// </summary>
        /// <param name="msg">string message</param>
        protected void showErrorMessage(string msg)
        {
            // Tests only checkMailboxOnly, so during config generation this message still goes to
            // the GUI.
            if (!this.checkMailboxOnly)
                ((CourierGUI)engine.getGUI()).showErrorMessage(msg);
            else
                writeToLog(msg, ICON_ERROR);
        }

        /// <summary>
        /// Collapses duplicate subjects into one line each and adds a count suffix when a subject
        /// occurs more than once. For ["A","B","A"] it gives "A (2шт.)\r\nB\r\n", with lines in the
        /// dictionary's enumeration order. An empty list gives "".
        /// </summary>
        protected string groupSubjects(List<string> subjects)
        {
            string result = "";

            Dictionary<string, int> groupped = new Dictionary<string, int>();
            int cnt;
            foreach (string subj in subjects)
            {
                cnt = 0;
                // TryGetValue loads the existing count into cnt, which is then raised by one.
                if (groupped.TryGetValue(subj, out cnt))
                {
                    cnt++;
                    groupped[subj] = cnt;
                }
                else
                {
                    groupped.Add(subj, 1);
                }
            }

            foreach (string key in groupped.Keys)
            {
                cnt = groupped[key];
                result += key + (cnt > 1 ? " (" + cnt + "шт.)" : "") + "\r\n";
            }

            return result;
        }

        /// <summary>
        /// SQL condition limiting accounts to the local organisation's ABN_TYPE. Single quotes are
        /// doubled so the value stays inside the literal: type O'X gives ABN_TYPE = 'O''X', and a
        /// null type gives ABN_TYPE = ''.
        /// </summary>
        protected virtual string getAbonentsFilter()
        {
            return "ABN_TYPE = '" + (getLocalAbonentType() ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Reads CourierEngine.Instance rather than the engine passed to execute.
        /// </summary>
        protected virtual string getLocalAbonentType()
        {
            return (CourierEngine.Instance.LocalOrganization as CourierAbonent).type;
        }

        /// <summary>
        /// Выполнение действия
        /// </summary>
        /// <param name="engine">Courier.NET.engine.Engine engine</param>
        /// <param name="parameter">string parameter</param>
        /// <returns>bool</returns>
        public virtual bool execute(CourierEngine engine, string parameter)
        {
            // Case-sensitive comparison; a null parameter throws a NullReferenceException here,
            // before the mutex is taken.
            generateConfigOnly = parameter.Equals("GENERATEAUTOCHECKXML");
            if (generateConfigOnly && this == null)
                return true;
            bool isSuccess = true;

            // The named mutex is shared by every process that opens the same name, so an exchange
            // running in another application instance or utility blocks this one.
            Mutex mutex = new System.Threading.Mutex(false, "Courier.NET.CheckMail");

            // Waits up to 5 seconds. On timeout it warns and returns false without entering the
            // try block, so no release is owed.
            if (!mutex.WaitOne(5000, false))
            {
                CourierGUI.getInstance().showWarningMessage("В данный момент, уже происходит обмен с сервером (например, автопроверка почты в АРМ либо утититой мониторинга)." +
                    "\r\nПопробуйте повторить попытку еще раз через 10-15 секунд!");
                return false;
            }
            
            // Every step after taking the mutex runs inside this try, so the single ReleaseMutex
            // below is reached on both normal and failed runs.
            try
            {
                this.engine = engine;
                checkMailBoxResultMsg = "";
                // Cleared here and again before returning, so entries added during one run do not
                // carry into the next.
                engine.expiredCertsIgnoredByUser.Clear();
              
                // Defaults to the logged-in organisation; the account loop replaces it for each
                // account it processes.
                this.currentAccount = engine.LocalOrganization;
                this.checkMailboxOnly = parameter.Equals("CHECKMAIL") || parameter.Equals("CHECKMAILBOX");
                this.receivedDocuments.Clear();
                this.sentMsgSubjects = new List<String>();
                this.receivedMsgSubjects = new List<String>();
                this.log.Clear();
                this.errors.Clear();
                // A form left from the previous run may still exist, and its log list is emptied.
                if (this.mailform != null)
                {
                    this.mailform.LogList.Clear();
                }

                // Static flags read by the form and by the loop below; the loop stops when cancel
                // is pressed.
                MailExchangeForm.isCancelPressed = false;
                MailExchangeForm.isExchangeRunning = true;

                // The original user is captured so it can be restored after the loop switches
                // users.
                CourierAbonent currentAbonent = engine.LocalOrganization as CourierAbonent;
                CourierUser currentUser = engine.User as CourierUser;
                
                dontHangUpModem = false;

                this.generateConfigOnly = parameter.Equals("GENERATEAUTOCHECKXML");

                // Any other parameter, such as "SEND" or "RECEIVE", takes the single-account
                // branch below.
                if (parameter.Equals("ALL") || this.generateConfigOnly || this.checkMailboxOnly)
                {
                    if (!this.checkMailboxOnly && !this.generateConfigOnly)
                    {
                        // The confirmation is asked only on the first interactive "ALL" run of
                        // this instance.
                        if (!isExchangeForAllConfirmed.HasValue)
                        {
                            isExchangeForAllConfirmed =
                                ((CourierGUI)engine.getGUI()).showConfirmDlg("Произвести обмен для всех абонентов?\r\n(Обмен будет произведен для всех организаций типа " + engine.LocalOrganization.type
                                + ", закрепленным за текущим пользователем)");
                        }
                        // A "no" answer releases the mutex itself and returns before any account
                        // is touched.
                        if (!isExchangeForAllConfirmed.GetValueOrDefault() && isExchangeForAllConfirmed.HasValue)
                        {
                            mutex.ReleaseMutex();
                            return false;
                        }
                    }

                    // A filter "ABN_TYPE = 'X'" becomes " AND (ABN_TYPE = 'X')". An override
                    // returning an empty string lets every account of the user through.
                    string extraFilter = getAbonentsFilter();
                    if (!string.IsNullOrEmpty(extraFilter))
                        extraFilter = " AND (" + extraFilter + ")";

                    // Selects non-deleted, non-blocked accounts linked to active USERS rows for
                    // the current login. The login goes in as a parameter, while extraFilter is
                    // concatenated into the text.
                    List<CourierAbonent> accounts =
                        CourierAbonent.select<CourierAbonent>(
                        "SELECT * FROM ABONENTS WHERE ABN_ID IN (SELECT USER_ABN_ID FROM USERS WHERE (USER_LOGIN = @param1) AND USER_DELETED=CAST(0 as bit)) AND ABN_DELETED=0 AND ABN_BLOCKED=0 " + extraFilter,
                        currentUser.login);

                    try
                    {
                        int i = 0;
                        // Keeps any dial-up line open between accounts; it is reset once the loop
                        // ends.
                        dontHangUpModem = true;
                        this.isMultiAccountExchange = accounts.Count > 1;
                        foreach (CourierAbonent account in accounts)
                        {
                            CourierAbonent sender = CourierAbonent.createSpecialAbonent(account);

                            // Application shutdown stops the loop, except during config
                            // generation, which runs through every account.
                            if (CourierGUI.isShuttingDown && !this.generateConfigOnly)
                            {
                                break;
                            }
                            
                            // Non-local accounts, accounts without a code, and accounts rejected
                            // by isAbonentSuitable are skipped before any context switch.
                            if (!sender.isLocal() || string.IsNullOrEmpty(sender.code))
                                continue;
                            
                            if (!isAbonentSuitable(sender))
                                continue;

                            // Accounts of type "НП" are skipped when setting GP3/LockSendMail
                            // equals "true" ignoring case and isNewGP3Account is false for the
                            // account email.
                            bool isGP3Locked = sender.type == "НП" && engine.getSetting("GP3", "LockSendMail", "False").Equals("true", StringComparison.CurrentCultureIgnoreCase) &&
                                    !GP3MigratorHelper.isNewGP3Account(sender.email);

                            // During config generation no account counts as current, so only
                            // accounts with automatic checking enabled are included. Otherwise the
                            // current account is always processed, and other accounts only when
                            // automatic checking is on for them.
                            bool isCurrentAccount = !this.generateConfigOnly && sender.Id == currentAbonent.Id;

                            if ((!isCurrentAccount && !sender.isAutoMailCheck()) || isGP3Locked)
                                continue;

                            // Cancel is checked after the filters, so skipped accounts never
                            // notice it.
                            if (MailExchangeForm.isCancelPressed)
                                break;

                            currentAccount = sender;

                            if (this.checkMailboxOnly)
                                RennefenLogger.infoDevMode("ОТРАБОТКА АВТОПРОВЕРКИ ДЛЯ " + sender.type + " " + sender.Name + " " + sender.code +
                                    " плагином " + this.GetType().Name);

                            // Interactive runs reload the user row for the same login bound to
                            // this account, then switch the engine's user and organisation without
                            // a relogin. Progress is 100*i/accounts.Count, where i counts only
                            // processed accounts: with 4 rows, the second processed account shows
                            // 25.
                            CourierUser user = null;
                            if (!this.checkMailboxOnly && !this.generateConfigOnly)
                            {
                                user = new CourierUser();
                                user.getByLogin(currentUser.login, sender.Id);

                                engine.setUserWithoutRelogin(user);
                                engine.setLocalOrganization(sender);

                                MelveLin.GUI.GenericArmGUI.showState("Обмен сообщениями от имени " + sender.code + " " + sender.Name, 100 * i / accounts.Count);
                            }
                            
                            // On failure, interactive runs ask whether to continue. Background
                            // runs keep result true and always go on to the next account.
                            if (!exchangeSession(engine, parameter))
                            {
                                isSuccess = false;
                                bool result = true;
                                if (!this.checkMailboxOnly && !this.generateConfigOnly)
                                    result = ((CourierGUI)engine.getGUI()).showErrorDlg("В ходе обмена (уч/зап. [" + sender.Name + "][" + sender.type +
                                        "]) произошла ошибка.\r\nПродолжить для других учетных записей?");

                                if (!result)
                                    break;
                            }

                            // Raised only for accounts that reached exchangeSession.
                            i++;
                        }

                    }
                    catch (Exception ex)
                    {
                        ((CourierGUI)engine.getGUI()).showErrorMessage("Ошибка обмена", ex);
                        isSuccess = false;
                    }

                    if (!this.checkMailboxOnly && !this.generateConfigOnly)
                    {
                        // Restores the user captured before the loop, so the GUI returns to the
                        // logged-in identity.
                        engine.setUserWithoutRelogin(currentUser);
                        engine.refreshCurrentOrganizationInGUI();
                    }
                    dontHangUpModem = false;

                }
                else
                {
                    // Single-account path: only the current organisation, if isAbonentSuitable
                    // accepts it.
                    this.isMultiAccountExchange = false;
                    if (isAbonentSuitable(this.currentAccount))
                        isSuccess &= exchangeSession(engine, parameter);
                }

                // Final hang-up for a connection still held, for example one kept open by
                // dontHangUpModem during the loop.
                if (ras != null)
                    closeExchangeSession();

                MailExchangeForm.isExchangeRunning = false;

                MelveLin.GUI.GenericArmGUI.showState("Обмен завершен");

                // ExchangeServerName here is the value set by the last initExchangeEngine call.
                string msgTxt = this.ExchangeServerName == null ? "" : "Сессия обмена с сервером \"" + this.ExchangeServerName + "\" завершена.";

                if (receivedMsgSubjects.Count > 0)
                {
                    msgTxt += "\r\nПолучены сообщения:\r\n";
                    msgTxt += groupSubjects(receivedMsgSubjects);
                }

                if (sentMsgSubjects.Count > 0)
                {
                    msgTxt += "\r\nОтправлены сообщения:\r\n";
                    msgTxt += groupSubjects(sentMsgSubjects);
                }

                this.ResultMsg = msgTxt;

                // The box appears only in interactive runs with ShowMsgBoxForResult set and
                // non-empty text, and only when something moved or showMsgIfNothingTransferred is
                // true.
                if (this.showMsgIfNothingTransferred || receivedMsgSubjects.Count > 0 || sentMsgSubjects.Count > 0)
                    if (!this.checkMailboxOnly && !this.generateConfigOnly && this.ShowMsgBoxForResult && !String.IsNullOrEmpty(this.ResultMsg))
                        ((CourierGUI)engine.getGUI()).showMessage(this.ResultMsg);

                // Only the "CHECKMAIL" parameter gives a tray notice, and it is marked as an error
                // when any account failed.
                if (!dontHangUpModem && parameter == "CHECKMAIL")
                {
                    StandardExchangeAction.showTrayIconInfo(checkMailBoxResultMsg, !isSuccess);
                }

                // The transfer counts decide which folder is selected next.
                updateGUIFolders(engine, this.sentMsgSubjects.Count, this.receivedMsgSubjects.Count);


                // Switching an enabled WinForms timer off and on restarts its interval, so its
                // next tick falls a full interval after this exchange. Mailbox checks leave it
                // untouched.
                var timer = (MelveLin.GUI.GenericArmGUI.mainForm as CourierNETMainForm).timer1;

                if (!this.checkMailboxOnly && timer.Enabled)
                {
                    timer.Enabled = false;
                    timer.Enabled = true;
                }
            }
            catch (Exception ex3)
            {
                MelveLin.GUI.GenericArmGUI.getInstance().showErrorMessage("Неожиданная ошибка при обмене с сервером", ex3);
                isSuccess = false;
            }

            // Both the normal path and the caught-exception path reach this single release.
            mutex.ReleaseMutex();
            // Shown after the release, so an open message box does not block other exchanges
            // waiting on the mutex.
            if (!string.IsNullOrEmpty(this.ExtraNoticeMsg))
                ((CourierGUI)CourierGUI.Instance).showMessage(this.ExtraNoticeMsg);

            engine.expiredCertsIgnoredByUser.Clear();

            return isSuccess;
        }

        /// <summary>
        /// Default accepts every account. Overrides filter both the multi-account loop and the
        /// single-account path.
        /// </summary>
        protected virtual bool isAbonentSuitable(CourierAbonent abn)
        {
            return true;
        }

        /// <summary>
        /// Background runs return at once. Otherwise received mail selects the unread folder, else
        /// sent mail selects the sent folder, else the folder open before the exchange is
        /// reselected; the tray icon is then hidden, and any error doing so is ignored.
        /// </summary>
        protected void updateGUIFolders(CourierEngine engine, int sentCnt, int rcvCnt)
        {
            if (this.checkMailboxOnly || this.generateConfigOnly)
                return;

            // Read before any selection changes the current folder.
            string lastFolderKey = ((MelveLin.GUI.GenericArmGUI)CourierGUI.Instance).currentFolder.name;

            if (rcvCnt > 0 || sentCnt > 0)
                ((CourierGUI)engine.getGUI()).MainFoldersTree.refreshHotCount(new string[] { "UNREAD_MESSAGES", "OUTBOX", "SENT" });

            if (rcvCnt > 0)
            {
                ((CourierGUI)engine.getGUI()).selectGUIFolder("UNREAD_MESSAGES");
            }
            else
                if (sentCnt > 0)
                    ((CourierGUI)engine.getGUI()).selectGUIFolder("SENT");
                else
                {
                    RennefenLogger.info("Выбираем последний активный каталог: " + lastFolderKey);
                    ((CourierGUI)engine.getGUI()).selectGUIFolder(lastFolderKey);
                }
            try
            {
                (MelveLin.GUI.GenericArmGUI.mainForm as CourierNETMainForm).trayIcon.Visible = false;
            }
            catch
            {
            }
        }

        protected virtual void initAbonentAuthData()
        {
        }

        /// <summary>
        /// Returning false skips the whole session and reports success, except during config
        /// generation.
        /// </summary>
        protected virtual bool isExchangeSessionNeeded()
        {
            return true;
        }

        private bool exchangeSession(CourierEngine engine, string parameter)
        {
            // Обмен сообщениями не требуется, выходим
            if (!generateConfigOnly && !isExchangeSessionNeeded())
                return true;

            // The else belongs to the inner if. After a failed init, interactive runs fail, while
            // mailbox checks record the first error in checkMailBoxResultMsg and return true so
            // the loop goes on.
            if (!initExchangeEngine())
                if (!this.checkMailboxOnly)
                    return false;
                else
                {
                    setAutoMailCheckErrorMsg(false);
                    return true;
                }

            // Config generation ends here, after settings are initialised and before any form or
            // transfer.
            if (this.generateConfigOnly)
                return true;

            bool isExchangeResult = true;
            MailExchangeForm.isExchangeRunning = true;

            // A fresh form for each session replaces any earlier one.
            mailform = new MailExchangeForm();
            mailform.LogList.Items.Clear();
            mailform.LogList.SmallImageList = engine.getGUI().getSmallIconImageList();

            // "SEND" only sends; "RECEIVE", "CHECKMAIL" and "CHECKMAILBOX" only receive; any other
            // value, such as "ALL", does both.
            bool doSendMail = !parameter.Equals("RECEIVE") && !parameter.Equals("CHECKMAIL") && !parameter.Equals("CHECKMAILBOX");
            bool doReceiveMail = !parameter.Equals("SEND");

            showMailForm();

            try
            {
                isExchangeResult &= exchange(engine, doSendMail, doReceiveMail);

                // Every error and warning logged so far in the run is joined into one message, one
                // entry per line.
                if (errors.Count > 0)
                {
                    string msg = "";
                    foreach (string err in errors)
                    {
                        msg += "\r\n" + err;
                    }
                    this.showErrorMessage("В ходе процесса обмена сообщениями произошла ошибка:" + msg);
                }
            }
            catch (Exception ex)
            {
                this.showErrorMessage("Ошибка соединения с сервером", ex);
                isExchangeResult = false;
            }

            // Fills both bars before the form fades out.
            updateCurrentState("Сессия завершена", 100, 100);
            if (GenericArmEngine.devMode)
                writeToLog("Сессия завершена");

            MailExchangeForm.isExchangeRunning = false;
            closeMailForm();

            return isExchangeResult;
        }

        /// <summary>
        /// A failed openExchangeSession returns false without closing. Once a session is open,
        /// closeExchangeSession runs even when a step throws, because the catch handles the
        /// exception. Mailbox checks skip incoming processing and the GUI refresh.
        /// </summary>
        protected bool exchange(CourierEngine engine, bool doSendMail, bool doReceiveMail)
        {
            bool isExchangeResult = true;

            if (!openExchangeSession())
                return false;

            try
            {
                if (doSendMail)
                    isExchangeResult &= sendMail();
                
                if (doReceiveMail)
                    isExchangeResult &= receiveMail();

                if (!this.checkMailboxOnly)
                {
                    // Processing may create new outgoing documents, so the CRYPTED count is taken
                    // only after it.
                    isExchangeResult &= processIncomingMessages();

                    // Uses the same condition as sendMail, including the subclass's extra filter.
                    this.sendConfirmations = DBHelper.executeScalar<int>(
                        "SELECT COUNT(*) FROM DOCS WHERE DOC_STATE='CRYPTED' AND DOC_SENDER_ABN_ID=" + engine.LocalOrganization.Id + getExtraFilterForOutcomingDocs()) > 0;


                    // The second send pass runs only when sending was requested for this session
                    // and every step so far succeeded.
                    if (sendConfirmationsInTheSameSession && this.sendConfirmations && doSendMail && isExchangeResult)
                        isExchangeResult &= sendMail();
                }
            }
            catch (Exception ex)
            {
                isExchangeResult = false;
                showErrorMessage("Ошибка обмена с сервером " + ExchangeServerName, ex);

                // Appends the account name and the first 50 characters of the error, with an
                // ellipsis when longer.
                if (checkMailBoxResultMsg != "")
                    checkMailBoxResultMsg += "\r\n";
                checkMailBoxResultMsg += currentAccount.Name + "\r\n";
                checkMailBoxResultMsg += TextUtils.truncateWithEllipsis(ex.Message, 50);
            }

            closeExchangeSession();

            if (this.checkMailboxOnly)
                return isExchangeResult;

            ((CourierGUI)engine.getGUI()).MainFoldersTree.refreshHotCount();
            engine.getGUI().refreshDocList1();

            return isExchangeResult;
        }

        /// <summary>
        /// Returns res unchanged when there are no errors. Otherwise it appends the account name
        /// and the truncated first error to checkMailBoxResultMsg and returns false; the caller in
        /// exchangeSession ignores the return value.
        /// </summary>
        protected bool setAutoMailCheckErrorMsg(bool res)
        {

            if (errors.Count > 0)
            {
                if (checkMailBoxResultMsg != "")
                    checkMailBoxResultMsg += "\r\n";
                checkMailBoxResultMsg += currentAccount.Name + ":\r\n";
                checkMailBoxResultMsg += TextUtils.truncateWithEllipsis(errors[0], 50);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Static, so it can be called without an action instance. An empty message only clears the
        /// tooltip; any failure is logged and swallowed.
        /// </summary>
        public static void showTrayIconInfo(string msg, bool isError)
        {
            try
            {
                CourierGUI gui = MelveLin.GUI.GenericArmGUI.getInstance() as CourierGUI;

                var trayIcon = gui.getTrayIcon();

                trayIcon.Text = "";
                
                if (msg != "")
                {
                    // Invoke runs the flashing start on the GUI thread and waits for it.
                    gui.Invoke(new MethodInvoker(delegate
                    {
                        gui.startTryIconFlashing(60);
                    }));

                    string text = msg;
                    // Messages over 64 characters are cut to 60 plus "...", so a 100-character
                    // message becomes 63 characters.
                    if (text.Length > 64)
                        text = text.Substring(0, 60) + "...";

                    trayIcon.Text = text;

                    trayIcon.BalloonTipTitle = isError ? "Ошибка проверки почты!" : "Проверьте почтовый ящик!";
                    trayIcon.BalloonTipText = text;
                    trayIcon.BalloonTipIcon = isError ? ToolTipIcon.Error : ToolTipIcon.Info;
                    if (isError)
                        SystemSounds.Exclamation.Play();
                    else
                        SystemSounds.Asterisk.Play();

                    // The balloon is requested for 10000 ms.
                    trayIcon.ShowBalloonTip(10000);
                }
            }
            catch (Exception exTray)
            {
                RennefenLogger.error("Ошибка показа иконки в трее: " + exTray.Message);
            }
        }

        protected virtual bool receiveMail()
        {
            return true;
        }

        protected virtual bool openExchangeSession()
        {
            return true;
        }
        protected virtual void closeExchangeSession()
        {
        }

        /// <summary>
        /// Handles every document of the current organisation still in RECEIVED state, including
        /// ones left from earlier runs, not only this session's mail. Any failure marks the
        /// document PROCESSING_ERROR and the loop goes on, and the method always returns true.
        /// </summary>
        protected bool processIncomingMessages()
        {
            setCurrentState("Обработка принятых сообщений");

            string filter = "DOC_RECIPIENT_ABN_ID=@param1 and DOC_STATE=@param2";

            string orderby = "";

            List<CourierDocument> missedDocs = CourierDocument.getAll<CourierDocument>(filter, orderby, this.engine.LocalOrganization.Id, "RECEIVED");
            int i = 0;

            foreach (CourierDocument document in missedDocs)
            {
                try
                {
                    i++;
                    // With 3 documents the progress runs 33, 66, 100.
                    int progress = 100 * i / missedDocs.Count;
                    updateCurrentState("Обработка сообщения " + document.filename, progress, progress);
                    writeToLog("Обрабатываем входящее сообщение: ID=" + document.Id + " " + document.filename + "...");

                    // The stored payload is read by document Id under the name filename + ".zip".
                    byte[] fileData = this.engine.Filestore.readFile(document.Id, document.filename + ".zip", false);

                    if (fileData == null || fileData.Length == 0)
                        throw new Exception("Полученный файл не найден в хранилище либо имеет нулевую длину!");
                    
                    processIncomingMessage(document, fileData);

                    afterIncomingMsgProcessed(document);

                    writeToLog("Обработка успешно завершена.");
                }
                catch (Exception ex)
                {
                    // The new state takes the document out of the RECEIVED selection, so it is not
                    // retried on later runs.
                    document.updateDocState("PROCESSING_ERROR");
                    writeToLog("Ошибка при обработке сообщения: " + ex.Message, ICON_ERROR);
                    writeToLog(ex.StackTrace);
                }
            }
            return true;
        }

        /// <summary>
        /// Called only after processIncomingMessage returns without throwing.
        /// </summary>
        protected virtual void afterIncomingMsgProcessed(CourierDocument doc)
        {
        }

        /// <summary>
        /// Создать новый контейнер на основе полученных данных с сервера
        /// Метод нужен для совместимости с реализацией методов
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="containerBytes"></param>
        /// <returns></returns>
        protected virtual UniFormatContainer createIncomingContainer(string filename, byte[] containerBytes)
        {
            return new UniFormatContainer(filename, containerBytes);
        }

        /// <summary>
        /// Стандартная обработка для всех принятых файлов
        /// </summary>
        /// <param name="doc"></param>
        protected virtual void processIncomingMessage(CourierDocument doc, byte[] containerBytes)
        {
            //2.Прочитали контейнер в объект
            UniFormatContainer container = createIncomingContainer(doc.filename, containerBytes);

            //3.Обовили метаданные - из контейнера мы прочитали тип информации который мы ожидаем
            doc.docType = container.ExchangeType;
            doc.Code = container.TransactionType;
            // Version is always emptied, so typeId is looked up by exchange type and transaction
            // code only.
            doc.version = "";
            doc.typeId = doc.getDocType(doc.docType, doc.Code, doc.version);
            doc.GUID = container.ExchangeId;

            RennefenLogger.info("Определен тип как " + doc.docType + " " + doc.Code + " " + doc.version);
            doc.update(); //<--Обновили в базе данных информацию

            //5.Получили плагин - обработчик этого типа
            IExchangeDocPlugin exPlugin = this.engine.PluginsManager.getExchangeDocPlugin(doc);
            RennefenLogger.info("Плагин-обработчик: " + exPlugin.GetType().Name);

            //6.Обсдолили в плагин - разбусоривать
            bool success = true;
            if (exPlugin is DefaultExchangeDocPlugin)
            {
                success = (exPlugin as DefaultExchangeDocPlugin).processIncoming(container);
            }
            else
            {
                success = exPlugin.processIncoming(containerBytes);
            }

            // A plugin failure is only logged as an error, which adds it to errors. No exception
            // is thrown, so the caller still logs success.
            if (!success)
            {
                writeToLog("Ошибка обработки сообщения " + doc.filename + ": " + exPlugin.getErrorMessageForIncoming(), StandardExchangeAction.ICON_ERROR);
            }
        }

        /// <summary>
        /// Default settings and authentication hook; subclasses that talk to a real server override
        /// this.
        /// </summary>
        protected virtual bool initExchangeEngine()
        {
            this.ExchangeServerName = "Сервер обмена по умолчанию";
            initAbonentAuthData();
            return true;
        }

        protected virtual bool transferOutcomingDocuments(List<CourierDocument> docsToSend)
        {
            return true;
        }

        /// <summary>
        /// Отсылка почтового сообщения на сервер
        /// </summary>
        /// <returns>bool</returns>
        protected virtual bool sendMail()
        {
            setCurrentState("Получение списка исходящих сообщений");

            List<CourierDocument> outcomingDocs = new List<CourierDocument>();
            try
            {
                CourierDocument exDoc = new CourierDocument(engine.getDBConnection(), engine);
                using (System.Data.Common.DbDataReader rs = exDoc.getAll(
                    "DOC_STATE='CRYPTED' AND DOC_SENDER_ABN_ID=" + this.engine.LocalOrganization.Id + getExtraFilterForOutcomingDocs(),
                    "DOC_ID ASC"
                ))
                {
                    while (rs.Read())
                    {
                        CourierDocument doc = new CourierDocument(engine.getDBConnection(), engine);
                        doc.read(rs);
                        outcomingDocs.Add(doc);
                    }
                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                writeToLog("Ошибка получения списка исходящих сообщений: " + ex.Message);
                return false;
            }

            int cnt = outcomingDocs.Count;
            if (cnt == 0)
                return true;

            mailform.TotalProgressBar.Value = 0;

            return transferOutcomingDocuments(outcomingDocs);
        }

        /// <summary>
        /// Creates a document of type UNKNOWN in RECEIVED state addressed to currentAccount, which
        /// is exactly what processIncomingMessages later selects. The transfer date copies the
        /// creation date.
        /// </summary>
        protected virtual CourierDocument initIncomingDocument(CourierAbonent sender, string filename)
        {
            CourierDocument doc = new CourierDocument(engine.getDBConnection(), engine);
            doc.init("UNKNOWN", "", "", filename, "", sender.Id, this.currentAccount.Id, "RECEIVED");
            doc.isIncoming = true;
            doc.transferDate = doc.createDate;

            return doc;
        }
        /// <summary>
        /// Builds the document XML header, sets the subject attribute, and adds a content element
        /// holding the body text. The XML is written and read back as Windows-1251 to get the
        /// string that is stored.
        /// </summary>
        protected void createTextContentFromMsg(CourierDocument doc, string body, string subject)
        {
            // Формируем заголовок
            XmlDocument contentXML = doc.generateXmlHeaders();
            XmlNode attNode = doc.getDocumentXmlNode(contentXML);

            XmlUtil.setAttrValue(attNode, "Тема", subject);

            XmlNode newNodeContent = contentXML.CreateElement("Содержимое");
            newNodeContent.AppendChild(contentXML.CreateTextNode(body));
            attNode.AppendChild(newNodeContent);
            MemoryStream inputStream = new MemoryStream();

            XmlWriter writer = new XmlTextWriter(inputStream, Encoding.GetEncoding("Windows-1251"));
            contentXML.WriteTo(writer);
            writer.Flush();
            inputStream.Position = 0;
            StreamReader sr = new StreamReader(inputStream, Encoding.GetEncoding("Windows-1251"));
            string xml = sr.ReadToEnd();
            doc.insertDocContentXML(xml);
        }

        protected string currentMsgSource = "";
        /// <summary>
        /// Starts at 1 and serves as the divisor for the default transfer progress.
        /// </summary>
        protected long currentMsgSize = 1;

        /// <summary>
        /// Time of the last progress bar update, used to throttle UpdateTransferProgress.
        /// </summary>
        protected DateTime lastUpdateInfo = DateTime.Now;

        /// <summary>
        /// Mailbox checks show nothing. During the multi-account loop the form appears at once;
        /// otherwise it fades in over about half a second in 10 steps of 50 ms, with DoEvents
        /// keeping the UI painting.
        /// </summary>
        protected void showMailForm()
        {
            if (this.checkMailboxOnly)
                return;

            mailform.Owner = MelveLin.GUI.GenericArmGUI.mainForm;

            mailform.AllowTransparency = true;
            if (dontHangUpModem)
            {
                mailform.Opacity = 1;
                mailform.Show();
            }
            else
            {
                mailform.Opacity = 0;
                mailform.Show();

                for (int i = 0; i < 10; i++)
                {
                    mailform.Opacity = i * 0.1;
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Mirrors showMailForm: opacity steps down from 1.0 to 0.1 over about half a second before
        /// closing, with no fade during the multi-account loop.
        /// </summary>
        protected void closeMailForm()
        {
            if (this.checkMailboxOnly)
                return;

            if (dontHangUpModem)
            {
                mailform.Close();
            }
            else
            {
                mailform.Opacity = 100;

                for (int i = 0; i < 10; i++)
                {
                    mailform.Opacity = 1.0 - i * 0.1;
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }

                mailform.Close();
            }
        }

        /// <summary>
        /// Updates the progress bar at most every 200 ms: 512 bytes of 2048 gives 25. A zero size
        /// skips the bar, and an out-of-range value is caught and ignored.
        /// </summary>
        protected void UpdateTransferProgress(long transferredSize)
        {
            DateTime curTime = DateTime.Now;
            if (lastUpdateInfo.AddMilliseconds(200).CompareTo(curTime) > 0)
                return;

            lastUpdateInfo = curTime;

            try
            {
                if (getCurrentMessageSize() > 0)
                    mailform.CurrentProggressBar.Value = (int)((100 * transferredSize) / getCurrentMessageSize());
            }
            catch (Exception) { }
            Application.DoEvents();
        }

        /// <summary>
        /// Overridable when the size comes from elsewhere; a return of 0 or less turns off the
        /// percentage.
        /// </summary>
        protected virtual long getCurrentMessageSize()
        {
            return this.currentMsgSize;
        }

        protected void writeToLog(string msg)
        {
            writeToLog(msg, ICON_INFO);
        }

        /// <summary>
        /// Invoke runs synchronously on the main GUI thread: it sets the label, resets the current
        /// bar and logs the text with "...". Any failure, such as a missing form, becomes a logger
        /// warning.
        /// </summary>
        protected void setCurrentState(string msg)
        {
            try
            {
                CourierGUI.Instance.Invoke(new MethodInvoker(delegate
                {
                    mailform.StatusLabel.Text = msg;
                    mailform.CurrentProggressBar.Value = 0;
                    writeToLog(msg + "...");
                }));

            }
            catch (Exception ex)
            {
                RennefenLogger.warn("Не удалось вывести текст в лог обмена с сервером: " + ex.Message);
            }
        }

        /// <summary>
        /// BeginInvoke queues the update on the form's thread, and DoEvents lets it run when called
        /// from the UI thread. Out-of-range bar values are ignored.
        /// </summary>
        protected void updateCurrentState(string msg, int currentProgress, int totalProgress)
        {
            mailform.BeginInvoke(new MethodInvoker(delegate
            {
                mailform.StatusLabel.Text = msg;
                try
                {
                    mailform.CurrentProggressBar.Value = currentProgress;
                }
                catch (Exception) { }
                try
                {
                    mailform.TotalProgressBar.Value = totalProgress;
                }
                catch (Exception) { }
            }));
            Application.DoEvents();
        }

        /// <summary>
        /// Posts the row to the form's thread, so the row, the errors entry and the logger output
        /// appear only once that delegate runs. With no form yet the message is dropped entirely,
        /// including from errors and the logger.
        /// </summary>
        protected void writeToLog(string msg, string icon)
        {
            try
            {
                if (mailform != null)
                    mailform.BeginInvoke(new MethodInvoker(delegate
                    {
                        ListViewItem item = mailform.LogList.Items.Add(DateTime.Now.ToShortTimeString());
                        item.SubItems.Add(msg);
                        // Removing the oldest row after each add keeps at most 1000 entries.
                        if (mailform.LogList.Items.Count > 1000)
                            mailform.LogList.Items[0].Remove();
                        item.ImageIndex = engine.getGUI().getSmallIconIndex(icon);

                        if (icon.Equals(StandardExchangeAction.ICON_ERROR) || icon.Equals(StandardExchangeAction.ICON_WARN))
                            errors.Add(msg);

                        if (icon.Equals(StandardExchangeAction.ICON_ERROR))
                            RennefenLogger.error(msg);
                        else if (icon.Equals(StandardExchangeAction.ICON_WARN))
                            RennefenLogger.warn(msg);
                        else
                            RennefenLogger.info(msg);

                    }));
            }
            catch { }
            Application.DoEvents();
        }
        #region Удаленное соединение (RAS)

        /// <summary>
        /// Empty or "LAN" means no dial-up and returns true. Otherwise it dials the entry through
        /// RASUtils; a null connection or a status error throws with the utility's error and
        /// connection log, so the method never returns false.
        /// </summary>
        protected bool openRASConnection()
        {
            if (string.IsNullOrEmpty(RASEntryName) || RASEntryName.Equals("LAN"))
            {
                return true;
            }

            setCurrentState("Выход в Online");

            RASUtils rutils = new RASUtils();

            setCurrentState("Удаленное соединение [" + RASEntryName + "]");
            writeToLog("Подключаем удаленное соединение [" + RASEntryName + "]");
            ras = rutils.connect(RASEntryName);

            if (ras == null || !String.IsNullOrEmpty(ras.GetConnectionStatus().ErrorMessage))
                throw new Exception("Ошибка удаленного соединения " + RASEntryName + ": " + rutils.getError() + "\r\nЛог соединения: " + rutils.getLog());

            writeToLog("Соединились с [" + ras.EntryName + "] " + ras.Device.DeviceType + " " + ras.Device.Name + " " + ras.GetConnectionStatus().PhoneNumber);

            return true;
        }

        /// <summary>
        /// Does nothing while dontHangUpModem holds. Otherwise it hangs up any open connection and
        /// clears ras, and logs the hang-up lines even when ras was already null.
        /// </summary>
        protected void closeRASConnection()
        {
            if (dontHangUpModem)
                return;

            if (ras != null)
                ras.HangUp();
            writeToLog("Положили трубку");
            setCurrentState("Переход в Offline");

            ras = null;
        }
        #endregion

        /// <summary>
        /// With pending mail, appends the account line with the message count and total size, and
        /// returns true. With none but errors present, appends the truncated first error and
        /// returns false. Otherwise it changes nothing and returns true.
        /// </summary>
        protected bool fillAutocheckResInfo(long totalSize, int totalCount)
        {
            bool result = true;
            if (totalCount > 0)
            {
                if (checkMailBoxResultMsg != "")
                    checkMailBoxResultMsg += "\r\n";
                string msg = "";
                msg += currentAccount.Name + "(" + currentAccount.type + "):\r\n";
                msg += "Неполученная почта: " + TextUtils.verboseMsgNum(totalCount) +
                    ", размер " + TextUtils.verboseFileSize(totalSize);

                RennefenLogger.info("[AUTOMAILCHECK]" + msg);
                checkMailBoxResultMsg += msg;
            }
            else if (errors.Count > 0)
            {
                if (checkMailBoxResultMsg != "")
                    checkMailBoxResultMsg += "\r\n";
                string msg = "";
                msg += currentAccount.Name + "(" + currentAccount.type + "):\r\n";
                msg += TextUtils.truncateWithEllipsis(errors[0], 50);
                RennefenLogger.warn("[AUTOMAILCHECK]" + msg);

                checkMailBoxResultMsg += msg;

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Records the attachment name both through addXmlDocHeader and as a MailAttachmentName
        /// element under the root, then sets state SENT with DOC_TRANSFER_DATE. Leaving CRYPTED
        /// removes the document from the outgoing selections in sendMail and exchange, so it is not
        /// sent twice.
        /// </summary>
        protected virtual void updateSentDocumentState(CourierDocument doc, string filename)
        {        
            RennefenLogger.info("Отправлено сообщение с вложением " + filename);
            doc.addDocHistoryItem("INFO", "MAIL", "Отправлено сообщение с вложением " + filename);

            XmlDocument contentXML = new XmlDocument();
            contentXML.LoadXml(doc.getDocContentXML());

            doc.addXmlDocHeader(doc.getDocumentXmlNode(contentXML), "MailAttachmentName", filename, true);

            XmlElement newNode = contentXML.CreateElement("MailAttachmentName");
            newNode.InnerText = filename;
            contentXML.DocumentElement.AppendChild(newNode);

            doc.updateDocContentXML(contentXML);
            doc.updateDocStateWithDate("SENT", "DOC_TRANSFER_DATE");
        }

        /// <summary>
        /// Default returns the sender unchanged; overrides may return an updated account.
        /// </summary>
        protected virtual CourierAbonent updateSenderInfo(CourierAbonent sender)
        {
            return sender;
        }
    }
}
