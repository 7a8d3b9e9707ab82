using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Движок CourierEngine, как его создает программа: главное окно создает CourierGUI, а тот - CourierEngine
    /// в каталоге Courier.NET.exe (каталог теста). БД - новая, с заполненной учетной записью (как после мастера учетной записи:
    /// его страница берется из каталога запуска процесса, а это каталог тестового хоста). Окна сообщений закрываются таймером.
    /// </summary>
    [Collection("Program")]
    public class CourierStartTests
    {
        /// <summary>Новая БД courier6.sdf с заполненной учетной записью в каталоге программы, он же текущий</summary>
        internal static void NewDatabase()
        {
            // Creates courier6.sdf in the current directory. The UPDATE has no WHERE, so every row
            // present gets this code and name.
            ProgramFolder.NewDatabase("courier6.sdf");
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                new System.Data.SqlServerCe.SqlCeCommand("UPDATE ABONENTS SET ABN_CODE='7707083893', ABN_NAME='ООО Ромашка'", c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void StartOnANewDatabaseOpensTheMainWindowOfItsAccount()
        {
            string settingsFile = Path.Combine(ProgramFolder.Dir, "config", "settings.xml");
            NewDatabase();
            var boxes = new List<string>();
            // Boxes are closed without pressing any button, and their texts are kept.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // The text of every control is joined, followed by the caption.
                    boxes.Add(string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)) + f.Text);
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                using (CourierNETMainForm form = new CourierNETMainForm())
                {
                    CourierEngine e = CourierEngine.Instance;
                    Assert.Equal("sa", e.User.login);
                    Assert.Equal("ООО Ромашка", e.LocalOrganization.Name);
                    Assert.Equal("7707083893", e.LocalOrganization.CardId); // карточка НП - по ИНН (checkCardIdFilling)
                    Assert.Equal("Черновики", GenericArmEngine.Folders.getFolder("DRAFTS").title);
                    Assert.NotNull(GenericArmEngine.ListViews.getListView("OUT"));
                    Assert.True(form.MainTreeView.Nodes.Count > 0);
                    Assert.True(e.performAction("TWEAK_GUI Синяя тема"));
                    // An unknown action returns false rather than throwing.
                    Assert.False(e.performAction("NO_SUCH_ACTION x"));
                    e.setSetting("NewSection", "Limit", "42");
                    // The setting reaches settings.xml at once.
                    Assert.Contains("Limit=\"42\"", File.ReadAllText(settingsFile));
                }
            }
            finally
            {
                timer.Stop();
                ProgramFolder.CloseProgram();
            }
        }
    }
}
