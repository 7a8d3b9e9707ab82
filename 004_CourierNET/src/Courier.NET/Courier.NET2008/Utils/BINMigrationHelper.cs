/*
 * Decides whether an account is an old or a new BIN account by upper-cased prefixes of its subject
 * identifier, read once from settings, and maps an old account to its new counterpart. BIN mode is
 * on only when the old prefix setting is non-empty; otherwise every old/new test returns false.
 * checkForBINAccount applies the prefix tests, looks up the new account in the database, and
 * either offers a switch or triggers the CLONE_FOR_BIN action.
 */
using System;
using System.Collections.Generic;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.Utils;

namespace CourierNETLib.Utils
{
    public static class BINMigrationHelper
    {
        public static readonly String OldPrefix;
        public static readonly String NewPrefix;

        /// <summary>
        /// Runs on first use of the class, so CourierEngine.Instance must already serve settings by
        /// then. Both prefixes are upper-cased to match the upper-cased identifiers in the tests.
        /// </summary>
        static BINMigrationHelper()
        {
            OldPrefix = CourierEngine.Instance.getSetting("BIN", "OldPrefix").ToUpper();
            NewPrefix = CourierEngine.Instance.getSetting("BIN", "NewPrefix").ToUpper();
        }

        public static bool isBINMode()
        {
            return !String.IsNullOrEmpty(OldPrefix);
        }

        public static bool isNewBINAccount(CourierAbonent abn)
        {
            return isBINMode() && abn.subjectIdentifier.ToUpper().StartsWith(NewPrefix);
        }

        public static bool isNewBINAccount(String subjectIdentifier)
        {
            return isBINMode() && subjectIdentifier.ToUpper().StartsWith(NewPrefix);
        }

        public static bool isOldBINAccount(CourierAbonent abn)
        {
            return isBINMode() && abn.subjectIdentifier.ToUpper().StartsWith(OldPrefix);
        }
        public static bool isOldBINAccount(String subjectIdentifier)
        {
            return isBINMode() && subjectIdentifier.ToUpper().StartsWith(OldPrefix);
        }

        /// <summary>
        /// Returns the account's own Id when it is not an old BIN account, so a null result can
        /// only come from the database lookup.
        /// </summary>
        public static int? findNewBINAccountForOldAbn(CourierAbonent abn) //если не является
        {
            if (!isOldBINAccount(abn)) return abn.Id;
            return findNewBINAccountForOldAbn(abn.subjectIdentifier, abn.code);
        }

        /// <summary>
        /// Swaps the old prefix for the new one by length and keeps the rest as written: with
        /// prefixes OLD and NEW, "old123" becomes "NEW123". Among accounts with the same code and
        /// identifier that are neither deleted nor blocked, the highest ABN_ID wins; no match gives
        /// null.
        /// </summary>
        public static int? findNewBINAccountForOldAbn(String subjectIdentifier, String code)
        {
            String newSubj = NewPrefix + subjectIdentifier.Substring(OldPrefix.Length);
            List<CourierAbonent> abns = AGenericDBRecord.getAll<CourierAbonent>("ABN_CODE=@param1 AND ABN_IDENTIFIER=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", "ABN_ID DESC", new object[] { code, newSubj });
            if (abns.Count > 0) return abns[0].Id;
            return null;
        }

        /// <summary>
        /// Assumes the identifier starts with the old prefix; the first OldPrefix.Length characters
        /// are dropped without a check.
        /// </summary>
        public static string getNewBINSubjIdentifier(CourierAbonent abn)
        {
            return NewPrefix + abn.subjectIdentifier.Substring(OldPrefix.Length);
        }

        public static string getNewBINSubjIdentifier(string subj)
        {
            return NewPrefix + subj.Substring(OldPrefix.Length);
        }

        public static string getNewBINEmail(CourierAbonent abn)
        {
            string newSubjId = getNewBINSubjIdentifier(abn);
            String abnDomain = "@gpk.nalog.ru";
            // An email with no '@' makes IndexOf return -1 and Substring throw, and a null email
            // throws as well; in both cases the default domain is kept.
            try { abnDomain = abn.email.Substring(abn.email.IndexOf('@')); }
            catch { }
            return newSubjId + abnDomain;
        }

        /// <summary>
        /// Switches only when showWarningDlg returns false, and not while the application is
        /// restarting for an update. The login is passed by reference to switchUserAccount.
        /// </summary>
        public static void suggestSwitchToBINAccount(int id)
        {
            if (!CourierGUI.Instance.showWarningDlg("Внимание!\r\nВы хотите перейти в архивную учетную запись.\r\nАрхивные учётные записи предназначены только для просмотра ранее отправленных документов, квитанций/протоколов, а также получения оставшихся квитанций/протоколов и Требований НО.\r\nВсё равно перейти в архивную учётную запись?", null))
            {
                if (CourierGUI.isRestartingForUpdateApp) return;
                string login = CourierEngine.Instance.User.login;
                CourierEngine.Instance.switchUserAccount(ref login, id);
            }
        }

        /// <summary>
        /// Continues only for an account that GP3MigratorHelper reports as a new GP3 account and
        /// whose identifier has the old prefix but not the new one.
        /// </summary>
        public static void checkForBINAccount(CourierAbonent abn)
        {
            if (!GP3MigratorHelper.isNewGP3Account(abn)) return;
            if (isNewBINAccount(abn)) return;
            if (!isOldBINAccount(abn)) return;
            int? newBinAcc = findNewBINAccountForOldAbn(abn);
            // A found new account leads to a switch offer only for type "НП"; other types with a
            // new account get nothing. Having no new account triggers the clone action.
            if (newBinAcc != null && abn.type == "НП")
            {
                suggestSwitchToBINAccount(newBinAcc.Value);
            }
            if (newBinAcc == null) CourierEngine.Instance.performAction("CLONE_FOR_BIN");
        }
    }
}
