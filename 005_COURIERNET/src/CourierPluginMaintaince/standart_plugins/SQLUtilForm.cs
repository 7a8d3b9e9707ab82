/*
 * SQL utility window. It runs the text of the query box on the connection returned by the engine
 * and puts the rows into a read-only grid. The status line shows a row count, the affected-row
 * count of a statement with no result set, or the error message. Both the button and F5 go through
 * execute.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using MelveLin.engine;

namespace CourierPluginMaintaince.standart_plugins
{
    /// <summary>
    /// SQL-утилита: выполняет запрос, набранный пользователем, над базой программы и показывает строки результата
    /// </summary>
    public class SQLUtilForm : Form
    {
        private readonly GenericArmEngine engine;
        private readonly TextBox queryBox = new TextBox { Multiline = true, Dock = DockStyle.Top, Height = 120, ScrollBars = ScrollBars.Vertical };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 20 };

        public SQLUtilForm(GenericArmEngine engine)
        {
            this.engine = engine;
            Text = "SQL-утилита";
            Width = 800; Height = 600;
            var run = new Button { Text = "Выполнить (F5)", Dock = DockStyle.Top };
            run.Click += (s, e) => execute();
            // With KeyPreview the form sees F5 even while the cursor is in the query box.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F5) execute(); };
            // Controls added later are docked first: status takes the bottom, the query box the
            // top, the button goes below it, and the grid fills the rest.
            Controls.Add(grid);
            Controls.Add(run);
            Controls.Add(queryBox);
            Controls.Add(status);
        }

        public string Query { get { return queryBox.Text; } set { queryBox.Text = value; } }
        /// <summary>
        /// Null before the first run and after a failed one.
        /// </summary>
        public DataTable Result { get { return grid.DataSource as DataTable; } }

        /// <summary>Выполняет запрос; выборка попадает в таблицу, иначе выводится число затронутых строк или ошибка</summary>
        public void execute()
        {
            try
            {
                // Only the command is disposed here; the connection from the engine is left open.
                using (DbCommand cmd = engine.getDBConnection().CreateCommand())
                {
                    cmd.CommandText = queryBox.Text;
                    var table = new DataTable();
                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                        table.Load(r);
                        grid.DataSource = table;
                        // A statement with no result set leaves the table with no columns and a
                        // non-negative RecordsAffected, for example 3 for an UPDATE of three rows.
                        // A SELECT gives -1 there, so its row count is shown.
                        status.Text = r.RecordsAffected >= 0 && table.Columns.Count == 0
                            ? "Затронуто строк: " + r.RecordsAffected : "Строк: " + table.Rows.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the grid makes Result null, so callers do not see rows from the
                // previous query.
                grid.DataSource = null;
                status.Text = "Ошибка: " + ex.Message;
            }
        }
    }
}
