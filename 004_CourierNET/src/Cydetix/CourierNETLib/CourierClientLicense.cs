/*
 * Maps a CLIENT_LICENSES row that holds a validity period, a file name and the raw license file
 * bytes. read pulls the columns straight from the reader. The INSERT and UPDATE statements are
 * generated from the same four-column list that fillInsertParameters binds by name.
 */
using System;
using System.Data.Common;
using MelveLin.util;
using Courier.NET.DB;

namespace CourierNETLib.DB
{
    public class CourierClientLicense : ACourierDBRecord
    {
#region FIELD NAMES ON THE DATABASE
        public const String TABLE_NAME = "CLIENT_LICENSES";

        public const String PK = "CL_ID";
        protected static String insertQuery;
        protected static String updateQuery;

#endregion
#region PROPERTIES

        public DateTime RegStart { get; set; }
        public DateTime RegEnd { get; set; }
        public String FileName { get; set; }
        public byte[] LicenseFile { get; set; }

#endregion

#region CONSTRUCTORS
        public CourierClientLicense() { }

        /// <summary>
        /// Sets the inherited connection field directly instead of passing it to a base
        /// constructor.
        /// </summary>
        public CourierClientLicense(DbConnection conn)
        {
            connection = conn;
        }
#endregion
#region PUBLIC METHODS

        public override String getTableName() { return TABLE_NAME; }

        public override String getPKName() { return PK; }

        public override String getInsertQuery()
        {
            // While insertQuery is null, the statement is rebuilt from this list on each call;
            // CL_ID is not in it.
            return insertQuery != null ? insertQuery : generateInsertStatement("CL_START,CL_END,CL_FILENAME,CL_FILE");
        }

        public override String getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement("CL_START,CL_END,CL_FILENAME,CL_FILE");
        }

        public override void read(DbDataReader reader)
        {
            id = (int)reader[PK];
            RegStart = (DateTime)reader["CL_START"];
            RegEnd = (DateTime)reader["CL_END"];
            // ToString turns a database NULL (DBNull) into an empty string, while the other
            // columns here are cast and must be non-NULL.
            FileName = reader["CL_FILENAME"].ToString();
            LicenseFile = (byte[])reader["CL_FILE"];
        }
#endregion
#region OTHER
        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, "CL_START", RegStart);
            DBHelper.addWithValue(cmd, "CL_END", RegEnd);
            DBHelper.addWithValue(cmd, "CL_FILENAME", FileName);
            DBHelper.addWithValue(cmd, "CL_FILE", LicenseFile);
        }
#endregion
    }
}
