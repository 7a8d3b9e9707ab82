/*
 * Holds the program's shared state behind a static Instance: the settings XML, database adapter,
 * plugin manager, action list, folders and list views. Settings are read by section and attribute,
 * with typed helpers that fall back to defaults. Changes are written back to the file on each call
 * unless told otherwise. Actions run through performAction, which parses "CODE parameter",
 * recomputes the action's state for the documents and runs it only when it is enabled. Other
 * members check program file versions against a checklist, validate certificates and remember when
 * each was accepted, start configured utilities and open files in the shell.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using MelveLin.GUI;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>
    /// Ядро АРМ: настройки (config/settings.xml, узлы-секции с атрибутами-ключами), соединение с БД через адаптер,
    /// плагины, действия, папки и списки документов.
    /// </summary>
    public abstract class GenericArmEngine
    {
        /// <summary>
        /// A relative path, so it resolves against the current directory, unlike TempPath, which is
        /// built from the startup folder.
        /// </summary>
        public const string SETTINGS_FILE = "./config/settings.xml";

        /// <summary>
        /// Assigned from outside; while it is unset, the static ActionList, Folders and ListViews
        /// return null and IXRIVOMode returns false.
        /// </summary>
        protected static GenericArmEngine _instance;
        public static GenericArmEngine Instance { get { return _instance; } set { _instance = value; } }

        public static bool devMode;
        /// <summary>
        /// Detects the Mono runtime by whether its marker type can be found.
        /// </summary>
        public static bool isMono = Type.GetType("Mono.Runtime") != null;
        public static string ProductName = "";
        public static string ProductVersion = "";
        public static string SupportFAQ, SupportForum, SupportEmail, DBName;
        public static bool FolderWasChanged;
        /// <summary>
        /// Russian culture, whose short date pattern is day.month.year.
        /// </summary>
        public static readonly IFormatProvider providerDMY = CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>при запуске создается каталог временных файлов (tmp рядом с программой): в него пишут страницы и плагины</summary>
        protected GenericArmEngine()
        {
            Directory.CreateDirectory(TempPath);
        }

        public static string TempPath
        {
            get
            {
                // Each read recreates the folder if it was deleted, so callers can write into it
                // directly.
                string p = Path.Combine(Application.StartupPath, "tmp");
                if (!Directory.Exists(p)) Directory.CreateDirectory(p);
                return p;
            }
        }

        public static GenericArmActions ActionList { get { return _instance == null ? null : _instance.actionList; } }
        public static GenericArmFolders Folders { get { return _instance == null ? null : _instance.folders; } }
        public static GenericArmDocListViews ListViews { get { return _instance == null ? null : _instance.listViews; } }

        protected XmlDocument settings;
        public XmlDocument Settings { get { return settings; } }
        public StringDictionary ExtraParams { get; set; }
        public bool IsSimpleMode { get; set; }
        public static bool IXRIVOMode { get { return _instance != null && _instance.getBoolSetting("GUI", "IXRIVOMode", false); } }

        public GenericPluginsManager pluginsManager;
        protected GenericArmActions actionList;
        protected GenericArmFolders folders;
        protected GenericArmDocListViews listViews;

        public CourierDBAdapter dbAdapter;
        public string dbProv = "SQLCE";
        protected string connectionString;
        /// <summary>
        /// Null until authorizeUser has created the adapter.
        /// </summary>
        protected DbConnection conn { get { return dbAdapter == null ? null : dbAdapter.getDBConnection(); } }
        protected string backupDirectory = "backup";
        /// <summary>
        /// Maps a login to its password. Filled by setCachedPasswordForLogin and consulted when
        /// authorizeUser receives no password.
        /// </summary>
        protected Dictionary<string, string> cachedLoginPwds = new Dictionary<string, string>();

        public bool checkCertChain = true, CheckCRL = true, CheckCRLOnline;
        public short warnCertExpirationPeriod = 14;
        /// <summary>
        /// Thumbprints whose expired or not-yet-valid dates the user accepted; kept for the
        /// engine's lifetime, so the question is asked once per certificate.
        /// </summary>
        public HashSet<string> expiredCertsIgnoredByUser = new HashSet<string>();
        /// <summary>
        /// Maps a thumbprint to the time of its last successful check; read by
        /// checkIfCertInExpiringCache.
        /// </summary>
        public Dictionary<string, DateTime> checkedCertsCache = new Dictionary<string, DateTime>();

        /// <summary>Версия БД, которую требует checklist.xml (атрибут DBVersion)</summary>
        public string CurrentDBVersionFromCheckList { get; protected set; }

        /// <summary>Файлы документов хранятся в таблице FILESTORE (по умолчанию - на MS SQL) или в каталоге Filestore</summary>
        public bool useDBFileStore
        {
            // Defaults to true for every provider except SQLCE (compared ignoring case); the
            // DataBase/UseDBFileStore setting overrides this.
            get { return getBoolSetting("DataBase", "UseDBFileStore", !"SQLCE".Equals(dbProv, StringComparison.OrdinalIgnoreCase)); }
        }

        #region настройки
        public string getSetting(string section, string key, string defaultValue = "")
        {
            // The section name is appended to an XPath, so it must be a plain element name. With
            // no settings loaded or no such section, the default is returned.
            XmlNode node = settings == null ? null : settings.SelectSingleNode("/Settings/" + section);
            return node == null ? defaultValue : XmlUtil.getAttrValue(node, key, defaultValue);
        }

        public bool getBoolSetting(string section, string key, bool defaultValue)
        {
            // Surrounding spaces and letter case are ignored: " TRUE " is true, while "1" or "yes"
            // is false.
            return getSetting(section, key, defaultValue ? "true" : "false").Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public int getIntSetting(string section, string key, int defaultValue)
        {
            int res;
            // Empty or non-numeric text, such as "abc" or "12.5", gives the default.
            return int.TryParse(getSetting(section, key, ""), out res) ? res : defaultValue;
        }

        public static void setSetting(XmlDocument doc, string section, string key, string value)
        {
            // A missing section is created as a new child of the root element; the attribute is
            // then added or overwritten.
            XmlNode node = doc.SelectSingleNode("/Settings/" + section)
                ?? doc.DocumentElement.AppendChild(doc.CreateElement(section));
            XmlUtil.setAttrValue(node, key, value);
        }

        public void setSetting(string section, string key, string value, bool save = true)
        {
            setSetting(settings, section, key, value);
            // Each call rewrites the whole file. For a batch, pass save false and call
            // saveSettings once at the end.
            if (save) saveSettings();
        }

        public void saveSettings()
        {
            // Requires settings to have been loaded first.
            settings.Save(SETTINGS_FILE);
        }

        protected void loadSettingsFile()
        {
            settings = new XmlDocument();
            // A missing or malformed file throws from Load.
            settings.Load(SETTINGS_FILE);
        }

        /// <summary>Переносит в settings.xml атрибуты из файла обновления настроек (одноименные секции)</summary>
        public void updateSettings(string file)
        {
            // Merges into the in-memory document and then writes it to disk, so the running engine
            // sees the new values at once.
            updateSettings(settings, file);
            saveSettings();
        }

        public static void updateSettingsStatic(string file)
        {
            // Works directly on the file on disk, so it can be used before an engine exists.
            XmlDocument doc = new XmlDocument();
            doc.Load(SETTINGS_FILE);
            updateSettings(doc, file);
            doc.Save(SETTINGS_FILE);
        }

        static void updateSettings(XmlDocument doc, string file)
        {
            XmlDocument upd = new XmlDocument();
            upd.Load(file);
            // Each attribute of each top-level element in the update file becomes a setting in the
            // section of the same name. Elements without attributes and non-element nodes add
            // nothing.
            foreach (XmlNode sect in upd.DocumentElement.ChildNodes)
                if (sect.Attributes != null)
                    foreach (XmlAttribute a in sect.Attributes) setSetting(doc, sect.Name, a.Name, a.Value);
            // The update file is deleted after merging, so its values are applied once. If Load
            // throws first, the file stays.
            File.Delete(file);
        }

        public string getExtraParam(string key, string defaultValue)
        {
            // StringDictionary compares keys without regard to case.
            return ExtraParams != null && ExtraParams.ContainsKey(key) ? ExtraParams[key] : defaultValue;
        }

        public void setExtraParam(string key, string value)
        {
            if (ExtraParams == null) ExtraParams = new StringDictionary();
            ExtraParams[key] = value;
        }
        #endregion

        public string getAppDataPath()
        {
            // Per-user application data folder, then a fixed vendor folder, then the product name;
            // a null ProductName leaves just the vendor folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rennefen", ProductName ?? "");
        }

        #region БД
        /// <summary>Создает адаптер БД по провайдеру (SQLCE или SQL) и проверяет соединение под указанным пользователем</summary>
        public virtual void authorizeUser(ref string login, ref string password, bool hintUserLogin)
        {
            // Any provider other than SQLCE gets the MS SQL adapter. A new adapter replaces the
            // previous one on every call.
            if ("SQLCE".Equals(dbProv, StringComparison.OrdinalIgnoreCase))
                dbAdapter = new CourierSQLCEDBAdapter(connectionString, getBoolSetting("DataBase", "MultiUser", false));
            else
                dbAdapter = new CourierMSSQLDBAdapter(connectionString);
            // Only a null password is filled from the cache; an empty string is kept as is.
            // Because password is ref, the caller receives the cached value.
            if (password == null && login != null && cachedLoginPwds.ContainsKey(login)) password = cachedLoginPwds[login];
            dbAdapter.updateConnStringForUser(login, password);
            // The connection is requested straight after the user's login has been put into the
            // connection string.
            dbAdapter.getDBConnection();
        }

        /// <summary>
        /// Requires authorizeUser to have run, since dbAdapter is null before it.
        /// </summary>
        public DbConnection getDBConnection() { return dbAdapter.getDBConnection(); }
        public CourierDBAdapter getDBAdapter() { return dbAdapter; }
        public void closeDBConnection() { if (dbAdapter != null) dbAdapter.closeDBConnection(); }

        protected void setCachedPasswordForLogin(string login, string password)
        {
            // A null login is ignored; a repeated login replaces its stored password.
            if (login != null) cachedLoginPwds[login] = password;
        }

        public virtual void clearCachedUserPasswords() { cachedLoginPwds.Clear(); }
        #endregion

        #region действия
        /// <summary>Выполняет действие: "КОД параметр"; код ищется в списке действий (actions.xml)</summary>
        public bool performAction(string actionWithParam)
        {
            // Without a GUI, the action runs with an empty document list.
            return performAction(actionWithParam, GenericArmGUI.getInstance() == null ? new List<IGenericArmDocument>() : GenericArmGUI.getInstance().getSelectedDocs());
        }

        /// <summary>Выполняет действие от элемента GUI (кнопки, меню) над выбранными документами</summary>
        public bool performAction(string actionWithParam, object sender)
        {
            return performAction(actionWithParam);
        }

        public bool performAction(string actionWithParam, List<IGenericArmDocument> docs)
        {
            // Example: "  SEND  urgent copy " gives code SEND and parameter "urgent copy". "PRINT"
            // gives an empty parameter. Null gives an empty code, which is not found.
            string s = (actionWithParam ?? "").Trim();
            int sp = s.IndexOf(' ');
            string code = sp < 0 ? s : s.Substring(0, sp);
            string parameter = sp < 0 ? "" : s.Substring(sp + 1).Trim();
            GenericArmAction action = actionList == null ? null : actionList.getAction(code);
            if (action == null)
            {
                RennefenLogger.warn("Действие не найдено: " + code);
                // The warning box appears only when a GUI exists; the log entry is written in
                // every case.
                GenericArmGUI.getInstance()?.showWarningMessage("Действие " + code + " не описано в списке действий программы!", null);
                return false;
            }
            // The state is recomputed just before running, so a button left enabled by an older
            // selection cannot run an action that is now disabled.
            calcActionState(action, docs);
            if (!action.ActionEnabled)
            {
                RennefenLogger.info("Действие " + code + " недоступно");
                return false;
            }
            return action.execute(parameter, docs);
        }

        /// <summary>Доступность действия текущему пользователю и для выбранных документов</summary>
        public virtual void calcActionState(GenericArmAction action, List<IGenericArmDocument> selectedDocs)
        {
            // Passes no role list, and a null list counts as granted, so here only the mode and
            // document checks can disable an action.
            calcActionState(action, null, selectedDocs);
        }

        /// <summary>
        /// Действие видно, если оно доступно всем по замыслу или разрешено роли пользователя (или роль - ADMIN);
        /// доступно, если доступно в текущем режиме, а для действий над документами - если его разрешает плагин каждого выбранного документа
        /// </summary>
        protected void calcActionState(GenericArmAction action, Dictionary<string, string> userActions, List<IGenericArmDocument> selectedDocs)
        {
            // Example: an action that is not public, is absent from the user's list and has no
            // ADMIN key beside it is neither visible nor enabled. With ADMIN present, it is
            // visible, and enabled if its mode check passes.
            bool granted = action.isPubliclyAvailable() || userActions == null
                || userActions.ContainsKey(action.actionTagName) || userActions.ContainsKey("ADMIN");
            bool enabled = granted && action.isAvailableInCurrentMode();
            // For a document action, an empty selection disables it, and a single document whose
            // plugin refuses the code disables it for the whole selection.
            if (enabled && action.isDocOriented())
            {
                enabled = selectedDocs != null && selectedDocs.Count > 0;
                if (enabled)
                    foreach (IGenericArmDocument doc in selectedDocs)
                        if (!pluginsManager.getDocPlugin(doc).isActionEnabled(action.actionTagName)) { enabled = false; break; }
            }
            action.ActionVisible = granted;
            action.ActionEnabled = enabled;
            // Advertised only when the action is enabled and was marked Advertised in the action
            // list.
            action.ActionAdvertised = enabled && action.ActionAdvertisedByDesign;
        }

        public virtual bool performWebAction(string link) { return false; }
        #endregion

        /// <summary>Открывает файл или адрес в ассоциированном приложении</summary>
        public static void viewInShell(string fileOrUrl)
        {
            // Failures are logged and swallowed, so callers get no signal.
            try { Process.Start(fileOrUrl); }
            catch (Exception ex) { RennefenLogger.error("Не удалось открыть " + fileOrUrl, ex); }
        }

        /// <summary>Сохраняет содержимое во временный файл и открывает его</summary>
        public static void viewInShell(string fileName, byte[] content)
        {
            // Written into the temp folder under the given name, replacing any earlier file with
            // that name.
            string path = Path.Combine(TempPath, fileName);
            File.WriteAllBytes(path, content);
            viewInShell(path);
        }

        /// <summary>
        /// Сверяет версии файлов программы (каталог запуска - текущий) с checklist.xml (CheckList/File@Name,Version); quick - только exe и dll.
        /// Запоминает требуемую версию БД (CheckList@DBVersion). Полная сверка (по команде пользователя) показывает свой итог.
        /// </summary>
        public bool checkFileVersions(bool quick)
        {
            XmlDocument doc = new XmlDocument();
            // Read from the current directory, as are the file names listed in it; a missing
            // checklist throws.
            doc.Load("checklist.xml");
            // The required DB version is stored in quick mode too.
            CurrentDBVersionFromCheckList = XmlUtil.getAttrValue(doc.DocumentElement, "DBVersion");
            string differs = "";
            foreach (XmlNode f in doc.SelectNodes("/CheckList/File"))
            {
                string name = XmlUtil.getAttrValue(f, "Name");
                // Quick mode checks only names ending in .exe or .dll, ignoring case.
                if (quick && !name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) continue;
                string path = name;
                string need = XmlUtil.getAttrValue(f, "Version");
                // Null marks a missing file; an existing file without a version resource gives an
                // empty string.
                string have = File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion ?? "" : null;
                Version h, n;
                if (have == null || (Version.TryParse(need, out n) && (!Version.TryParse(have, out h) || h < n)))
                {
                    string line = "Файл " + name + (have == null ? " отсутствует" : " версии " + have + ", требуется " + need);
                    RennefenLogger.warn(line);
                    differs += "\r\n" + line;
                }
            }
            bool ok = differs == "";
            // Quick checks return silently; a full check shows its result only when a GUI exists.
            if (!quick && GenericArmGUI.getInstance() != null)
            {
                if (ok) GenericArmGUI.getInstance().showMessage("Все файлы программы соответствуют эталонному списку (checklist.xml)", null);
                else GenericArmGUI.getInstance().showWarningMessage("Файлы программы, отличающиеся от эталонного списка (checklist.xml):" + differs, null);
            }
            return ok;
        }

        #region сертификаты
        protected bool checkIfCertInExpiringCache(string thumbprint, int msecs)
        {
            DateTime t;
            // True when the thumbprint was accepted less than msecs ago. For example, with 60000 a
            // certificate checked 30 seconds ago counts, but one checked two minutes ago does not.
            return checkedCertsCache.TryGetValue(thumbprint, out t) && (DateTime.Now - t).TotalMilliseconds < msecs;
        }

        /// <summary>Срок действия и (по настройке CheckCertChain) цепочка сертификата</summary>
        public bool checkCertificate(X509Certificate2 cert, bool askToIgnoreExpiration)
        {
            // Both validity dates are compared against local time.
            if (DateTime.Now > cert.NotAfter || DateTime.Now < cert.NotBefore)
            {
                // An already accepted thumbprint passes without a prompt. Otherwise the method
                // throws unless asking is allowed, a GUI exists and the user confirms; on
                // confirmation the thumbprint is remembered.
                if (!expiredCertsIgnoredByUser.Contains(cert.Thumbprint) && (!askToIgnoreExpiration || GenericArmGUI.getInstance() == null ||
                    !GenericArmGUI.getInstance().showConfirmDlg("Срок действия сертификата " + cert.Subject + " истек или не наступил. Продолжить?", null)))
                    throw new Exception("Срок действия сертификата " + cert.Subject + " истек или не наступил");
                expiredCertsIgnoredByUser.Add(cert.Thumbprint);
            }
            if (checkCertChain)
            {
                X509Chain chain = new X509Chain();
                // With CheckCRL off, revocation is not checked; with it on, CheckCRLOnline chooses
                // online lists over offline ones.
                chain.ChainPolicy.RevocationMode = !CheckCRL ? X509RevocationMode.NoCheck : CheckCRLOnline ? X509RevocationMode.Online : X509RevocationMode.Offline;
                // A certificate whose dates the user accepted is not failed a second time by the
                // chain for the same reason.
                if (expiredCertsIgnoredByUser.Contains(cert.Thumbprint)) chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                // A failure throws with the first chain status text. Success always returns true,
                // so callers see problems only as exceptions.
                if (!chain.Build(cert))
                    throw new Exception("Цепочка сертификата " + cert.Subject + " не проверена: " +
                        (chain.ChainStatus.Length > 0 ? chain.ChainStatus[0].StatusInformation : ""));
            }
            // Stamped only after every check has passed.
            checkedCertsCache[cert.Thumbprint] = DateTime.Now;
            return true;
        }
        #endregion

        /// <summary>Запускает утилиту из настроек (Util Name=...); false, если ее нет</summary>
        public bool runUtil(string name, bool silent)
        {
            // Searches Util elements anywhere in the settings and runs the first one with a
            // matching Name; success means the runner returned a non-null result.
            foreach (XmlNode n in settings.GetElementsByTagName("Util"))
                if (XmlUtil.getAttrValue(n, "Name") == name)
                    return new UtilityRunner(n).runUtil(false) != null;
            // silent suppresses only the not-found warning.
            if (!silent) GenericArmGUI.getInstance()?.showWarningMessage("Не удалось найти утилиту " + name, null);
            return false;
        }

        /// <summary>Новая версия программы обновления (CourierUpdater.ex_), оставленная обновлением, заменяет прежнюю</summary>
        protected static void updateUpdaterFilesStatic()
        {
            string updater = Path.Combine(Application.StartupPath, "CourierUpdater");
            // Nothing happens unless a pending .ex_ file is present. Otherwise the old .exe is
            // deleted and the new file is renamed into its place.
            if (!File.Exists(updater + ".ex_")) return;
            if (File.Exists(updater + ".exe")) File.Delete(updater + ".exe");
            File.Move(updater + ".ex_", updater + ".exe");
        }

        protected virtual void updateUpdaterFiles() { updateUpdaterFilesStatic(); }
        public virtual void setRequiredAppVersion(string reqVersion) { }
        public virtual string getUserLogin() { return null; }
        public virtual string getUserSupportIdentifier() { return getUserLogin(); }
        public virtual bool sendLetterToSupport(string htmlErrorFile, string screenshotFileName) { return false; }
    }
}
