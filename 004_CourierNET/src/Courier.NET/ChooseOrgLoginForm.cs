using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;

namespace Courier.NET
{
    /// <summary>
    /// Выбор пользователя и организации для входа: список пар "логин - организация" локальных организаций БД.
    /// </summary>
    public class ChooseOrgLoginForm : SelectListItemForm
    {
        /// <summary>Организация, выбранная вместе с логином.</summary>
        public int choosenAbnId;

        public ChooseOrgLoginForm()
        {
            Text = "Выбор пользователя и организации";
            fillColumns("Логин", "Тип", "Код", "Организация");
        }

        /// <summary>Активные локальные организации, в которых есть пользователь login (null - любой пользователь),
        /// только типа abnType (null - всех типов). Поля ABONENTS и USER_LOGIN.</summary>
        public static List<Dictionary<string, object>> getLocalOrganizationsList(string login, string abnType)
        {
            string sql = "SELECT A.ABN_ID, A.ABN_NAME, A.ABN_CODE, A.ABN_TYPE, A.ABN_EMAIL, A.ABN_CARD_ID, A.ABN_IDENTIFIER, A.ABN_EXT_INFO, U.USER_LOGIN " +
                "FROM ABONENTS A JOIN USERS U ON U.USER_ABN_ID=A.ABN_ID WHERE A.ABN_DELETED=0 AND A.ABN_BLOCKED=0 AND U.USER_DELETED=0 " +
                "AND A.ABN_TYPE IN (" + CourierAbonent.getLocalTypes() + ")";
            List<object> prms = new List<object>();
            if (login != null) { prms.Add(login); sql += " AND U.USER_LOGIN=@param" + prms.Count; }
            if (abnType != null) { prms.Add(abnType); sql += " AND A.ABN_TYPE=@param" + prms.Count; }
            return DBHelper.executeQuery(sql + " ORDER BY A.ABN_TYPE, A.ABN_NAME", prms.ToArray());
        }

        /// <summary>Показывает список; возвращает выбранный логин (организация - в choosenAbnId) или null при отказе.</summary>
        public string chooseLogin()
        {
            list.Items.Clear();
            foreach (Dictionary<string, object> row in getLocalOrganizationsList(null, null))
            {
                ListViewItem item = new ListViewItem(new[] { row["USER_LOGIN"] as string, row["ABN_TYPE"] as string, row["ABN_CODE"] as string, row["ABN_NAME"] as string });
                item.Tag = row;
                list.Items.Add(item);
            }
            Dictionary<string, object> chosen = selectItem() as Dictionary<string, object>;
            if (chosen == null) return null;
            choosenAbnId = Convert.ToInt32(chosen["ABN_ID"]);
            return chosen["USER_LOGIN"] as string;
        }
    }
}
