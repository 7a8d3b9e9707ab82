/*
 * Fetches the XML list of application updates from the configured web folder or from the UPDATES
 * database table, shows the applicable ones in OnlineUpdateForm's list view, and downloads each
 * missing file into the local update folder, checking it by MD5 and, with an MS SQL database,
 * keeping copies in UPDATES. load() drives the flow: it prepares the proxy through
 * setProxySettings, then on a worker thread loads the list, runs fillUpdatesListView and
 * loadUpdates, and loadUpdates calls GetUpdateFromDB or downloadFile for each item. The worker
 * touches controls only through form.Invoke, while a one-second WinForms timer reads the shared
 * byte and file counters to show speed, elapsed time and remaining time. Static members set up the
 * process-wide proxy and its credentials, run a light LastVersion check with ETag caching, and
 * download the plain list.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml;
using System.Net.Security;
using System.Reflection.Emit;
using CourierNETLib.Properties;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.GUI;

namespace Courier.NET.updates
{
    /// <summary>
    /// Handles download and installation of new updates
    /// </summary>
    public class UpdatesLoader
    {
        #region Locals
        private OnlineUpdateForm form = null;             // Underlying form
        private string updateListUrl = null;              // String that holds URL for updates list (web service)
        private String updatesWebFolder = null;          // String that holds URL of the folder with update files
        private WebClient webClient = null;               // WebClient used for downloading new updates
        private UpdateList updateList = null;               // The loaded list of updates
        /// <summary>
        /// Resolved against the executable's folder; the constructor creates it, and finished
        /// files, their .part fragments and files restored from the database all live here.
        /// </summary>
        private string updatesFolder = Application.StartupPath + Path.DirectorySeparatorChar + "update";         // The folder where updates are to be stored/are stored
        /// <summary>
        /// Counts only accepted updates whose file is not yet in updatesFolder; fillUpdatesListView
        /// increments it, and the timer and the final label show it.
        /// </summary>
        private int totalFiles;                         // The total number of files that is to be downloaded in this session
        /// <summary>
        /// Incremented by downloadFile and GetUpdateFromDB once a file is in place; load() uses it
        /// to enable installation and to choose its closing message.
        /// </summary>
        public int filesDownloaded;                    // Variable that holds the number of files that was downloaded in this session
        /// <summary>
        /// Incremented by fillUpdatesListView for each accepted update whose file already sits in
        /// updatesFolder.
        /// </summary>
        public int filesToInstall;                      // Variable that holds the number of files having been downloaded earlier but not yet installed
        /// <summary>
        /// Sum of Update.Size over the files still to fetch; it is the denominator of the overall
        /// percentage and of the remaining-time estimate.
        /// </summary>
        private long totalBytes;                        // The total size in bytes of all files already downloaded
        /// <summary>
        /// Grows during reads in downloadFile, by the length of resumed .part files and by blob
        /// sizes from the database; downloadFile restores its earlier value when a file fails the
        /// MD5 check.
        /// </summary>
        private long bytesDownloaded;                   // The current number of bytes that hs been downloaded in this session
        /// <summary>
        /// Filled by fillUpdatesListView in the order of the sorted list, and walked by loadUpdates
        /// in that same order, so the newest version is processed first.
        /// </summary>
        private List<UpdateItem> updateItems = new List<UpdateItem>();   // List of all updates
        /// <summary>
        /// Created by load() and aborted from form_FormClosing; null until load() runs.
        /// </summary>
        private Thread downloadThread = null;             // The thread that handles the download/install of updates
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread and timer_Tick can set labels without
        /// Invoke.
        /// </summary>
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Set from the list response headers in loadUpdateList, so resuming in downloadFile only
        /// applies when the list came from the web.
        /// </summary>
        bool acceptRanges = false;                      // True: Сервер поддерживает докачку
        /// <summary>
        /// Set by load() just before the worker starts; timer_Tick measures elapsed time from it.
        /// </summary>
        DateTime startDate;
        /// <summary>
        /// GetUpdateFromDB, SaveUpdatesListToDB, SaveUpdateToDB, checkUpdateFileInDB and
        /// CheckUpdateInFolder return early or false unless this is true.
        /// </summary>
        bool isSQL = false;			// БД - MS SQL Server versus MySQL 
        /// <summary>
        /// Highest version accepted by fillUpdatesListView; it stays null when no update applies,
        /// and load() uses that to choose between the pending-updates warning and the up-to-date
        /// message.
        /// </summary>
        protected Version maxUpdateVersionInList;
        /// <summary>
        /// Parsed from GenericArmEngine.ProductVersion in the constructor; updates at or below it
        /// are ignored.
        /// </summary>
        protected Version currentAppVersion;
        /// <summary>
        /// From the Updater/UseDBUpdatesOnly setting: the list is first looked up in the database,
        /// missing files are never fetched from the web, and a list loaded from the web is not
        /// written back.
        /// </summary>
        protected bool useDBUpdatesOnly;
        /// <summary>
        /// Row name under which the raw list XML is stored in UPDATES; the age-based cleanup in
        /// SaveUpdatesListToDB spares this row.
        /// </summary>
        private const string UPDATE_LIST_FILENAME_IN_DB = "updatesList.xml";
        #endregion
        /// <summary>
        /// Value of bytesDownloaded at the previous speed sample, so each sample measures only the
        /// bytes read since then.
        /// </summary>
        private long lastBytesCount = 0;
        /// <summary>
        /// Tick counter driving the speed sample; reset to zero each time a sample is taken.
        /// </summary>
        private int cnt5 = 0;
        /// <summary>
        /// Set on every tick and cleared by downloadFile, which uses it to flush the .part file to
        /// disk at most about once per tick.
        /// </summary>
        private bool timerTicked = false;
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="form">The underlying form</param>
        public UpdatesLoader(OnlineUpdateForm form)
        {
            // Version's constructor throws on a malformed string, so a bad ProductVersion stops
            // construction here.
            currentAppVersion = new Version(GenericArmEngine.ProductVersion);
            this.form = form;
            // Hooked so that closing the window aborts the worker thread started by load().
            form.FormClosing += new FormClosingEventHandler(form_FormClosing);
            timer.Tick += new EventHandler(timer_Tick);
            // One-second ticks; timer_Tick takes its speed sample over several of them.
            timer.Interval = 1000;

            // Create update folder if it does not exist
            Directory.CreateDirectory(updatesFolder);

            // The same list file name that getLastVersion and downloadUpdateList request.
            updateListUrl = Path.Combine(CourierEngine.Instance.UpdatesURL, "armnpupdates.xml");
            updatesWebFolder = CourierEngine.Instance.UpdatesURL;

			// Only the provider string "SQL" turns on the database caching; any other value
			// switches off the methods listed at isSQL.
			isSQL = (CourierEngine.Instance.dbProv == "SQL");
            useDBUpdatesOnly = CourierEngine.Instance.getBoolSetting("Updater", "UseDBUpdatesOnly", false);

            
        }

        #endregion

        /// <summary>
        /// Runs once per second on the UI thread while the worker is active, refreshing speed,
        /// remaining time, elapsed time and the file counter label.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Sample window length in ticks, also used as the speed divisor in seconds.
            int cnt = 5;
            timerTicked = true;
            try
            {
                cnt5++;

                // cnt5 runs 1 to 6, so a sample is taken on every sixth tick and then restarts
                // from zero.
                if (cnt5 > cnt) // 5 сек
                {
                    cnt5 = 0;
                    // Example: 512000 bytes since the last sample gives 512000 / 5 = 102400, shown
                    // as 100.00 Кб/сек.
                    int speed = (int)(this.bytesDownloaded - lastBytesCount) / cnt;
                    lastBytesCount = this.bytesDownloaded;
                    form.speedLabel.Text = "Скорость закачки: " + getReadableSize(speed) + "/сек";

                    // Remaining bytes divided by the speed give seconds; 1024000 bytes left at
                    // 102400 per second reads "10 сек. ". With no bytes since the last sample the
                    // speed is zero, the division throws, and the empty catch ends the tick with
                    // the remaining and elapsed labels unchanged.
                    int timeTotalEstimate = (int)(totalBytes - this.bytesDownloaded) / speed;
                    TimeSpan timeTotalLeft = TimeSpan.FromSeconds(timeTotalEstimate);
                    form.totalTimeLabel.Text = "Осталось примерно: " + getTimeString(timeTotalLeft);
                }
                
                // Установлено временем старта процесса
                TimeSpan timeTotal = TimeSpan.FromSeconds((DateTime.Now - startDate).TotalSeconds);
                form.timeLabel.Text = "Время закачки: " + getTimeString(timeTotal);
                
                // filesDownloaded + 1 shows the file being fetched as a 1-based position; load()
                // writes the final totalFiles/totalFiles text when the run completes.
                setTotalFilesLabelText(filesDownloaded + 1, totalFiles, bytesDownloaded, totalBytes);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds an hours/minutes/seconds string and leaves out zero parts: 3725 seconds gives "1
        /// ч. 2 мин. 5 сек. " and a zero span gives an empty string. Only the Hours component is
        /// read, so whole days do not appear.
        /// </summary>
        private string getTimeString(TimeSpan time)
        {
            StringBuilder sb = new StringBuilder();
            if (time.Hours > 0) sb.Append(time.Hours + " ч. ");
            if (time.Minutes > 0) sb.Append(time.Minutes + " мин. ");
            if (time.Seconds > 0) sb.Append(time.Seconds + " сек. ");
            return sb.ToString();
        }

        /// <summary>
        /// Writes "current/total, скачано done/total" using getReadableSize for both byte counts;
        /// it sets the label directly, so callers either run on the UI thread or go through Invoke.
        /// </summary>
        private void setTotalFilesLabelText(int _filesDownloladed, int _totalFiles, long _bytesDownloaded, long _totalBytes)
        {
            form.totalFilesLabel.Text = string.Format("{0}/{1}, скачано {2}/{3}"
                , _filesDownloladed, _totalFiles  // +1 - отображаемый текущий файл после скачки
                , getReadableSize(_bytesDownloaded), getReadableSize(_totalBytes));
        }

        /// <summary>
        /// Перехватывает закрытие формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Abort the downloading stuff
            try
            {
                // downloadThread is null until load() runs; the resulting exception, like any
                // failure of Abort, is swallowed by the empty catch.
                downloadThread.Abort();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Process-wide cache of the proxy password typed in a login dialog; askForProxyPassword
        /// reuses it rather than prompting again, and clearProxyPwd empties it.
        /// </summary>
        protected static string proxyPassword = null;
        /// <summary>
        /// When true, loadUpdateList and getLastVersion set PreAuthenticate on their requests, so
        /// credentials are sent with the first request.
        /// </summary>
        protected static bool preAuthenticate = false;  // Pre-Authentication of the supplied credentials
        /// <summary>
        /// Set once setProxySettings finishes, whichever branch it took.
        /// </summary>
        public static bool isProxySet = false;

        /// <summary>
        /// Wipes both the saved and the cached proxy password, so the next setProxySettings run
        /// asks again; load() calls it after a failed update attempt.
        /// </summary>
        public static void clearProxyPwd()
        {
            // На всякий случай очищаем пароль
            Settings.Default.WebProxyPwd = "";
            Settings.Default.Save();
            proxyPassword = "";
        }

        /// <summary>
        /// Runs before the class is first used and installs a WebProxy with no address and default
        /// credentials as WebRequest.DefaultWebProxy; setProxySettings may later replace it.
        /// </summary>
        static UpdatesLoader()
        {
            WebProxy wp = new WebProxy(); // Use the Browser settings
            wp.UseDefaultCredentials = true;
            WebRequest.DefaultWebProxy = wp;
        }

        /// <summary>
        /// Decides whether and how update requests go through a proxy, asks the user where needed,
        /// and installs the result as WebRequest.DefaultWebProxy. The lock keeps concurrent callers
        /// from interleaving dialogs and setting changes.
        /// </summary>
        public static void setProxySettings()
        {
            // варианты использования прокси
            lock (proxyLock)
            {
                // Turns off the Expect: 100-continue handshake for all later HTTP requests in the
                // process.
                ServicePointManager.Expect100Continue = false;

                CourierEngine eng = CourierEngine.Instance;

                IWebProxy webproxy = WebRequest.GetSystemWebProxy();

                // A non-null system proxy whose runtime type name starts with WebProxy is taken as
                // a hint that a proxy may exist; the auto branch then checks it against the update
                // URL.
                bool proxyGuess = (webproxy != null) && webproxy.GetType().Name.StartsWith("WebProxy");
                RennefenLogger.infoDevMode(String.Format("DefaultProxy: {0}, proxyGuess={1}", webproxy?.GetType().Name, proxyGuess));

                // UseProxy holds "auto" by default, or the boolean text stored by the confirmation
                // below.
                string useProxyStr = eng.getSetting("Updater", "UseProxy", "auto");
                if (useProxyStr.Equals("auto", StringComparison.OrdinalIgnoreCase) && proxyGuess)
                {
                    RennefenLogger.info("Автоопределение прокси...");

                    // Авторазбор: есть ли системный прокси
                    // Если есть - то, скорее всего, используем его
                    // Уточняем путем запроса у пользователя

                    // Если определили, что есть прокси и матчим URL са обновлениями с системным прококи-сервером
                    string syst_proxy_host = null;
                    try
                    {
                        // GetProxy returns the update URL itself when the system routes it
                        // directly, and a proxy URI otherwise; any failure leaves the host null.
                        syst_proxy_host = webproxy.GetProxy(new Uri(CourierEngine.Instance.UpdatesURL)).AbsoluteUri;
                    }
                    catch
                    {
                    }

                    // A proxy is assumed only if a URI came back and it differs, ignoring case,
                    // from the update URL.
                    proxyGuess = !String.IsNullOrEmpty(syst_proxy_host) && (!syst_proxy_host.Equals(CourierEngine.Instance.UpdatesURL, StringComparison.OrdinalIgnoreCase));

                    RennefenLogger.infoDevMode(String.Format("Proxy Host: {0}, proxyGuess={1} для {2}", syst_proxy_host, proxyGuess, CourierEngine.Instance.UpdatesURL));

                    if (proxyGuess)
                    {
                        // Предупредить пользователя
                        bool save_set = CourierGUI.Instance.showConfirmDlg("Программа определила, что доступ в Интернет с Вашего компьютера, скорее всего, должен осуществляться через прокси-сервер " + syst_proxy_host
                            + ".\r\nУточните у Вашего системного администратора, используется ли в Вашей организации Web-Proxy." + "\r\nНастроить АРМ на работу через прокси-сервер?");
                        // The answer is stored either way, so UseProxy is no longer "auto" and
                        // this question is skipped on later runs.
                        eng.setSetting("Updater", "UseProxy", save_set.ToString());
                        eng.saveSettings();
                        RennefenLogger.info("Сохранили настройку UseProxy=" + save_set.ToString());
                    }
                }

                // Reads the stored answer, with proxyGuess passed to getBoolSetting as the
                // default.
                bool autoupdate_useproxy = eng.getBoolSetting("Updater", "UseProxy", proxyGuess);
                RennefenLogger.infoDevMode("UseProxy=" + autoupdate_useproxy.ToString());
                if (!autoupdate_useproxy)
                {
                    // Используем дефолтные настройки - т.е. ничего не делаем
                    isProxySet = true;
                    // Proxy use is off, so the current default proxy is left as it is.
                    return;
                }

                // Updater/Proxy holds SYSTEM, an empty string, or an explicit proxy address.
                string autoupdate_proxy = eng.getSetting("Updater", "Proxy", "SYSTEM");
                bool autoupdate_proxy_system = (autoupdate_proxy.Equals("SYSTEM", StringComparison.OrdinalIgnoreCase) || autoupdate_proxy == "");
                IWebProxy autoupdate_webproxy = autoupdate_proxy_system ? WebRequest.GetSystemWebProxy() : new WebProxy();

                // An explicit address must parse as an absolute URI, or new Uri throws out of
                // setProxySettings.
                if (!autoupdate_proxy_system)
                {
                    (autoupdate_webproxy as WebProxy).Address = new Uri(autoupdate_proxy);
                    RennefenLogger.infoDevMode("Proxy Host=" + (autoupdate_webproxy as WebProxy).Address);
                }
                else
                {
                    RennefenLogger.infoDevMode("Proxy Host (системный)=" + autoupdate_webproxy.GetProxy(new Uri(CourierEngine.Instance.UpdatesURL))?.Host);
                }

                // Saved login; when it is empty and authentication is on, the login dialog below
                // is shown.
                string autoupdate_proxy_login = Settings.Default.WebProxyLogin;
                string autoupdate_proxy_domain = null;
                bool savePwd = false;

                // Updater/Authenticate defaults to true, which means missing credentials are asked
                // for.
                bool autoupdate_authenticate = eng.getBoolSetting("Updater", "Authenticate", true);

                if (autoupdate_authenticate && autoupdate_proxy_login == "")
                {
                    // On OK the login is saved to settings at once, the password is kept only in
                    // proxyPassword, and the Remember checkbox decides whether saving is offered
                    // later.
                    using (GenericLoginForm d = new GenericLoginForm("Авторизация на Web-Proxy"))
                    {
                        if (d.ShowDialog() == DialogResult.OK)
                        {
                            autoupdate_proxy_login = d.LoginBox.Text.Trim();
                            proxyPassword = d.PwdBox.Text.Trim();
                            Settings.Default.WebProxyLogin = autoupdate_proxy_login;
                            Settings.Default.Save();
                            savePwd = d.RememberPwd.Checked;
                        }
                    }
                }

                // No login, because the dialog was cancelled or authentication is off with none
                // saved, means the default Windows credentials are sent to the proxy.
                if (string.IsNullOrEmpty(autoupdate_proxy_login))
                {
                    // авторизация не требуется 
                    autoupdate_webproxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    // Decodes the stored password through DBLoginForm.revealPassword; when it is
                    // empty, the cached or newly typed password is used instead.
                    string proxyPwd = DBLoginForm.revealPassword(Settings.Default.WebProxyPwd);
                    if (autoupdate_authenticate && String.IsNullOrEmpty(proxyPwd))
                    {
                        // After the dialog above, proxyPassword is already set, so this returns it
                        // without a second prompt.
                        askForProxyPassword(ref autoupdate_proxy_login, ref savePwd, ref proxyPwd);
                    }
                    // Saving happens only if the user ticked Remember and then confirms the
                    // warning; the stored form comes from DBLoginForm.hidePassword.
                    if (savePwd)
                    {
                        if (CourierGUI.Instance.showWarningDlg("Сохраняйте пароль к прокси-серверу лишь в том случае, если к Вашей машине имеете доступ только Вы!" + "\r\nСохранить пароль?"))
                        {
                            Settings.Default.WebProxyPwd = DBLoginForm.hidePassword(proxyPassword);
                            Settings.Default.Save();
                        }
                    }

                    // An optional Updater/ProxyDomain selects the three-argument
                    // NetworkCredential.
                    autoupdate_proxy_domain = eng.getSetting("Updater", "ProxyDomain");

                    if (String.IsNullOrEmpty(autoupdate_proxy_domain))
                    {
                        autoupdate_webproxy.Credentials = new NetworkCredential(autoupdate_proxy_login, proxyPwd);
                    }
                    else
                    {
                        autoupdate_webproxy.Credentials = new NetworkCredential(autoupdate_proxy_login, proxyPwd, autoupdate_proxy_domain);
                    }
                }

                // Installed process-wide, so each later WebRequest without its own Proxy,
                // including those in the static methods here, uses it.
                WebRequest.DefaultWebProxy = autoupdate_webproxy;
                isProxySet = true;
            }
        }

        /// <summary>
        /// Guards setProxySettings; static field initializers run before the static constructor, so
        /// it exists before any call.
        /// </summary>
        private static readonly object proxyLock = new object();

        /// <summary>
        /// Returns a proxy password through proxyPwd and prompts only when none is cached. The
        /// dialog is pre-filled with the given login, and the progress form is hidden first so it
        /// does not cover the prompt. On Cancel, proxyLogin and savePwd keep their values and
        /// proxyPwd receives the still-empty cache.
        /// </summary>
        public static void askForProxyPassword(ref string proxyLogin, ref bool savePwd, ref string proxyPwd)
        {
            if (String.IsNullOrEmpty(proxyPassword))
            {
                using (GenericLoginForm d = new GenericLoginForm("Авторизация на Web-Proxy"))
                {
                    d.LoginBox.Text = proxyLogin;  // importly
                    GenericArmGUI.hideProgressForm();
                    if (d.ShowDialog() == DialogResult.OK)
                    {
                        proxyLogin = d.LoginBox.Text.Trim();
                        proxyPassword = d.PwdBox.Text.Trim();

                        Settings.Default.WebProxyLogin = proxyLogin;
                        Settings.Default.Save();

                        savePwd = d.RememberPwd.Checked;
                    }
                }
            }
            proxyPwd = proxyPassword;
        }

        /// <summary>
        /// Touches controls directly, so it runs on the UI thread; it prepares the proxy, starts
        /// the timer and disables the buttons before handing the work to downloadThread.
        /// </summary>
        public void load()
        {
            form.checkListView.Visible = false;
            form.updatesListView.Visible = true;
            form.updatesListView.Items.Clear();

            // Proxy setup happens before the thread starts, because it may show modal dialogs.
            setProxySettings();

            // From here timer_Tick reads the counters; startDate, set next, is the base for
            // elapsed time.
            timer.Start();

            startDate = DateTime.Now;

            form.loadUpdatesBtn.Enabled = false;
            form.installUpdatesBtn.Enabled = false;
            form.checkFilesButton.Enabled = false;

            // Create thread that will handle downloads
            downloadThread = new Thread(delegate()
            {
                bool hasErrors = false;
                bool exceptionWasFromThread = false;
                try
                {
                    // BeginUpdate and EndUpdate bracket the list filling, so the list view
                    // repaints once rather than once per added row.
                    form.Invoke((MethodInvoker)delegate()
                                                {
                                                    form.updatesListView.BeginUpdate();
                                                });
                    bool ok = false; // true if list was obtained from DB
                    // In DB-only mode the stored list is tried first; if no row exists, the web
                    // list is loaded anyway.
                    if (useDBUpdatesOnly)
                    {
                        ok = loadUpdatesListFromDB();
                    }

                    if (!ok)
                    {
                        // Load update list
                        loadUpdateList();
                    }
                    form.Invoke((MethodInvoker)delegate()
                                                {
                                                    form.updatesListView.EndUpdate();
                                                });

                    // Load the listed updates
                    loadUpdates();
                    // Stops the tick-driven label updates before the final values are written
                    // below.
                    timer.Stop();

                    form.Invoke((MethodInvoker)delegate()
                                                {
                                                    form.loadUpdatesBtn.Enabled = true;
                                                    form.installUpdatesBtn.Enabled = true;
                                                    form.checkFilesButton.Enabled = true;
                                                    form.speedLabel.Text = "";
                                                    // Forces the finished counts regardless of the last
                                                    // tick, e.g. "4/4, скачано 12.00 Мб/12.00 Мб" for
                                                    // 12582912 bytes.
                                                    setTotalFilesLabelText(totalFiles, totalFiles, totalBytes, totalBytes);
                                                    form.updatesListView.Refresh();
                                                });
                }
                catch (ThreadAbortException)
                {
                    exceptionWasFromThread = true;
                }
                catch (Exception e)
                {
                    // Any other failure in the try, such as an invalid proxy address or a refused
                    // request, lands here; the user is pointed at the proxy settings and the saved
                    // password is wiped.
                    hasErrors = true;
                    string verificationMessage = "У Вас неверно заполнены настройки доступа в Интернет через прокси-сервер (для получения обновлений)."
                    + "\r\nПроверьте настройки программы (кнопка \"Настройки\" - \"Настройки программы\" - блок \"Настройки прокси для ...\").";

                    CourierEngine.Instance.getGUI().showErrorMessage("Ошибка при загрузке обновлений!"
                        + "\r\n" + verificationMessage, e
                        );
                    // Очищаем пароль
                    clearProxyPwd();
                }
                // Install is enabled only when something was fetched now or earlier.
                form.Invoke((MethodInvoker)delegate()
                                            {
                                                form.loadUpdatesBtn.Enabled = true;
                                                form.installUpdatesBtn.Enabled = filesToInstall > 0 || filesDownloaded > 0;
                                                form.checkFilesButton.Enabled = true;
                                            });
                if (exceptionWasFromThread)
                {
                    return;
                }
                // Messages in order of priority: files fetched now, with a note about a partial
                // load after an error; files fetched earlier; newer versions still pending; or
                // nothing new.
                if (filesDownloaded > 0)
                {
                    CourierEngine.Instance.getGUI().showMessage("Было загружено " + TextUtils.verboseUpdateNum(filesDownloaded)
                    + ". Не забудьте установить " + (filesDownloaded == 1 ? "его" : "их") + "!"
                    + (hasErrors ? "\r\nПоскольку при загрузке обновлений произошла ошибка - возможно, Вы загрузили не все обновления, имеющиеся на Сайте Поддержки." : ""));
                }
                else if (filesToInstall > 0)
                {
                    CourierEngine.Instance.getGUI().showMessage("Было загружено (ранее) " + TextUtils.verboseUpdateNum(filesToInstall) + ". Не забудьте установить " + (filesToInstall == 1 ? "его" : "их") + "!");
                }
                else
                {
                    if (this.maxUpdateVersionInList != null)
                    {
                        CourierEngine.Instance.getGUI().showWarningMessage("На сайте Службы Поддержки имеются обновления до версии " + this.maxUpdateVersionInList.ToString() + ", которые еще не загружены. Обязательно загрузите и установите их!");
                    }
                    else
                    {
                        // The latest-version message is held back after an error, because the list
                        // may not have loaded.
                        if (!hasErrors) CourierEngine.Instance.getGUI().showMessage("Новые обновления на данный момент отсутствуют. Текущая версия программы является последней!");
                    }
                }

            });

            // Start thread
            downloadThread.Start();
        }

        /// <summary>
        /// Reads the list XML stored under UPDATE_LIST_FILENAME_IN_DB and returns false when the
        /// table has no such row, so load() falls back to the web.
        /// </summary>
        private bool loadUpdatesListFromDB()
        {
            updateList = new UpdateList();
            string sqlCheck = "SELECT TOP 1 * FROM UPDATES WHERE UPD_FILENAME=@param1";
            List<Dictionary<string, object>> tbl = DBHelper.executeQuery(sqlCheck, UPDATE_LIST_FILENAME_IN_DB);
            if (tbl.Count == 0) return false;
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the loader from fetching any external DTDs or entities that
            // the XML refers to.
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(tbl[0]["UPD_FILE"] as byte[]));
            updateList = UpdateList.fromXml(doc);
            // Descending order, u2 compared with u1, is what fillUpdatesListView's MinVersion
            // chaining relies on.
            updateList.Sort(delegate(Update u1, Update u2)
            {
                return new Version(u2.Version).CompareTo(new Version(u1.Version));
            });

            fillUpdatesListView();
            return true;
        }

        /// <summary>
        /// Loads the list of updates from the webservice
        /// </summary>
        private void loadUpdateList()
        {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;

                        // Goes through WebRequest.DefaultWebProxy as set up by setProxySettings.
                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(updateListUrl);
                        request.Method = "GET";
                        if (preAuthenticate) request.PreAuthenticate = true;
                        WebResponse response = request.GetResponse();
                        // Any non-empty Accept-Ranges value on the list response enables resuming
                        // partial files in downloadFile.
                        acceptRanges = !string.IsNullOrEmpty(response.Headers["Accept-Ranges"]);
                        using (Stream stream = response.GetResponseStream())
                        {
                            byte[] buffer = new byte[32768];
                            // The body is buffered first so it can be parsed and, on failure,
                            // saved byte for byte.
                            MemoryStream memory = new MemoryStream();
                            int bytesRead = 0;
                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memory.Write(buffer, 0, bytesRead);
                            }
                            // Rewinds the buffer so doc.Load reads from its start.
                            memory.Position = 0;
                            try
                            {
                                doc.Load(memory);
                                // The raw bytes go to the database only in normal mode; DB-only
                                // mode never writes the list back.
                                if (!useDBUpdatesOnly)
                                    SaveUpdatesListToDB(UPDATE_LIST_FILENAME_IN_DB, XmlUtil.getAttrValue(doc.DocumentElement,"LastVersion"), memory.ToArray());
                            }
                            catch (Exception e)
                            {
                                // A reply that is not XML, such as an HTML page from a proxy, is
                                // written to error.htm in the temp folder and opened in the shell
                                // before the wrapped exception reaches load()'s handler.
                                byte[] arr = memory.ToArray();
                                string fNamePth = GenericArmEngine.TempPath + "/error.htm";
                                File.WriteAllBytes(fNamePth, arr);
                                GenericArmEngine.viewInShell(fNamePth);
                                throw new Exception("Ошибка чтения списка обновлений - предположительно, проблема с настройкой прокси (возвращенный результат будет открыт в браузере)", e);
                            }
                        }
                        updateList = UpdateList.fromXml(doc);

                        // Sorted newest first, as in loadUpdatesListFromDB.
                        updateList.Sort(delegate(Update u1, Update u2)
                        {
                            return new Version(u2.Version).CompareTo(new Version(u1.Version));
                        });

            fillUpdatesListView();
        }

        /// <summary>
        /// Adds listed updates the the form's listview, to let the user know what to expect
        /// </summary>
        private void fillUpdatesListView()
        {
            // Holds the MinVersion of the last accepted update; with the list newest first, an
            // older entry is kept only if it does not exceed that minimum. With current 1.0 and
            // entries 1.5 (min 1.3), 1.4 (min 1.2), 1.3 (min 1.0): 1.5 is kept, 1.4 is skipped as
            // above 1.3, and 1.3 is kept, giving the chain 1.3 then 1.5.
            Version minRequiredVersion = null;
            foreach (Update info in updateList)
            {
                Version infoVersion = new Version(info.Version);
                // Versions equal to or older than the running one are already applied.
                if (infoVersion.CompareTo(currentAppVersion) <= 0)
                {
                    continue;
                }

                // MaxVersion, when present, is the newest application version the update can be
                // applied to.
                if (!string.IsNullOrEmpty(info.MaxVersion))
                {
                    Version maxVer = new Version(info.MaxVersion);
                    // Это обновление предназначено для более старых версий
                    if (maxVer.CompareTo(currentAppVersion) < 0)
                    {
                        continue;
                    }
                }

                if (minRequiredVersion != null && minRequiredVersion.CompareTo(infoVersion) < 0)
                {
                    // Требуется более свежая версия - пропускаем это обновление
                    continue;
                }

                // MinVersion is parsed for each accepted entry, so it must be a valid version
                // string there.
                minRequiredVersion = new Version(info.MinVersion);

                // With the newest-first order this is normally the first accepted entry.
                if (maxUpdateVersionInList == null || infoVersion.CompareTo(maxUpdateVersionInList) > 0)
                {
                    maxUpdateVersionInList = infoVersion;
                }

                // Columns: version, short date, file name, readable size, description.
                string[] row = new string[] { info.Version, info.Date.ToShortDateString(), info.FileName, getReadableSize(info.Size), info.Description };
                ListViewItem listItem = new ListViewItem(row);

                // A file already in updatesFolder counts as downloaded earlier: it is pre-checked,
                // which makes loadUpdates skip it, and counted in filesToInstall rather than in
                // the download totals.
                if (File.Exists(Path.Combine(updatesFolder, info.FileName)))
                {
                    listItem.Checked = true;
                    filesToInstall++;
                }
                else
                {
                    // Only rows still to download carry the Update in Tag.
                    listItem.Tag = info;
                    totalFiles++;
                    totalBytes += info.Size;
                }
                // This runs on the worker thread, so each row is added through Invoke.
                form.Invoke((MethodInvoker)delegate()
                                            {
                                                form.updatesListView.Items.Add(listItem);
                                            });
                UpdateItem updateItem = new UpdateItem { listItem = listItem, update = info };
                updateItems.Add(updateItem);
            }
            form.Invoke((MethodInvoker)delegate()
                                        {
                                            // The overall bar is a percentage; downloadBar instead
                                            // uses the byte size of the current file.
                                            form.totalDownloadBar.Maximum = 100;
                                        });
        }

        /// <summary>
        /// Goes through the loaded list of updates, and joins them to one complete directory
        /// </summary>
        private void loadUpdates()
        {
            // Checked is read through Invoke because it belongs to the list view control.
            foreach (UpdateItem item in updateItems)
            {
                bool bContinue = false;
                form.Invoke((MethodInvoker)delegate()
                                            {
                                                bContinue = item.listItem.Checked;
                                                form.fileLabel.Text = item.update.FileName;
                                            });
                // Checked rows already have their file and only get the done icon.
                if (bContinue)
                {
                    form.Invoke((MethodInvoker)delegate()
                                                {
                                                    item.listItem.ImageIndex = 0;
                                                });
                    continue;
                }
                // Image 1 marks the row in progress and image 0 marks it done.
                form.Invoke((MethodInvoker)delegate()
                                            {
                                                item.listItem.ImageIndex = 1;
                                            });
                // An exact name, version and MD5 match in the database wins over the web;
                // otherwise, outside DB-only mode, downloadFile is called again until it returns
                // true.
                if (checkUpdateFileInDB(item.update)) // 1. in DB, no update necessary
                    GetUpdateFromDB(item.update);
                else if (!useDBUpdatesOnly)
                {
                    while (!downloadFile(item.update)) ; // 2. no file in DB, download
                }
                // The row is marked checked and done after either path.
                form.Invoke((MethodInvoker)delegate()
                                            {
                                                item.listItem.ImageIndex = 0;
                                                item.listItem.Checked = true;
                                            });

            }
            form.Invoke((MethodInvoker)delegate()
                                        {
                                            form.fileLabel.Text = "";
                                            // Sets the overall bar to full and the per-file bar to
                                            // zero after the last item.
                                            form.totalDownloadBar.Value = form.totalDownloadBar.Maximum;
                                            form.downloadBar.Value = Convert.ToInt32(0);
                                        });
        }

        #region Download
        /// <summary>
        /// Downloads the specified update.
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        private bool downloadFile(Update update)
        {
            // Snapshot used to roll bytesDownloaded back if the file fails verification, so a
            // retry does not count its bytes twice.
            long bytesCache = bytesDownloaded;

            form.Invoke((MethodInvoker)delegate()
                                        {
                                            // The per-file bar spans the update's size, and the
                                            // .part length becomes its value while reading.
                                            form.downloadBar.Maximum = update.Size;
                                        });

            // Data goes to name.part and is renamed to the final name only after the MD5 matches,
            // which is why a file under its own name counts as complete elsewhere.
            string tmpPath = Path.Combine(updatesFolder, update.FileName + ".part");
            using (FileStream fs = File.Open(tmpPath, FileMode.OpenOrCreate))
            {
                // A .part already equal to the expected size skips the network and goes straight
                // to verification.
                if (fs.Length != update.Size)
                {
                    if (fs.Length > 0)
                    {
                        // Resumes only if the server advertised ranges and the fragment is shorter
                        // than expected; a longer fragment, or no range support, restarts from
                        // zero.
                        if (acceptRanges && fs.Length < update.Size)
                        {
                            // Trims to whole 2048-byte blocks: 10000 bytes become 4 * 2048 = 8192,
                            // dropping the last 1808.
                            long newLength = fs.Length / 2048 * 2048;
                            if (newLength < fs.Length) fs.SetLength(newLength);
                            fs.Seek(fs.Length, SeekOrigin.Begin);
                            // Counts the kept bytes as downloaded so that percentages include
                            // them.
                            bytesDownloaded += Convert.ToInt32(fs.Length);
                        }
                        else fs.SetLength(0);
                    }

                    byte[] buffer = new byte[4 * 1024];

                    // read file from web
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Path.Combine(updatesWebFolder, update.FileName));
                    // AddRange with one argument asks for the bytes from the current length to the
                    // end.
                    if (fs.Length > 0) request.AddRange(Convert.ToInt32(fs.Length));
                    request.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
                    request.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
                    request.Method = "GET";
                    using (Stream stream = request.GetResponse().GetResponseStream())
                    {
                        int bytesRead = 1;
                        while (bytesRead > 0)
                        {
                            bytesRead = stream.Read(buffer, 0, buffer.Length);
                            bytesDownloaded += bytesRead;

                            // Read before the write below, so the per-file bar shows the length
                            // without the current chunk.
                            long currBytesDownloaded = fs.Length;
                            updateDownloadProgressbars(currBytesDownloaded);

                            if (bytesRead > 0)
                            {
                                fs.Write(buffer, 0, bytesRead);
                                // Flushes at most once per timer tick rather than after every 4 KB
                                // write.
                                if (timerTicked)
                                {
                                    timerTicked = false;
                                    fs.Flush();
                                }
                            }
                        }
                    }
                }
            }
            // Update.CreateMD5 of the whole .part is compared with the listed MD5; on a mismatch
            // the file is deleted, the counter restored and false returned, so loadUpdates starts
            // this file again from zero.
            if (Update.CreateMD5(tmpPath) != update.MD5)
            {
                // Invalid update
                string message = "Полученное обновление " + update.FileName + "\r\nявляется некорректным, поскольку его контрольная сумма не совпадает с ожидаемым значением." + "\r\nАРМ попытается повторно загрузить его. В случае повторения ситуации остановите процесс и обратитесь в Центр поддержки клиентов.";
                MessageBox.Show(message,
                "Неверное обновление",
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
                File.Delete(tmpPath);
                bytesDownloaded = bytesCache;
                return false;
            }
            // Renamed, then stored in the database; only then does the file count as downloaded.
            File.Move(tmpPath, Path.Combine(updatesFolder, update.FileName));
            SaveUpdateToDB(update, Path.Combine(updatesFolder, update.FileName));
            filesDownloaded++;
            return true;
        }

        /// <summary>
        /// Sets the overall bar to bytesDownloaded as a percentage of totalBytes, e.g. 31457280 of
        /// 125829120 bytes gives 25; any exception while setting the values, such as a value above
        /// Maximum, is ignored.
        /// </summary>
        private void updateDownloadProgressbars(long currBytesDownloaded)
        {
            form.Invoke((MethodInvoker)delegate()
                                        {
                                            // workarround for System.ExecutionEngineException
                                            try
                                            {
                                                form.totalDownloadBar.Value = (int)(100 * bytesDownloaded / totalBytes);
                                                form.downloadBar.Value = Convert.ToInt32(currBytesDownloaded);
                                            }
                                            catch
                                            {
                                            }
                                        });
        }

        /// <summary>
        /// Restores a file from UPDATES into updatesFolder. It does nothing without SQL, without a
        /// matching row, or when the folder already holds a file with the listed MD5; otherwise it
        /// deletes any stale file, writes the blob and counts it as downloaded.
        /// </summary>
        private void GetUpdateFromDB(Update update)
        {
            if (!isSQL) return;
            string filepath = Path.Combine(updatesFolder, update.FileName);
            if (!checkUpdateFileInDB(update)) return;
            if (CheckUpdateInFolder(update)) return; // 2. matching file exists in folder
            // 3. load from DB
            File.Delete(filepath);
            // get update from DB
            string sql = "SELECT TOP 1 UPD_FILE FROM UPDATES WHERE UPD_FILENAME=@param1 AND UPD_VERSION = @param2" +
                " AND UPD_MD5 = @param3; ";
            byte[] content = DBHelper.executeScalar<byte[]>(sql, update.FileName, update.Version, update.MD5);
            // When no blob matches that exact name, version and MD5, a warning is shown and no
            // file is written.
            if (content==null)
            {
                CourierGUI.Instance.showWarningMessage("Не удалось скачать обновление " + update.FileName + " версия " + update.Version + " md5 " + update.MD5 + " из БД!");
            }
            else
            {
                File.WriteAllBytes(filepath, content);
                filesDownloaded++;
                bytesDownloaded += content.Length;
                form.Invoke((MethodInvoker)delegate()
                {
                    // workarround for System.ExecutionEngineException
                    try
                    {
                        form.totalDownloadBar.Value = (int)(100 * bytesDownloaded / totalBytes);
                        form.downloadBar.Value = 0;
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Gives the retention cutoff as today minus three months in yy.MM.dd text; callers compare
        /// version strings with it as text, so a version counts as old only if it sorts below this
        /// string character by character.
        /// </summary>
        private string getMinVersionToSave()
        {
            DateTime dt = DateTime.Today;
               dt = dt.AddMonths(-3); // updates save period = 3 months
            return dt.ToString("yy.MM.dd");
        }

        /// <summary>
        /// Lower-case hex MD5 with BitConverter's dashes removed, 32 characters; here it is used
        /// only for the list blob, while update files use Update.CreateMD5.
        /// </summary>
        private static string calcMD5(byte[] content)
        {
            MD5 md5 = MD5.Create();
            return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Загружает весь содержимый файл в блок содержимого
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="version"></param>
        /// <param name="content"></param>
		private void SaveUpdatesListToDB(string fileName, string version, byte[] content)
		{
			if (!isSQL) return;
			string md5 = calcMD5(content);

            // Exactly one row with the same name, version and hash means the stored list is
            // current, and nothing is written.
            int updCount = DBHelper.executeScalar<int>(
				"SELECT COUNT(*) FROM UPDATES WHERE UPD_FILENAME=@param1 AND UPD_VERSION=@param2 AND UPD_MD5=@param3",
				fileName, version, md5);
			if (updCount == 1)
			{
				RennefenLogger.infoDevMode("В БД уже есть список обновлений версии " + version + " с хэш-суммой " + md5);
				return;
			}

            // Any other state, whether no row, a different version or hash, or duplicate rows, is
            // cleared by deleting every row with this file name before the insert.
            DBHelper.execute("DELETE FROM UPDATES WHERE UPD_FILENAME=@param1", fileName);

			RennefenLogger.infoDevMode("Пишем в БД список обновлений версии " + version + " с хэш-суммой " + md5 + "...");
            DBHelper.execute("INSERT INTO UPDATES (UPD_VERSION, UPD_FILENAME, UPD_FILE, UPD_MD5) VALUES (@param1, @param2, @param3, @param4)", 
				version, fileName, content, md5);

            string minVersionToSave = getMinVersionToSave();
            // Prunes update rows whose version text sorts below the cutoff, keeping the list row
            // itself.
            int deleted = DBHelper.execute("DELETE FROM UPDATES WHERE UPD_VERSION<@param1 AND UPD_FILENAME<>@param2",
                minVersionToSave, UPDATE_LIST_FILENAME_IN_DB);
            if (deleted > 0) RennefenLogger.info("Удалено старых обновлений из БД: " + deleted);
		}

        /// <summary>
        /// Stores a verified file in UPDATES only when the database is SQL, the version is not
        /// below the cutoff by string comparison, and no identical row exists.
        /// </summary>
        private void SaveUpdateToDB(Update update, string fileName)
        {
            if (!isSQL) return;
            string minVersionToSave = getMinVersionToSave();
            if (update.Version.CompareTo(minVersionToSave) < 0) return;
            if (checkUpdateFileInDB(update)) return; // не управляем длиной актуального списка, чтобы избежать ошибок deadlock
            // load all file contents in memory
            byte[] content = File.ReadAllBytes(fileName);
            // add to DB
            string sql = "INSERT INTO UPDATES (UPD_VERSION, UPD_FILENAME, UPD_FILE, UPD_MD5) VALUES (@ver, @fname, @cont, @md5); ";
            // Uses named parameters on the engine's connection instead of the @paramN helpers used
            // elsewhere.
            DbCommand cmd = DBHelper.createCommand(sql, CourierEngine.Instance.getDBConnection());
            DBHelper.addWithValue(cmd, "ver", update.Version);
            DBHelper.addWithValue(cmd, "fname", update.FileName);
            DBHelper.addWithValue(cmd, "cont", content);
            DBHelper.addWithValue(cmd, "md5", update.MD5);
            object dbId = cmd.ExecuteScalar();
        }

        /// <summary>
        /// True when at least one row matches name, version and MD5; for a non-SQL database it is
        /// false, which sends loadUpdates to the web download.
        /// </summary>
        private bool checkUpdateFileInDB(Update info)
        {
            if (!isSQL) return false;
            string sql = "SELECT COUNT(*) FROM UPDATES WHERE UPD_FILENAME = @param1 AND UPD_VERSION = @param2" +
                " AND UPD_MD5 = @param3";
            return DBHelper.executeScalar<int>(sql, info.FileName, info.Version, info.MD5) > 0;
        }

        /// <summary>
        /// True only when SQL is in use and the folder holds the file with the listed MD5.
        /// </summary>
        private bool CheckUpdateInFolder(Update update)
        {
            if (!isSQL) return false;
            string filepath = Path.Combine(updatesFolder, update.FileName);
            if (!File.Exists(filepath)) return false;
            if (File.Exists(filepath) && update.MD5 != Update.CreateMD5(filepath)) return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Gets a string representation of a file size
        /// </summary>
        /// <param name="size">Size in bytes</param>
        /// <returns></returns>
        private string getReadableSize(long size)
        {
            // Thresholds are strict, so 1024 stays "1024 б" while 1536 gives "1.50 Кб" (decimal
            // separator per current culture) and 3145728 gives "3.00 Мб".
            string infoSize = size.ToString() + " б";
            if (size > 1024)
                infoSize = (size / 1024f).ToString("F2") + " Кб";
            if (size > 1024 * 1024)
                infoSize = (size / 1024f / 1024f).ToString("F2") + " Мб";
            if (size > 1024 * 1024 * 1024)
                infoSize = (size / 1024f / 1024f / 1024f).ToString("F2") + " Гб";
            return infoSize;
        }


        /// <summary>
        /// Asks the update server for the newest version number only, reading the LastVersion
        /// attribute of the first UpdateList element and caching it, together with the response
        /// ETag, in settings.
        /// </summary>
        public static string getLastVersion()
        {
            // 1) инициация
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Path.Combine(CourierEngine.Instance.UpdatesURL, "armnpupdates.xml"));
            request.Method = "GET";

            bool sending_analitics = true;

            if (sending_analitics)
            {
                // Client details are sent as request headers; free-text values are URI-escaped so
                // they are valid header values.
                request.Headers.Add("OSPlatform", Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
                request.Headers.Add("OSVersion", Uri.EscapeDataString(Environment.OSVersion.VersionString));
                request.Headers.Add("OSVersion1", Uri.EscapeDataString(SysInfoUtil.getOSVersion()));
                request.Headers.Add("Is64BitProcess", Environment.Is64BitProcess.ToString());
                request.Headers.Add("DotNetVersion", Uri.EscapeDataString(SysInfoUtil.getDotNetFrameworkVersion()));
                // Versions of installed crypto providers from CSPInfoUtil, sent as empty strings
                // when not found.
                request.Headers.Add("CPVersion", MelveLin.Utils.CSPInfoUtil.getCryptoProVersionFromRegistry() ?? "");
                request.Headers.Add("VipNetVersion", MelveLin.Utils.CSPInfoUtil.getVipNetVersion() ?? "");

                request.Headers.Add("ProductVersion", GenericArmEngine.ProductVersion);
                request.Headers.Add("ClientId", CourierEngine.Instance.LocalOrganization.CardId);
            }

            // In dev mode every header is logged with its value unescaped.
            if (GenericArmEngine.devMode)
            {
                foreach (string header in request.Headers.AllKeys)
                {
                    RennefenLogger.infoDevMode(header + ": " + Uri.UnescapeDataString(TextUtils.getCommaSeparatedList(request.Headers.GetValues(header).ToList(), false, ",")));
                }
            }
            if (UpdatesLoader.preAuthenticate) request.PreAuthenticate = true;

            // sv compares the running version with the cached LastVersion; if Version parsing
            // fails, it keeps the text comparison result from the line before.
            int sv = 0;
            try
            {
                sv = GenericArmEngine.ProductVersion.CompareTo(Settings.Default.LastVersion);
                sv = (new Version(GenericArmEngine.ProductVersion)).CompareTo(new Version(Settings.Default.LastVersion));
            }
            catch (Exception)
            {
            }

            // If-None-Match is sent only when a cached ETag and LastVersion exist and the running
            // version is not newer than LastVersion, so after an upgrade the full list is fetched
            // again.
            if (!String.IsNullOrEmpty(Settings.Default.UpdatesETag) && !String.IsNullOrEmpty(Settings.Default.LastVersion)
                && sv >=0 && String.Compare(Settings.Default.LastVersion, MelveLin.engine.GenericArmEngine.ProductVersion) >= 0)
                request.Headers.Add(HttpRequestHeader.IfNoneMatch, Settings.Default.UpdatesETag);

            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exc)
            {
                // HttpWebRequest reports 304 Not Modified as a WebException; that case returns the
                // cached LastVersion, while other failures are logged and rethrown wrapped.
                if ((exc.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotModified)
                    return Settings.Default.LastVersion;
                MelveLin.util.RennefenLogger.error("Ошибка получения ответа сервера обновлений", exc);
                throw new Exception("Ошибка получения ответа сервера обновлений: "+exc.Message, exc);
            }
            // The new ETag is persisted by the Save below only when an UpdateList element is
            // found.
            Settings.Default.UpdatesETag = response.Headers[HttpResponseHeader.ETag];
            using (Stream stream = response.GetResponseStream())
            {
                // Reads forward only as far as the UpdateList element, without loading the whole
                // document; returns null when there is none.
                System.Xml.XmlReader rdr = System.Xml.XmlReader.Create(stream);
                while (rdr.Read())
                {
                    if (rdr.NodeType == XmlNodeType.Element && rdr.Name == "UpdateList")
                    {
                        string versionStr = rdr.GetAttribute("LastVersion");
                        Settings.Default.LastVersion = versionStr;
                        Settings.Default.Save();
                        return versionStr;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Fetches and parses the full list without the buffering or error page handling of
        /// loadUpdateList, and sorts it oldest first; if the sort fails, for example on a version
        /// that cannot be parsed, the list is returned as it stands.
        /// </summary>
        public static UpdateList downloadUpdateList()
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create((Path.Combine(CourierEngine.Instance.UpdatesURL, "armnpupdates.xml")));
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            using (Stream stream = response.GetResponseStream())
            {
                // load result to a xmldocument
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(stream);

                UpdateList updateList = UpdateList.fromXml(doc);
                try
                {
                    updateList.Sort(delegate(Update u1, Update u2)
                    {
                        return new Version(u1.Version).CompareTo(new Version(u2.Version));
                    });
                }
                catch (Exception)
                {
                }
                return updateList;
            }
        }

        /// <summary>
        /// Pairs a listed Update with its list view row, so loadUpdates can read the Checked state
        /// and set the icon for that update.
        /// </summary>
        private class UpdateItem
        {
            public Update update; // Update instance
            public ListViewItem listItem; // Corresponding list view item
        }
    }
}
