using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.VisualComponents;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.VisualControls;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Стандартные плагины 003: действия главного окна по их кодам, панель поиска папки.</summary>
    [Collection("Program")] // меняет текущий каталог процесса
    public class PluginsTests
    {
        [Fact]
        public void MainWindowActionCodesReachTheStandardPlugins()
        {
            using (var run = new CourierRun())
                foreach (string tag in new[] { "HELP", "REFRESH", "AUTO_ARCHIVE", "CHECK_SIGNATURES", "COMMON_HISTORY", "RELOGIN", "UTILS",
                    "SETTINGS", "SETTINGS_PAGE", "REFERENCE", "REFERENCES", "REPORTS", "SUBFOLDERS", "WHATSNEW", "DOCS_MAIN", "ONLINE_SERVICE",
                    "DAILY_BLOG", "DAILY_JOURNAL", "ABONENTS_INFO", "ABONENTS_INFO_ABNTYPE", "NEWS", "CREATEDOC" })
                    Assert.True(run.Engine.pluginsManager.getActionPlugin(GenericArmEngine.ActionList.getAction(tag).pluginClassName) != null, tag);
        }

        static int count(IFilterPlugin f)
        {
            string expr = f.getSQLFilterExpression();
            using (var cmd = DBHelper.createCommand("SELECT COUNT(*) FROM (" + GenericArmEngine.Folders.getFolder("ARCHIVE").sqlQuery + ") as t1"
                + (expr == "" ? "" : " WHERE " + expr), GenericArmEngine.Instance.getDBConnection()))
            {
                foreach (var p in f.getSQLFilterParams()) DBHelper.addWithValue(cmd, p.Key, p.Value);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void ArchiveSearchPanelSelectsDocumentsByStateFileNameAndPeriod()
        {
            using (new CourierRun())
            {
                foreach (var d in new[] { Tuple.Create("a_report.xml", "SENT", -40), Tuple.Create("b_report.xml", "SENT", -2), Tuple.Create("c_letter.txt", "SENT", -1), Tuple.Create("d_report.xml", "DRAFT", -1) })
                    DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE, DOC_ARCHIVED) VALUES (@param1, @param2, 1, 2, 1, @param3, 1)",
                        d.Item1, DateTime.Today.AddDays(d.Item3), d.Item2);
                var f = (DefaultFilterPlugin)GenericArmEngine.Folders.getFolder("ARCHIVE").filterPlugin;
                Assert.Equal(4, count(f));
                var state = (ComboBox)f.Controls["StateBox"];
                state.SelectedItem = state.Items.OfType<TextAndValueItem>().First(i => i.value == "SENT");
                Assert.Equal(3, count(f));
                f.FileNameEdit.Text = "report";
                Assert.Equal(2, count(f));
                f.setCustomPeriod(DateTime.Today.AddDays(-7), null);
                Assert.Equal(1, count(f));
                f.init();
                Assert.Equal(4, count(f));
            }
        }
    }
}
