// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite):
// SqlCeDataReader (over SqliteDataReader, with SQL CE's value types) and SqlCeDataAdapter.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : DbDataReader
    {
        readonly SqliteCommand cmd;
        readonly SqliteDataReader r;
        readonly SqlCeConnection conn;
        readonly CommandBehavior behavior;

        internal SqlCeDataReader(SqliteCommand cmd, SqliteDataReader r, SqlCeConnection conn, CommandBehavior behavior)
        {
            this.cmd = cmd;
            this.r = r;
            this.conn = conn;
            this.behavior = behavior;
        }

        /// <summary>int и integer в SQL CE - 4 байта; COUNT, MAX(int) и @@IDENTITY без объявленного типа - тоже int</summary>
        static bool IsInt(string declared)
        {
            return declared == "" || declared.Equals("INTEGER", StringComparison.OrdinalIgnoreCase);
        }

        public override object GetValue(int ordinal)
        {
            object v = r.GetValue(ordinal);
            return v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue && IsInt(r.GetDataTypeName(ordinal)) ? (object)(int)(long)v : v;
        }

        public override Type GetFieldType(int ordinal)
        {
            return r.GetDataTypeName(ordinal).Equals("INTEGER", StringComparison.OrdinalIgnoreCase) ? typeof(int) : r.GetFieldType(ordinal);
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        /// <summary>даты хранятся как юлианский день (DateTimeFormat=JulianDay)</summary>
        public override DateTime GetDateTime(int ordinal)
        {
            object v = r.GetValue(ordinal);
            return v is double ? DateTime.FromOADate((double)v - 2415018.5) : Convert.ToDateTime(v);
        }

        public override void Close()
        {
            if (r.IsClosed)
                return;
            r.Close();
            cmd.Dispose();
            conn.Changed();
            if ((behavior & CommandBehavior.CloseConnection) != 0)
                conn.Close();
        }

        public override bool Read()
        {
            try
            {
                return r.Read();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e, conn.DataSource);
            }
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return r.FieldCount; } }
        public override bool HasRows { get { return r.HasRows; } }
        public override bool IsClosed { get { return r.IsClosed; } }
        public override int RecordsAffected { get { return r.RecordsAffected; } }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return r.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return r.GetDataTypeName(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return r.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetName(int ordinal) { return r.GetName(ordinal); }
        public override int GetOrdinal(string name) { return r.GetOrdinal(name); }
        public override string GetString(int ordinal) { return (string)GetValue(ordinal); }
        public override bool IsDBNull(int ordinal) { return r.IsDBNull(ordinal); }
        public override bool NextResult() { return r.NextResult(); }
        public override DataTable GetSchemaTable()
        {
            // SQLite reports the NOT NULL of a subquery's origin column; such a result column may still be null
            DataTable t = r.GetSchemaTable();
            // Every result column reports AllowDBNull as true here, whereas SQL Server Compact
            // reports each column's own nullability.
            foreach (DataRow row in t.Rows)
                row["AllowDBNull"] = true;
            return t;
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    }

    public class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter() { }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection) : this(new SqlCeCommand(selectCommandText, selectConnection)) { }

        public new SqlCeCommand SelectCommand
        {
            get { return (SqlCeCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
