/*
 * Loads the rows of a document list from the database and adds diagnostics for slow queries.
 * getDocuments runs the list query under a lock on the engine instance and turns each record into
 * a CourierDocument and a CourierListRow. It times the whole read. In dev mode, a read slower than
 * the configured limit logs the query and its parameters. For SQL Server connections with the
 * debug option on, it also re-runs the command to save execution statistics and the plan as XML
 * files in the log directory. Errors are shown to the user and logged, not rethrown.
 */
namespace Courier.NET.engine
{
	using System;
	using System.Collections.Generic;
    using MelveLin.engine;
    using MelveLin.GUI;
    using MelveLin.util;
    using System.Windows.Forms;
    using Courier.NET.DB;
    using Courier.NET.GUI;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.IO;

    /// <summary>
    /// Marked serializable so views can pass through the BinaryFormatter round trip in
    /// CourierDocListViews.saveState and loadState.
    /// </summary>
    [Serializable]
	public class CourierDocListView : GenericArmDocListView
	{
        public CourierDocListView(GenericArmDocListViews listViews)
		{
            this.listViews = listViews;
		}

        public override IColumnPlugin getColumnFormatterPlugin(string plugin)
        {
            // Resolves column formatting by plugin name through the engine's plugins manager.
            return CourierEngine.Instance.PluginsManager.getColumnFormatterPlugin(plugin);
        }

        public CourierDocument getDocument(DbConnection conn, DbDataReader reader, string[] columnNames)
        {
            // Each document gets the open connection and the engine instance. It then fills itself
            // from the reader's current row using column names already read.
            CourierDocument doc = new CourierDocument(conn, CourierEngine.Instance);
            doc.read(reader, columnNames);
            return doc;
        }

        public override List<CourierListRow> getDocuments(DbConnection conn, string query, Dictionary<string, object> parameters)
        {
            // Read before the query so the Debug/DBExecPlan setting (default false) can later
            // decide whether a slow query also gets its plan captured.
            bool execPlan = CourierEngine.Instance.getBoolSetting("Debug", "DBExecPlan", false);
            init();
            // Locking the engine singleton keeps this query from running at the same time as other
            // code that locks the same instance.
            lock (CourierEngine.Instance)
            {
                using (DbCommand cmd = DBHelper.createCommand(query, conn))
                {
                    // A null parameters dictionary means the query runs without parameters.
                    if (parameters != null)
                    {
                        foreach (string key in parameters.Keys)
                        {
                            DBHelper.addWithValue(cmd, key, parameters[key]);
                        }
                    }
                    List<CourierListRow> rows = new List<CourierListRow>();
                    try
                    {
                        DateTime before = DateTime.Now;
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            string[] columnNames = null;
                            int docs = 0;
                            while (reader.Read())
                            {
                                // Column names come from the first record only and are reused for
                                // every later row. With no records they are never read and the
                                // list stays empty.
                                if (columnNames == null) columnNames = AGenericDBRecord.getColumnNames(reader);
                                CourierDocument doc = getDocument(conn, reader, columnNames);
                                // добавляем строку из таблицы в список. Строка содержит как данные из БД, так и вычисляемые
                                rows.Add(new CourierListRow(doc, getRowData(doc)));
                                docs++;
                                // Updates the status text every 50 documents (50, 100, 150 and so
                                // on), passing -1 as the progress value.
                                if (docs % 50 == 0) GenericArmGUI.showState("Загрузка списка документов " + docs, -1);
                            }
                            reader.Close();
                        }
                        // The measured span covers running the query and building every document
                        // and row, not just database time.
                        DateTime after = DateTime.Now;
                        double span = after.Subtract(before).TotalMilliseconds;
                        if (GenericArmEngine.devMode) RennefenLogger.info("Время получения списка документов из папки " + name + ": " + span +"мс");
                        // The threshold is Debug/DBLongQueryTime, 5000 ms by default. For example,
                        // a 6200 ms load in dev mode logs a warning plus the query and its
                        // parameters.
                        if (GenericArmEngine.devMode && span > CourierEngine.Instance.getIntSetting("Debug", "DBLongQueryTime", 5000))
                        {
                            RennefenLogger.warn("Длинное исполнение запроса на получение списка документов: " + span + "ms");
                            verboseQueryToLog(query, parameters);
                            // ShowExecPlan sends SQL Server SET statements, so it is only
                            // attempted on a SqlConnection.
                            if (execPlan && conn is SqlConnection)
                            {
                                ShowExecPlan(cmd);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure, the rows built before the error are still returned, so the
                        // caller may get a partial or empty list instead of an exception.
                        CourierEngine.Instance.getGUI().showErrorMessage("Ошибка получения списка документов", ex);
                        verboseQueryToLog(query, parameters);
                    }

                    return rows;
                }
            }
        }
        /// <summary>
        /// Runs the same command twice more. The first run, with STATISTICS XML on, executes the
        /// query and returns the actual plan as an extra result set. The second, with SHOWPLAN_XML
        /// on, returns the estimated plan without executing. Server info messages are logged during
        /// both runs.
        /// </summary>
        private void ShowExecPlan(DbCommand cmd)
        {
            try
            {
                SqlConnection conn = cmd.Connection as SqlConnection;
                conn.InfoMessage += logInfoMsg;
                SqlCommand sqlCommand = new SqlCommand("set STATISTICS XML ON", conn);
                sqlCommand.ExecuteNonQuery();
                using (var reader = cmd.ExecuteReader())
                {
                    object executionPlan = null;
                    // Walks every result set and keeps the first column of the first row of the
                    // last result set that has a row. With STATISTICS XML on, that is the plan XML
                    // that follows the data.
                    do
                    {
                        if (reader.Read())
                        {
                            executionPlan = reader.GetValue(0);
                        }
                    } while (reader.NextResult());
                    if (executionPlan != null)
                    {
                        String filename = RennefenLogger.LogsDir + "/ExecStat" + TextUtils.getGUIDNoDashes() + ".xml";
                        File.WriteAllText(filename, executionPlan as string);
                        RennefenLogger.info("Статистика исполнения сохранена как " + filename);
                    }
                }
                SqlCommand sqlCommandOff = new SqlCommand("set STATISTICS XML OFF", conn);
                sqlCommandOff.ExecuteNonQuery();
                // SHOWPLAN_XML must be set in its own batch, hence the separate command. While it
                // is on, the query is compiled but not run, and its plan comes back as a single
                // row.
                sqlCommand = new SqlCommand("set SHOWPLAN_XML ON", conn);
                sqlCommand.ExecuteNonQuery();
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        String filename = RennefenLogger.LogsDir + "/ExecPlan" + TextUtils.getGUIDNoDashes() + ".xml";
                        File.WriteAllText(filename, reader[0].ToString());
                        RennefenLogger.info("План исполнения сохранен как " + filename);
                    }
                }
                sqlCommandOff = new SqlCommand("set SHOWPLAN_XML OFF", conn);
                sqlCommandOff.ExecuteNonQuery();
                conn.InfoMessage -= logInfoMsg;
            }
            catch (Exception ex2)
            {
                RennefenLogger.warn("Не удалось показать план исполнения (обычно, нет прав на показ): " + ex2.Message);
            }
            finally
            {
                // These options belong to the connection's session, so they are switched off here
                // even after an error. Otherwise later commands on this connection would return
                // plans instead of data. Removing a handler that is not attached does nothing.
                SqlConnection conn = cmd.Connection as SqlConnection;
                if (conn != null)
                {
                    execOptionQuietly(conn, "set SHOWPLAN_XML OFF");
                    execOptionQuietly(conn, "set STATISTICS XML OFF");
                    conn.InfoMessage -= logInfoMsg;
                }
            }
        }

        /// <summary>
        /// Catches and logs errors so the cleanup in ShowExecPlan's finally block cannot throw.
        /// </summary>
        private static void execOptionQuietly(SqlConnection conn, string sql)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(sql, conn))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                RennefenLogger.warn(sql + ": " + ex.Message);
            }
        }

        private void logInfoMsg(object sender, SqlInfoMessageEventArgs e)
        {
            RennefenLogger.info(e.Message);
        }

        private static void verboseQueryToLog(string query, Dictionary<string, object> parameters)
        {
            RennefenLogger.info("Текущая папка: " + CourierGUI.Instance.currentFolder.name);
            RennefenLogger.info("Исполнявшийся запрос: " + query);
            if (parameters != null)
            {
                RennefenLogger.info("Передаваемые параметры:");
                foreach (var key in parameters.Keys)
                {
                    // A null parameter value is written as nothing after the equals sign.
                    RennefenLogger.info(key + "=" + parameters[key]?.ToString());
                }
            }
        }
    }
}
