using System;
using System.IO;
using System.Text;
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.xmlchecker;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Проверщик отчетов ФНС (006): запуск программы, XML- и текстовый формат, заголовки, правила.</summary>
    [Collection("MNSXMLChecker")]
    public class MNSXMLCheckerTests : IDisposable
    {
        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        const string IdFile = "NO_PRIB_7701_7701_7701234560770101001_20240115_1A2B3C";
        readonly string dir = Path.Combine(Path.GetTempPath(), "mnschk" + Guid.NewGuid().ToString("N"));
        readonly string cwd = Environment.CurrentDirectory;

        public MNSXMLCheckerTests()
        {
            Directory.CreateDirectory(dir);
            // программа читает XDesc из текущего каталога
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(d.FullName, "004_CourierNET", "app", "XDesc"))) d = d.Parent;
            Environment.CurrentDirectory = Path.Combine(d.FullName, "004_CourierNET", "app");
        }

        public void Dispose() { Environment.CurrentDirectory = cwd; }

        static string Report(string idFile, string inn = "7701234560", string kpp = "770101001", string ogrn = "1027700123450",
            string vidNal = "1", string sum = "2000", string enc = "windows-1251") =>
            $"<?xml version=\"1.0\" encoding=\"{enc}\"?>\n<Файл ИдФайл=\"{idFile}\" ВерсПрог=\"Тест 1.0\" ВерсФорм=\"5.01\">\n" +
            "<Документ КНД=\"1151006\" ДатаДок=\"15.01.2024\" Период=\"34\" ОтчетГод=\"2023\" КодНО=\"7701\" НомКорр=\"0\">\n" +
            $"<СвНП><НПЮЛ НаимОрг=\"ООО Ромашка\" ИННЮЛ=\"{inn}\" КПП=\"{kpp}\" ОГРН=\"{ogrn}\"/></СвНП>\n" +
            "<Подписант ПрПодп=\"1\"><ФИО Фамилия=\"Иванов\" Имя=\"Иван\" Отчество=\"Иванович\"/></Подписант>\n" +
            $"<НалПриб ВидНал=\"{vidNal}\" НалБаза=\"10000\" СумНал=\"{sum}\"/>\n</Документ>\n</Файл>\n";

        string RunMain(string name, string content, Encoding enc)
        {
            string file = Path.Combine(dir, name + ".xml"), user = Path.Combine(dir, name + ".user.err");
            File.WriteAllBytes(file, enc.GetBytes(content));
            MNSXMLChecker.main(new[] { file, user, Path.Combine(dir, name + ".sys.err") });
            return File.ReadAllText(user, Cp1251);
        }

        [Fact]
        public void VersionIsPrinted()
        {
            string outFile = Path.Combine(dir, "ver.txt");
            java.lang.System.setOut(new java.io.PrintStream(new java.io.File(outFile)));
            MNSXMLChecker.main(new[] { "-ver" });
            Assert.Equal("Версия: 2.2.3", File.ReadAllText(outFile, Cp1251).Trim());
        }

        [Fact]
        public void XmlReportIsCheckedBySchemaScriptAndHeader()
        {
            Assert.DoesNotContain("Ошибка", RunMain(IdFile, Report(IdFile), Cp1251));

            string bad = RunMain(IdFile.Replace("1A2B3C", "BAD"), Report("WRONG", inn: "7701234561", kpp: "77010100Z",
                ogrn: "1027700123451", vidNal: "7", sum: "2500"), Cp1251);
            Assert.Contains("Значение ИдФайл [WRONG] должно совпадать с именем файла", bad);
            Assert.Contains("Реквизит ИННЮЛ: Ошибка в контрольном разряде", bad);
            Assert.Contains("Реквизит КПП:", bad);
            Assert.Contains("Реквизит ОГРН: Ошибка в контрольном разряде", bad);
            Assert.Contains("Значение ВидНал [7] отсутствует в справочнике VIDNAL", bad);
            Assert.Contains("Нарушено контрольное соотношение", bad);

            string utf = IdFile.Replace("1A2B3C", "UTF");
            Assert.Contains("[FATAL]Обнаружена кодировка UTF-8", RunMain(utf, Report(utf, enc: "UTF-8"), Encoding.UTF8));

            string xsd = IdFile.Replace("1A2B3C", "XSD");
            Assert.Contains("ИННЮЛТип", RunMain(xsd, Report(xsd, inn: "770123456"), Cp1251));
        }
    }
}
