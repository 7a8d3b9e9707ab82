/*
 * Wraps an abonent that exchanges documents with the social insurance fund (ФСС/СФР). Both its
 * contragent list and its mail server come from ФСС records that are neither deleted nor blocked.
 * Static helpers read the representative flag and the registration number from extended
 * properties. When the account is switched to and has no signing certificates but does have a card
 * id, the user is offered a copy of the certificate list from another account with the same card
 * id.
 */
using System.Collections.Generic;
using MelveLin.GUI;
using MelveLin.network;
using Courier.NET.GUI;
using MelveLin.util;
using System;
using Courier.NET.engine;
using System.Data.Common;
using Courier.NET.updates;

namespace Courier.NET.DB
{
    /// <summary>
    /// Класс-обертка для работы с контрагентами по ФСС.
    /// </summary>
    public class CourierAbonentFSSClient: CourierAbonent
    {

        public CourierAbonentFSSClient(DbConnection connection): base (connection) {
        }

        /// <summary>
        /// Формирует список доступных контрагентов для страхователя по ФСС.
        /// </summary>
        /// <returns></returns>
        public override List<CourierAbonent> getAvailableContragents()
        {
            // Every live ФСС record is a possible recipient, so blocking a fund record removes it
            // from this list.
            return getAll<CourierAbonent>("ABN_TYPE='ФСС' AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE);
        }

        /// <summary>
        /// Страхователь - представитель Упр. Пр.?
        /// </summary>
        /// <param name="abn"></param>
        /// <returns></returns>
        public static bool isAccRepresantative(CourierAbonent abn)
        {
            // Only the text "true", in any letter case, counts as representative mode. Any other
            // value gives false.
            return abn.getExtProperty("РежимУП").Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// задает уникальный субъектный идентификатор для отправки на клиенте.
        /// </summary>
        /// <returns></returns>
        public string generateSubjectIdentifier()
        {
            string code = this.code;

            string subCode = getExtProperty("КодПодч");
            // A non-empty КодПодч is appended after a dot. For example, code 1234 with sub-code 1
            // gives "1234.1", and an empty sub-code leaves the code as is.
            if (!string.IsNullOrEmpty(subCode))
            {
                code = code + "." + subCode;
            }

            return code;
        }


        public override CourierAbonent getMailServer()
        {
            // The ФСС record returned by the single-row lookup serves as the mail server. When
            // there is none, an exception is thrown, so callers must expect it.
            CourierAbonent ca = get<CourierAbonent>("ABN_TYPE='ФСС' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ");
            if (ca == null)
            {
                throw new Exception("В БД отсутствует СФР (ранее ФСС)!");
            }
            return ca;
        }


        public override void onSwitchAbonent()
        {
            base.onSwitchAbonent();
            // Если в текущей учетке нет сертификатов подписи, но есть номер карты, можно предложить скопировать список сертификатов подписи и права из имеющихся учетных записей данной организации (по другим ДО).
            if (getCertificatesForSigning().Count == 0 && !string.IsNullOrEmpty(CardId)) 
            {
                // Accounts of the same organisation are matched by equal ABN_CARD_ID. This account
                // can match too, but it has no signing certificates, so the filter below drops it.
                var abonents = getAll<CourierAbonent>("ABN_CARD_ID=@param1 AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_NAME, CardId);
                var abnWithCerts = new List<CourierAbonent>();
                foreach (CourierAbonent ab in abonents) //там тоже могут даже не быть нужных
                {
                    if (ab.getCertificatesForSigning().Count > 0)
                        abnWithCerts.Add(ab);
                }

                // The question is asked only when at least one candidate has certificates, so the
                // user is never shown an empty choice.
                if (abnWithCerts.Count > 0)
                {
                    if (CourierGUI.Instance.showWarningDlgYesNo("В этой учетной записи нет активных сертификатов подписи.\r\nСкопировать список сертификатов и права из имеющихся учетных записей данной организации (по другим ДО)?"))
                    {
                        var slf = new SelectListItemForm { Text = "Выбор учетной записи" };
                        // slf and slf1 refer to the same form, and the using block disposes it
                        // once the choice is made.
                        using (var slf1 = slf)
                        {
                            slf1.fillColumns("Код", "Тип", "Наименование");
                            foreach (var ab in abnWithCerts)
                            {
                                var item1 = new System.Windows.Forms.ListViewItem(ab.code);
                                item1.SubItems.Add(ab.type);
                                item1.SubItems.Add(ab.Name);
                                // Tag carries the abonent object, so the row picked in selectItem
                                // can be matched back to its account.
                                item1.Tag = ab;
                                slf1.list.Items.Add(item1);
                            }

                            // A selection that is not an abonent, such as a cancelled dialog,
                            // fails the pattern match and nothing is copied.
                            if (slf1.selectItem() is CourierAbonent selAb)
                            {
                                var certsForSigning = selAb.getCertificatesForSigning();
                                // The chosen account's signing certificates are set on this
                                // account's default user.
                                getDefaultUser().setUserCerts(certsForSigning);
                                CourierGUI.Instance.showMessage("Сертификаты скопированы. Желательно убедиться в корректности установок, открыв настройки текущей учетной записи.");
                            }
                        }
                    }
                }
            }
        }

        public static string getRegNumSFR(CourierAbonent abn)
        {
            return abn.getExtProperty("РегНомерСФР");
        }
        public static string getRegNumSFRorOldRegNumFSS(CourierAbonent abn)
        {
            string regNumSFR = abn.getExtProperty("РегНомерСФР");
            // Falls back to the abonent code when РегНомерСФР is empty. For example, code 1234
            // with no stored number returns "1234".
            if (string.IsNullOrEmpty(regNumSFR)) regNumSFR = abn.code;
            return regNumSFR;
        }
        public static void setRegNumSFR(CourierAbonent abn, string regNumSFR)
        {
            // Written into the extended property that both getters above read.
            abn.setExtInfoProperty("РегНомерСФР", regNumSFR);
        }

    }
}
