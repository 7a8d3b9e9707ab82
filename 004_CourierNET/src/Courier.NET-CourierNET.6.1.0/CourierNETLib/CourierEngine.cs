/*
 * Runs the application's core engine. The constructor reads config/settings.xml and several side
 * files, applies crypto, parser and GUI switches, and loads plugins. It then picks a database
 * profile, may check an SQL Server Compact database, and loads the action list. Only after that
 * does it log the user in and load references, list views and folders, in that order. Login goes
 * through authorizeAndSetUser, which retries setUser until it succeeds or the user gives up, then
 * stores the chosen organization and runs account checks for its type. The logged-in user and the
 * local organization are shared state most methods read; switching accounts re-runs authorization
 * and then rebuilds the GUI through reloadGUI, while links clicked in embedded pages reach
 * performWebAction, which maps #cc_ commands onto actions, dialogs and navigation.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using Courier.NET;
using MelveLin.util;
using MelveLin;
using System.Xml;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.mns;
using Courier.NET.DB;
using Courier.NET.GUI;
using Courier.NET.updates;
using Courier.NET.Utils;
using Courier.NET.VisualComponents;
using System.Text;
using System.Data.Common;
using System.Data;
using CourierNETLib.Utils;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using MelveLin.transport;
using System.Linq;
using MelveLin.GUI.CustomDialogBox;
using CourierPluginMaintaince;
using CourierLicenseChecker;

namespace Courier.NET.engine {
    /// <summary>
    /// Движок, наследуемый от GenericArmEngine, реализуется ядро функциональности по документообороту - в нем осуществляется
    /// основная инициализация (включая инициализацию компонентов GUI, справочников, и.т.д.), загрузка плагинов, их запуск, 
    /// управление пользователями, проверка файлов и каталога, в частности - определение _instance 
    /// (статической ссылки на себя) и Properties - ссылки на класс, хранящий параметры хранилищ файлов, БД и другие.
    /// Также непосредственно управляет взаимодействием с БД, хранением документов, лицензиями и.т.д.
    /// </summary>
    public class CourierEngine : GenericArmEngine {

        /// <summary>
        /// Set in the constructor, which also points gui.engine back at this engine; nearly every
        /// dialog, warning and folder refresh in this class goes through it.
        /// </summary>
        protected CourierGUI gui;

        /// <summary>
        /// 67108864 bytes is 64 × 1024 × 1024, that is 64 MiB.
        /// </summary>
        public const int STREAMING_FILE_SIZE_LIMIT = 67108864;

        /// <summary>
        /// Null until setUser creates it; getUserLogin and runUpdater tolerate null, while most
        /// other members, such as calcActionState and the logging at the end of
        /// authorizeAndSetUser, expect a user to be set.
        /// </summary>
        private CourierUser user = null;
        // Проверка обновлений и новостей ведется в отдельных потоках, чтобы не тормозить старт программы
        private Thread updatesCheckThread = null;
        /// <summary>
        /// Filled by checkForNews and checkForUpdates; killThreads stops these together with
        /// mailCheckThread, which is public and is not assigned anywhere in this class.
        /// </summary>
        private Thread newsCheckThread = null;
        public Thread mailCheckThread = null;

        public static bool firstRunNewVersion = false;
        /// <summary>
        /// Organization to log into: seeded from the saved lastAbnId setting, overwritten by
        /// switchUserAccount, passed to user.getByLogin in setUser, and written back to the saved
        /// settings after every successful login.
        /// </summary>
        protected int lastOrganizationID = 0;

        /// <summary>
        /// Assigned in setUser and through setLocalOrganization, which replaces it with the result
        /// of CourierAbonent.createSpecialAbonent.
        /// </summary>
        private CourierAbonent localOrganization = null;
        /// <summary>
        /// Текущая выбранная лицензия
        /// </summary>
        public LicenseInfo currentLicense = null;

        /// <summary>
        /// Per-session scratch storage; refreshCurrentOrganizationInGUI clears it each time the
        /// current organization is reloaded, so entries must not be expected to outlive an
        /// organization refresh.
        /// </summary>
        public Dictionary<string, object> CurrentSessionData = new Dictionary<string, object>();

        /// <summary>
        /// updateCourierUpdaterFileStatic strips the extension from this name to build the .exe,
        /// .ex_ and .exe.bak file names and the process name it stops.
        /// </summary>
        public static string MAILCHECK_UTIL_EXE_NAME = "CourierMailboxWatcher.exe";
        public static string MAILCHECK_UTIL_REGKEY_NAME_DEFAULT = "CourierNETMailboxWatcher";
        /// <summary>
        /// Режим работы через плагин GNIVC (в нем, в частности, не работает отправка диагностики через портал).
        /// </summary>
        public static bool GNIVCMode = false;

        /// <summary>
        /// В корпоративном режиме лицензия дополнительно проверяется на редакцию продукта и количество пользователей.
        /// </summary>
        public static bool CorporateMode = false;

        /// <summary>
        /// Специальный режим интерфейса продукта.
        /// </summary>
        public static bool ZaltatoMode = false;

        public bool IsAccountRepresentativeMode { get; set; }

        /// <summary>
        /// Casts the base-class pluginsManager, which the constructor fills with a
        /// CourierPluginsManager before plugins are loaded.
        /// </summary>
        public CourierPluginsManager PluginsManager
        {
            get { return (CourierPluginsManager)pluginsManager; }
        }

        public CourierUser User {
            get { return user; }
        }

        /// <summary>
        /// Only builds a path below the roaming application data folder; nothing here creates the
        /// directory.
        /// </summary>
        public static string getUserDataFolder() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rennefen", "Courier.NET");
        }

        /// <summary>
        /// Текущая локальная организация
        /// </summary>
        public CourierAbonent LocalOrganization {
            // When the stored object's runtime type is not a subclass of CourierAbonent, it is
            // passed through setLocalOrganization again. That wraps it via createSpecialAbonent
            // and also refreshes the main window caption, so even a read of this property can
            // touch the GUI.
            get {
                if (!localOrganization.GetType().IsSubclassOf(typeof(CourierAbonent)))
                   setLocalOrganization(localOrganization);
               return localOrganization;
            }
        }

        public void setLocalOrganization(CourierAbonent localOrganization) {
            // The field holds the wrapped object rather than the argument, so callers that keep
            // the argument afterwards hold a different instance than LocalOrganization returns.
            this.localOrganization = CourierAbonent.createSpecialAbonent(localOrganization);
            CourierGUI.Instance.updateMainFormCaption();
        }

        public override string getUserLogin() {
            // Returns null before any user has logged in.
            return user?.login;
        }

        public CourierProperties Properties { get; set; }

        /// <summary>
        /// Ссылка _instance, приведенная к типу CourierEngine
        /// </summary>
        public static new CourierEngine Instance {
            // The as cast yields null if the base _instance holds an engine of another type; the
            // constructor assigns it before plugins, actions and the login run.
            get { return _instance as CourierEngine; }
            set { _instance = value; }
        }

        public CourierDB Database
        {
            get;
            set;
        }

        public bool UseLegacyFormat
        {
            get; set;
        }

        public string UpdatesURL { get; set; }
        
        /// <summary>
        /// Static map from abonent Id to the time its contragent info was last refreshed, shared by
        /// every engine instance and read by isContragentInfoUpToDate.
        /// </summary>
        protected static Dictionary<int, DateTime> contragentInfoUpdateTime = new Dictionary<int, DateTime>();

        protected static MNSFileParser mfp = null;

        public MNSFileParser getMNSFileParser() {
            // Created once on first call with "XDesc" and then shared through the static field by
            // every caller.
            if (mfp == null)
                mfp = new MNSFileParser("XDesc");
            return mfp;
        }

        public ICourierFilestore getFileStore() {
            // Returns a new store object on every call; setUser stores one in the filestore field,
            // which the Filestore property exposes.
            if (useDBFileStore)
                return new CourierFilestore(this);
            else
                return new CourierSimpleFileStore();
        }
        #region внешние зависимости

        private CourierDocTypes docTypes;
        public CourierDocTypes DocTypes
        {
            get { return docTypes; }
            set { docTypes = value; }
        }

        private ICourierFilestore filestore;
        public ICourierFilestore Filestore
        {
            get { return filestore; }
            set { filestore = value; }
        }

        private CourierReference reference;
        public CourierReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        private CourierReferenceCategories referenceCategories;
        public CourierReferenceCategories ReferenceCategories
        {
            get { return referenceCategories; }
            set { referenceCategories = value; }
        }

        private CourierSignRights signRights;
        /// <summary>
        /// полномочия для подписи
        /// </summary>
        public CourierSignRights SignRights
        {
            get { return signRights; }
            set { signRights = value; }
        }
        #endregion
        #region Утилиты проверки ПФР
        /// <summary>
        /// Путь к каталогу (или файлу) утилит проверки
        /// </summary>
        public string CheckPFRPath
        {
            get; set;
        }
        /// <summary>
        /// Путь до "Check.exe"
        /// </summary>
        public string CheckPFRExePath
        {
            get
            {
                // Example: with CheckPFRPath "C:\Tools\Check.exe" the value comes back unchanged.
                // With "C:\Tools" the result is "C:\Tools\Check.exe" only if that file exists,
                // otherwise null. EndsWith here is case-sensitive, so a path ending in ".EXE"
                // takes the Combine branch.
                String curPath = CheckPFRPath;
                if (curPath.EndsWith(".exe")) return CheckPFRPath;
                curPath = Path.Combine(CheckPFRPath, "Check.exe");
                if (File.Exists(curPath)) return curPath;
                return null;
            }
        }
        /// <summary>
        /// Путь до "run.cmd"
        /// </summary>
        public string CheckPOPDPath
        {
            get
            {
                // Same rule as CheckPFRExePath, but for a path ending in ".cmd" or a run.cmd file
                // inside the folder; null when neither applies.
                String curPath = CheckPFRPath;
                if (curPath.EndsWith(".cmd")) return CheckPFRPath;
                curPath = Path.Combine(CheckPFRPath, "run.cmd");
                if (File.Exists(curPath)) return curPath;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// В конструкторе все закладываемые классы должны быть уже созданы, то есть все должно работать. Если это не так,
        /// программа стартовать не должна!
        /// </summary>
        /// <param name="gui"></param>
        public CourierEngine(CourierGUI gui) {
            // From here the GUI and the engine refer to each other; the plugin manager later
            // receives gui.engine, which is this instance.
            this.gui = gui;
            gui.engine = this;

            String curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            isMono = (Type.GetType("Mono.Runtime") != null);
            Directory.SetCurrentDirectory(curDir); // гарантируем, что мы - в каталоге запуска программы

            // Must run first: every later step reads the settings document this loads.
            loadSettings();
            XmlNode appInfo = settings.SelectSingleNode("/Settings/ProductInfo");

            // An optional backup.ini may override the backup folder through its BackupDir key. An
            // empty value keeps the default, and any read error is swallowed so startup goes on.
            if (File.Exists("backup.ini"))
            {
                try
                {
                    Dictionary<string, string> backupIni = SimplePropertiesReader.readProperties("backup.ini");
                    string backupDir = SimplePropertiesReader.getValue(backupIni, "BackupDir");
                    if (backupDir != "") backupDirectory = backupDir;
                    RennefenLogger.info("Задаем пользовательский каталог резервного копирования как " + backupDir);
                }
                catch { }
            }

            // Swaps in updater files staged next to the program before anything can launch them.
            updateUpdaterFiles();

            if (!Directory.Exists(getAppDataPath()))
                Directory.CreateDirectory(getAppDataPath());

            // Publishes this engine as the static Instance and as the database engine for record
            // classes before plugins, actions and records are created.
            Instance = this;
            AGenericDBRecord.DBEngine = this;

            // The interface mode flag from GUI settings chooses which of the two tweaker classes
            // gets its onEngineStart call; exactly one runs.
            ZaltatoMode = getBoolSetting("GUI", "ZaltatoMode", ZaltatoMode);
            if (ZaltatoMode)
            {
                CourierNETLib.ZaltatoTweaker.onEngineStart();
            }
            else
            {
                CourierNETLib.GUI.RennefenGUITweaker.onEngineStart();
            }
            MelveLin.w7.W7Utils.isAeroModeSelected = getBoolSetting("Debug", "AeroGlassMode", MelveLin.w7.W7Utils.isAeroModeSelected);
            // Инициализируем переменные проекта информацией версии, взятой из конфига
            if (File.Exists(@"updateSettings.xml"))
                updateSettings("updateSettings.xml");
            // Settings must contain /Settings/ProductInfo with a name attribute; otherwise this
            // line throws and the engine is not constructed.
            ProductName = appInfo.Attributes["name"].Value;
            // The version is taken from the Version attribute of checklist.xml. If loading,
            // reading or deleteOldUpdates throws, the catch falls back to the assembly's product
            // version, so a failure while deleting old updates also ends in that fallback.
            try {
                XmlDocument checklist = new XmlDocument();
                checklist.Load("checklist.xml");
                ProductVersion = checklist.SelectSingleNode("/CheckList").Attributes["Version"].Value;
                deleteOldUpdates();
            } catch (Exception) {
                ProductVersion = Application.ProductVersion;
            }
            IsSimpleMode = CourierNETLib.Properties.Settings.Default.SimpleMode;
            SupportFAQ = getSetting("OnlineService", "SupportFAQ");

            GenericArmGUI.splash.VersionLabel.Text = "Версия: " + GenericArmEngine.ProductVersion;
            GenericArmGUI.updateSplashState("Создание Courier Engine...", 0.1);
            // Crypto switches. FixContainerPinPrompt is on unless the setting says otherwise, and
            // a PIN-prompt fix default of "true" applies when absent. Note the inversion on the
            // next line: ignoreMyStoreOnDecrypt becomes true when UseMyStoreOnDecrypt equals
            // "false", which is also its default.
            CryptUtils.FixContainerPinPrompt = getSetting("Cryptography", "FixContainerPinPrompt", "true").Equals("true", StringComparison.OrdinalIgnoreCase);
            CryptUtils.ignoreMyStoreOnDecrypt = getSetting("Cryptography", "UseMyStoreOnDecrypt", "false").Equals("false", StringComparison.OrdinalIgnoreCase);
            CryptUtils.IsDecryptCertManualChoiceNeeded = getBoolSetting("Cryptography", "ChooseDecryptCert", false);

            // пути и режимы разбора XML описаний форматов НО 
            MNSFileParser.UseVSAX = getBoolSetting("NOFormat", "UseVSAX", false);
            // Any VSAXVersion other than exactly "3" selects VSAX4, including the default "4".
            MNSFileParser.VSAXDllVersion = getSetting("NOFormat", "VSAXVersion", "4") == "3" ? MNSFileParser.VSAXVersion.VSAX3 : MNSFileParser.VSAXVersion.VSAX4;
            MNSFileParser.KladrDir = getSetting("NOFormat", "KLADRDir", MNSFileParser.KladrDir);

            // FastPreview counts only when the attribute equals "true" in any letter case.
            gui.fastPreview = (XmlUtil.getAttrValue(settings.SelectSingleNode("/Settings/GUI"), "FastPreview", "false").Equals("true", StringComparison.OrdinalIgnoreCase));

            // Only the first Cryptography element is read. The expiration warning period defaults
            // to 14 days and feeds warnAboutCertsExpiration and getWarnCertList; a non-numeric
            // value makes short.Parse throw and aborts construction.
            XmlNodeList cryptoNodes = settings.GetElementsByTagName("Cryptography");
            if (cryptoNodes.Count > 0) {
                XmlNode ln = cryptoNodes[0];
                UseLegacyFormat = XmlUtil.getAttrValue(ln, "UseLegacyFormat").Equals("true", StringComparison.OrdinalIgnoreCase);
                checkCertChain = XmlUtil.getAttrValue(ln, "CheckCertChain", "true").Equals("true", StringComparison.OrdinalIgnoreCase);
                CheckCRL = XmlUtil.getAttrValue(ln, "CheckCRL", "true").Equals("true", StringComparison.OrdinalIgnoreCase);
                CheckCRLOnline = XmlUtil.getAttrValue(ln, "CheckCRLOnline", "false").Equals("true", StringComparison.OrdinalIgnoreCase);
                warnCertExpirationPeriod = short.Parse(XmlUtil.getAttrValue(ln, "CheckCertExpirationBefore", "14"));
            }

            // The reference object exists before plugins load, so plugins can reach it during
            // loadPlugins.
            reference = new CourierReference(this);

            GenericArmGUI.updateSplashState("Загрузка плагинов...", 0.15);
            // Plugins are wired to both engine and GUI and loaded before any database connection
            // exists.
            pluginsManager = new CourierPluginsManager();
            pluginsManager.Engine = gui.engine;
            pluginsManager.Gui = gui;
            pluginsManager.loadPlugins();
            
            GenericArmGUI.updateSplashState("Загрузка списка Online-ресурсов...", 0.2);
            // Support e-mail and updates URL come from the OnlineService node; SupportForum is
            // read through getSetting from the same section.
            XmlNode mailSettings = settings.SelectSingleNode(@"Settings/OnlineService");
            SupportEmail = XmlUtil.getAttrValue(mailSettings, "SupportEmail");
            SupportForum = getSetting("OnlineService", "SupportForum");
            UpdatesURL = XmlUtil.getAttrValue(mailSettings, "UpdatesURL", @"http://updates.example/courier/updates/");

            // The path attribute of the CheckPFR node is tried first, and getSetting is used only
            // if that attribute is empty.
            CheckPFRPath = XmlUtil.getAttrValue(settings.SelectSingleNode(@"Settings/CheckPFR"), "path");
            if (CheckPFRPath == "")
                CheckPFRPath = getSetting("CheckPFR", "path");

            GenericArmGUI.updateSplashState("Загрузка настроек...", 0.3);
            XmlNodeList dbConnNodes = settings.SelectNodes(@"Settings/DataBase");
            // In developer mode with several DataBase profiles the user picks one; otherwise the
            // first profile is used.
            XmlNode dbNode = selectDBNode(dbConnNodes);

            // Defaults to "SQL"; "SQLCE" switches on the compact-database upgrade and integrity
            // checks below.
            dbProv = "SQL";
            try
            {
                dbProv = XmlUtil.getAttrValue(dbNode, "DBProvider", "SQL");
            }
            catch (Exception) { }
            // The chosen profile must carry a ConnectionString attribute; a missing attribute
            // throws and stops startup.
            connectionString = dbNode.Attributes["ConnectionString"].Value;
            // The command timeout defaults to 0 and any parse error is ignored. It is applied only
            // at the dbAdapter.CommandTimeout assignment after login, once the adapter is set up.
            int dbCommandTimeout = 0;
            try
            {
                XmlAttribute timeoutAttr = dbNode.Attributes["CommandTimeout"];
                dbCommandTimeout = int.Parse(timeoutAttr == null ? "0" : timeoutAttr.Value);
            }
            catch { }

            GenericArmGUI.updateSplashState("Загрузка полномочий ЭП...", 0.35);
            // Signing rights are loaded before login, so they do not depend on the organization
            // chosen later.
            loadSignRights();

            // Uses the last saved login, or the sysadmin login "sa" when none is saved.
            string dbLogin = CourierNETLib.Properties.Settings.Default.UserDBLogin;
            if (string.IsNullOrEmpty(dbLogin))
                dbLogin = getSysadminLogin(); // для того, чтобы в случае подключения к встроенной БД зайти под админом! 
            string dbPWD = null;

            // The "-checkdb" switch counts only as the first command-line argument.
            if (System.Environment.GetCommandLineArgs().Length > 1 && System.Environment.GetCommandLineArgs()[1].Equals("-checkdb"))
                checkDBSQLCE();

            // For SQL Server Compact the file is upgraded to 4.0 if needed. An integrity check
            // follows; its failures are reported as warnings and never stop startup.
            if (dbProv == "SQLCE")
            {
                SQLCEDBUtils.UpgradeTo40IfNecessary(connectionString);
                try
                {
                    bool doCheckDB = getBoolSetting("GUI", "CheckDBOnStart", true);
                    // CheckDBConfirmLimit is in megabytes: the default 1024 gives 1073741824
                    // bytes, and a courier6.sdf larger than that asks the user before running the
                    // check.
                    long doCheckDBConfirmLimitBytes = getIntSetting("GUI", "CheckDBConfirmLimit", 1024) * 1024 * 1024;
                    try
                    {
                        if (doCheckDB && File.Exists("courier6.sdf"))
                        {
                            if (new FileInfo("courier6.sdf").Length > doCheckDBConfirmLimitBytes)
                            {
                                doCheckDB = gui.showConfirmDlgYesNo("Произвести при старте приложения стандартную проверку целостности БД?\r\n" +
                                      "С учетом большого размера Вашей БД, это может занять некоторое время. " +
                                      "Тем не менее, рекомендуем производить проверку если не при каждом старте, то хотя бы иногда.", null);
                            }
                        }
                    }
                    catch { }
                    if (doCheckDB)
                    {
                        GenericArmGUI.updateSplashState("Проверка целостности БД...", 0.35);
                        // verifyDB(true) is tried first; only when it fails is repairDB run, and
                        // if the repair also fails the user is told to contact support.
                        if (!SQLCEDBUtils.verifyDB(true))
                        {
                            Courier.NET.GUI.CourierGUI.Instance.showMessage("Сейчас будут произведены профилактические работы с базой данных.", null);
                            GenericArmGUI.updateSplashState("Восстановление целостности БД...", 0.35);
                            if (!SQLCEDBUtils.repairDB(false, false))
                            {
                                Courier.NET.GUI.CourierGUI.Instance.showWarningMessage("В базе данных обнаружены ошибки. Пожалуйста, обратитесь в Службу Поддержки!", null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Courier.NET.GUI.CourierGUI.Instance.showWarningMessage("При проверке целостности БД обнаружены ошибки. Пожалуйста, обратитесь в Службу Поддержки!\r\n" + ex.Message, null);
                }

            }

            GenericArmGUI.updateSplashState("Загрузка описаний действий...", 0.4);
            // The action list must exist before authorizeAndSetUser, because that method runs its
            // per-type account checks only when actionList is not null. An ExtraActionsFileName
            // setting loads a second file from ./config into the same list.
            actionList = new CourierActions(this);
            actionList.loadActionsList(@"./config/actions.xml");
            string extraActionsFilename = getSetting("ProductInfo", "ExtraActionsFileName");
            if (!string.IsNullOrEmpty(extraActionsFilename))
                    actionList.loadActionsList(@"./config/" + extraActionsFilename);

            GenericArmGUI.updateSplashState("Соединение с БД...", 0.5);
            // Preferred organization for the first login, saved by a previous session.
            lastOrganizationID = CourierNETLib.Properties.Settings.Default.lastAbnId;

            // Cancelling or giving up on login ends the process with exit code 0.
            if (!authorizeAndSetUser(ref dbLogin, ref dbPWD, false))
                Environment.Exit(0);
            dbAdapter.CommandTimeout = dbCommandTimeout;

            // The notary organization type forces simple mode whatever the setting says.
            if (localOrganization.type == "Нотариат")
                IsSimpleMode = true;

            GenericArmGUI.updateSplashState("Загрузка справочников...", 0.6);
            loadReferenceCategories();
            GenericArmGUI.updateSplashState("Загрузка описаний списков...", 0.65);
            loadListViews();
            GenericArmGUI.updateSplashState("Загрузка описаний папок...", 0.7);
            loadFolders();
            // Properties is created only after login, so code that runs during authorization
            // cannot use it.
            Properties = new CourierProperties();

            GenericArmGUI.updateSplashState("Сверка версий критически-значимых файлов...", 0.75);
            // Outside developer mode, critical file versions are checked and the database version
            // is compared with the one from the check list. A mismatch only warns, and an empty
            // check-list version skips the comparison.
            if (!devMode)
            {
                checkFileVersions(true);
                string dbVer = dbAdapter.GetDBVersion(getDBConnection());
                if (!string.IsNullOrEmpty(CurrentDBVersionFromCheckList) && CurrentDBVersionFromCheckList != dbVer)
                {
                    gui.showWarningMessage("Текущая версия БД ("+dbVer+") не совпадает с той, что требуется текущему клиентскому приложению ("+CurrentDBVersionFromCheckList+
                        ")\r\nОбычно это происходит, если пользователь производил восстановление из резервной копии, и версии БД и приложения рассинхронизировались. Работа в таком режиме может "+
                        "привести к ошибкам, по возможности проконсультируйтесь со Службой Поддержки!", null);
                }
            }

            // The stored proxy password is passed through ProxyPasswordScrambling. If the result
            // is non-empty and does not start with a backtick, it is passed through the same
            // function again, written back and the settings saved.
            string proxyPwd = DBLoginForm.ProxyPasswordScrambling(getSetting("Connection", "ProxyPwd", ""));
            if (proxyPwd != "" && !proxyPwd.StartsWith("`"))
            {
              GenericArmEngine.setSetting(settings, "Connection", "ProxyPwd", DBLoginForm.ProxyPasswordScrambling(proxyPwd));
              saveSettings();
            }
            ZipUtils.Force64Zip = getBoolSetting("Debug", "ForceZip64", false);
            if (ZipUtils.Force64Zip) RennefenLogger.info("Форсируем Zip64...");
            // Imports registration cards only when a RegistrationCards folder exists under the
            // startup path.
            importRegistrationCardsBatch();
            UniFormatContainer.ProgramVersionLocal = GenericArmEngine.ProductName + " " + GenericArmEngine.ProductVersion;
            // Multithreaded actions are off unless the Debug setting turns them on; script errors
            // in the preview area are shown only in developer mode.
            GenericArmAction.IsMultithreadingAllowed = getBoolSetting("Debug", "MultiThreading", false);
            ((CourierNETMainForm)GenericArmGUI.mainForm).PreviewArea.ScriptErrorsSuppressed = !GenericArmEngine.devMode;
            try
            {
                // Logs the highest document id as a diagnostic; any error here is ignored.
                int maxDocId = DBHelper.executeScalar<int>("SELECT MAX(DOC_ID) AS m FROM DOCS");
                RennefenLogger.info("[OPEN_DB]MAX(DOC_ID)=" + maxDocId.ToString());
            }
            catch (Exception) {}
            // Runs the quick power-of-attorney term warning for every organization type except
            // ФТСКлиент.
            if (localOrganization.type != "ФТСКлиент") Instance.performAction("CHECK_DOVER_TERMS QUICKWARN");
        }



        #region private
        private void deleteOldUpdates()
        {
            
            string updateDir = Application.StartupPath + "/update";
            if (!Directory.Exists(updateDir)) return;

            DirectoryInfo di = new DirectoryInfo(updateDir);
            foreach(FileInfo fi in di.GetFiles("update_*.7z")) {
                string[] fnameSep = Path.GetFileNameWithoutExtension(fi.Name).Split('_');
                string recordedVersion = fnameSep[2];//имя файла в формате - update_CourierNET.exe_10.1.3.0.7z
                if (new Version(recordedVersion).CompareTo(new Version(ProductVersion)) < 0)
                {
                    RennefenLogger.infoDevMode("Удаляем старое обновление " + fi.Name);
                    File.Delete(fi.FullName);
                }
            }
        }



        #endregion

        /// <summary>
        /// Выбор узла настроек БД; в режиме разработчика при нескольких профилях предлагается выбрать один из них
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private XmlNode selectDBNode(XmlNodeList nodes) {
            // The selection dialog appears only in developer mode with more than one profile. The
            // splash is closed first so it cannot cover the dialog, the first profile is
            // preselected, and cancelling falls back to nodes[0].
            if (devMode && nodes.Count > 1 ) {
                try {
                    GenericArmGUI.splash.closeSplash();
                }
                catch { }
                SelectListItemForm sf = new SelectListItemForm();
                sf.Text = "Выбор БД";
                using (sf) {
                    sf.fillColumns( new string[] {"Строка соединения", "Провайдер"});
                    XmlNode selectedItem;
                    foreach (XmlNode node in nodes) {
                        ListViewItem item = new ListViewItem(MelveLin.util.XmlUtil.getAttrValue(node, "ConnectionString"));
                        item.SubItems.Add(MelveLin.util.XmlUtil.getAttrValue(node, "DBProvider"));
                        item.Tag = node;

                        sf.list.Items.Add(item);
                        if (node == nodes[0])
                            item.Selected = true;

                    }
                    selectedItem = sf.selectItem() as XmlNode;
                    if (selectedItem != null)
                        return selectedItem;
                }
            }
                
            return nodes[0];
        }

        private void loadSettings() {
            settings = new XmlDocument();
            try
            {
                // If config/settings.xml fails to load, Backup/Settings.xml under the startup path
                // is loaded after telling the user. With no backup, an exception carrying the
                // original message ends startup.
                settings.Load(@"./config/settings.xml");
            }
            catch(Exception ex)
            {
                string backupPath = Application.StartupPath + "/Backup/Settings.xml";
                if (File.Exists(backupPath)) {
                    MessageBox.Show("Произошла ошибка загрузки настроек приложения:\r\n" + ex.Message + "\r\nБудет загружена резервная копия файла settings.xml. Если при последнем запуске вносились какие-то изменения в настройки АРМ, проконтролируйте их наличие.", "Ошибка");
                    settings.Load(backupPath);
                }
                else
                    throw new Exception("Ошибка загрузки настроек приложения (settings.xml): "+ex.Message);
            }
        }

        private  void loadReferenceCategories() {
            // A new categories object replaces the old one on each call, so reloadGUI can use this
            // to reload references after an account switch.
            referenceCategories = new CourierReferenceCategories(this);
            referenceCategories.loadFromXML(@"./config/references.xml");
        }

        private void checkDBSQLCE()
        {
            // Runs the compact-database check only for the SQLCE provider; for any other provider
            // it just explains that the option does not apply.
            if (dbProv.Equals("SQLCE", StringComparison.OrdinalIgnoreCase))
                SQLCEDBUtils.checkDBSQLCE();
            else
                gui.showWarningMessage("Опция -checkdb используется только при работе с БД SQLCE!\r\n"+
                    "При работе с SQLServer или иной БД, пользуйтесь встроенными средствами администрирования и диагностики - например, SQL Management Studio.", null);
        }

        protected override void updateUpdaterFiles()
        {
            // The instance override delegates to the static routine so the same replacement can
            // run without an engine.
            updateCourierUpdaterFileStatic();
        }

        public static void updateCourierUpdaterFileStatic() {
            // Если рядом лежит новая версия (.ex_), удаляем прежний файл и переименовываем новый
            try
            {
                // Runs the base updater-file refresh first, then handles the mailbox watcher. A
                // staged .ex_ file replaces the .exe. If deleting the .exe fails, running watcher
                // processes are killed, any old .exe.bak is removed and the .exe is renamed to
                // .exe.bak before the .ex_ is renamed into place.
                updateUpdaterFilesStatic();
                string mcWatcherShortname = Path.GetFileNameWithoutExtension(MAILCHECK_UTIL_EXE_NAME);
                if (File.Exists(mcWatcherShortname + ".ex_"))
                {
                    try
                    {
                        File.Delete(mcWatcherShortname + ".exe");
                    }
                    catch (Exception)
                    {
                        // Процесс был запущен, блокировал удаление старого - останавливаем
                        try
                        {
                            Process[] pr = Process.GetProcessesByName(mcWatcherShortname);
                            foreach (Process p in pr)
                                p.Kill();
                        }
                        catch (Exception ex)
                        {
                            RennefenLogger.error("Ошибка принудительной остановки процесса MailChecker", ex);
                        }
                        if (File.Exists(mcWatcherShortname + ".exe.bak")) File.Delete(mcWatcherShortname + ".exe.bak");
                        File.Move(mcWatcherShortname + ".exe", mcWatcherShortname + ".exe.bak");
                    }
                    File.Move(mcWatcherShortname + ".ex_", mcWatcherShortname + ".exe");
                    try
                    {
                        RennefenLogger.info("Обновили файл CourierMailWatcher.exe до версии " + FileVersionInfo.GetVersionInfo(mcWatcherShortname + ".exe").FileVersion);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the whole sequence is logged and shown as a warning box; startup
                // is not stopped.
                RennefenLogger.error("Ошибка обновления апдейтера и связанных файлов", ex);
                MessageBox.Show("Возможно, программе не удалось обновить утилиту обновления.\r\n" +
                    "При возникновении проблем с дальнейшим обновлением, обратитесь в Центр поддержки клиентов!", "Проблема при обновлении",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Авторизуем пользователя и соединяемся с БД; при ошибке предлагаем повторить попытку
        /// </summary>
        /// <param name="userLogin"></param>
        /// <param name="userPassword"></param>
        /// <param name="hintUserLogin">Надо ли подсказывать логин?</param>
        public bool authorizeAndSetUser(ref string userLogin, ref string userPassword, bool hintUserLogin)
        {
            // Closes the current connection, then loops over authorizeUser and setUser until both
            // succeed. Each failure drops the cached password for that login and clears the
            // password so the next pass asks again. Cancelling returns false; otherwise the user
            // is shown a hint chosen from the error text and asked whether to retry, and declining
            // also returns false.
            CourierGUI cgui = GenericArmGUI.getInstance() as CourierGUI;
            bool connected = false;
            base.closeDBConnection();
            while (!connected) {
                try {
                    authorizeUser(ref userLogin, ref userPassword, hintUserLogin);
                    setUser(userLogin, userPassword);
                    connected = true;
                } catch (Exception ae) {
                    RennefenLogger.error("Ошибка соединения-авторизации", ae);
                    if (cachedLoginPwds.ContainsKey(userLogin))
                        cachedLoginPwds.Remove(userLogin);

                    userPassword = null;
                    string msg = ae.Message;
                    // This exact message text is the signal that the user cancelled, and it ends
                    // the loop without a retry prompt.
                    if (msg == "Отмена авторизации пользователем") {
                        cgui.showWarningMessage("Авторизация прервана (не введен пароль либо нажата кнопка \"Отмена\")", null);
                        return false;
                    }
                    string hint = (dbAdapter != null) && dbAdapter.IsIntegratedSecurity ?
                        "Вы используете интегрированную NT-авторизацию, проконсультируйтесь с Вашим сисадмином." :
                        "Возможно, Вы ввели неправильный логин/пароль.";
                    // Hints are picked by substrings of the error message: a missing
                    // sqlceme40.dll, the Max Database Size limit, a corrupted SQLCE file, which
                    // may also start the repair tool, or any other compact-database error, which
                    // gets the write-access hint.
                    if (msg.Contains("sqlceme40.dll"))
                    {
                        hint = @"Обычно ошибка о невозможности загрузки sqlceme40.dll означает, " +
                               @"что Вы не установили VC2010 Runtime - он приложен в дистрибутиве, также Вы можете скачать его с сайта Microsoft, " +
                               @"либо установить SQLCE4.0 SP1 Runtime, включающий в себя VC2010 Runtime.";
                    }
                    else if (msg.Contains("Max Database Size"))
                    {
                        hint = @"Возможно, размер Вашей БД превысил 256МБ и необходимо добавить параметр Max Database Size в строку соединения " +
                               @"(в файле config/settings.xml) - например, Max Database Size=1024 (задается в МБ, с запасом) - это особенность Microsoft SQL CE.";
                    }
                    else if ((msg.Contains("поврежден") || msg.Contains("corrupted")) && dbProv.Equals("SQLCE", StringComparison.OrdinalIgnoreCase))
                    {
                        if (cgui.showWarningDlg(msg + "\r\n\r\nЗапустите АРМ из командной строки с опцией -checkdb, " +
                            "чтобы проверить целостность БД и при необходимости восстановить ее.\r\n"+
                            "Также, можно попытаться продиагностировать и восстановить БД прямо сейчас.\r\n" +
                            "Запустить утилиту диагностики и восстановления БД?", null))
                        {
                                        if (SQLCEDBUtils.checkDBSQLCE())
                                        {
                                            msg = "Была произведена диагностика и восстановление корректности структуры БД.";
                                            hint = "";
                                        }
                        }
                    }
                    else if (dbAdapter is CourierSQLCEDBAdapter)
                        hint = "Убедитесь, что у Вас есть права на запись к рабочему каталогу АРМ, и файл courier6.sdf присутствует в нем.";
                    if (!cgui.showErrorDlg(
                      msg +  "\r\n" + hint +
                        "\r\nПовторить попытку соединения с БД?", "Ошибка соединения с БД")
                      )
                    return false;
                }
            }
            // On success the password is cached for this login, and the organization id is saved
            // so the next start logs into the same organization.
            base.setCachedPasswordForLogin(userLogin, userPassword);
            lastOrganizationID = localOrganization.Id;
            CourierNETLib.Properties.Settings.Default.lastAbnId = lastOrganizationID;
            CourierNETLib.Properties.Settings.Default.Save();
            // The ФНС-taxpayer account type ("НП") gets checks for the GP3, BIN, FSS, portal and
            // reconciliation accounts. Like the card id update below, these run only once the
            // action list exists, which in the constructor is true because it is loaded before
            // login.
            if (actionList != null && LocalOrganization.type == "НП")
            {
                GP3MigratorHelper.checkForGP3Account(LocalOrganization);
                if (BINMigrationHelper.isBINMode())
                    BINMigrationHelper.checkForBINAccount(LocalOrganization);
                checkForFSSAccount();
                checkForPortalAccount();
                checkForSverkaAccount();
            }

            //обновляем ИНН в карточке учетной записи
            if (actionList != null)
            {
                checkCardIdFilling();
                AbnCardIdUpdater.update();
            }

            RennefenLogger.info("======ЗАШЛИ ПОД УЧЕТКОЙ " + localOrganization.type + " " + localOrganization.code + " " + localOrganization.Name +
                ". Пользователь: " + User.login + " " + User.name + ", роль уровня приложения: " + User.getUserRole().Name + ", роль уровня БД: " + User.getUserDBRole() + "? схема: " + User.getUserDBSchema() + "=======");
            // Logs the full identity of the session and then notifies the organization that it
            // became the current one.
            LocalOrganization.onSwitchAbonent();
            return true;
        }

        public void checkForSverkaAccount()
        {

            // Offers a reconciliation account once per organization. It does nothing in that
            // plugin mode, without a portal URL setting, for an organization without a code, or
            // when the SverkaAsked flag is already set. It also does nothing when an active,
            // unblocked СверкаКлиент with the same code exists.
            if (GNIVCMode) return;
            string soStaffPortal = getSetting("SverkaParams", "SOEDHTTPPortalURL");
            if (string.IsNullOrEmpty(soStaffPortal)) return;
            if (string.IsNullOrEmpty(LocalOrganization.code)) return; //Организации без кода не существует, бессмысленно создавать учетку

            CourierAbonent currAbn = LocalOrganization;
          
            string sverkaAbonentAsked = currAbn.getExtProperty("SverkaAsked");
            if (!string.IsNullOrEmpty(sverkaAbonentAsked)) return;//уже спрашивали о создании учетки

            CourierAbonent sverkaAbnt = CourierAbonent.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0",
                                                currAbn.code, "СверкаКлиент");
            if (sverkaAbnt == null)
            {
                int answer = gui.showCustomDlg("Новый сервис", "ktip.png", "Предлагаем создать учетную запись для Участника Сверки с Контрагентами (новый сервис).\r\nСоздать учетную запись?",
                                      new string[] { "Да|ok.png", "Нет|no.png", "Возможно, позже|history.png" });
                // Answer 1 sets SverkaAsked to "true" only if the account creation succeeds, and
                // answer 2 sets it to "false". "Later" or closing the dialog sets nothing, so the
                // question is asked again at the next login.
                switch (answer)
                {
                    case 1: //да
                        {
                            if (performAction("SVERKA_CREATE_ACCOUNT CURRENT"))
                            {
                                currAbn.setExtInfoProperty("SverkaAsked", "true", true);
                            }
                            break;
                        }
                    case 2:
                        {
                            currAbn.setExtInfoProperty("SverkaAsked", "false", true);
                            break;
                        }
                }
            }

            CourierNETLib.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Проверяет, указан ли ФСС-код (регистрационный номер страхователя) для данной учетки. 
        /// Если код указан, а отдельной учетной записи клиента ФСС с этим кодом нет, предлагается ее создать.
        /// </summary>
        public void checkForFSSAccount() {
            CourierAbonent curAbnt = LocalOrganization;
            // No FSS registration number means nothing to do. If an active, unblocked КлиентФСС
            // with that code already exists, nothing is done either; otherwise the user is told
            // and the account is cloned through CLONE_FOR_FSS.
            string fssRegNumber = curAbnt.getExtProperty("FSSRegNum");
            if (string.IsNullOrEmpty(fssRegNumber)) return;
            // не обнаружили учеток с указанным кодом страхователя - предлагаем создать
            CourierAbonent fssAbnt = CourierAbonent.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", fssRegNumber, "КлиентФСС");
            if (fssAbnt != null)
                return;
            
            suggestCreateFSSAccount();
        }

        private void suggestCreateFSSAccount() {
            gui.showWarningMessage("Данная учетная запись содержит данные клиента СФР.\r\nТеперь обмен с СФР будет производиться в отдельной учетной записи" +
                        ".\r\nБудет создана отдельная учетная запись со всеми документами (при наличии).", null);

            performAction("CLONE_FOR_FSS");
        }

        public void checkCardIdFilling()
        {
           // For the НП, СверкаКлиент and АлкоКлиент types an empty card id is filled from the
           // organization code and saved. Other types only get an offer to open the organization
           // settings.
           if (string.IsNullOrWhiteSpace(localOrganization.CardId))
           {
               if (localOrganization.type == "НП" || localOrganization.type == "СверкаКлиент" || localOrganization.type=="АлкоКлиент")
               {
                   localOrganization.CardId = localOrganization.code;
                   localOrganization.update();
               }
               else
               {
                   if (gui.showWarningDlg("В настройках организации не указан ИНН, открыть настройки для ввода?", default(NeverAskAgainInfo?)))
                   {
                       editLocalOrganization();
                   }
               }
           }
        }


        public void checkForPortalAccount() {
            if (localOrganization.type != "НП") return;
            // Switches the НП account to the HTTP portal when the setting is still "false" and the
            // organization code starts with any prefix from the comma-separated Portal/INNCodes
            // list. An empty list splits into a single empty prefix, which every code starts with.
            // The change is saved to settings right away.
            if (getSetting("MailServer", "HttpPortal", "false").Trim().Equals("false", StringComparison.CurrentCultureIgnoreCase) 
                && getSetting("Portal", "INNCodes").Split(',').ToList<string>().Any(s => localOrganization.code.StartsWith(s))
                ) {
                getGUI().showMessage("Программа переведена на работу с новым сервисом обмена сообщениями с ФНС.\r\nПроверьте корректность перевода, выполнив обмен сообщениями." +
                    "\r\nПодробности в новостях проекта.", null);
                setSetting("MailServer", "HttpPortal", "true");
                saveSettings();
            }
        }

        /// <summary>
        /// Возвращает для входящего формата имени файла особое имя, связанное с типом учетки. Если иного не задано, вернет
        /// исходное имя файла.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getAbnTypeRelatedFileName(string filename) {
            // Example: for "./config/folders.xml" and type НП this tries
            // "./config/folders_НП.xml", or "./config/folders_НП_ОдноОкно.xml" in one-window mode.
            // The variant is used only if that file exists, else the original name is returned. A
            // name with no dot, or only a leading one, is returned unchanged.
            int delim = filename.LastIndexOf(".");
            if (delim <= 0) return filename;
            string res;
            if (localOrganization.type == "НП" && isOneWindowMode()) {
                res = filename.Substring(0, delim) + "_" + localOrganization.type + "_ОдноОкно" + filename.Substring(delim);
                if (File.Exists(res))
                    return res;
                return filename;
            } else {
                res = filename.Substring(0, delim) + "_" + localOrganization.type + filename.Substring(delim);
                if (File.Exists(res)) return res;
                return filename;
            }

            
        }

        public void loadListViews() {
            listViews = new CourierDocListViews(this);
            // The list view file may be replaced by a per-organization-type variant; see
            // getAbnTypeRelatedFileName.
            listViews.loadFromXML(getAbnTypeRelatedFileName(@"./config/ListViews.xml"));
        }

        public void loadFolders() {
            folders = new CourierFolders(this);
            folders.loadFromXML(getAbnTypeRelatedFileName(@"./config/folders.xml"));
        }

        public void loadSignRights() {
            signRights = new CourierSignRights(this);
            signRights.loadFromXML(@"./config/SignRights.xml");
        }

        public static bool isOneWindowModeBySettings() {
            // True only when MailServer/OneWindowMode equals "TRUE" in any letter case.
            return Instance.getSetting("MailServer", "OneWindowMode").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }

        public static bool isOneWindowMode() {
            // The mode also needs the main form's "disable one-window mode" menu item to be
            // unchecked, so it can be turned off for the session without changing settings.
            if (!isOneWindowModeBySettings())
                return false;
            ToolStripMenuItem dow = ((CourierNETMainForm)GenericArmGUI.mainForm).DisableOneWindowModeMenuItem;
            return !dow.Checked;
        }

        public void setUserWithoutRelogin(CourierUser user) {
            // Swaps in the given user and that user's organization without reconnecting or
            // checking a password.
            this.user = user;
            CourierAbonent abonent = CourierAbonent.get<CourierAbonent>("ABN_ID=@param1", user.abnId);
            setLocalOrganization(abonent);
        }

        public void setUser(String userLogin, String userPassword, int lastOrganizationID) {
            // Stores the preferred organization first, because the two-argument overload passes
            // lastOrganizationID to user.getByLogin.
            this.lastOrganizationID = lastOrganizationID;
            setUser(userLogin, userPassword);
        }

        public void setUser(String userLogin, String userPassword) {
            // Closes any open connection and rebuilds the connection string for this login. It
            // then creates the database wrapper and user, and points DBHelper at the new
            // connection. With integrated security the login is replaced by the name the database
            // reports. Every failure inside the try resets the saved login to "sa" and is rethrown
            // wrapped as a connection error.
            user = null;
            try {
                try
                {
                    if (conn != null && conn.State == ConnectionState.Open)
                        getDBConnection().Close();
                } catch (Exception) {}
                dbAdapter.updateConnStringForUser(userLogin, userPassword);
                Database = new CourierDB(this);
                user = new CourierUser(getDBConnection());
                DBHelper.ConnectionString = dbAdapter.ConnectionString;
                DBHelper.DBEngine = this;
                if (dbAdapter.IsIntegratedSecurity) {
                    userLogin = dbAdapter.getUserName();
                    RennefenLogger.info("CURRENT_USER="+userLogin);
                }
                user.getByLogin(userLogin, lastOrganizationID);
                // An unknown login resets the saved login to "sa" so the next start does not retry
                // the same name.
                if (user == null || user.login == null) {
                    CourierNETLib.Properties.Settings.Default.UserDBLogin = "sa";
                    CourierNETLib.Properties.Settings.Default.Save();
                    throw new Exception("Не обнаружено активного пользователя с логином "+userLogin);
                }

                // Logging in as sysadmin on SQLCE without admin rights grants ADMIN for this
                // session only. It is added both to the role's list and to grantedActionsMap,
                // which calcActionState reads. Any other user whose role is named "Без прав" is
                // refused.
                if (Instance.isUserSysadmin(user.login) && 
                    dbProv.Equals("SQLCE", StringComparison.OrdinalIgnoreCase) && !user.isAdmin())
                {
                    gui.showWarningMessage("Вы зашли под логином сисадмина (sa), но у Вас нет административных полномочий.\r\n" +
                    "Они будут автоматически присвоены Вам на время сессии. Зайдите в настройки полномочий и задайте себе нужные права.", null);
                    user.getUserRole(false).grantedActions.Add("ADMIN");
                    user.getUserRole(false).grantedActionsMap.Add("ADMIN", "ADMIN");
                }
                else
                {
                    if (user.getUserRole(false).Name.Equals("Без прав"))
                        throw new Exception("Данный пользователь не имеет права входить в систему!");
                } 

                filestore = Instance.getFileStore();
                // The organization is loaded by the user's abonent id and wrapped through
                // setLocalOrganization before the activity checks below.
                localOrganization = new CourierAbonent(getDBConnection());
                localOrganization.getById((Int32)user.abnId);
                setLocalOrganization(localOrganization);

                // For a deleted, blocked or non-local organization, the sysadmin may reactivate
                // it. Anyone else gets the saved login reset to sysadmin and an exception.
                if (localOrganization == null || localOrganization.isDeleted || localOrganization.isBlocked || !localOrganization.isLocal()) {
                    if (Instance.isUserSysadmin(user.login)) {
                        if (gui.showWarningDlg("Вы зашли под логином пользователя-администратора, который закреплен за неактивной (удаленной, блокированной и т.д.) организацией.\r\nВам будет позволено работать с БД (в том числе, администрирование абонентов и пользователей), однако помните, что текущая организация НЕАКТИВНА!\r\nАктивировать текущую организацию " + localOrganization.Name + "?", default(NeverAskAgainInfo?))) {
                            localOrganization.isBlocked = false;
                            localOrganization.isDeleted = false;
                            localOrganization.update();
                        }
                    } else {
                        CourierNETLib.Properties.Settings.Default.UserDBLogin = getSysadminLogin();
                        CourierNETLib.Properties.Settings.Default.Save();
                        userLogin = getSysadminLogin();
                        throw new Exception("Организация "+localOrganization.Name+" является неактивной (удалена, заблокирована, либо не относится к числу локальных)!");
                    }
                }
                // The organization's EGRN_SOS and EGRNPWD extended properties are rewritten
                // whenever they are empty or differ from the EGRNParams settings, so the settings
                // win at every login.
                string egrnSos = getSetting("EGRNParams", "Operator", "NWUDC");
                string egrnPwd = getSetting("EGRNParams", "Password", "<EGRN_PASSWORD>");
                if (string.IsNullOrWhiteSpace(localOrganization.getExtProperty("EGRN_SOS"))
                    || localOrganization.getExtProperty("EGRN_SOS") != egrnSos) {
                    localOrganization.setExtInfoProperty("EGRN_SOS", egrnSos, true);
                }
                if (string.IsNullOrWhiteSpace(localOrganization.getExtProperty("EGRNPWD"))
                    || localOrganization.getExtProperty("EGRNPWD") != egrnPwd)
                {
                    localOrganization.setExtInfoProperty("EGRNPWD", egrnPwd, true);
                }
            } catch(Exception ex) {
                CourierNETLib.Properties.Settings.Default.UserDBLogin = "sa";
                CourierNETLib.Properties.Settings.Default.Save();
                throw new Exception("Ошибка соединения с БД: " + ex.Message, ex);
            }
            var cfg = CourierNETLib.Properties.Settings.Default;
            cfg.UserDBLogin = userLogin;
            // Saves the login. The password is kept only when RememberPassword is on, otherwise it
            // is saved empty so the next start asks for it.
            cfg.DBPWD = cfg.RememberPassword ? userPassword : ""; //лучше в конфиге очищать пароль, чтобы при следующем запуске точно спросил его!
            cfg.Save();
            return;
        }

        public override void setRequiredAppVersion(string reqVersion)
        {
            // Stores the required version in the settings object without saving it, then registers
            // a warning for it.
            CourierNETLib.Properties.Settings.Default.LastVersion = reqVersion;
            CourierNETLib.updates.UpdatesCheckThread.addWarningForRequiredAppVersion(reqVersion, false);
        }

        public void importRegistrationCardsBatch()
        {

            string bufferDir = Application.StartupPath + "\\RegistrationCards";
            if (!Directory.Exists(bufferDir)) return;
            // Imports every card from the RegistrationCards folder under the startup path; with no
            // such folder nothing happens.
            performAction("IMPORT_LANLENOR_CARD IMPORT_ALL");
        }

        // Если суммарный размер резервных копий слишком большой, выдаем предупреждение о необходимости их чистки
        public void checkBackupFolderSize() {
            // Sums the sizes of backup_*.7z files in the relative backup folder, creating it if
            // missing, and converts bytes to whole megabytes with integer division. Example:
            // 157286400 bytes gives 150 MB, above the default limit of 100, so the warning is
            // added. A total of 100.9 MB truncates to 100 and does not warn.
            if (!Directory.Exists("backup")) Directory.CreateDirectory("backup");
            DirectoryInfo di = new DirectoryInfo("backup");
            FileInfo[] backupFiles = di.GetFiles("backup_*.7z");
            long totalSize = 0;
            foreach (FileInfo fi in backupFiles)
                totalSize += fi.Length;
            int maxTotalSizeMegabytes = getIntSetting("GUI", "BackupWarningSize", 100);
            totalSize = totalSize / 1024 / 1024;
            if (totalSize > maxTotalSizeMegabytes)
            {
                getGUI().addGenericWarning("BACKUP", "Общий размер имеющихся резервных копий "+totalSize+"MB. Рекомендуем запустить {Менеджер Бэкапов|#cc_action_BACKUP MANAGE} для удаления неактуальных версий.");
            }
        }

        public override string getUserSupportIdentifier() {
            try
            {
                // Falls back to "неизвестно" if reading the organization code throws, for example
                // before any organization is set.
                return localOrganization.code;
            } catch {
                return "неизвестно";
            }
        }

        public void killThreads()
        {
            // Each thread is stopped in its own try, so a null or failing thread does not prevent
            // stopping the others. The news and updates threads are interrupted before Abort; the
            // mail thread is only aborted, and only when set.
            try {
                newsCheckThread.Interrupt();
                newsCheckThread.Abort();
            } catch { }

            try
            {
                updatesCheckThread.Interrupt();
                updatesCheckThread.Abort();
            } catch { }

            try {
                if (mailCheckThread != null) {
                    mailCheckThread.Abort();
                }
            } catch { }
        }

        public List<CourierAbonent> getLocalAbonents() {
            // Lists organizations of the local types that are not deleted, ordered by code;
            // blocked ones are included.
            return CourierAbonent.getAll<CourierAbonent>("ABN_TYPE IN (" + CourierAbonent.getLocalTypes() + ") AND ABN_DELETED=" + dbAdapter.SQLFALSE, "ABN_CODE");
        }

        public List<CourierAbonent> getAbonentsByOrgType(string abnType) {
            // Lists active, unblocked abonents of one type, ordered by name.
            List<CourierAbonent> remoteAbns = CourierAbonent.select<CourierAbonent>(@"SELECT * FROM ABONENTS WHERE ABN_TYPE=@param1
                AND ABN_DELETED=CAST(0 as bit) AND ABN_BLOCKED=CAST(0 as bit) 
                ORDER BY ABN_NAME ASC, ABN_TYPE ASC", abnType);
            return remoteAbns;
        }

        public List<CourierAbonent> getAbonentsForUserByOrgType(string abnType) {
            // Joins abonents to users and keeps rows whose USER_LOGIN equals the SQL USER of the
            // current database session. It returns only the current database user's active
            // abonents of the given type.
            List<CourierAbonent> remoteAbns = CourierAbonent.select<CourierAbonent>(@"SELECT ABONENTS.*, USER_LOGIN, USER_NAME FROM ABONENTS 
                INNER JOIN USERS ON USER_ABN_ID=ABN_ID
                WHERE USER_LOGIN=USER AND ABN_TYPE=@param1
                AND ABN_DELETED=CAST(0 as bit) AND ABN_BLOCKED=CAST(0 as bit) 
                ORDER BY ABN_NAME ASC, ABN_TYPE ASC, USER_NAME ASC", abnType);
            return remoteAbns;
        }

        public List<CourierAbonent> getRemoteAbonents() {
            return localOrganization.getAvailableContragents();
        }

        public CourierGUI getGUI() {
            return gui;
        }

        public override void calcActionState(GenericArmAction action, List<IGenericArmDocument> selectedDocs) {
            // Actions bound to another abonent type are hidden, disabled and not advertised. All
            // other actions are decided by the base logic from the role's granted-actions map.
            Dictionary<string, string> userActions = user.getUserRole(false).grantedActionsMap;
            if (!string.IsNullOrEmpty(action.abnType) && action.abnType != localOrganization.type) {
                action.ActionVisible = false;
                action.ActionEnabled = false;
                action.ActionAdvertised = false;
            } else
                calcActionState(action, userActions, selectedDocs);
        }

        public bool switchUserAccount(ref string userLogin) {
            // Uses the organization from the previous login as the preferred one.
            return switchUserAccount(ref userLogin, lastOrganizationID);
        }

        public bool switchUserAccount(ref string userLogin, int preferableOrganizationId) {
            // Saves the list view state before login changes anything. An empty login returns
            // false with no other effect. After a successful login, certificate warnings run, an
            // EXPORT_TO_RN check runs if that action is available, the last decrypt certificate
            // choice is cleared and the GUI is rebuilt.
            CourierNETLib.Properties.Settings.Default.ListViewsState = ListViews.saveState(CourierNETLib.Properties.Settings.Default.ListViewsState);
            string password = "";
            if (String.IsNullOrEmpty(userLogin))
                return false;
            lastOrganizationID = preferableOrganizationId;
            if (!authorizeAndSetUser(ref userLogin, ref password, true)) return false;
            warnAboutCertsExpiration();

            if (ActionList.getAction("EXPORT_TO_RN")?.isAvailableInCurrentMode() == true) // действия нет в actions.xml - нет и выгрузки
                performAction("EXPORT_TO_RN CHECK");

            CryptUtils.LastChosenCertForDecrypt = "";
            
            
            reloadGUI();
            return true;
        }

        public void reloadGUI() {
            try
            {
                // Reloads references, list views with their saved state and folders for the new
                // organization type, then the utility menu. The folder tree is rebuilt between
                // BeginUpdate and EndUpdate. Its hot-counter filter limits counts to documents
                // this organization sent or received: for organization 42 it is
                // "(DOC_SENDER_ABN_ID=42 OR DOC_RECIPIENT_ABN_ID=42)".
                loadReferenceCategories();
                loadListViews();
                gui.loadListViewsState();
                loadFolders();
                gui.GUIControls.fillUtilityMenuItems(Settings.GetElementsByTagName("Util"), LocalOrganization.type, gui.GUIControls.findSplitBtnInToolBar("RUN_UTIL"));

                gui.MainFoldersTree.FoldersTree.BeginUpdate();
                gui.loadFoldersTree();
                gui.MainFoldersTree.hotCounterCurrAbnFilter = "(DOC_SENDER_ABN_ID=" + LocalOrganization.Id + " OR DOC_RECIPIENT_ABN_ID=" + LocalOrganization.Id + ")";
                gui.updateHotCountersIfChangedByOthers(true);
                gui.relatedFolder = MelveLin.engine.GenericArmEngine.Folders.getFolder("RELATED");
                gui.relatedListView = (CourierDocListView)MelveLin.engine.GenericArmEngine.ListViews.getListView(gui.relatedFolder.listViewType);
                
                gui.updateListViewColumns(gui.relatedListView.Columns, ((CourierNETMainForm)GenericArmGUI.mainForm).RelatedDocList);

                gui.MainFoldersTree.FoldersTree.EndUpdate();
                gui.updateMainFormCaption();
                gui.fillReferenceSubmenu();
                UserGroupsUtils.loadGroups();

                int logoIconSize = Instance.getIntSetting("GUI", "AbnLogoSize", 64);
                ((CourierNETMainForm)GenericArmGUI.mainForm).SwitchAbnBox.Image =
                    GenericArmGUI.iconsCache.getIcon("AbnType_" + localOrganization.type + ".png", logoIconSize);
                // If the tree's first node is selected, the main folder is selected directly;
                // otherwise the selection goes through selectGUIFolder.
                if (gui.MainFoldersTree.FoldersTree.SelectedNode == gui.MainFoldersTree.FoldersTree.Nodes[0])
                    gui.selectFolder("DOCMAIN");
                else
                    gui.selectGUIFolder("DOCMAIN");
                gui.fillDBInfo();
            }
            catch (ObjectDisposedException ex)
            {
                // An ObjectDisposedException while the main form is closing or already gone is
                // only logged. At any other time it is shown as an error.
                if (Application.OpenForms.Count == 0 || Application.OpenForms[0].Disposing || Application.OpenForms[0].IsDisposed)
                {
                    RennefenLogger.info("Штатное исключение при попытке обновить GUI в момент его деструкции при закрытии приложения.");
                }
                else
                {
                    gui.showErrorMessage("Ошибка обновления GUI", ex);
                }
            }

        }

        public override bool performWebAction(string link) {
            // Returns true only for links that carry a #cc_ command. Any exception is shown and
            // makes it return false. COURIER_COMMAND_ is first turned into #cc_ and the link
            // unescaped, then everything before the first '#' is dropped. Example:
            // "page.htm#cc_action_BACKUP%20MANAGE" becomes "#cc_action_BACKUP MANAGE".
            bool rennefenUrl = false;
            try {
                link = link.Replace(@"COURIER_COMMAND_", @"#cc_");
                link = Uri.UnescapeDataString(link);
                int pvInd = link.IndexOf('#');
                if (pvInd < 0) return rennefenUrl;
                link = link.Substring(pvInd);
                if (link.StartsWith("#cc_")) {
                    rennefenUrl = true;
                    if (link.StartsWith("#cc_select_folder_")) {
                        // The prefix "#cc_select_folder_" is 18 characters and "#cc_action_" is
                        // 11; the rest is the folder code or the action command line.
                        string code = link.Substring(18);
                        gui.selectGUIFolder(code);
                    } else if (link.StartsWith("#cc_action_")) {
                        String code = link.Substring(11);
                        code = Uri.UnescapeDataString(code);
                        performAction(code);
                    }  else if (link.StartsWith("#cc_switch_user_")) {
                        // The last '_' splits login from organization id, so logins may contain
                        // underscores. Example: "#cc_switch_user_op_1_12" gives login "op_1" and
                        // organization 12. An unparsable id becomes 0.
                        string switchParams = link.Substring(16);
                        int delimPos = switchParams.LastIndexOf('_');
                        string switchLogin = switchParams.Substring(0, delimPos);
                        string switchOrgIdStr = switchParams.Substring(delimPos + 1);
                        int switchOrgId = 0;
                        try { switchOrgId = Int32.Parse(switchOrgIdStr); } catch { }
                        switchUserAccount(ref switchLogin, switchOrgId);
                    } else if (link == "#cc_edit_user") {
                        editCurrentUser();
                    } else if (link == "#cc_show_log_warnings") {
                        gui.showWarningMessage(RennefenLogger.getUnseenWarnings(), null);
                        gui.clearGenericWarning("WARN_LOG");
                    } else if (link == "#cc_edit_abonent") {
                        editLocalOrganization();
                    } else if (link.StartsWith("#cc_edit_abonent_")) {
                        // The organization id is whatever follows the last '_' in the link.
                        int curr = Int32.Parse(link.Split('_').Last());
                        editOrganization(CourierAbonent.getById<CourierAbonent>(curr));
                    } else if (link == "#cc_load_licenses") {
                        if (localOrganization.isLicenseCheckNeeded())
                            localOrganization.loadAndCheckAbnLicense();
                        else
                            gui.showMessage("Для этого типа учетной записи лицензии пока не используются!", null);
                    } else if (link == "#cc_load_new_license") {
                        if (localOrganization.isLicenseCheckNeeded())
                            localOrganization.loadLicenses();
                        else
                            gui.showMessage("Для этого типа учетной записи лицензии пока не используются!", null);
                    } else if (link.StartsWith("#cc_create_abonent_")) {
                        // The abonent type is the text after the last '_'.
                        addLocalOrganization(link.Substring(link.LastIndexOf("_") + 1));
                    } else if (link == "#cc_edit_abonents") {
                        // After the abonents dialog, the current organization and user are
                        // reloaded and the current folder reselected, since the dialog may have
                        // changed them.
                        using (AbonentsForm form = new AbonentsForm()) {
                            form.ShowDialog();
                        }
                        //загружаем изменения, могли поменять что-то у текущей организации
                        localOrganization.refresh();
                        setLocalOrganization(localOrganization);
                        user.getById(user.Id);
                        gui.selectFolder(gui.currentFolder.name);
                        gui.updateMainFormCaption();
                    } else if (link == "#cc_edit_roles") {
                        // Only administrators may open the role editor; others get a warning and
                        // false.
                        if (!user.isAdmin()) {
                            gui.showWarningMessage("Редактировать полномочия ролей может только администратор!", null);
                            return false;
                        }
                        using (UserRolesForm form = new UserRolesForm() { Engine = gui.engine }) {
                            form.ShowDialog();
                        }
                    } else if (link == "#cc_run_mmc") {
                        SystemInfoPlugin.RunMMC();
                    } else if (link == "#cc_cryptopro") {
                        SystemInfoPlugin.OpenCryptoProCPL();
                    } else if (link == "#cc_run_ogni") {
                        // The configured utility is tried first. Only if runUtil returns false is
                        // the executable started from the folder setting or its default, and a
                        // missing executable gives a warning and false. The same pattern holds for
                        // the NPUL branch below.
                        if (!runUtil("OGNI", true)) {
                            Process ognikom = new Process();
                            string ognidir = getSetting("File", "OgniDir", Application.StartupPath + @"\BONUS\Ogni");
                            if (!File.Exists(ognidir + @"\ognikom.exe")) {
                                gui.showWarningMessage("Не удалось обнаружить программу ОГНИ в указанном каталоге:" + ognidir, null);
                                return false;
                            }
                            ognikom.StartInfo = new ProcessStartInfo(ognidir + @"\ognikom.exe");
                            ognikom.StartInfo.WorkingDirectory = ognidir;
                            ognikom.Start();
                        }

                    } else if (link == "#cc_run_npul") {
                        if (!runUtil("NPUL", true)) {
                            Process npul = new Process();
                            string npuldir = getSetting("File", "NPULDir", @"C:\Program Files\Налогоплательщик ЮЛ\INPUTDOC");
                            if (!File.Exists(npuldir + @"\inputdoc.exe")) {
                                gui.showWarningMessage("Не удалось обнаружить программу НПЮЛ в указанном каталоге:" + npuldir, null);
                                return false;
                            }
                            npul.StartInfo = new ProcessStartInfo(npuldir + @"\inputdoc.exe");
                            npul.StartInfo.WorkingDirectory = npuldir;
                            npul.Start();
                        }

                    } else if (link == "#cc_bind_cert_media") {

                        // Binds the first chosen certificate to its key media. Cancelling or
                        // choosing none returns false. The working directory is then set back to
                        // the startup folder, which the relative paths in this class depend on.
                        ChooseCertForm frm = new ChooseCertForm();
                        List<CourierCert> certs = frm.chooseCertificates("Выберите сертификат для привязки", false);
                        if (certs == null || certs.Count == 0) return false;
                        CryptUtils.bindCertToKeyMedia(CryptUtils.getCertFromBytes(certs[0].CertFile), true);
                        Directory.SetCurrentDirectory(Application.StartupPath);
                    } else if (link == "#cc_check_signatures") {
                        checkCurrentDocSignatures();
                    } else if (link == "#cc_checkfiles") {
                        checkFileVersions(false);
                    } else if (link == "#cc_soed_settings") {
                        CourierAbonent soedSrv = LocalOrganization.getMailServer();
                        ICourierAbnBaseForm soedForm = ((CourierPluginsManager)PluginsManager).getAbonentEditFormPlugin(soedSrv);
                        soedForm.init(Instance);
                        soedForm.edit(soedSrv);
                    }      else if (link == "#cc_ras_settings") {
                        using (RASSettingsForm form = new RASSettingsForm()) {
                            form.ShowDialog();
                        }
                    } else if (link.StartsWith("#cc_view_document_")) {
                        // The remainder after the prefix must be a numeric document id, or
                        // Int32.Parse throws and the outer catch shows the error.
                        int docId = Int32.Parse(link.Substring("#cc_view_document_".Length));
                        CourierDocument docToView = CourierDocument.get<CourierDocument>("DOC_ID=@param1", docId);
                        IEditDocPlugin dplug = ((CourierPluginsManager)PluginsManager).getEditDocPlugin(docToView);
                        dplug.view();
                    } else if (link.StartsWith("#cc_view_attachment_")) { // #cc_view_attachment_{ATTACH_ID|"0"|"type="тип}_{DOC_ID|"0"}
                        // Format #cc_view_attachment_{code}_{DOC_ID}. Code "0" views a document:
                        // the selected one when the id is missing or "0". Code "type=X" opens the
                        // first attachment of type X of that document and warns when there are
                        // several. Any other code is an attachment id.
                        string wc_link = link.Substring("#cc_view_attachment_".Length);
                        string code = "0";
                        string DOC_ID = null;
                        string[] odpm = wc_link.Split("_".ToCharArray());
                        code = odpm[0];
                        if (odpm.Length > 1)
                            DOC_ID = odpm[1];
                        if (code == "0") {
                            if (DOC_ID == null || DOC_ID == "0")
                                performAction("VIEW");
                            else {
                                CourierDocument docToView = CourierDocument.get<CourierDocument>("DOC_ID=@param1", DOC_ID);
                                IEditDocPlugin dplug = ((CourierPluginsManager)PluginsManager).getEditDocPlugin(docToView);
                                dplug.view();
                            }
                        } else if (code.StartsWith("type=")) {
                            if (DOC_ID == null || DOC_ID == "0")
                                return false;
                            CourierDocument doc = CourierDocument.get<CourierDocument>("DOC_ID=@param1", DOC_ID);
                            string attachmentType = code.Substring(5);
                            List<CourierAttachment> attaches = doc.getAttachments(attachmentType);
                            if (attaches.Count == 0) {
                                gui.showWarningMessage("Не обнаружено ни одного приложения с типом " + code.Substring(5), null);
                                return false;
                            }
                            if (attaches.Count > 1) {
                                gui.showWarningMessage("Обнаружено более одного приложения с типом " + code.Substring(5) + ", будет открыто первое!"+
                                    "\r\nОстальные Вы можете открыть через список вложений.", null);
                            }
                            gui.openAttachment(doc, attaches[0]);
                        } else {
                            CourierAttachment attach = new CourierAttachment();
                            attach.getById(Int32.Parse(code));
                            if (DOC_ID == null || DOC_ID == "0")
                                gui.openAttachment(attach);
                            else {
                                CourierDocument docToView = CourierDocument.get<CourierDocument>("DOC_ID=@param1", DOC_ID);
                                gui.openAttachment(docToView, attach);
                            }
                        }
                    }
                    else if (link.StartsWith("#cc_show_message_")) {
                        // The message, like the URL in the open_url branch, is the rest of the
                        // link after the prefix; an empty rest does nothing.
                        String msg = link.Substring("#cc_show_message_".Length);
                        if (msg.Length > 0)
                            gui.showMessage(msg, null);
                    }
                    else if (link == "#cc_KranikChatWindow")
                    {
                        CourierNETLib.RobotKranikForm.getInstance().openChatWindow(getSetting("GUI", "KranikUrl"));
                    }
                    else if (link.StartsWith("#cc_open_url_")) {
                    String url = link.Substring("#cc_open_url_".Length);
                    if (url.Length > 0)
                        GenericArmEngine.viewInShell(url);
                    }
                    else if (link.StartsWith("#cc_view_cert_")) {
                        String certThumb = link.Substring("#cc_view_cert_".Length);
                        // Looks up a certificate by thumbprint that has a stored file, and warns
                        // if none is found.
                        CourierCert crt = CourierCert.get<CourierCert>("CERT_SIGN_STAMP=@param1 AND NOT CERT_FILE IS NULL", certThumb);
                        if (crt == null) {
                            gui.showWarningMessage("Не удалось обнаружить в БД сертификат с отпечатком " + certThumb + ".\r\nВозможно, он не зарегистрирован ни за одним из абонентов!", null);
                        } else {
                            CryptUtils.showCertInfo(crt.Thumbprint, crt.CertFile);
                        }
                    } else if (link.Equals("#cc_request_cert")) return runCertRequestUtil();
                }
                return rennefenUrl;
            } catch (Exception ex) {
                getGUI().showErrorMessage("Ошибка", ex);
                return false;
            }
        }

        public bool runCertRequestUtil()
        {
            // Outside developer mode, a quick online file-version check must pass before the
            // certificate request form opens. An outdated version or a failed check returns false.
            // Returns true once the form has been shown.
            if (!GenericArmEngine.devMode)
            {
                FileChecker fc = new FileChecker();
                fc.quickTest = true;
                GenericArmGUI.showProgressForm("Сверка версий основных файлов...");
                try
                {
                    try
                    {
                        bool res = fc.checkFileVersions(GenericArmEngine.ProductVersion, true);
                        GenericArmGUI.hideProgressForm();
                        if (!res)
                        {
                            GenericArmGUI.getInstance().showWarningMessage("Ваша версия АРМ не является актуальной. "+
                                "Пожалуйста, обновите АРМ, и после этого формируйте запрос на перевыпуск сертификата.", null);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        GenericArmGUI.hideProgressForm();
                        gui.showErrorMessage("Ошибка онлайн-проверки актуальности версии ПО! Возможно, это вызвано невозможностью выхода в Интернет.\r\n"+
                            "Если Вы выходите в Интернет через Web-прокси, убедитесь, что в настройках АРМ его данные внесены правильно.", ex);
                        return false;
                    }
                }
                finally { GenericArmGUI.hideProgressForm(); }
            }
            else
            {
                RennefenLogger.info("DevMode - пропускаем сверку версий файлов...");
            }

            using (CertRequestForm form = new CertRequestForm())
            {
                form.ShowDialog();
            }

            return true;
        }

        private void addLocalOrganization(string abnType) {
            // The flag starts false and is negated only after the new abonent was created and
            // edited, so it is true exactly then, and the ABONENTS_INFO action runs.
            bool abonentsNeedsRefresh = false;
            using (CreateAbonentForm form = new CreateAbonentForm()) {
                form.Engine = this;
                form.setSelectedAbnType(abnType);
                if (form.ShowDialog() == DialogResult.OK) {
                    ICourierAbnBaseForm abonentForm = ((CourierPluginsManager)PluginsManager).getAbonentEditFormPlugin(form.createdAbonent);
                    abonentForm.init(this);
                    abonentForm.edit(form.createdAbonent);
                    abonentsNeedsRefresh = ! abonentsNeedsRefresh;
                }
            }
            if (abonentsNeedsRefresh)
                performAction("ABONENTS_INFO");
        }

        public void editCurrentUser() {
            using (EditUserForm form = new EditUserForm()) {
                form.Engine = this;
                form.User = user;
                form.ShowDialog();
            }
            // The user is reloaded from the database and the current folder reselected, since the
            // dialog may have changed the user.
            user.getById(user.Id);
            gui.selectFolder(gui.currentFolder.name);
        }

        public bool editLocalOrganization() {
            // The organization is refreshed before editing. When the edit form returns false,
            // nothing in the GUI is refreshed.
            localOrganization.refresh();
            if (!editOrganization(localOrganization))
                return false;
            refreshCurrentOrganizationInGUI();
            return true;
        }

        protected bool editOrganization(CourierAbonent abn) {
            // The edit form is obtained from the plugin for this abonent's type and disposed when
            // the edit ends. The result of edit is returned.
            using (var form = ((CourierPluginsManager)PluginsManager).getAbonentEditFormPlugin(abn) as Form) {
                ((ICourierAbnBaseForm)form).init(Instance);
                return ((ICourierAbnBaseForm)form).edit(abn);
            }
        }

        public void refreshCurrentOrganizationInGUI() {
            // Reloads the organization and user and clears session data. It then reselects the
            // current folder if one exists and checks that the signing certificates cover the
            // rights this organization requires.
            localOrganization.refresh();
            setLocalOrganization(localOrganization);

            user.getById(user.Id);
            CurrentSessionData.Clear();
            if (gui.currentFolder != null)
                gui.selectFolder(gui.currentFolder.name);
            gui.updateMainFormCaption();
            int reqSignRights = CourierAbonent.getRequiredSignRights(localOrganization);
            warnAboutAbnCertRights(reqSignRights);
        }

        public void checkCurrentDocSignatures() {
            // Warns when no document is selected; otherwise the signing plugin for the document's
            // type checks and shows its signatures.
            CourierDocument curr = (CourierDocument)getGUI().getSelectedDocument();
            if (curr == null) {
                gui.showWarningMessage("Не выбран документ!", null);
                return;
            }
            Instance.PluginsManager.getSignDocPlugin(curr).checkAndShowDocSignatures();
        }

        public void runUpdater() {
            // Starts the updater with "-admin" for administrators and, for the SQL provider,
            // "-DBConn" plus the connection string with quotes escaped by backslashes. "-auto" is
            // added when BackupAutoMode is on. The restart flag is set first, and the main form is
            // closed only if the start succeeded.
            try {
                bool runAutoUpdate = getBoolSetting("GUI", "BackupAutoMode", false);
                CourierGUI.isRestartingForUpdateApp = true;
                string dboptions = "";
                if (user != null && user.isAdmin()) {
                    dboptions = "-admin ";
                }
                if (dbProv == "SQL")
                    dboptions = dboptions + "-DBConn \"" + dbAdapter.ConnectionString.Replace("\"", "\\\"") + "\" ";
                if (runAutoUpdate)
                    Process.Start(@"CourierUpdater.exe", dboptions + "-auto");
                else
                    Process.Start(@"CourierUpdater.exe", dboptions);
            } catch (Exception ex) {
                Instance.getGUI().showErrorMessage("Не удалось запустить утилиту обновления!", ex);
                return;
            }
            Application.OpenForms[0].Close();
        }

        /// <summary>
        /// Генерируем сообщение, если сертификаты, с которыми работает локальная организация, скоро истекают,
        /// и проверяем полномочия сертификатов организации
        /// </summary>
        public void warnAboutCertsExpiration() {
            List<Dictionary<string, object>> certs = null;
            string abnType = localOrganization.type;
            // Required signing-rights bits per type: 3 by default, used for НП and for types
            // outside the listed groups, 1 for the listed client types, 128 for Респондент and
            // 1024 for КлиентСФ. Notaries are skipped entirely. Types outside these groups get
            // certificates from the whole database instead of only this organization's users.
            int makeWarnFlags = 3;
            if (abnType == "Нотариат") return;
            CourierAbonent currAbnt = localOrganization;
            if (abnType == "НП" )  
                certs = getWarnCertList(currAbnt);
            else if (abnType == "Страхователь" || abnType == "КлиентФСС" ||
                abnType == "КлиентЦЗН" || abnType == "ЦЗН" || abnType == "СверкаКлиент"
                || abnType == "АлкоКлиент" || abnType == "ФТСКлиент")
            {
                certs = getWarnCertList( currAbnt );
                makeWarnFlags = 1;
            }
            else if (abnType == "Респондент")
            {
                certs = getWarnCertList(currAbnt); 
                makeWarnFlags = 128;
            }
            else if (abnType == "КлиентСФ")
            {
                certs = getWarnCertList(currAbnt);
                makeWarnFlags = 1024;
            }
            else
                certs = DBHelper.executeQuery(@"SELECT DISTINCT CERT_COMPANY, CERT_SIGN_FIO, CERT_SIGN_STAMP, CERT_END_DATE FROM CERTIFICATES 
WHERE CERT_END_DATE<@param1 AND CERT_REVOKE_DATE IS NULL AND (CERT_CRYPT_FLAG<>0 OR CERT_SIGN_RIGHTS<>0)", 
                    DateTime.Today.AddDays(warnCertExpirationPeriod));
            if (certs.Count > 0) {
                string warnMsg = "";
                bool hasStillValidCert = false;
                HashSet<string> createdWarings = new HashSet<string>();
                // Only certificates still valid now are listed; ones already expired are left out.
                // Identical lines are added once through the set, since the query is distinct by
                // thumbprint too and can return the same holder, company and date more than once.
                foreach (Dictionary<string, object> cert in certs) {
                    DateTime expireDate = (DateTime)cert["CERT_END_DATE"];
                    bool stillValid = expireDate.CompareTo(DateTime.Now) > 0;
                    hasStillValidCert |= stillValid;
                    if (stillValid) {
                        string warning_string = string.Format(@"Срок действия сертификата ""{0}, {1} "" истекает {2}",
                        cert["CERT_SIGN_FIO"], cert["CERT_COMPANY"], expireDate.ToString("dd.MM.yyyy HH:mm:ss\r\n"));
                        if (createdWarings.Contains(warning_string) == false)
                        {
                            warnMsg += warning_string;
                            createdWarings.Add(warning_string);
                        }
                    }
                }
                if (warnMsg != "")
                    gui.showWarningMessage(warnMsg, null);
            }
            // In developer mode the signing-rights check is skipped.
            if (!GenericArmEngine.devMode) warnAboutAbnCertRights(makeWarnFlags);
        }

        /// <summary>
        /// Сообщает о наличии проблем в регистрационных данных организации - например, ни один действующий сертификат
        /// не выбран для шифрования, либо суммарных полномочий сертификатов подписи недостаточно.
        /// </summary>
        public void warnAboutAbnCertRights(int reqFlags) {
            if (localOrganization.type == "Нотариат") return;
            // Warns when the organization uses encryption certificates and has a code but no valid
            // certificate marked for encryption.
            if (localOrganization.isCryptoCertUsed()) {
                if (localOrganization.getCertificatesForCrypting().Count == 0 && !String.IsNullOrEmpty(localOrganization.code)) {
                    gui.showWarningMessage("У выбранной организации ни один действующий сертификат не помечен как сертификат шифрования.\r\n" +
                        "Зайдите в Настройки организации, убедитесь в наличии действующего сертификата и выберите его для шифрования, " +
                        "в противном случае возникнут проблемы при отправке/получении шифрованных сообщений.", null);
                }
            }
            if (localOrganization.isSignCertUsed()) {
                List<CourierCert> signCerts = localOrganization.getCertificatesForSigning();
                // The OR of all signing certificates' rights must contain every required bit.
                // Example: required 3 with certificates of rights 1 and 2 gives 3 and passes; with
                // only rights 1, 1 & 3 = 1 ≠ 3 and the warning is shown.
                int summaryFlags = 0;
                foreach (CourierCert res in signCerts) {
                    summaryFlags |= res.SignRights;
                }
                if ((summaryFlags & reqFlags) != reqFlags && !String.IsNullOrEmpty(localOrganization.code)) {
                    string warnMsg = "Суммарные полномочия действующих сертификатов подписи для выбранной организации меньше требуемых.\r\nЗайдите в Настройки Организации и задайте полномочия, требуемые для текущего документооборота.\r\n" +
                        "(Если Вы - не единственный пользователь АРМ, и сертификаты других пользователей имеют недостающие полномочия, игнорируйте данное предупреждение)";
                    gui.showWarningMessage(warnMsg, null);
                }
            }
        }
        /// <summary>
        /// Сертификаты пользователей текущей организации, срок действия которых скоро истекает
        /// </summary>
        private List<Dictionary<string, Object>> getWarnCertList( CourierAbonent abn)
        {
            // Reloads the passed abonent with the current organization's data. The query then
            // selects valid, unrevoked signing or encryption certificates of that organization's
            // users that end before today plus the warning period.
            abn.getById(localOrganization.Id);
            DateTime expirationBeforeSoEarly = DateTime.Today.AddDays(warnCertExpirationPeriod);
            List<Dictionary<string, object>> abns = DBHelper.executeQuery(@"SELECT DISTINCT CERT_COMPANY, CERT_SIGN_FIO, CERT_SIGN_STAMP, CERT_END_DATE FROM CERTIFICATES as C1
            WHERE CERT_END_DATE<@param1 AND CERT_REVOKE_DATE IS NULL AND (CERT_CRYPT_FLAG<>0 OR CERT_SIGN_RIGHTS<>0) AND CERT_USER_ID IN 
            (SELECT USER_ID FROM USERS WHERE USER_ABN_ID=@param2)", expirationBeforeSoEarly, localOrganization.Id);
            return abns;
        }

        /// <summary>
        /// Проверяет сертификат из БД: не отозван ли он, а затем (если его нет в кэше проверенных) выполняет общую проверку
        /// </summary>
        /// <param name="crt"></param>
        /// <returns></returns>
        public bool checkCertificate(CourierCert crt, bool askToIgnoreExpiration = false) {
            // A revoked certificate throws. A thumbprint found in the base expiring cache, queried
            // with 15000, returns true without building an X509 object. Otherwise the stored bytes
            // are checked by the base method.
            if (crt.IsRevoked)
                throw new Exception("Сертификат более не числится за организацией (отозван)");
            if (base.checkIfCertInExpiringCache(crt.Thumbprint, 15000))
                return true;
            X509Certificate2 validatedCert = new X509Certificate2(crt.CertFile);
            return base.checkCertificate(validatedCert, askToIgnoreExpiration);
        }

        public bool checkCertificate(X509Certificate2 cert, CourierAbonent abn, bool askToIgnoreExpiration = false) {
            // With an abonent given, the certificate must be registered for it and not revoked, or
            // an exception is thrown; with null only the base check runs.
            if (abn != null) {//проверяем привязку к абоненту
                CourierCert boundedCert = abn.getCertificateByThumbprint(cert.Thumbprint);
                if (boundedCert == null)
                    throw new Exception(
                        "Сертификат с отпечатком " + cert.Thumbprint + " не числится за данным абонентом!");
                if (boundedCert.IsRevoked)
                    throw new Exception("Сертификат более не числится за организацией (отозван)");
            }
            return base.checkCertificate(cert, askToIgnoreExpiration);
        }

        public override void clearCachedUserPasswords() {
            base.clearCachedUserPasswords();
        }

        /// <summary>
        /// Сохраняет файл документа во временный каталог и открывает его в ассоциированном приложении
        /// </summary>
        /// <param name="doc"></param>
        public static void viewInShell(CourierDocument doc) {
            // Writes the stored file under the temporary folder using the document's file name,
            // replacing any file of that name, and opens it with the associated program.
            string filePath = TempPath + "/" + doc.filename;
            File.WriteAllBytes(filePath, Instance.Filestore.readFile(doc.Id, doc.filename, true));
            viewInShell(filePath);
        }

        /// <summary>
        /// Метод, вычисляющий сисадмина
        /// </summary>
        public bool isUserSysadmin(string login) {
            // A login counts as sysadmin when it equals "sa" in any letter case.
            String sysadminLogin = "sa";
            return sysadminLogin.Equals(login, StringComparison.OrdinalIgnoreCase) || login.Equals(sysadminLogin, StringComparison.OrdinalIgnoreCase);
        }

        public string getSysadminLogin() {
            return "sa";
        }

        /// <summary>
        /// Отправка диагностической информации об ошибке в поддержку через портал
        /// </summary>
        /// <param name="htmlErrorFile"></param>
        /// <param name="screenshotFileName"></param>
        /// <returns></returns>
        public override bool sendLetterToSupport(string htmlErrorFile, string screenshotFileName) {
            // Returns true only when the diagnostic form closes with OK. In that plugin mode or
            // without a portal support address it returns false at once, and a failure shows an
            // error and returns false.
            if (GNIVCMode) return false; //для ФТСКлиента не работает порталообмен
            if (string.IsNullOrEmpty(Instance.getSetting("MailServer", "SOEDHTTPPortalSupportEmail")))
                return false;
            try
            {
                using (var frm = new SendDiagInfoForm())
                {
                    frm.ScreenshotFileName = screenshotFileName;
                    frm.HtmlPageFile = htmlErrorFile;
                    return frm.ShowDialog() == DialogResult.OK;
                }
            }
            catch (Exception ex) {
                RennefenLogger.error("Ошибка отправки диагностической информации на портал: " + ex.Message);
                gui.showErrorMessage(@"Не удалось отправить ошибку через портал. Вам будет предложен альтернативный вариант - отправка через почтовый клиент.");    
            }
            return false;
        }

        #region Lic
        public static bool isContragentInfoUpToDate(CourierAbonent abn, int expirePeriodHours = -1) {
            // Example: with the default of 24 hours and a last update at 10:00, info counts as
            // current until 10:00 the next day. An abonent never recorded via
            // setContragentInfoUpdateTime is never current.
            if (expirePeriodHours == -1)
                expirePeriodHours = Instance.getIntSetting("GUI", "ContragentInfoExpirationHours", 24);
            if (!contragentInfoUpdateTime.ContainsKey(abn.Id))
                return false;
            DateTime lastChk = contragentInfoUpdateTime[abn.Id];
            lastChk = lastChk.AddHours(expirePeriodHours);
            return lastChk.CompareTo(DateTime.Now) > 0;
        }

        public static void setContragentInfoUpdateTime(CourierAbonent abn) {
            contragentInfoUpdateTime[abn.Id] = DateTime.Now;
        }

        /// <summary>
        /// Проверка текущей лицензии. Производится в начале сессии или при загрузке лицензии
        /// </summary>
        /// <returns></returns>
        public bool checkCurrentLicense()
        {
            // Types that need no license pass at once. Otherwise there must be a license, its end
            // date must not be before today (the last day itself still counts), and it must match
            // the organization. In corporate mode it must also pass the corporate check. Each
            // failure adds a NO_LICENSE warning and returns false.
            if (! LocalOrganization.isLicenseCheckNeeded())
                return true;
            if (currentLicense == null) {
                gui.addGenericWarning("NO_LICENSE", "Отсутствует активная лицензия! Пожалуйста, {получите новую с лицензионного сервера|#cc_load_licenses} или обратитесь в {Центр поддержки клиентов|#cc_action_HELP ONLINE license.htm}!");
                return false;
            }
            if (currentLicense.To.Date.CompareTo(DateTime.Now.Date) < 0) {
                gui.addGenericWarning("NO_LICENSE", "Закончилась лицензия! Пожалуйста, {получите новую с лицензионного сервера|#cc_load_licenses} или обратитесь в {Центр поддержки клиентов|#cc_action_HELP ONLINE license.htm}!");
                return false;
            }
            if (!LicenseTesterPKI.checkLicenseAgainstAbonent(currentLicense, localOrganization)) {
                gui.addGenericWarning("NO_LICENSE", "Выбранная лицензия не соответствует настройкам организации. Если Вы редактировали основные параметры учетной записи - {загрузите подходящую лицензию с сервера|#cc_load_licenses}.");
                return false;
            }
            if (CorporateMode)
            {
                try
                {
                    checkLicenseForCorporateClient(currentLicense, localOrganization);
                }
                catch (Exception ex)
                {
                    gui.addGenericWarning("NO_LICENSE", "Выбранная лицензия не соответствует дополнительным требованиям (" + ex.Message + ").Пожалуйста, обратитесь в {Центр поддержки клиентов|#cc_action_HELP ONLINE license.htm}!");
                    return false;
                }
            }
            return true;
        }

        private void checkLicenseForCorporateClient(LicenseInfo currentLicense, CourierAbonent localOrganization)
        {
            // The license edition must equal the product edition. ExtraInfo is read as "key:value"
            // lines after encoding it in code page 1251. MaxUsers defaults to 1.
            if (currentLicense.Edition != LicenseTesterPKI.getProductEdition())
            {
                throw new Exception("Данный продукт требует специальной корпоративной лицензии");
            }
            //проверяем количество пользователей
            string extraInfo = (currentLicense.ExtraInfo?.Trim() ?? "");
            Dictionary<string, string> extraInfoProps = SimplePropertiesReader.readProperties(new MemoryStream(Encoding.GetEncoding(1251).GetBytes(extraInfo)), ':');
            int maxUsers = 1;
            string licUsers;
            if (extraInfoProps.TryGetValue("MaxUsers", out licUsers) && !string.IsNullOrWhiteSpace(licUsers))
            {
                maxUsers = int.Parse(licUsers.Trim());
            }
            RennefenLogger.infoDevMode("Максимальное количество пользователей: " + maxUsers.ToString());
            List<CourierUser> existingUsers = CourierUser.getAll<CourierUser>("USER_ABN_ID=@param1 AND USER_DELETED<>1", "USER_ID", localOrganization.Id);
            // Non-deleted users are counted, and at most one administrator is subtracted. Example:
            // three users including one admin with MaxUsers 2 gives 2 and passes; four users give
            // 3 and throw.
            int actualUsers = existingUsers.Count();
            foreach (CourierUser usr in existingUsers)
            {
                if (usr.isAdmin())
                {
                    actualUsers--;
                    break;
                }
            }
            if (actualUsers > maxUsers)
            {
                throw new Exception(string.Format("Количество активных пользователей {0} для организации превышает указанное в лицензии {1}", actualUsers, maxUsers));
            }
        }
        #endregion

        #region авто обновления
        /// <summary>
        /// При запуске приложения проверяем обновления
        /// </summary>
        internal void checkForUpdates()
        {
            // Keeps the thread handle so killThreads can stop it later.
            updatesCheckThread = CourierNETLib.updates.UpdatesCheckThread.checkForUpdates();
        }
        #endregion

        #region новости
        internal void checkForNews()
        {
            // Keeps the thread handle so killThreads can stop it later.
            newsCheckThread = CourierNETLib.updates.NewsCheckThread.checkForNews();
        }


        public bool isUserGroupModeAllowed()
        {
            // User groups need an MSSQL database and the GUI/UserGroupsMode setting; both must
            // hold.
            return dbAdapter.getDBType() == "MSSQL" && getBoolSetting("GUI", "UserGroupsMode", false);
        }

        #endregion


    }
}
