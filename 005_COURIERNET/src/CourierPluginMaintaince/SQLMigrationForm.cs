/*
 * Copies the program's database to MS SQL Server. buildStatements reads the source's table and
 * column lists from INFORMATION_SCHEMA. It emits one CREATE TABLE per table and one INSERT per
 * row, with values rendered by literal. migrate then runs the whole list on the target connection
 * in one transaction. Only column names and types are carried over.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using Courier.NET.engine;

namespace CourierPluginMaintaince
{
    /// <summary>
    /// Перенос таблиц базы программы (SQL CE) на MS SQL Server: по схеме источника строятся CREATE TABLE и INSERT,
    /// которые выполняются на сервере по указанной строке подключения
    /// </summary>
    public class SQLMigrationForm : Form
    {
        private readonly TextBox connBox = new TextBox { Dock = DockStyle.Top, Text = "Data Source=127.0.0.1;Initial Catalog=courier;Integrated Security=True" };
        private readonly TextBox logBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public SQLMigrationForm()
        {
            Text = "Миграция БД на MS SQL Server";
            Width = 700; Height = 500;
            var go = new Button { Text = "Перенести", Dock = DockStyle.Top };
            go.Click += (s, e) => migrate();
            // The fill-docked log is added first and the top-docked controls after it. As a
            // result, the connection box sits at the very top, the button sits under it, and the
            // log takes the rest.
            Controls.Add(logBox);
            Controls.Add(go);
            Controls.Add(connBox);
        }

        /// <summary>Операторы переноса всех пользовательских таблиц источника</summary>
        public static List<string> buildStatements(DbConnection src)
        {
            var res = new List<string>();
            var tables = new List<string>();
            using (DbCommand cmd = src.CreateCommand())
            {
                // All table names are read before any per-table command runs on the same
                // connection.
                cmd.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'TABLE'";
                using (DbDataReader r = cmd.ExecuteReader())
                    while (r.Read()) tables.Add(r.GetString(0));
            }
            foreach (string t in tables)
            {
                var cols = new List<string>();
                using (DbCommand cmd = src.CreateCommand())
                {
                    cmd.CommandText = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + t + "' ORDER BY ORDINAL_POSITION";
                    using (DbDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            string type = r.GetString(1);
                            // Only char-type columns that have a length get one. Lengths above
                            // 4000 become max, so nvarchar 100 gives nvarchar(100) and 8000 gives
                            // nvarchar(max).
                            if (!r.IsDBNull(2) && type.EndsWith("char")) type += "(" + (Convert.ToInt32(r.GetValue(2)) > 4000 ? "max" : r.GetValue(2).ToString()) + ")";
                            cols.Add("[" + r.GetString(0) + "] " + type);
                        }
                }
                res.Add("CREATE TABLE [" + t + "] (" + string.Join(", ", cols) + ")");
                using (DbCommand cmd = src.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM [" + t + "]";
                    using (DbDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            var vals = new string[r.FieldCount];
                            for (int i = 0; i < r.FieldCount; i++) vals[i] = literal(r.GetValue(i));
                            // No column list is given, so the values depend on SELECT * returning
                            // columns in the same ORDINAL_POSITION order used for CREATE TABLE.
                            res.Add("INSERT INTO [" + t + "] VALUES (" + string.Join(", ", vals) + ")");
                        }
                }
            }
            return res;
        }

        /// <summary>
        /// Renders one value as an SQL literal. null becomes NULL, bool becomes 1 or 0, and bytes
        /// become hex such as 0x0AFF. Numbers use the invariant culture, so one and a half prints
        /// as 1.5. Everything else, Guid included, is quoted as N'...' with its quotes doubled, so
        /// it's becomes N'it''s'.
        /// </summary>
        static string literal(object v)
        {
            if (v == null || v is DBNull) return "NULL";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return "'" + ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss.fff") + "'";
            if (v is byte[]) { var sb = new StringBuilder("0x"); foreach (byte b in (byte[])v) sb.Append(b.ToString("X2")); return sb.ToString(); }
            if (v is IFormattable && !(v is string) && !(v is Guid)) return ((IFormattable)v).ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            return "N'" + v.ToString().Replace("'", "''") + "'";
        }

        private void migrate()
        {
            try
            {
                // All statements are built before the target is opened, so a failure while reading
                // the source leaves the server untouched.
                List<string> stmts = buildStatements(CourierEngine.Instance.getDBConnection());
                logBox.AppendText("Подготовлено операторов: " + stmts.Count + "\r\n");
                using (var dst = new SqlConnection(connBox.Text))
                {
                    dst.Open();
                    using (SqlTransaction tr = dst.BeginTransaction())
                    {
                        foreach (string s in stmts)
                            using (var cmd = new SqlCommand(s, dst, tr)) cmd.ExecuteNonQuery();
                        // Commit runs only after every statement has succeeded. If any statement
                        // throws, the transaction is disposed without a commit, so the created
                        // tables and rows are rolled back and the error goes to the log.
                        tr.Commit();
                    }
                }
                logBox.AppendText("Перенос завершен. Укажите новую строку подключения в настройках программы.\r\n");
            }
            catch (Exception ex)
            {
                logBox.AppendText("Ошибка: " + ex.Message + "\r\n");
            }
        }
    }
}
