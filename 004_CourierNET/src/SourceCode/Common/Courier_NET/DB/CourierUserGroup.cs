/*
 * Maps rows of the GROUPS table, each holding a name, an organization type and a list of allowed
 * document types. Membership is stored in USERS_GROUPS and managed through getUsers,
 * addUserToGroup and removeUserFromGroup. isDocAllowedInGroup scores how closely a document
 * matches the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.engine;
using System.Data.Common;
using MelveLin.util;
using MelveLin.engine;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace Courier.NET.DB
{
     public class CourierUserGroup : ACourierDBRecord
    {
         public const string TABLE_NAME = "GROUPS";
         public const string PK = "GRP_ID";
         public const string NAME = "GRP_NAME";
         public const string ABN_TYPE = "GRP_ABN_TYPE";
         public const string ALLOWED_DOCTYPES = "GRP_ALLOWED_DOCTYPES";

         public const int COMMON_ACCESS_GROUP_ID = 1;

         public string Name;
         public string AbnType;
         /// <summary>
         /// Loaded from a text column split on commas, semicolons and line breaks, and saved back
         /// joined with commas.
         /// </summary>
         public List<String> AllowedGroupDocTypes;


        public CourierUserGroup()
        {
        }

        public CourierUserGroup(DbConnection connection):base(connection)
        {
        }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        public override string getInsertQuery()
        {
            return generateInsertStatement(NAME+", "+ABN_TYPE+", "+ALLOWED_DOCTYPES);
        }

        public override string getUpdateQuery()
        {
            return generateUpdateStatement(NAME + ", " + ABN_TYPE + ", " + ALLOWED_DOCTYPES);
        }

        public override void read(DbDataReader reader)
        {
            id = (int)reader[PK];
            Name = getNullableStrValue(reader,NAME);
            AbnType = getNullableStrValue(reader, ABN_TYPE);
            // Empty pieces are dropped, so "A,,B\r\n" gives two entries.
            AllowedGroupDocTypes = getNullableStrValue(reader,ALLOWED_DOCTYPES).Split(",;\r\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, NAME, Name);
            DBHelper.addWithValue(cmd, ABN_TYPE, AbnType);
            String docTypes = TextUtils.getCommaSeparatedList(AllowedGroupDocTypes, false, ",");
            DBHelper.addWithValue(cmd, ALLOWED_DOCTYPES, docTypes);

        }


         
        /**
         * Возвращает список пользователей в данной группе
         * @return
         */
        public List<CourierUser> getUsers(bool withInactive = false)
        {
            String q = withInactive ? "" : " AND USER_DELETED=0";
            return getAll<CourierUser>("USER_ID IN (SELECT UG_USER_ID FROM USERS_GROUPS WHERE UG_GROUP_ID=@param1)" + q, "USER_LOGIN",Id);
        }

        /**
         * Добавляет пользователя в данную группу
         * @param user
         * @return
         */
        public bool addUserToGroup(CourierUser user)
        {
            // isUserInGroup reports true for users not restricted by groups, so for them no row is
            // inserted and false is returned.
            if (user.isUserInGroup(this))
                return false;
            DBHelper.execute("INSERT INTO USERS_GROUPS (UG_USER_ID, UG_GROUP_ID) VALUES (@param1, @param2)", user.Id,Id);
            return true;
        }

        /**
         * УДаляет пользователя в данной группе
         * @param user
         * @return
         */
        public bool removeUserFromGroup(CourierUser user)
        {
            // Returns whether DBHelper.execute reported a count above zero for the delete.
            return DBHelper.execute("DELETE FROM USERS_GROUPS WHERE UG_USER_ID=@param1 AND UG_GROUP_ID=@param2", user.Id, Id) > 0;
        }


        /**
         * Проверка, доступен ли документ в данной группе
         * @param docType
         * @param code
         * @param version
         * @param score уровень доступа. 3 - полное совпадение версии; 2 - полное совпадение кода; 1 - совпадение только через тип; 0 - запрещено
         * @return true, если документ разрешен
         */
        public bool isDocAllowedInGroup(String docType, String code, String version, out int score)
        {
            // Entries are compared exactly and case-sensitively, and the best score over all
            // entries wins. For docType "D", code "C1" and version "2": the entry "D C1 2" scores
            // 3, "D C1" scores 2 and "D" scores 1. An entry "D C1 3" scores nothing.
            int bestScore = 0;
            String dtCode = docType + " " + code;
            String dtCodeVer = dtCode + " " + version;

            foreach (String s in this.AllowedGroupDocTypes)
            {
                if (dtCodeVer == s)
                {
                    bestScore = Math.Max(bestScore, 3);
                }
                else if (dtCode == s)
                {
                    bestScore = Math.Max(bestScore, 2);
                }
                else if (docType == s)
                {
                    bestScore = Math.Max(bestScore, 1);
                }
            }
            score = bestScore;
            return score > 0;
        }
    }
 
}
