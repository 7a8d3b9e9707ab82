/*
 * Wraps a Rosstat respondent account and builds its routing. Its own ТОГС comes from
 * РосстатКодОГС, extra ТОГС codes come from the first column of the МаршрутыПредставления table in
 * the extended XML, and the CSCP transport server is named by the part of the subject identifier
 * before the first dot. A five-character code whose start matches a configured CEMP prefix is
 * collapsed to its first two characters. isCEMPMode decides this for fixCEMPContragent,
 * fixTOGSCodeIfCEMP, the CEMP-aware contragent list and updateContragentInfo. When the account is
 * switched to and the portal is enabled, Rosstat contragents are refreshed over HTTP, and
 * refreshed codes are remembered in a shared set so they are not fetched again.
 */
using System.Collections.Generic;
using MelveLin.GUI;
using MelveLin.network;
using Courier.NET.GUI;
using Courier.NET.updates;
using MelveLin.util;
using System;
using System.Xml;
using System.Data.Common;
using Courier.NET.DB;
using Courier.NET.engine;

namespace Courier.NET.DB
{
    /// <summary>
    /// Класс-обертка для работы с контрагентами по Росстату.
    /// </summary>
    public class CourierAbonentRespondent : CourierAbonent
    {
        public CourierAbonentRespondent(DbConnection connection): base (connection) {
        }

        public static bool isCEMPMode(string togsCode)
        {

            // Prefixes come from RSParams/CEMPCodes, split on comma, semicolon or space with empty
            // parts dropped. The built-in default applies when the setting is absent.
            string[] cempCodes = CourierEngine.Instance.getSetting("RSParams", "CEMPCodes", "52").Split(",; ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // A setting consisting of a lone "*" switches CEMP mode on for every code.
            if (cempCodes.Length == 1 && cempCodes[0] == "*")
                return true;
            else
            {
                // Matching is by prefix. With the setting "12;34", code "12001" is in CEMP mode
                // and "56001" is not.
                foreach (string cempPos in cempCodes)
                {
                    if (togsCode.StartsWith(cempPos))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Респондент - представитель Упр. Пр.?
        /// </summary>
        /// <param name="abn"></param>
        /// <returns></returns>
        public static bool isAccRepresantative(CourierAbonent abn)
        {
            return abn.getExtProperty("РежимУП").Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public override List<CourierAbonent> getAvailableContragents()
        {
            return getAvailableContragents(true);
        }

        public static CourierAbonent fixCEMPContragent(CourierAbonent togs, out bool isChangedToCEMP)
        {
            isChangedToCEMP = false;
            // A two-character code is already the collapsed form, so it is returned unchanged with
            // the flag false.
            if (togs.code.Length == 2)
                return togs;
            else if (togs.code.Length == 5 && !isCEMPMode(togs.code)) return togs;
            else
            {
                // Codes of any other length, and five-character codes in CEMP mode, are replaced
                // by the Rosstat record whose code is their first two characters. The flag is set
                // even when that lookup finds nothing and returns null.
                isChangedToCEMP = true;
                return get<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", togs.code.Substring(0, 2), ABN_TYPE_ROSSTAT);
            }
        }

        public static string fixTOGSCodeIfCEMP(string togsCode)
        {
            // Only five-character codes in CEMP mode are shortened. For example, "12345" becomes
            // "12" when "12" is a CEMP prefix, and every other code passes through unchanged.
            if (togsCode.Length == 5 && isCEMPMode(togsCode))
                return togsCode.Substring(0, 2);
            else
                return togsCode;
        }

        public override string getWebPortalUrl()
        {
            string portalUrl = "";
            // Returns an empty string unless RSParams/HttpPortal is true. When it is true, the
            // trimmed RSParams/SOEDHTTPPortalURL is returned.
            bool httpPortal = CourierEngine.Instance.getBoolSetting("RSParams", "HttpPortal", false);
            if (httpPortal)
            {
                portalUrl = CourierEngine.Instance.getSetting("RSParams", "SOEDHTTPPortalURL").Trim();
            }
            return portalUrl;
        }

        public List<CourierAbonent> getAvailableContragents(bool includeCSCP)
        {
            string togsCode = GetTOGSCode();
            // With includeCSCP true, the filter becomes "(ABN_TYPE = 'Сервер CSCP' OR
            // ABN_CODE=@param1) AND …", so every CSCP server joins the respondent's own ТОГС. With
            // false, only records whose code equals the ТОГС are returned, whatever their type.
            string query = (includeCSCP ? "ABN_TYPE = 'Сервер CSCP' OR " : "") + "ABN_CODE=@param1";
            var contragents = getAll<CourierAbonent>("(" + query + ") AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE, togsCode);
            try
            {
                // Any exception while resolving extra routes, such as malformed extended XML, is
                // swallowed. The list then keeps the records added up to that point.
                var extraRoutes = getExtraRoutes();
                var okoguCodes = new HashSet<string>();
                foreach (var extraRoute in extraRoutes)
                {
                    
                    // A CEMP-mode route is looked up by its two-character prefix, and the HashSet
                    // adds each prefix only once. For example, routes 12001 and 12002 both resolve
                    // to the single ТОГС 12.
                    if (extraRoute.Length == 5 && isCEMPMode(extraRoute))
                    {
                        string okoguShortCode = extraRoute.Substring(0, 2);
                        if (okoguCodes.Contains(okoguShortCode))
                            continue;
                        else okoguCodes.Add(okoguShortCode);
                        CourierAbonent extraTogs = get<CourierAbonent>("ABN_TYPE=@param1 AND ABN_CODE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_TYPE_ROSSTAT, okoguShortCode);
                        if (extraTogs != null)
                            contragents.Add(extraTogs);
                    }
                        
                    else
                    {
                        // Other routes are looked up by their full code with the Rosstat type, and
                        // routes missing from the database are skipped.
                        CourierAbonent extraTogs = get<CourierAbonent>("ABN_TYPE=@param1 AND ABN_CODE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_TYPE_ROSSTAT, extraRoute);
                        if (extraTogs != null)
                            contragents.Add(extraTogs);
                    }
                }
            }
            catch (Exception) { }
            return contragents;
        }


        public List<CourierAbonent> getAvailableContragentsNoCEMP()
        {
            // Unlike getAvailableContragents, this list has no CSCP servers and does no CEMP
            // shortening. It also requires the own record to have the Rosstat type.
            var contragents = getAll<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE, GetTOGSCode(), ABN_TYPE_ROSSTAT);
            
            HashSet<string> addedTogs = new HashSet<string>();
            try
            {
                var extraRoutes = getExtraRoutes();
                foreach (var extraRoute in extraRoutes)
                {
                    // addedTogs records only routes that were actually found, so repeating a found
                    // route does not add it a second time.
                    if (addedTogs.Contains(extraRoute))
                        continue;
                    CourierAbonent extraTogs = get<CourierAbonent>("ABN_TYPE=@param1 AND ABN_CODE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_TYPE_ROSSTAT, extraRoute);
                    if (extraTogs != null)
                    {
                        contragents.Add(extraTogs);
                        addedTogs.Add(extraRoute);
                    }
                }
            }
            catch (Exception) { }
            return contragents;
        }


        public List<string> getExtraRoutes()
        {
            // Returns an empty list when the extended info is empty or lacks a
            // МаршрутыПредставления element. Only the first such element is read, and an exception
            // from LoadXml reaches the caller.
            string extInfo = this.extendedInfo;
            if (!string.IsNullOrEmpty(extInfo))
            {
                XmlDocument dom = new XmlDocument();
                dom.LoadXml(extInfo);
                XmlNodeList list = dom.GetElementsByTagName("МаршрутыПредставления");
                if (list.Count == 0) return new List<string>(); //таблица не задана
                XmlNode tblList = list[0];
                return readTOGSCodes(tblList);
            }
            else return new List<string>();
        }

        /// <summary>
        /// прочитать таблицу со списком кодов ТОГС
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected List<string> readTOGSCodes(XmlNode node)
        {
            List<string> ret = new List<string>();

            // Every Row must contain at least one Cell, because the first Cell is taken as the
            // ТОГС code.
            XmlNodeList rows = node.SelectNodes("Row");
            foreach (XmlNode k in rows)
            {
                ret.Add(k.SelectNodes("Cell")[0].InnerText);
            }
            return ret;
        }

        /// <summary>
        /// ТОГС абонента
        /// </summary>
        /// <returns></returns>
        public string GetTOGSCode() {
            return getExtProperty("РосстатКодОГС");
        }

        public string GetTOGSCodeByOKPO(string okpo)
        {
            // The respondent's own code maps straight to its ТОГС property without reading the
            // table.
            if (okpo == this.code) return this.GetTOGSCode();
            else
            {
                string extInfo = this.extendedInfo;
                if (!string.IsNullOrEmpty(extInfo))
                {
                    XmlDocument dom = new XmlDocument();
                    dom.LoadXml(extInfo);
                    XmlNodeList list = dom.GetElementsByTagName("МаршрутыПредставления");
                    if (list.Count == 0) return ""; //таблица не задана
                    XmlNode tblList = list[0];
                    foreach (XmlNode row in tblList.SelectNodes("Row"))
                    {
                        // The second Cell of each row is compared with the ОКПО, and the first
                        // Cell of the matching row is returned. The result is "" when no row
                        // matches, the table is absent or the extended info is empty.
                        if (row.SelectNodes("Cell")[1].InnerText == okpo)
                            return row.SelectNodes("Cell")[0].InnerText;
                    }
                }
                return "";
            }
        }

        public override CourierAbonent getMailServer()
        {
            // The CSCP server code is the text before the first dot, so "123.4567" looks up server
            // "123". The identifier must contain a dot.
            int y = subjectIdentifier.IndexOf(".");
            string cscpCode = subjectIdentifier.Substring(0, y);
            CourierAbonent ca = get<CourierAbonent>("ABN_CODE=@param1 and ABN_TYPE='Сервер CSCP' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ", cscpCode);
            if (ca == null)
            {
                throw new Exception("Для абонента \"" + subjectIdentifier + "\" отсутствует транспортный сервер Росстат.");
            }
            return ca;
        }



        public override void onSwitchAbonent()
        {
            base.onSwitchAbonent();

            //попытаемся загрузить ФИО-шники руководителей и почтовые адреса контрагентов из HTTP-портала
            try
            {                
                // Nothing happens unless RSParams/HttpPortal is on, and an empty portal URL ends
                // the method before any network work.
                bool httpPortal = CourierEngine.Instance.getBoolSetting("RSParams", "HttpPortal", false);
                if (httpPortal)
                {
                    // The default list includes CSCP servers, but the loop below keeps only
                    // Rosstat-type records that have a code.
                    var contragents = getAvailableContragents();
                    var client = new SOEDHttpPortalClient();
                    client.Url = CourierEngine.Instance.getSetting("RSParams", "SOEDHTTPPortalURL").Trim();
                    if (string.IsNullOrEmpty(client.Url)) return;
                    UpdatesLoader.setProxySettings();
                    foreach (CourierAbonent ca in contragents)
                    {
                        if (ca.code == "" || ca.type != ABN_TYPE_ROSSTAT) //не ТОГС, значит СОС
                            continue;

                        //Получаем информацию о контрагенте
                        updateContragentInfo(client, ca);
                    }
                }
            }
            catch (Exception x) { RennefenLogger.warn("Не удалось обновить данные о контрагентах: " + x.Message); }
        }

        public override CourierAbonent updateContragentInfo(SOEDHttpPortalClient client, CourierAbonent ca)
        {
            string code = ca.code;
            //если у нас была ЦЭМП структура, то нужно запросить информацию по ОКПО ЦЭМП
            if (string.Equals(ca.type, ABN_TYPE_ROSSTAT) && code.Length == 5 && isCEMPMode(code))
            {
                // For a five-character CEMP-mode Rosstat code, the portal is asked about its
                // prefix, but only when the respondent's own ТОГС starts with that prefix. For
                // example, own ТОГС 12000 with contragent 12345 queries 12, while own ТОГС 34000
                // keeps 12345.
                string subCode = code.Substring(0, 2); //это ОКПО ЦЭМП
                if (this.GetTOGSCode().StartsWith(subCode)) //и если субаккаунт добавлен в том ТОГСе, где это ЦЭМП используется
                {
                    code = subCode;
                }
            }
            // Runs only when RSParams/UpdateRegInfo is on and "Росстат_"+code is not yet in the
            // shared set. The prefix keeps these keys apart from the ones other abonent kinds
            // store in the same set.
            if (CourierEngine.Instance.getBoolSetting("RSParams", "UpdateRegInfo", false) && !CourierAbonent.UpToDateRegInfoContragents.Contains("Росстат_" + code))
            {
                RennefenLogger.info("Обновляем информацию по контрагенту " + code + "...");
                // Rosstat records are requested as ТОГС and anything else as СОС, and the record's
                // own type is passed as well.
                CourierAbonent ca1 = CourierAbonent.addOrUpdateAbonent(client, code, ca.type==ABN_TYPE_ROSSTAT ?"ТОГС":"СОС", ca.type);
                // Only a non-null result replaces ca and marks the code as done, so an update that
                // returns null is attempted again on the next call.
                if (ca1 != null)
                {
                    ca = ca1;
                    CourierAbonent.UpToDateRegInfoContragents.Add("Росстат_" + code);
                }
            }                        
            return ca;
        }

        public override string getPassword()
        {
            // The password is kept in the ПарольРосстат extended property.
            return getExtProperty("ПарольРосстат");
        }

        public override string getTelegramBot()
        {
            // The bot name comes from RSParams/TelegramBot, with a built-in default.
            return CourierEngine.Instance.getSetting("RSParams", "TelegramBot", "RennefenKORSbot");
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
