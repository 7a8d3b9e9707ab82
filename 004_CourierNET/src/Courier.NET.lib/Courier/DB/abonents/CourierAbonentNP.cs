using System.Collections.Generic;
using MelveLin.GUI;
using MelveLin.network;
using Courier.NET.GUI;
using Courier.NET.updates;
using MelveLin.util;
using System;
using System.Data.Common;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.db;
using CourierNETLib.Utils;

namespace Courier.NET.DB
{
    /// <summary>
    /// Класс-обертка для работы с контрагентами по НП.
    /// </summary>
    public class CourierAbonentNP: CourierAbonent
    {
        public CourierAbonentNP() { }
        public CourierAbonentNP(DbConnection connection): base (connection) {
        }

        public override List<CourierAbonent> getAvailableContragents()
        {
            return getAvailableContragents(true);
        }

        /// <summary>
        /// Формирует список доступных контрагентов для страхователя по НП.
        /// </summary>
        /// <param name="withMailServer">добавлять в список почтового сервера?</param>
        /// <returns></returns>
        public List<CourierAbonent> getAvailableContragents(bool withMailServer)
        {
            List<CourierAbonent> availableContragents = new List<CourierAbonent>();

            // The mail server, the main НО and the route table all come from the local
            // organization, not from this abonent. The domain filter below uses this abonent's
            // email.
            CourierAbonent localOrg = CourierEngine.Instance.LocalOrganization; //собственая-то организация есть всегда
            if (withMailServer)
            {
                CourierAbonent ma = null; // с сервера не заберем, т.к. для eWorld их несколько  
                // A failed lookup is only logged, so the НО part of the list is still built.
                try
                {
                    // если Email эксплуатанта у нас есть, то адрес его почтового сервера можем определить, иначе такого сервера в списке не будет
                    if (!string.IsNullOrEmpty(localOrg.email))
                        ma = localOrg.getMailServer();
                }
                catch (Exception z) 
                { 
                    RennefenLogger.warn("Не удалось обнаружить почтовый сервер для абонента по Email <"+localOrg.email+">: " + z.Message); 
                }
                if (ma != null) availableContragents.Add(ma);
            }

            //в ложном случае - впринципе и почтового сервера-то нет, т.к. он и определяется на основе Email эксплуатанта

            //Получаем НО эксплуатанта
            string tnoCode = localOrg.getExtProperty("КодНО");
            // The main НО is the one whose code equals the local organization's КодНО. If none
            // exists, only the route НО below can be added.
            CourierAbonent tno = get<CourierAbonent>("ABN_TYPE='НО' AND ABN_CODE=@param1 AND ABN_DELETED=0 AND ABN_BLOCKED=0", tnoCode);
            if (tno != null) availableContragents.Add(tno);

            // Any exception in this block is swallowed. Whatever was added before it is still
            // returned.
            try
            {
                //Альтернативные НО из extInfo абонента-эксплуатанта
                string extInfo = localOrg.extendedInfo;
                if (!string.IsNullOrEmpty(extInfo))
                {
                    XmlDocument dom = new XmlDocument();
                    dom.LoadXml(extInfo);
                    // A missing МаршрутыПредставления element gives null here. The exception that
                    // follows is caught below, and no route НО are added.
                    XmlNode tblList = dom.GetElementsByTagName("МаршрутыПредставления")[0];
                    List<string> noCodes = readTaxCodes(tblList);
                    // All active НО are loaded, then matched against the route codes in memory.
                    var tnos = getAll<CourierAbonent>("ABN_TYPE='НО' AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE);

                    foreach (CourierAbonent ca in tnos)
                    {
                        if (!TextUtils.isEmailDomainMatches(email, ca.email)) continue; //абоненты АРМ не должны попадать

                        // A route code equal to КодНО adds that НО to the list a second time.
                        if (noCodes.Contains(ca.code))
                            availableContragents.Add(ca);
                    }
                }
            }
            catch (Exception) { }

            return availableContragents;
        }

        /// <summary>
        /// Страхователь - представитель Упр. Пр.?
        /// </summary>
        /// <param name="abn"></param>
        /// <returns></returns>
        public static bool isAccRepresantative(CourierAbonent abn)
        {
            return abn.getExtProperty("РежимУП").Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool isAddOwnWarrantNeeded(CourierAbonent abn, CourierRefEntry signerRefEntry) 
        {
            string signerFIO = "";
            if (signerRefEntry != null)
            {
                // Joins last, first and middle names with spaces. The outer Trim removes the
                // spaces left by empty parts.
                signerFIO = (signerRefEntry.Value.Trim() + " " + signerRefEntry.Val2.Trim() + " " + signerRefEntry.Val3.Trim()).Trim();
            }
            return isAddOwnWarrantNeeded(abn, signerFIO);
        }

        public static bool isAddOwnWarrantNeeded(CourierAbonent abn, string signerFIO = "", string signerType = "1") //по умолчанию считается, что Заявитель является Страхователем
        {
            // The value is lower-cased, so "TRUE" and "False" are honoured. An empty value means
            // auto.
            string prop = abn.getExtProperty("ДоверНаСвоюНБО").ToLower();
            if (prop == "") prop = "auto";
            bool needIt = false;
            // Hyphens become spaces on both sides of the comparison, so a hyphenated name matches
            // its spaced form.
            signerFIO = signerFIO.Replace("-", " ").Trim();
            // A value other than true, false or auto matches no case and yields false.
            switch (prop)
            {
                case "true":
                    {
                        needIt = true;
                        break;
                    }
                case "false":
                    {
                        needIt = false;
                        break;
                    }
                case "auto":
                    {
                        // In auto mode, any signer type other than empty, 1 or 3 always needs a
                        // warrant. For those three types the decision rests on the name, and an
                        // empty signer name gives false.
                        if (signerType != "" && signerType != "1" && signerType != "3")
                        {
                            needIt = true;
                        }
                        else if (!string.IsNullOrEmpty(signerFIO))
                        {
                            // The comparison ignores case. A different director name means the
                            // document is filed under a warrant.
                            string fioDefinedInExtInfo = getDirectorFIO(abn).Replace("-", " ").Trim();
                            needIt = !fioDefinedInExtInfo.Equals(signerFIO, StringComparison.InvariantCultureIgnoreCase);
                            //если ФИО не совпадают - нужно сдавать по доверке, иначе - сами сдаем
                        }
                        break;
                    }
            }

            return needIt;
        }

        /// <summary>
        /// ФИО руководителя эксплуатанта из ведомственной инф.
        /// </summary>
        /// <param name="abn"></param>
        /// <returns></returns>
        public static string getDirectorFIO(CourierAbonent abn)
        {
            // Only the first and middle names are trimmed individually. The last name relies on
            // the outer Trim.
            return (abn.getExtProperty("ExtInfo/LastName1") + " " + abn.getExtProperty("ExtInfo/FirstName1").Trim() + " " + abn.getExtProperty("ExtInfo/MiddleName1").Trim()).Trim();
        }

        /// <summary>
        /// ФИО руководителя эксплуатанта из ведомственной инф. с пробелами между ФИО, замененных на _ (для ту-р-стен-гр).
        /// </summary>
        /// <param name="abn"></param>
        /// <returns></returns>
        public static string getDirectorFIOWithUnderscores(CourierAbonent abn)
        {
            // Example: first name "A B" becomes "A_B", so each of the three parts stays a single
            // space-separated token.
            return (abn.getExtProperty("ExtInfo/LastName1") + " " + abn.getExtProperty("ExtInfo/FirstName1").Trim().Replace(" ", "_") + " " + abn.getExtProperty("ExtInfo/MiddleName1").Trim().Replace(" ", "_")).Trim();
        }


        /// <summary>
        /// прочитать таблицу со списком кодов НО
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<string> readTaxCodes(XmlNode node)
        {
            // Each Row contributes the text of its first Cell. A Row without a Cell throws.
            List<string> ret = new List<string>();
            XmlNodeList rows = node.SelectNodes("Row");
            foreach (XmlNode k in rows)
            {
                ret.Add(k.SelectNodes("Cell")[0].InnerText);
            }
            return ret;
        }

        public static List<Tuple<string, string>> readTaxCodesAndKPP(XmlNode node)
        {
            List<Tuple<string, string>> ret = new List<Tuple<string, string>>();
            XmlNodeList rows = node.SelectNodes("Row");
            foreach (XmlNode k in rows)
            {
                // Cell 0 is the first value and Cell 1 the second, so every Row needs at least two
                // Cell elements.
                ret.Add(Tuple.Create<string, string>(k.SelectNodes("Cell")[0].InnerText, k.SelectNodes("Cell")[1].InnerText));
            }
            return ret;
        }

        public override bool isLicenseCheckNeeded()
        {
            // Both subjectIdentifier and code must be non-empty, otherwise no check is made.
            if (string.IsNullOrEmpty(subjectIdentifier) || string.IsNullOrEmpty(code))
                return false;
            else
                return true; //должен быть реквизит - он не так прост и у страховых компаний есть свои 4-значные выплатные НО
        }


        /// <summary>
        /// обновить в локальной БД информацию по НО и др.получателям по последним данным из технич.поддержки
        /// </summary>
        public override CourierAbonent updateContragentInfo(SOEDHttpPortalClient client, CourierAbonent ca)
        {
            
            // Refreshed codes are recorded in the shared UpToDateRegInfoContragents under the НО_
            // prefix, so later calls skip them. The prefix keeps them apart from the Росстат_ and
            // ПФР_ keys.
            if (CourierEngine.Instance.getBoolSetting("MailServer", "UpdateTNORegInfo", false) && !CourierAbonent.UpToDateRegInfoContragents.Contains("НО_" + ca.code))
            {
                RennefenLogger.info("Обновляем информацию по контрагенту " + ca.code + "...");
                // Anything that is not an НО is requested as СОС.
                CourierAbonent ca1 = CourierAbonent.addOrUpdateAbonent(client, ca.code, ca.type == ABN_TYPE_NO ? ABN_TYPE_NO : "СОС", ca.type);
                // A null result returns the original abonent and records nothing, so a later call
                // tries again.
                if (ca1 != null)
                {
                    ca = ca1;
                    CourierAbonent.UpToDateRegInfoContragents.Add("НО_" + ca.code);
                }
            }

            return ca;
        }

        public static string getPortalUrl(CourierAbonent abn)
        {
            string url = CourierEngine.Instance.getSetting("MailServer", "SOEDHTTPPortalURL").Trim();

            // Only in BIN mode can an old BIN account switch to the separate old portal URL.
            if (BINMigrationHelper.isBINMode())
            {
                if (BINMigrationHelper.isOldBINAccount(abn))
                {
                    url = CourierEngine.Instance.getSetting("BIN", "OldSOEDHTTPPortalURL").Trim();
                }
            }
            return url;
        }

        public override string getWebPortalUrl() {
            string portalUrl = "";
            bool httpPortal = CourierEngine.Instance.getBoolSetting("MailServer", "HttpPortal", false);
            if (httpPortal)
            {
                // The URL is derived from the local organization, not from this abonent.
                portalUrl = getPortalUrl(CourierEngine.Instance.LocalOrganization);
            }
            return portalUrl;
        }

        public override void onSwitchAbonent()
        {
            base.onSwitchAbonent();
            // The list is built even when HttpPortal is off, so the mail server lookup and its
            // warning still happen.
            var contragents = getAvailableContragents();
            //попытаемся загрузить ФИО-шники руководителей и почтовые адреса ТНО из HTTP-портала
            try
            {
                bool httpPortal = CourierEngine.Instance.getBoolSetting("MailServer", "HttpPortal", false);
                if (httpPortal)
                {
                    var client = new SOEDHttpPortalClient();
                    client.Url = getPortalUrl(CourierEngine.Instance.LocalOrganization); //на это этапе вызова, приложение может еще даже не инициализировано, поэтому используем getSetting()
                    // An empty URL skips both the proxy setup and all updates.
                    if (string.IsNullOrEmpty(client.Url)) return; // не TNO
                    UpdatesLoader.setProxySettings();
                    foreach (CourierAbonent ca in contragents)
                    {
                        // Only НО with a non-empty code are refreshed.
                        if (ca.code == "" || ca.type != ABN_TYPE_NO) //не ТНО, значит СОС
                            continue;
                        // The returned abonent is not used here.
                        updateContragentInfo(client, ca);                        
                    }
                }
            }
            catch (Exception x) { RennefenLogger.warn("Не удалось обновить данные о контрагентах: " + x.Message); }
        }

        public override string getPassword()
        {
            return getExtProperty("ПарольСОЭД");
        }
    }
}
