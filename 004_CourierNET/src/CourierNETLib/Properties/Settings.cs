/*
 * Typed per-user settings on ApplicationSettingsBase. Each property reads and writes the base
 * indexer under its own name, and its DefaultSettingValue string is converted to the property's
 * type while nothing is stored. One synchronized instance is shared through Default, so every
 * caller sees the same values. Changes stay in memory until Save is called on that instance, which
 * writes them to the user's config file.
 */
using System;
using System.Configuration;

namespace CourierNETLib.Properties
{
    /// <summary>Пользовательские настройки программы (user.config)</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so indexer reads and writes are locked across threads;
        /// the static readonly field is created once, before the first use of Default.
        /// </summary>
        static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());
        public static Settings Default { get { return defaultInstance; } }

        /// <summary>
        /// The indexer key must be spelled exactly like a declared setting, or the access throws
        /// SettingsPropertyNotFoundException at run time. String settings default to "", so readers
        /// get an empty string, not null, until a value is set.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string DBPWD { get { return (string)this["DBPWD"]; } set { this["DBPWD"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string Theme { get { return (string)this["Theme"]; } set { this["Theme"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string UserDBLogin { get { return (string)this["UserDBLogin"]; } set { this["UserDBLogin"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ListViewsState { get { return (string)this["ListViewsState"]; } set { this["ListViewsState"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string HttpProxyPwd { get { return (string)this["HttpProxyPwd"]; } set { this["HttpProxyPwd"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ExtraParams { get { return (string)this["ExtraParams"]; } set { this["ExtraParams"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string RecentSigner { get { return (string)this["RecentSigner"]; } set { this["RecentSigner"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string LastVersion { get { return (string)this["LastVersion"]; } set { this["LastVersion"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string UpdatesETag { get { return (string)this["UpdatesETag"]; } set { this["UpdatesETag"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string WebProxyLogin { get { return (string)this["WebProxyLogin"]; } set { this["WebProxyLogin"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string WebProxyPwd { get { return (string)this["WebProxyPwd"]; } set { this["WebProxyPwd"] = value; } }
        /// <summary>
        /// The ...State strings are stored as given; this class does not parse or check their
        /// contents.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string FormState { get { return (string)this["FormState"]; } set { this["FormState"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string HistoryListState { get { return (string)this["HistoryListState"]; } set { this["HistoryListState"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string RelatedDocListState { get { return (string)this["RelatedDocListState"]; } set { this["RelatedDocListState"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string SplitContainersState { get { return (string)this["SplitContainersState"]; } set { this["SplitContainersState"] = value; } }
        /// <summary>
        /// The unsuffixed setting and each suffixed variant are separate entries with their own
        /// stored values; changing one leaves the others as they were.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string ExtFileDialog_RecentFolders { get { return (string)this["ExtFileDialog_RecentFolders"]; } set { this["ExtFileDialog_RecentFolders"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ExtFileDialog_RecentFolders_PFR { get { return (string)this["ExtFileDialog_RecentFolders_PFR"]; } set { this["ExtFileDialog_RecentFolders_PFR"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ExtFileDialog_RecentFolders_FSS { get { return (string)this["ExtFileDialog_RecentFolders_FSS"]; } set { this["ExtFileDialog_RecentFolders_FSS"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ExtFileDialog_RecentFolders_RS { get { return (string)this["ExtFileDialog_RecentFolders_RS"]; } set { this["ExtFileDialog_RecentFolders_RS"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ExtFileDialog_RecentFolders_SF { get { return (string)this["ExtFileDialog_RecentFolders_SF"]; } set { this["ExtFileDialog_RecentFolders_SF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string ExtFileDialog_RecentFolders_SVERKA { get { return (string)this["ExtFileDialog_RecentFolders_SVERKA"]; } set { this["ExtFileDialog_RecentFolders_SVERKA"] = value; } }
        /// <summary>
        /// The default "0" is converted to int; the getter's cast unboxes, so only an int may be
        /// stored under this name.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int lastAbnId { get { return (int)this["lastAbnId"]; } set { this["lastAbnId"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_sortColumn { get { return (int)this["ExtFileDialog_sortColumn"]; } set { this["ExtFileDialog_sortColumn"] = value; } }
        /// <summary>
        /// This family mirrors the RecentFolders one: one independent index per suffix, all
        /// starting at 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_filterByDate_SelectedIndex { get { return (int)this["ExtFileDialog_filterByDate_SelectedIndex"]; } set { this["ExtFileDialog_filterByDate_SelectedIndex"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_filterByDate_SelectedIndex_PFR { get { return (int)this["ExtFileDialog_filterByDate_SelectedIndex_PFR"]; } set { this["ExtFileDialog_filterByDate_SelectedIndex_PFR"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_filterByDate_SelectedIndex_FSS { get { return (int)this["ExtFileDialog_filterByDate_SelectedIndex_FSS"]; } set { this["ExtFileDialog_filterByDate_SelectedIndex_FSS"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_filterByDate_SelectedIndex_RS { get { return (int)this["ExtFileDialog_filterByDate_SelectedIndex_RS"]; } set { this["ExtFileDialog_filterByDate_SelectedIndex_RS"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_filterByDate_SelectedIndex_SF { get { return (int)this["ExtFileDialog_filterByDate_SelectedIndex_SF"]; } set { this["ExtFileDialog_filterByDate_SelectedIndex_SF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int ExtFileDialog_filterByDate_SelectedIndex_SVERKA { get { return (int)this["ExtFileDialog_filterByDate_SelectedIndex_SVERKA"]; } set { this["ExtFileDialog_filterByDate_SelectedIndex_SVERKA"] = value; } }
        /// <summary>
        /// Bool defaults are parsed from "True"/"False"; most start false, but MultiUserGUIUpdate,
        /// ButtonsText and ExtFileDialog_sortAsc start true.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")] public bool RememberPassword { get { return (bool)this["RememberPassword"]; } set { this["RememberPassword"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool SimpleMode { get { return (bool)this["SimpleMode"]; } set { this["SimpleMode"] = value; } }
        [UserScopedSetting, DefaultSettingValue("True")] public bool MultiUserGUIUpdate { get { return (bool)this["MultiUserGUIUpdate"]; } set { this["MultiUserGUIUpdate"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool DisableOneWindowMode { get { return (bool)this["DisableOneWindowMode"]; } set { this["DisableOneWindowMode"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool SmallIcons { get { return (bool)this["SmallIcons"]; } set { this["SmallIcons"] = value; } }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ButtonsText { get { return (bool)this["ButtonsText"]; } set { this["ButtonsText"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool LastNewsViewed { get { return (bool)this["LastNewsViewed"]; } set { this["LastNewsViewed"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool HideInactiveButtons { get { return (bool)this["HideInactiveButtons"]; } set { this["HideInactiveButtons"] = value; } }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ExtFileDialog_sortAsc { get { return (bool)this["ExtFileDialog_sortAsc"]; } set { this["ExtFileDialog_sortAsc"] = value; } }
        /// <summary>
        /// The default string is converted to a DateTime, so the getter never returns an unset
        /// value even before the first write.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2000-01-01")] public DateTime LastDBBackupDate { get { return (DateTime)this["LastDBBackupDate"]; } set { this["LastDBBackupDate"] = value; } }
    }
}
