/*
 * Handles moving abonents to accounts in a configurable mail domain: an account counts as new when
 * its email ends with the domain from setting GP3/DomainName, with a built-in default.
 * checkForGP3Account ties the other methods together in a fixed order. It skips accounts that are
 * already new, looks up an active account in the new domain with the same code and offers to
 * switch to it. Finally it triggers the CLONE_FOR_GP3 action when the settings say a new account
 * is needed and none was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;

namespace Courier.NET.Utils
{
    public static class GP3MigratorHelper
    {
        public const String GP3_DOMAIN_NAME = "gpk.nalog.ru";

        public static Boolean isNewGP3Account(CourierAbonent abn)
        {
            return abn.email.ToLower().EndsWith(CourierEngine.Instance.getSetting("GP3", "DomainName", GP3_DOMAIN_NAME).ToLower());
        }
        public static Boolean isNewGP3Account(String email)
        {
            return email.ToLower().EndsWith(CourierEngine.Instance.getSetting("GP3", "DomainName", GP3_DOMAIN_NAME).ToLower());
        }
        public static void suggestSwitchToGP3Account(int gp3Id)
        {
            // Declining the warning dialog returns without switching; the same happens while the
            // application is restarting for an update.
            if (!CourierGUI.Instance.showWarningDlg("Внимание!\r\nВы хотите перейти в архивную учетную запись.\r\nАрхивные учётные записи предназначены только для просмотра ранее отправленных документов, квитанций/протоколов, а также получения оставшихся квитанций/протоколов и Требований НО.\r\nВсё равно перейти в архивную учётную запись?")) return;
            if (CourierGUI.isRestartingForUpdateApp) return;
            String login = CourierEngine.Instance.User.login;
            CourierEngine.Instance.switchUserAccount(ref login, gp3Id);
        }
        public static void checkForGP3Account(CourierAbonent abn)
        {
            if (isNewGP3Account(abn)) return;
            int? newAcc = findGP3AccountForOldAbn(abn);
            // The switch is offered only to abonents of type "НП", even if an account was found
            // for another type.
            if (newAcc != null && abn.type=="НП")
            {
                //Попробуем переключить на новый аккаунт
                suggestSwitchToGP3Account(newAcc.Value);
            }
            //Нужно ли создать новый аккаунт для данного абонента?
            if (isGP3AccountNeeded(abn))
            {
                // This is reached after the switch suggestion returns, and cloning is requested
                // only when no account in the new domain exists yet.
                if (newAcc == null) CourierEngine.Instance.performAction("CLONE_FOR_GP3");
            }
        }

        public static bool isGP3AccountNeeded(CourierAbonent abn)
        {
            //ГП2-ГП3
            if (abn.type != "НП") return false;

            CourierEngine cfg = CourierEngine.Instance;
            // Prefixes are upper-cased and split on comma, semicolon or space, e.g. "ab1; cd2"
            // becomes {"AB1","CD2"}; the subject identifier is not upper-cased, so only its exact
            // first three characters can match.
            String[] excludedPrefixes = cfg.getSetting("GP3", "ExcludedPrefixes").ToUpper().Split(",; ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // Identifiers shorter than four characters never need a new account.
            if (abn.subjectIdentifier.Length < 4) return false;
            string subjectIde = abn.subjectIdentifier.Substring(0, 3);
            if (excludedPrefixes.Contains(subjectIde)) return false;

            String allowedTaxCodes = cfg.getSetting("GP3", "TaxCodes");


            // "*" accepts any code; otherwise the code must start with one of the listed tax
            // codes, e.g. TaxCodes "77,50" accepts code "7701", and an empty list accepts none.
            if (allowedTaxCodes == "*") return true;
            String[] taxCodes = allowedTaxCodes.Split(",; ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            bool taxCodeMatch = false;
            foreach (string tc in taxCodes)
            {
                if (abn.code.StartsWith(tc)) { taxCodeMatch = true; break; }
            }
            return taxCodeMatch;
        }

        public static int? findGP3AccountForOldAbn(CourierAbonent abn)
        {
            int? id = null;
            // Matches accounts with the same code whose address ends in "@" plus the domain and
            // that are neither deleted nor blocked, newest (highest ABN_ID) first.
            List<CourierAbonent> abns = AGenericDBRecord.getAll<CourierAbonent>("ABN_CODE=@param1 AND ABN_EMAIL LIKE @param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", "ABN_ID DESC", abn.code, "%@"+CourierEngine.Instance.getSetting("GP3","DomainName", GP3_DOMAIN_NAME));
            // Taking the first row returns the most recent matching account; null means none
            // exists.
            if (abns.Count > 0) id = abns[0].Id;
            return id;
        }
    }
}
