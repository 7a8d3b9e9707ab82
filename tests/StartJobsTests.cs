using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using CourierNETLib;
using MelveLin.engine;
using MelveLin.util;
using Xunit;
using Settings = CourierNETLib.Properties.Settings;
using Timer = System.Windows.Forms.Timer;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Работы запуска Courier.NET так, как их ведет пользователь: главное окно на новой БД в каталоге программы (каталог теста),
    /// модальные окна программы отвечаются таймером (окна сообщений закрываются, их текст запоминается).
    /// </summary>
    [Collection("MNSXMLChecker")]
    public class StartJobsTests : IDisposable
    {
        readonly string dir = Path.GetDirectoryName(typeof(CourierEngine).Assembly.Location), cwd = Environment.CurrentDirectory, settings;
        readonly List<string> boxes = new List<string>();
        readonly Dictionary<string, Action<Form>> answers = new Dictionary<string, Action<Form>>();
        readonly Timer timer = new Timer { Interval = 200 };

        public StartJobsTests()
        {
            settings = File.ReadAllText(Path.Combine(dir, "config", "settings.xml"));
            Environment.CurrentDirectory = dir;
            File.Delete("courier6.sdf");
            CourierSQLCEDBAdapter.createDatabase("Data Source=courier6.sdf");
            Settings.Default.UserDBLogin = "sa"; Settings.Default.lastAbnId = 0; Settings.Default.FormState = "";
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    Action<Form> answer;
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        boxes.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                    else if (f.Visible && answers.TryGetValue(f.GetType().Name, out answer))
                    {
                        answers.Remove(f.GetType().Name);
                        answer(f);
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            GenericArmEngine.Instance?.closeDBConnection();
            File.WriteAllText(Path.Combine(dir, "config", "settings.xml"), settings);
            Settings.Default.UserDBLogin = "sa"; Settings.Default.lastAbnId = 0; Settings.Default.FormState = "";
            Settings.Default.Save();
            Environment.CurrentDirectory = cwd;
        }

        static void sql(string text, params object[] prms)
        {
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                var cmd = new System.Data.SqlServerCe.SqlCeCommand(text, c);
                for (int i = 0; i < prms.Length; i++) cmd.Parameters.AddWithValue("@p" + (i + 1), prms[i]);
                cmd.ExecuteNonQuery();
            }
        }

        static T find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        static void waitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
        }

        [Fact]
        public void FirstStartOffersTheAccountSetupAndItsCardIsSavedFromTheMainWindow()
        {
            answers["EditAbonentForm"] = f =>
            {
                var card = (EditAbonentForm)f;
                card.nameTextBox.Text = "ООО Ромашка";
                card.codeTextBox.Text = "7707083893";
                card.okButton.PerformClick();
            };
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                CourierEngine e = CourierEngine.Instance;
                string page = Path.Combine(Application.StartupPath, "tmp", "page.htm"), url = new Uri(page).AbsoluteUri;
                Func<string> shown = () => File.ReadAllText(page, Encoding.GetEncoding(1251));
                Assert.Contains("вновь созданной учетной записью", shown()); // мастер WELCOME_WIZARD на новой БД
                Assert.Contains("#cc_action_NEW_ACCOUNT", shown());
                Assert.True(e.performWebAction(url + "#cc_action_NEW_ACCOUNT"));
                Assert.Contains("Новая учетная запись", shown());
                Assert.True(e.performWebAction(url + "#cc_edit_abonent")); // карточка организации типа НП
                Assert.Equal("ООО Ромашка", DBHelper.executeScalar<string>("SELECT ABN_NAME FROM ABONENTS WHERE ABN_ID=1"));
                Assert.Equal("7707083893", e.LocalOrganization.code);
                Assert.Contains("ООО Ромашка", form.Text);
                Assert.NotEmpty(form.MainTreeView.Nodes);
                Assert.Contains(form.MainToolBar.Items.Cast<ToolStripItem>(), i => "CREATEDOC".Equals(i.Tag));
                Assert.NotEmpty(form.statusStrip1.Items);
                Assert.NotEmpty(form.DocList.Columns);
            }
        }

        [Fact]
        public void LaterStartEntersAsTheLastUserAndOrganizationAndSwitchesUserByTheChosenPair()
        {
            sql("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('ООО Лютик', 'l@x.ru', '7707083893', 'НП')");
            sql("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_BLOCKED) VALUES ('ООО Закрыто', 'z@x.ru', '7707083893', 'НП', 1)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('ivanov', 'Иванов', '', '', '', 2, 1)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('petrov', 'Петров', '', '', '', 2, 2)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID, USER_DELETED) VALUES ('sidorov', 'Сидоров', '', '', '', 2, 1, 1)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('ivanov', 'Иванов', '', '', '', 3, 1)");
            Settings.Default.UserDBLogin = "ivanov"; Settings.Default.lastAbnId = 2; Settings.Default.Save();
            List<string> pairs = null;
            answers["ChooseOrgLoginForm"] = f =>
            {
                ListView list = ((ChooseOrgLoginForm)f).list;
                pairs = list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[3].Text).ToList();
                list.SelectedItems.Clear();
                list.Items.Cast<ListViewItem>().First(i => i.Text == "sa").Selected = true;
                f.AcceptButton.PerformClick();
            };
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                CourierEngine e = CourierEngine.Instance;
                Assert.Equal("ivanov", e.User.login); // пароля у встроенной БД нет: вход под логином прошлого сеанса
                Assert.Equal("ООО Лютик", e.LocalOrganization.Name);
                Assert.True(e.performAction("RELOGIN"));
                Assert.Equal(new[] { "ivanov ООО Лютик", "petrov ООО Лютик", "sa Новая организация" }, pairs.OrderBy(p => p)); // без закрытой организации и удаленного
                Assert.Equal("sa", e.User.login);
                Assert.Equal(1, e.LocalOrganization.Id);
                Assert.Equal(1, Settings.Default.lastAbnId);
                Assert.Contains(boxes, b => b.Contains("Активный пользователь: [sa]"));
                Assert.Equal("Данный пользователь не имеет права входить в систему!", Assert.Throws<Exception>(() => e.setUser("petrov", null)).InnerException.Message);
                Assert.Contains("Не обнаружено активного пользователя с логином sidorov", Assert.Throws<Exception>(() => e.setUser("sidorov", null)).Message);
                Assert.Equal("sa", Settings.Default.UserDBLogin); // следующий запуск - под администратором
            }
        }
    }
}
