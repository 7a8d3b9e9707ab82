/*
 * Maps an ABN_BLOCKINGS row (abonent id, user id, time, operation) to properties and back, on top
 * of ACourierDBRecord. The column constants feed the generated INSERT and UPDATE lists, read and
 * fillInsertParameters alike, so renaming one changes all of them. read also fetches the
 * CourierUser for userId to fill userLogin and userName, and neither of those is written back.
 */
using System;
using System.Collections.Generic;
using Courier.NET.DB;
using System.Data.Common;
using MelveLin.util;


namespace CourierNETLib.DB
{
    public class CourierAbnScopeBlocking : ACourierDBRecord
    {
        public const String TABLE_NAME = "ABN_BLOCKINGS";
        public const String PK = "ABLK_ID";
        public const String ABLK_ABN_ID = "ABLK_ABN_ID";
        public const String ABLK_USER_ID = "ABLK_USER_ID";
        public const String ABLK_TIME = "ABLK_TIME";
        public const String ABLK_OPERATION = "ABLK_OPERATION";

        protected static String insertQuery;
        protected static String updateQuery;

        /// <summary>
        /// Hides the base Id with an accessor over the same id field, so callers can set the key
        /// directly.
        /// </summary>
        public new int Id { get { return id; } set { id = value; } }
        public CourierAbnScopeBlocking(DbConnection connection) : base(connection) { }
        public CourierAbnScopeBlocking() : base() { }
        public  int abnId { get; set; }
        public  int userId { get; set; }
        public String userLogin { get; set; }
        public String userName { get; set; }
        public  DateTime time { get; set; }
        public  String operation { get; set; }

        public override String getTableName()
        {
            return TABLE_NAME;
        }

        public override String getPKName()
        {
            return PK;
        }

        public override String getInsertQuery()
        {

            // While the static insertQuery is null, the statement is generated from this list on
            // every call; ABLK_ID is not part of it.
            return insertQuery != null ? insertQuery : generateInsertStatement(ABLK_ABN_ID + "," + ABLK_USER_ID + "," + ABLK_TIME + "," + ABLK_OPERATION);
        }

        public override String getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement(ABLK_ABN_ID + "," + ABLK_USER_ID + "," + ABLK_TIME + "," + ABLK_OPERATION);
        }

        public override void read(DbDataReader reader)
        {
            Dictionary<String, object> fields = new Dictionary<String, object>();
            dbFields = fields;
            // dbFields is pointed at the dictionary first, so once the dictionary is filled it
            // holds this row's column values.
            recordToHashMap(reader, fields);
            
            id = (int)reader[PK];
            // The direct casts need these columns to be non-NULL and of the matching type.
            abnId = (int)fields[ABLK_ABN_ID];
            userId = (int)fields[ABLK_USER_ID];
            time = (DateTime)fields[ABLK_TIME];
            operation = (string)fields[ABLK_OPERATION];

            
            // Each read also loads the user row whose USER_ID equals userId, with userId bound to
            // @param1, to copy its login and name.
            CourierUser user = AGenericDBRecord.get<CourierUser>("USER_ID=@param1", userId);
            userLogin = user.login;
            userName = user.name;
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, ABLK_ABN_ID, abnId);
            DBHelper.addWithValue(cmd, ABLK_USER_ID, userId);
            DBHelper.addWithValue(cmd, ABLK_TIME, time);
            DBHelper.addWithValue(cmd, ABLK_OPERATION, operation);
        }
    }
}
