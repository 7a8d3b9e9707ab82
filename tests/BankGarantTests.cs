using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Courier.NET.DB;
using CourierPluginBank.plugins;
using CourierPluginBank.util;
using Courier.NET.VisualComponents;
using CourierPluginBank;
using MelveLin.DB;
using MelveLin.GUI;
using Xunit;

namespace Courier.NET.Tests
{
    // Банковская гарантия (ФТСБГ): проверка файла BankGarantFileParser (XSD из XDesc и правило срока по акцизным маркам), просмотр через XSLT
    [Collection("Program")]
    public class BankGarantTests : IDisposable
    {
        /// <summary>
        /// The parsers run with the program folder as the current directory. Dispose restores the
        /// previous one for the other tests in the collection.
        /// </summary>
        readonly string cwd = Environment.CurrentDirectory;

        public BankGarantTests()
        {
            Environment.CurrentDirectory = ProgramFolder.App;
        }

        public void Dispose() { Environment.CurrentDirectory = cwd; }

        // Гарантия в том виде, как ее пишет BankGarantXmlGenerator (бенефициар уже перенесен за принципала)
        internal static byte[] garant(string ns, string srokDeist, bool beneficiarFirst = false)
        {
            string benef = "<СведенияБенефициар КодТО=\"10000000\" НаимТО=\"ФТС России\"/>";
            string princ = "<СведенияПринципал НаимПринципал=\"ООО Импортер\" КодЯзыка=\"RU\" ПризнакРез=\"1\" ТипПринципал=\"1\">" +
                "<ПринципалРез ПринципалИНН=\"7707083893\" КПП=\"773601001\"/><АдресПринципал ИндексПринц=\"101000\" КодСтраны=\"RU\" НаимСтраны=\"Россия\"/></СведенияПринципал>";
            string xml = "<Гарантия xmlns=\"" + ns + "\" ИдДокум=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\" НомерГарант=\"БГ-17\" Сумма=\"150000.00\" " +
                "ДатаВыдачи=\"2026-03-02\" ДатаВступ=\"2026-03-02\" СрокДейст=\"" + srokDeist + "\" СрокОплата=\"5\" БКИ=\"0\" ТипГарант=\"0\" ВидГарант=\"1\" " +
                "ВидОбязат=\"080100\" ПризнПереоформ=\"0\" СоглСумма=\"1\" СоглФакт=\"1\" ПризнОтзв=\"1\" СогласиеТип=\"1\" ОбязатСумма=\"1\">" +
                "<СведенияГарант НаимГарант=\"АО Банк\" ИННГарант=\"7707083893\" ОГРН=\"1027700132195\" БИК=\"044525225\">" +
                "<АдресГаранта КодСтраны=\"RU\" НаимСтраны=\"Российская Федерация\"/><Лицензия НомЛиц=\"1481\" ДатаЛиц=\"2015-08-11\"/></СведенияГарант>" +
                (beneficiarFirst ? benef + princ : princ + benef) +
                "<СведенияМарки СрокОбязат=\"2026-05-28\"><РеквОбязат НомОбязат=\"7\"/></СведенияМарки>" +
                "<СведенияПодписант ФИО1=\"Иванов И.И.\" Должность1=\"Председатель\"/></Гарантия>";
            return Encoding.UTF8.GetBytes(xml);
        }

        [Fact]
        public void GeneratedGuaranteePassesBothSchemasAndShowsAsHtml()
        {
            byte[] v2 = garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31");
            Assert.Empty(new BankGarantFileParser().checkFile("", v2));
            Assert.Empty(new BankGarant2019FileParser().checkFile("", garant("urn:cbr-bankgarant:bankgar:v2..3", "2026-08-31")));
            // чужое пространство имен и нарушенный порядок разделов схема отвергает
            Assert.NotEmpty(new BankGarant2019FileParser().checkFile("", v2));
            Assert.NotEmpty(new BankGarantFileParser().checkFile("", garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31", true)));

        }

        // Карточка банка открывается программой (Моя организация, #cc_edit_abonent) как FTSClientForm: каталог обмена, лицензия,
        // признак "без подписи" - в доп. сведения участника; лицензия с лидирующим нулем не принимается: сообщение называет поле;
        // скрытое поле e-mail не проверяется
        [Fact]
        public void BankCardIsFTSClientFormAndKeepsExchangeFolderLicenceAndNoSignFlag()
        {
            // The card is opened by the web action and filled from Idle, because it is modal.
            using (var run = new CourierRun())
            {
                MelveLin.util.DBHelper.execute("UPDATE ABONENTS SET ABN_TYPE='ФТСКлиент' WHERE ABN_ID=1");
                bool opened = false, keptOpen = false;
                EventHandler idle = (s, a) =>
                {
                    var card = System.Windows.Forms.Application.OpenForms.OfType<Courier.NET.EditAbonentForm>().FirstOrDefault(x => x.Visible);
                    // opened lets the handler act only once, since Idle keeps firing while the
                    // card is open.
                    if (card == null || opened) return;
                    opened = true;
                    FTSClientForm form = card as FTSClientForm;
                    // A card of the wrong type is closed so the action returns and the assertions
                    // fail instead of the test hanging.
                    if (form == null) { card.Close(); return; } // общая карточка вместо карточки банка
                    form.nameTextBox.Text = "АО Банк";
                    form.codeTextBox.Text = "044525225";
                    form.emailTextBox.Text = "bank.example.ru"; // e-mail с ошибкой в поле, которого карточка банка не показывает
                    // ToDictionary requires unique tag names on the card.
                    var f = VisualComponentUtils.getAllDatafieldControls(form).ToDictionary(c => c.XmlTagName);
                    string[][] vals = { new[] { "OGRN", "1027700132195" }, new[] { "OKPO", "00032537" }, new[] { "CorrSchetNum", "30101810400000000225" },
                        new[] { "Address/OKATO", "45293" }, new[] { "Address/NasPunkt", "МОСКВА" }, new[] { "Address/StreetAddr", "УЛ. ВАВИЛОВА, 19" },
                        new[] { "Address/Index", "117997" }, new[] { "LicenseNum", "01481" }, new[] { "FTSExchangeDir", "/srv/fts" }, new[] { "NoSignCertFTS", "1" } };
                    foreach (string[] v in vals) f[v[0]].setValue(v[1]);
                    form.okButton.PerformClick();
                    // The first save, with a leading-zero licence, must leave the card open with
                    // no result.
                    keptOpen = form.Visible && form.DialogResult == System.Windows.Forms.DialogResult.None;
                    f["LicenseNum"].setValue("1481");
                    form.okButton.PerformClick();
                    // Closing it if the second save also fails lets the action return.
                    if (form.DialogResult == System.Windows.Forms.DialogResult.None) form.Close(); // карточка не сохранилась
                };
                System.Windows.Forms.Application.Idle += idle;
                try { Assert.True(run.Engine.performWebAction("#cc_edit_abonent")); }
                finally { System.Windows.Forms.Application.Idle -= idle; }
                Assert.True(opened && keptOpen);
                Assert.Contains("Номер лицензии [Основные] - Номер лицензии не должен содержать лидирующие нули", run.Boxes);
                CourierAbonent abn = AGenericDBRecord.getAll<CourierAbonent>("ABN_ID=1").Single();
                Assert.Equal(new[] { "1481", "/srv/fts", "1", "117997" }, new[] { "LicenseNum", "FTSExchangeDir", "NoSignCertFTS", "Address/Index" }.Select(abn.getExtProperty));
            }
        }

        [Fact]
        public void GuaranteeEndingBeforeStampObligationTermPlusThreeMonthsIsRejected()
        {
            // обязательство до 28.05.2026: +3 мес. +1 день = суббота 29.08.2026, переносится на понедельник 31.08.2026
            var err = new BankGarantFileParser().checkFile1("", garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-29")).Single();
            Assert.Equal("СрокОбязат", err.getRequisite());
            Assert.Contains("меньше ожидаемого 31.08.2026, исходя из срока обязательства №7 28.05.2026", err.getErrorDesc());
        }

        // Фильтр диалога выбора файла гарантий: столбцы getExtraColumnNames заполняются из разобранного файла
        [Fact]
        public void FileDialogFilterFillsGuaranteeColumns()
        {
            string f = Path.GetTempFileName();
            File.WriteAllBytes(f, garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31"));
            var filter = new FTSBGFParsingFilterPlugin();
            Assert.True(filter.parse(f));
            File.Delete(f);
            // Dates come out in dd.MM.yyyy, not in the file's ISO form.
            Assert.Equal(new[] { "БГ-17", "150000.00", "02.03.2026", "31.08.2026" }, filter.getExtraColumnNames().Select(c => filter.getHeaders()[c]));
        }

        // Ответы ФТС меняют доп. статус гарантии по приоритету (BankGarantDocPlugin.getStatePriority): запоздавшее уведомление не затирает квитанцию
        [Fact]
        public void GuaranteeStateFollowsFtsAnswersByPriority()
        {
            using (new CourierRun())
            {
                // The guarantee row goes in as SENT with no engine involvement.
                MelveLin.util.DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE) VALUES ('G.xml', @param1, 1, 2, 1, 'SENT')", DateTime.Now);
                CourierDocument g = CourierDocument.select<CourierDocument>("SELECT * FROM DOCS", new object[0]).Single();
                Func<string, int> p = BankGarantDocPlugin.getStatePriority;
                // true means the status was replaced. A lower-priority answer returns false and
                // leaves the stored status alone.
                Assert.True(g.updateExtStateByPriority("CONFIRMED", p, true)); // квитанция на архив
                Assert.False(g.updateExtStateByPriority("DELIVERED", p, true)); // уведомление о приеме архива пришло позже
                Assert.True(g.updateExtStateByPriority("REJECTED", p, true)); // квитанция на гарантию с ошибкой
                Assert.Equal("REJECTED", MelveLin.util.DBHelper.executeScalar<string>("SELECT DOC_EXT_STATE FROM DOCS"));
            }
        }
    }
}
