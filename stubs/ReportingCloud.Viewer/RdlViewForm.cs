// Stand-in for ReportingCloud.Viewer (RdlViewForm, RdlViewer, ZoomEnum). The report is not laid out as the real
// renderer does: the viewer runs each DataSet query of the RDL on EngineConfig.ExternalDBConnection with the
// query parameters taken from Parameters ("name=value&..."), and shows every result in a grid on its own tab.
// processInclude expands <!--#include file="name"--> lines with files of the reports folder (assumed syntax).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using ReportingCloud.Engine;

namespace ReportingCloud.Viewer
{
    public enum ZoomEnum { UseZoom }

    public class RdlViewForm : Form
    {
        public RdlViewer viewer = new RdlViewer();

        public RdlViewForm()
        {
            Width = 800; Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            viewer.Dock = DockStyle.Fill;
            Controls.Add(viewer);
        }

        /// <summary>Вставляет в текст отчета файлы, названные в строках &lt;!--#include file="имя"--&gt;.</summary>
        public static void processInclude(ref string rdl)
        {
            rdl = Regex.Replace(rdl, "<!--\\s*#include\\s+file\\s*=\\s*\"([^\"]+)\"\\s*-->",
                m => File.ReadAllText(Path.Combine("reports", m.Groups[1].Value)));
        }
    }

    public class RdlViewer : UserControl
    {
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        readonly Label paramPanel = new Label { Dock = DockStyle.Top, AutoSize = true };

        public bool ShowParameterPanel { get { return paramPanel.Visible; } set { paramPanel.Visible = value; } }
        public ZoomEnum ZoomMode { get; set; }
        public string Parameters { get; set; }
        public string SourceRdl { get; set; }
        public string ReportDescription { get; private set; }

        public RdlViewer()
        {
            Controls.Add(tabs);
            Controls.Add(paramPanel);
        }

        /// <summary>Разбирает SourceRdl и выполняет запросы его наборов данных.</summary>
        public void Rebuild()
        {
            XmlDocument rdl = new XmlDocument();
            rdl.LoadXml(SourceRdl);
            XmlNodeList desc = rdl.GetElementsByTagName("Description", "*");
            ReportDescription = desc.Count > 0 ? desc[0].InnerText : "";
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (Parameters ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) values[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            paramPanel.Text = (Parameters ?? "").Replace("&", "   ");
            tabs.TabPages.Clear();
            IDbConnection conn = EngineConfig.ExternalDBConnection;
            bool wasClosed = conn.State == ConnectionState.Closed;
            if (wasClosed) conn.Open();
            try
            {
                foreach (XmlElement ds in rdl.GetElementsByTagName("DataSet", "*"))
                {
                    DataTable table = new DataTable(ds.GetAttribute("Name"));
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = ds.GetElementsByTagName("CommandText", "*")[0].InnerText;
                        foreach (XmlElement qp in ds.GetElementsByTagName("QueryParameter", "*"))
                        {
                            IDbDataParameter p = cmd.CreateParameter();
                            p.ParameterName = qp.GetAttribute("Name");
                            p.Value = paramValue(qp.GetElementsByTagName("Value", "*")[0].InnerText.Trim(), values);
                            cmd.Parameters.Add(p);
                        }
                        using (IDataReader reader = cmd.ExecuteReader()) table.Load(reader);
                    }
                    TabPage page = new TabPage(table.TableName + " (" + table.Rows.Count + ")");
                    page.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = table, ReadOnly = true });
                    tabs.TabPages.Add(page);
                }
            }
            finally
            {
                if (wasClosed) conn.Close();
            }
        }

        static object paramValue(string expr, Dictionary<string, string> values)
        {
            Match m = Regex.Match(expr, @"^=\s*Parameters!(\w+)\.Value$");
            // Only a value of the exact form =Parameters!Name.Value is resolved, and a name absent
            // from Parameters gives DBNull. Any other expression reaches the query as literal text
            // with its leading '=' removed, whereas an RDL engine would evaluate it.
            if (!m.Success) return expr.TrimStart('=');
            string v;
            return values.TryGetValue(m.Groups[1].Value, out v) ? (object)v : DBNull.Value;
        }
    }
}
