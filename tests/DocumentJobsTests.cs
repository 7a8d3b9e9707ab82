using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Работа с документами из главного окна (как в CourierStartTests: CourierNETMainForm → CourierGUI → CourierEngine
    /// в каталоге программы). Учетная запись - НП без идентификатора абонента: лицензия для нее не нужна (isLicenseCheckNeeded).
    /// Окна программы обрабатывает таймер: onForm решает, что с окном сделать; сообщения подтверждаются первой кнопкой.
    /// </summary>
    [Collection("MNSXMLChecker")]
    public class DocumentJobsTests : IDisposable
    {
        readonly string dir = Path.GetDirectoryName(typeof(CourierEngine).Assembly.Location), cwd = Environment.CurrentDirectory, settings;
        readonly List<string> boxes = new List<string>();
        readonly Timer timer = new Timer { Interval = 200 };
        readonly CourierNETMainForm form;
        readonly CourierEngine engine;
        Func<Form, bool> onForm = f => false;
        readonly string tmp = Path.Combine(Path.GetTempPath(), "docjobs-" + Guid.NewGuid().ToString("N"));

        public DocumentJobsTests()
        {
            Directory.CreateDirectory(tmp);
            settings = File.ReadAllText(Path.Combine(dir, "config", "settings.xml"));
            File.Delete(Path.Combine(dir, "courier6.sdf"));
            Environment.CurrentDirectory = dir;
            CourierSQLCEDBAdapter.createDatabase("Data Source=courier6.sdf");
            sql("UPDATE ABONENTS SET ABN_CODE='7707083893', ABN_NAME='ООО Ромашка'");
            var seen = new HashSet<Form>();
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToList())
                    f.BeginInvoke((Action)(() =>
                    {
                        try { if (onForm(f) || f.GetType().Name != "MessageBoxForm") return; }
                        catch (Exception ex) { boxes.Add(f.GetType().Name + ": " + ex.Message); return; }
                        string text = string.Join(" ", f.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f))); // текст сообщения - в полях MessageBoxForm
                        boxes.Add(text);
                        var buttons = f.Controls.OfType<Button>().OrderBy(b => b.Left);
                        (text.Contains("Запустить Мастер") ? buttons.Last() : buttons.First()).PerformClick(); // Мастер отправки не запускаем
                    }));
            };
            timer.Start();
            AppDomain.CurrentDomain.FirstChanceException += (o, e) => { if (e.Exception.Message.Contains("key")) boxes.Add("DBG " + e.Exception.GetType() + Environment.StackTrace); };
            form = new CourierNETMainForm();
            engine = CourierEngine.Instance;
        }

        public void Dispose()
        {
            timer.Stop();
            form.Dispose();
            GenericArmEngine.Instance?.closeDBConnection();
            File.WriteAllText(Path.Combine(dir, "config", "settings.xml"), settings);
            Environment.CurrentDirectory = cwd;
            Directory.Delete(tmp, true);
        }

        static void sql(string cmd)
        {
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                new System.Data.SqlServerCe.SqlCeCommand(cmd, c).ExecuteNonQuery();
            }
        }

        List<CourierDocument> docs(string where = "1=1") => CourierDocument.getAll<CourierDocument>(where, "DOC_ID");

        static IEnumerable<Control> all(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));

        static bool click(Control c, string text)
        {
            all(c).OfType<Button>().First(b => b.Text == text).PerformClick();
            return true;
        }

        bool act(string action, CourierDocument doc) => engine.performAction(action, new List<IGenericArmDocument> { doc });

        // 1. Создание: CREATEDOC ФТСБГ Гарантия открывает форму гарантии, частично заполненная сохраняется черновиком
        [Fact]
        public void CreatedDocumentStandsInDraftsAsDraft()
        {
            onForm = f =>
            {
                if (!(f is CourierPluginBank.forms.FTSBGForm)) return false;
                ((CourierPluginBank.forms.FTSBGForm)f).GarantNumEdit.Text = "БГ-17";
                click(f, "OK");
                return true;
            };
            Assert.True(engine.performAction("CREATEDOC ФТСБГ Гарантия"), string.Join("\n", boxes));
            CourierDocument d = docs().Single();
            Assert.Equal("DRAFT", d.state);
        }
    
        // Mono: окно выбора файла - CommonDialog.DialogForm с полем имени и кнопкой "Open"
        bool openFile(Form f, string path)
        {
            if (f.GetType().Name != "DialogForm") return false;
            all(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            all(f).OfType<Button>().First(b => b.Text.Contains("Open")).PerformClick();
            return true;
        }

        // 2. Импорт через окно выбора файла: гарантия становится документом ФТСБГ Гарантия; пустой файл отвергается сообщением программы
        [Fact]
        public void ImportedGuaranteeBecomesDocumentEmptyFileIsRefused()
        {
            string file = Path.Combine(tmp, "bg.xml"), empty = Path.Combine(tmp, "empty.xml");
            File.WriteAllBytes(file, BankGarantTests.garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31"));
            File.WriteAllText(empty, "");
            onForm = f => openFile(f, file) || (f is Courier.NET.standard_plugins.DefaultImportDocForm && click(f, "OK"));
            Assert.True(engine.performAction("IMPORT ФТСБГ Гарантия"), string.Join("\n", boxes));
            CourierDocument d = docs().Single();
            Assert.Equal("ФТСБГ Гарантия CHECKED", d.docType + " " + d.Code + " " + d.state);
            onForm = f => openFile(f, empty);
            Assert.False(engine.performAction("IMPORT ФТСБГ Гарантия"));
            Assert.Contains(boxes, b => b.Contains("нулевой длины"));
            Assert.Single(docs());
        }
    }
}
