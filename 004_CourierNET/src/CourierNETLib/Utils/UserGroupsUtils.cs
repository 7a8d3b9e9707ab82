using System;
using System.Collections.Generic;
using MelveLin.util;

namespace CourierNETLib.Utils
{
    /// <summary>
    /// Группы доступа к документам (таблица GROUPS): названия для столбца группы и списков.
    /// </summary>
    public static class UserGroupsUtils
    {
        private static Dictionary<int, string> groups = new Dictionary<int, string>();

        /// <summary>Перечитывает группы из БД (при запуске и смене организации).</summary>
        public static void loadGroups()
        {
            Dictionary<int, string> res = new Dictionary<int, string>();
            foreach (Dictionary<string, object> row in DBHelper.executeQuery("SELECT GRP_ID, GRP_NAME FROM GROUPS"))
                res[Convert.ToInt32(row["GRP_ID"])] = row["GRP_NAME"] as string ?? "";
            groups = res;
        }

        /// <summary>Название группы; для неизвестной группы - ее номер.</summary>
        public static string getGroupName(int groupId)
        {
            string name;
            return groups.TryGetValue(groupId, out name) ? name : groupId == 0 ? "" : groupId.ToString();
        }
    }
}
