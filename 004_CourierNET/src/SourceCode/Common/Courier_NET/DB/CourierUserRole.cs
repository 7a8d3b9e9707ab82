/*
 * Maps rows of USER_ROLES: a name, a description and a comma-separated list of granted actions.
 * read splits the list into upper-cased entries, kept both in order (grantedActions) and in a
 * dictionary (grantedActionsMap) for lookups. fillInsertParameters joins the list back into one
 * string. isActionAllowed and CourierUser.isAdmin query the dictionary.
 */
using System;
using System.Collections.Generic;
using Courier.NET.engine;
using System.Data.Common;
using MelveLin.util;
using MelveLin.engine;
using MelveLin.GUI;

namespace Courier.NET.DB
{
    public class CourierUserRole:ACourierDBRecord
    {
        public const string TABLE_NAME = "USER_ROLES";
        public const string PK="ROLE_ID";
        public const string ROLE_NAME="ROLE_NAME";
        public const string ROLE_DESCRIPTION="ROLE_DESCRIPTION";
        public const string ROLE_ACTIONS="ROLE_ACTIONS";

        public string description;

        public List<String> grantedActions = new List<string>();
        public Dictionary<String,String> grantedActionsMap=new Dictionary<string,string>();

        public List<String> availableDocTypes=new List<String>();

        protected static string insertQuery;
        protected static string updateQuery;

        public CourierUserRole(DbConnection connection):base(connection)
        {
        }

        public CourierUserRole()
        {
            connection = CourierEngine.Instance.getDBConnection();
        }

        public String Name
        {
            get;
            set;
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
            return insertQuery != null ? insertQuery : generateInsertStatement(ROLE_NAME + "," + ROLE_DESCRIPTION + "," + ROLE_ACTIONS);
        }

        public override string getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement(ROLE_NAME + "," + ROLE_DESCRIPTION + "," + ROLE_ACTIONS);
        }

        /// <summary>
        /// The name and description casts require non-null columns; a NULL action column leaves
        /// both collections empty. Pieces are trimmed and upper-cased, so " view , Admin" gives
        /// VIEW and ADMIN. Duplicates stay in the list but are stored once in the map. Empty pieces
        /// are kept as empty strings.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            id = (int)reader[PK];
            Name = (String)reader[ROLE_NAME];
            description = (String)reader[ROLE_DESCRIPTION];

            grantedActionsMap.Clear();
            grantedActions.Clear();
            char[] priemn = { ',' };
            if (reader[ROLE_ACTIONS] != DBNull.Value)
            {
                String[] gA = ( (String)reader[ROLE_ACTIONS]).Split(priemn);
                foreach (String s in gA)
                {
                    String a=s.Trim().ToUpper();
                    grantedActions.Add(a);
                    if (!grantedActionsMap.ContainsKey(a))
                        grantedActionsMap.Add(a,a);
                }
            }
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, ROLE_NAME, Name);
            DBHelper.addWithValue(cmd, ROLE_DESCRIPTION, description);

            // Joins with commas and removes the trailing one; an empty list is stored as "".
            String ga = "";
            foreach (String s in grantedActions)
            {
                ga = ga + s + ",";
            }
            if (ga.Length > 0)
                ga = ga.Substring(0, ga.Length - 1);

            DBHelper.addWithValue(cmd, ROLE_ACTIONS, ga.ToUpper());

        }

        /// <summary>
        /// Upper-casing the argument makes the check case-insensitive against the upper-cased
        /// stored actions.
        /// </summary>
        public Boolean isActionAllowed(String action)
        {
            return grantedActionsMap.ContainsKey(action.ToUpper());
        }
    }
}
