/*
 * Wraps a ПФР/СФР policyholder account. Its contragents are the УДЦ records plus any record whose
 * code equals the account's КодУчасткаПФР, and its mail server is the УДЦ selected through
 * PFRParams/UDCCode. When the account is switched to, ПФР-type contragents are refreshed from the
 * HTTP portal, each code once per shared up-to-date set. The user is then warned about a missing
 * КПП or a missing EDPFR registration flag. Portal URL, password, bot name and the license rule
 * come from PFRParams settings and extended properties.
 */
using System.Collections.Generic;
using MelveLin.GUI;
using MelveLin.network;
using Courier.NET.GUI;
using MelveLin.util;
using System;
using Courier.NET.DB;
using Courier.NET.engine;
using System.Data.Common;
using Courier.NET.updates;

namespace Courier.NET.DB
{
    /// <summary>
    /// Класс-обертка для работы с контрагентами - страхователями ПФР.
    /// </summary>
    public class CourierAbonentStrahovatel: CourierAbonent
    {
        /// <summary>
        /// Name of the extended property whose value "true", in any letter case, marks the account
        /// as registered. onSwitchAbonent keeps warning until it is set.
        /// </summary>
        public const string EXT_SETTING_IS_REGISTRERED_ON_EDPFR = "IsRegisteredOnEDPFR"; //зарегистрирован в центре юс. обмена ЭДПФР

        public CourierAbonentStrahovatel(DbConnection connection): base (connection) {
        }

        /// <summary>
        /// Формирует список доступных контрагентов для страхователя ПФР.
        /// </summary>
        /// <returns></returns>
        public override List<CourierAbonent> getAvailableContragents()
        {
            string pfrCode = getExtProperty("КодУчасткаПФР");
            // The value is cut to its first 20 characters before it becomes the query parameter.
            // For example, a 25-character value keeps only its first 20.
            if (pfrCode.Length > 20) pfrCode = pfrCode.Substring(0, 20);
            return getAll<CourierAbonent>("(ABN_TYPE='УДЦ' OR ABN_CODE=@param1) AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE, pfrCode);
        }


        public override string getWebPortalUrl()
        {
            string portalUrl = "";
            bool httpPortal = CourierEngine.Instance.getBoolSetting("PFRParams", "HttpPortal", false);
            if (httpPortal)
            {
                portalUrl = CourierEngine.Instance.getSetting("PFRParams", "SOEDHTTPPortalURL").Trim();
            }
            return portalUrl;
        }

        public override CourierAbonent getMailServer()
        {
            string udcCode = CourierEngine.Instance.getSetting("PFRParams", "UDCCode", "UDC");
            // When the HTTP portal is off and the account code starts with "041", the configured
            // code is replaced by "UDC", which is also the setting's default.
            if (!CourierEngine.Instance.getBoolSetting("PFRParams", "HttpPortal", false) && code.StartsWith("041")) udcCode="UDC";
            CourierAbonent ca = get<CourierAbonent>("ABN_TYPE='УДЦ' AND ABN_CODE=@param1 AND ABN_DELETED=0 AND ABN_BLOCKED=0 ", udcCode);
            if (ca == null)
            {
                // The error names the УДЦ code that was looked up, whether configured or forced.
                throw new Exception("В БД отсутствует УДЦ ПФР с кодом "+udcCode);
            }
            return ca;
        }


        public override CourierAbonent updateContragentInfo(SOEDHttpPortalClient client, CourierAbonent ca)
        {
            if (CourierEngine.Instance.getBoolSetting("PFRParams", "UpdateRegInfo", false) && !CourierAbonent.UpToDateRegInfoContragents.Contains("ПФР_" + ca.code))
            {
                RennefenLogger.info("Обновляем информацию по контрагенту " + ca.type+" "+ca.code + "...");
                // ПФР records are requested as ПФР and others as СОС. On success, "ПФР_"+code goes
                // into the shared set, so later switches skip that record.
                CourierAbonent ca1 = CourierAbonent.addOrUpdateAbonent(client, ca.code, ca.type == ABN_TYPE_PFR ? ABN_TYPE_PFR : "СОС", ca.type);
                if (ca1 != null)
                {
                    ca = ca1;
                    CourierAbonent.UpToDateRegInfoContragents.Add("ПФР_" + ca.code);
                    RennefenLogger.infoDevMode(ca.Id.ToString() + " " + ca.code + " " + ca.Name + " " + ca.type);
                }
            }
            return ca;
        }

        public override void onSwitchAbonent()
        {
            base.onSwitchAbonent();
            //попытаемся загрузить ФИО-шники руководителей и почтовые адреса УДЦ из HTTP-портала
            try
            {
                // Unlike the other kinds, no HttpPortal flag is checked here. Any non-empty
                // PFRParams/SOEDHTTPPortalURL starts the refresh.
                var contragents = getAvailableContragents();
                var client = new SOEDHttpPortalClient();
                client.Url = CourierEngine.Instance.getSetting("PFRParams", "SOEDHTTPPortalURL").Trim();
                if (!string.IsNullOrEmpty(client.Url))
                {
                    UpdatesLoader.setProxySettings();
                    foreach (CourierAbonent ca in contragents)
                    {
                        if (ca.code == "" || ca.type != ABN_TYPE_PFR) //не УДЦ, значит СОС
                            continue;

                        //Получаем информацию об УДЦ
                        updateContragentInfo(client, ca);
                    }
                }

                // The КПП warning appears only for a ten-character card id whose КПП property is
                // not nine characters long, for example when it is empty.
                if (CardId.Length == 10 && !(getExtProperty("КПП").Length == 9))
                {
                    CourierGUI.Instance.showWarningMessage("Пожалуйста, введите КПП в настройках Страхователя - это требование нового документооборота через ЦОД ЭДПФР!", null);
                }

                // This warning is shown on every switch until the registration property equals
                // "true". An exception from any step above is only logged.
                if (!getExtProperty(EXT_SETTING_IS_REGISTRERED_ON_EDPFR).Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    CourierGUI.Instance.showWarningMessage("Перед отправкой сведений в СФР Вы должны отправить Заявление на подключение Страхователя к ЭДО.\r\nЕсли Вы уже отправили заявление, дождитесь положительного Уведомления о результате рассмотрения. В случае получения отрицательного Уведомления о результате рассмотрения отправьте заявление ещё раз.", null);
                }
            }
            catch (Exception x) { RennefenLogger.warn("Не удалось обновить данные о контрагентах: " + x.Message); }


        }

        public override string getPassword()
        {
            // The password is kept in the ПарольCSCP extended property.
            return getExtProperty("ПарольCSCP");
        }

        public override string getTelegramBot()
        {
            return CourierEngine.Instance.getSetting("PFRParams", "TelegramBot", "RennefenKOPFRbot");
        }

        public override bool isLicenseCheckNeeded()
        {
            // No check is needed without both a subject identifier and a code. Otherwise the
            // result follows CourierEngine.CorporateMode.
            if (string.IsNullOrEmpty(subjectIdentifier) || string.IsNullOrEmpty(code))
                return false;
            else
                return CourierEngine.CorporateMode; //в версии для субъекта РФ не проверяется (используется служебный ИА с другим прономером ЦСК), в корп.версии - нужно.
        }

    }
}
