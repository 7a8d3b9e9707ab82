/*
 * Exercises the tax-report checker from several sides: the command-line entry that checks an XML
 * file and writes error files, the text-format checker and its digest, header readers chosen by
 * file name, value masks, period arithmetic, condition-script translation and the format schema's
 * block order. Each instance makes a private temp folder and switches the process's current
 * directory to the program folder, because format descriptions are opened by the relative name
 * XDesc. Report produces a valid XML report whose optional arguments each break one rule, and
 * RunMain feeds it through main and returns the user-facing error text.
 */
using System;
using System.IO;
using System.Text;
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.xmlchecker;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Проверщик отчетов ФНС (006): запуск программы, XML- и текстовый формат, заголовки, правила.</summary>
    [Collection("Program")]
    public class MNSXMLCheckerTests : IDisposable
    {
        /// <summary>
        /// Windows-1251 is the encoding of both the XML reports written here and the error files
        /// read back.
        /// </summary>
        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        /// <summary>
        /// The checker compares ИдФайл with the file name, so Report and RunMain get the same
        /// identifier wherever a clean pass is expected.
        /// </summary>
        const string IdFile = "NO_PRIB_7701_7701_7701234560770101001_20240115_1A2B3C";
        readonly string dir = Path.Combine(Path.GetTempPath(), "mnschk" + Guid.NewGuid().ToString("N"));
        readonly string cwd = Environment.CurrentDirectory;

        public MNSXMLCheckerTests()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = ProgramFolder.App; // программа читает XDesc из текущего каталога
        }

        /// <summary>
        /// The directory is restored before the folder is deleted so later tests do not start
        /// inside the program folder.
        /// </summary>
        public void Dispose() { Environment.CurrentDirectory = cwd; Directory.Delete(dir, true); }

        /// <summary>
        /// With the defaults the report passes every check, as the first assertion of
        /// XmlReportIsCheckedBySchemaScriptAndHeader shows. Each argument swaps one attribute so a
        /// test can trigger one message. enc changes only the declaration; the bytes are encoded by
        /// whatever RunMain is given.
        /// </summary>
        static string Report(string idFile, string inn = "7701234560", string kpp = "770101001", string ogrn = "1027700123450",
            string vidNal = "1", string sum = "2000", string enc = "windows-1251") =>
            $"<?xml version=\"1.0\" encoding=\"{enc}\"?>\n<Файл ИдФайл=\"{idFile}\" ВерсПрог=\"Тест 1.0\" ВерсФорм=\"5.01\">\n" +
            "<Документ КНД=\"1151006\" ДатаДок=\"15.01.2024\" Период=\"34\" ОтчетГод=\"2023\" КодНО=\"7701\" НомКорр=\"0\">\n" +
            $"<СвНП><НПЮЛ НаимОрг=\"ООО Ромашка\" ИННЮЛ=\"{inn}\" КПП=\"{kpp}\" ОГРН=\"{ogrn}\"/></СвНП>\n" +
            "<Подписант ПрПодп=\"1\"><ФИО Фамилия=\"Иванов\" Имя=\"Иван\" Отчество=\"Иванович\"/></Подписант>\n" +
            $"<НалПриб ВидНал=\"{vidNal}\" НалБаза=\"10000\" СумНал=\"{sum}\"/>\n</Документ>\n</Файл>\n";

        /// <summary>
        /// Writes content as name.xml under dir and passes main the source file, the user error
        /// file and the system error file in that order. It returns the user file decoded as
        /// Windows-1251.
        /// </summary>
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
            // Java-side standard output is sent to a file so the version line printed for -ver can
            // be read back.
            java.lang.System.setOut(new java.io.PrintStream(new java.io.File(outFile)));
            MNSXMLChecker.main(new[] { "-ver" });
            Assert.Equal("Версия: 2.2.3", File.ReadAllText(outFile, Cp1251).Trim());
        }

        [Fact]
        public void XmlReportIsCheckedBySchemaScriptAndHeader()
        {
            // A clean run leaves no line containing Ошибка.
            Assert.DoesNotContain("Ошибка", RunMain(IdFile, Report(IdFile), Cp1251));

            // The file name ends in BAD while ИдФайл is WRONG, and INN, KPP, OGRN, ВидНал and the
            // tax sum are each altered. Each assertion below then finds the message for one of
            // these changes in the same single run.
            string bad = RunMain(IdFile.Replace("1A2B3C", "BAD"), Report("WRONG", inn: "7701234561", kpp: "77010100Z",
                ogrn: "1027700123451", vidNal: "7", sum: "2500"), Cp1251);
            Assert.Contains("Значение ИдФайл [WRONG] должно совпадать с именем файла", bad);
            Assert.Contains("Реквизит ИННЮЛ: Ошибка в контрольном разряде", bad);
            Assert.Contains("Реквизит КПП:", bad);
            Assert.Contains("Реквизит ОГРН: Ошибка в контрольном разряде", bad);
            Assert.Contains("Значение ВидНал [7] отсутствует в справочнике VIDNAL", bad);
            Assert.Contains("Нарушено контрольное соотношение", bad);

            string utf = IdFile.Replace("1A2B3C", "UTF");
            // A file declared and encoded as UTF-8 is reported with a FATAL line naming that
            // encoding.
            Assert.Contains("[FATAL]Обнаружена кодировка UTF-8", RunMain(utf, Report(utf, enc: "UTF-8"), Encoding.UTF8));

            string xsd = IdFile.Replace("1A2B3C", "XSD");
            // A nine-digit INN fails the schema type, so the message names ИННЮЛТип instead of
            // reporting a check-digit error.
            Assert.Contains("ИННЮЛТип", RunMain(xsd, Report(xsd, inn: "770123456"), Cp1251));
        }

        /// <summary>
        /// The text format has one Name:value per line and blocks ended by ###, with @@@ and ===
        /// closing the file.
        /// </summary>
        const string TextDoc = "ИдФайл:7701234560**77010100120240115120000\nТипИнф:ОТЧЕТНОСТЬНП\nВерсФорм:3.00\nИдПол:7701\n" +
            "КолДок:1\nНаимОтпрЮл:ООО РОМАШКА\nТелОтпр:4951234567\n###\nИдДок:7701234560**770101001202300000001\n" +
            "КНД:1151001\nВерФОтч:3.00\nПризВидДок:1\nПризПериодОтч:3\nНомерПериодОтч:04\nГодПериодОтч:2023\nКодНО:7701\n" +
            "ИННЮЛ:7701234560\nКППЮЛ:770101001\nНаимОрг:ООО РОМАШКА\n###\nКБК:18210301000011000110\nОКАТО:45286555000\n" +
            "СумНалУпл:1000\nСумНалВозм:0\nДатаУпл:20.01.2024\n###\n@@@\n===\n";

        [Fact]
        public void TextReportIsCheckedAndDigested()
        {
            var checker = new MNSFormatChecker("XDesc");
            string file = Path.Combine(dir, "report.txt");
            // The file check reads the bytes in code page 866, while checkDocument below takes the
            // same text as a string.
            File.WriteAllBytes(file, Encoding.GetEncoding(866).GetBytes(TextDoc));
            // size() is the number of errors found, so zero means the report passed.
            Assert.Equal(0, checker.checkDocFile(file).size());
            // The digest of the last check lists payers; getInfo is queried with a lower-case key
            // although the document writes ИННЮЛ.
            var payer = (com.rennefen.mns.formatchecker.doc.SimpleMNSPayer)checker.getFileDigest().getPayers().get(0);
            Assert.Equal("7701234560", payer.getInfo().get("иннюл"));
            // getKbkLists holds lists of values; the first value of the first list is the КБК
            // line.
            var kbk = (com.rennefen.mns.formatchecker.util.MNSLineReqValue)((java.util.List)payer.getKbkLists().get(0)).get(0);
            Assert.Equal("18210301000011000110", kbk.getValue());

            // Four edits give one asserted message each: a wrong INN check digit, a nonzero
            // СумНалВозм next to СумНалУпл 1000, a removed ДатаУпл line, and КолДок 2 with one
            // document present.
            var errors = checker.checkDocument(TextDoc.Replace("ИННЮЛ:7701234560", "ИННЮЛ:7701234561")
                .Replace("СумНалВозм:0", "СумНалВозм:5").Replace("ДатаУпл:20.01.2024\n", "").Replace("КолДок:1", "КолДок:2"));
            string all = "";
            for (var it = errors.iterator(); it.hasNext(); )
            {
                var e = (com.rennefen.mns.formatchecker.intf.IMNSFormatError)it.next();
                all += e.getErrorLine() + ":" + e.getErrorDesc() + "\n";
            }
            Assert.Contains("17:Неверное значение реквизита ИННЮЛ: Ошибка в контрольном разряде", all);
            Assert.Contains("реквизит ДатаУпл", all);
            Assert.Contains("не могут быть указаны одновременно", all);
            Assert.Contains("Количество документов в файле (1) не совпадает со значением КолДок (2)", all);
        }

        [Fact]
        public void HeaderReaderIsPickedByFilePrefix()
        {
            var cache = new MNSFormatCache("XDesc");
            // Lifespan data is loaded before any header reader is built from this cache.
            cache.loadLifespan();
            // Readers without a period report the current year, so the expected year is computed
            // at run time.
            string year = DateTime.Now.Year.ToString();
            // Columns are the file-name prefix, the expected reader class, the document's root
            // element, the expected period code and the expected year.
            var cases = new[] {
                new[] { "NO_PRIB_", "MNSXMLHeaderReader", "Документ", "34", "2023" },
                new[] { "ON_ZVLRPOK_", "TCZayavHeaderReader", "Документ", "99", year },
                new[] { "ON_OPDOCNO_", "SFOpisHeaderReader", "Документ", "99", year },
                new[] { "ON_INSCHET_", "INSCHETHeaderReader", "Документ", "34", "2023" },
                new[] { "ON_SFAKT_", "MNSXMLHeaderReaderNoPeriod", "Документ", "99", year },
                new[] { "ON_SCHFDOPPOK_", "KNDInfPokHeaderReader", "ИнфПок", "99", year },
                new[] { "UT_UVKNRSD_", "MNSXMLHeaderReader", "Документ", "34", "2023" },
                new[] { "SR_", "UT229HeaderReader", "Документ", "99", year } };
            foreach (var c in cases)
            {
                // Only the file-name prefix differs between cases, so it alone decides which
                // reader is returned.
                MNSXMLHeaderReader reader = MNSXMLHeaderReaderFactory.createHeaderReader(c[0] + "7701_7701_X.xml", cache);
                Assert.Equal(c[1], reader.GetType().Name);
                // Документ is renamed for readers that expect another root. The Период attribute
                // is dropped when the expected code is 99. Those readers then return 99 and the
                // current year even though ОтчетГод is still 2023.
                string xml = Report(c[0] + "X").Replace("Документ", c[2]).Replace("Период=\"34\"", c[3] == "34" ? "Период=\"34\"" : "");
                // The reader's error message is appended to the assertion message so a failed
                // parse shows its reason.
                Assert.True(reader.parseHeaders(Cp1251.GetBytes(xml)), c[0] + reader.getErrorMsg());
                // The prefix heads both arrays so a mismatch names the failing case.
                Assert.Equal(new[] { c[0], "1151006", "5.01", "7701234560", "770101001", "7701", c[3], c[4] }, new[] { c[0], reader.getKnd(),
                    reader.getFormatVersion(), reader.getTaxpayerINN(), reader.getTaxpayerKPP(), reader.getTaxcode(), reader.getPeriodCode(), reader.getPeriodYear() });
            }
            MNSXMLHeaderReader ndfl = MNSXMLHeaderReaderFactory.createHeaderReader("X.xml", cache); // КНД справки 2-НДФЛ - по корневому элементу
            ndfl.parseHeaders(Cp1251.GetBytes("<?xml version=\"1.0\" encoding=\"windows-1251\"?><НДФЛ2><Документ ОтчетГод=\"2023\"/></НДФЛ2>"));
            Assert.Equal("1151078", ndfl.getKnd());
        }

        [Fact]
        public void MaskCheckersApplyChecksumsLengthsAndAlternatives()
        {
            var cache = new MNSFormatCache("XDesc");
            // getCheckerForMask builds a checker from a mask string; checkValue returns null for
            // an accepted value and a message otherwise.
            Func<string, string, string> check = (mask, value) => cache.getCheckerForMask(mask).checkValue(value);
            Assert.Null(check("I3(10)", "7701234560"));
            Assert.Equal("Ошибка в контрольном разряде", check("I3(10)", "7701234561"));
            // This mask accepts letters in positions five and six but not in position seven, and
            // rejects a value made only of ones.
            Assert.Null(check("I4(9)", "7701AB001"));
            Assert.NotNull(check("I4(9)", "770101Z01"));
            Assert.Equal("Не должен состоять из одних нулей или единиц", check("I4(9)", "111111111"));
            Assert.Null(check("I6(13)", "1027700123450"));
            Assert.Equal("Ошибка в контрольном разряде", check("I6(13)", "1027700123451"));
            Assert.Null(check("I7(15)", "304770000012347"));
            // A 13-digit value does not satisfy the 15-character mask.
            Assert.NotNull(check("I7(15)", "1027700123450"));
            // 29.02.2024 is a leap day and passes; 31.02.2023 does not exist and fails.
            Assert.Null(check("D(10)", "29.02.2024"));
            Assert.Equal("Дата не соответствует формату", check("D(10)", "31.02.2023"));
            Assert.NotNull(new com.rennefen.mns.formatchecker.mask.DateMaskChecker("dd.MM.yyyy").checkValue("31.02.2023")); // checkDate скриптов
            // Alternatives are separated by |, and an empty value matches E(0).
            Assert.Null(check("T(5)|E(0)", ""));
            Assert.Contains("ни одному из вариантов", check("K(2)|N(1)", "ABC"));
            var kbk = new com.rennefen.mns.formatchecker.mask.KBKChecker();
            // KBK values of 7 and 20 digits pass; 17 digits or a letter fail.
            Assert.True(kbk.check("1821010") && kbk.check("18210101011011000110"));
            Assert.False(kbk.check("18210101011011000") || kbk.check("182101A"));
        }

        [Fact]
        public void PeriodsAreComputedFromCodeTypeAndYear()
        {
            var f = new java.text.SimpleDateFormat("dd.MM.yyyy");
            Func<java.util.Date, string> s = d => f.format(d);
            // The arguments are period code, period type and year. Type 3 with code 4 gives the
            // fourth quarter, type 1 with code 2 gives February, ending on the 29th in 2024, and
            // type 0 gives the whole year.
            Assert.Equal("01.10.2023-31.12.2023", s(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodStart(4, 3, 2023)) + "-" +
                s(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodEnd(4, 3, 2023)));
            Assert.Equal("01.02.2024-29.02.2024", s(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodStart(2, 1, 2024)) + "-" +
                s(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodEnd(2, 1, 2024)));
            Assert.Equal("01.01.2023-31.12.2023", s(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodStart(1, 0, 2023)) + "-" +
                s(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodEnd(1, 0, 2023)));
        }

        [Fact]
        public void ConditionScriptsAreTranslatedAndBadOnesRejected()
        {
            // Collects the requisite names a script refers to; the same list is passed to every
            // parse and constructor call below.
            var ids = new java.util.ArrayList();
            // Translation: not becomes !, empty(X) becomes
            // jsHelper.isEmpty(jsHelper.getValue('X')), and becomes &&, or becomes ||, bare names
            // are wrapped in getValue, and a double-quoted string becomes single-quoted. КБК and
            // СумНал give the two ids.
            Assert.Equal("! jsHelper.isEmpty(jsHelper.getValue('КБК'))  &&  jsHelper.getValue('СумНал') > 0 || 'Ошибка А' == ''",
                com.rennefen.mns.formatchecker.script.MNSConditionScript.parseConditionScript("not empty(КБК) and СумНал > 0 or \"Ошибка А\" == ''", ids));
            Assert.Equal(2, ids.size());
            // xor is translated to !=.
            Assert.Equal("jsHelper.getValue('А')  !=  jsHelper.getValue('Б')",
                com.rennefen.mns.formatchecker.script.MNSConditionScript.parseConditionScript("А xor Б", ids));
            // A well-formed script constructs without throwing.
            new com.rennefen.mns.formatchecker.script.MNSConditionScript("А xor Б", ids);
            // The error message carries the translated text, so the input "and or" shows up as &&
            // ||.
            var e = Assert.ThrowsAny<java.lang.Exception>(() => new com.rennefen.mns.formatchecker.script.MNSConditionScript("А and or Б", ids));
            Assert.Contains("&&  ||", e.getMessage());
        }

        [Fact]
        public void FormatDescriptionGivesBlockOrder()
        {
            var cache = new MNSFormatCache("XDesc");
            cache.loadLifespan();
            // Schema for КНД 1151001, format 3.00; an unknown version throws at the last assertion
            // with a message about the missing template.
            var schema = cache.getSchema("1151001", "3.00");
            var header = schema.getBlockForRequisite("иддок");
            var section = schema.getBlockForRequisite("КБК");
            Assert.Equal("Раздел 1", section.getChapter().getName());
            // isCorrectSequence(previous, next) uses null for the start and end of the document.
            // The header may open the document and be followed by the section; the section may
            // repeat and may close the document.
            Assert.True(schema.isCorrectSequence(null, header) && schema.isCorrectSequence(header, section)
                && schema.isCorrectSequence(section, section) && schema.isCorrectSequence(section, null));
            // The section may not open the document, the header may not follow the section, and
            // the header may not close it.
            Assert.False(schema.isCorrectSequence(null, section) || schema.isCorrectSequence(section, header) || schema.isCorrectSequence(header, null));
            Assert.Contains("отсутствует шаблон проверки", Assert.ThrowsAny<java.lang.Exception>(() => cache.getSchema("1151001", "2.00")).getMessage());
        }

        [Fact]
        public void CaseInsensitiveMapIgnoresCaseOfStringKeys()
        {
            // Keys differing only in case share one entry: the second put replaces the first, and
            // a lower-case get finds it. The integer key 5 is stored as usual, giving size 2.
            var map = new com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
            map.put("ИдФайл", "1");
            map.put("ИДФАЙЛ", "2");
            map.put(5, "5");
            Assert.Equal("2", map.get("идфайл"));
            Assert.Equal("5", map.get(5));
            Assert.Equal(2, map.size());
        }

        [Fact]
        public void TextReport201IsCheckedThroughPayerAndFormBlocks()
        {
            // Version 2.01 keeps payer details and form details in blocks of their own, each ended
            // by ###.
            string doc = "ИдФайл:7701234560**77010100120240115120000\nТипИнф:ОТЧЕТНОСТЬНП\nВерсФорм:2.01\nИдПол:7701\nКолДок:1\n" +
                "НаимОтпрЮл:ООО РОМАШКА\nТелОтпр:4951234567\n###\nИдДок:7701234560**770101001202300000001\nДатаДок:15.01.2024\n" +
                "КодНО:7701\nНаимОИВ:\nДокПредст:1\nСвидетельство:,,\nОКВЭД:\nКолФОтч:1\n###\nНаимЮЛПол:ООО РОМАШКА\n" +
                "ИННЮЛ:7701234560\nКППЮЛ:770101001\nОГРН:1027700123450\nПризАдр:1\nАдрЮр:643,101000,77,,МОСКВА,,ТВЕРСКАЯ УЛ,1,,1\n###\n" +
                "ФИОРук:ИВАНОВ,ИВАН,ИВАНОВИЧ\nИННРук:\nТелРук:4951234567\nУдЛичнРук:21,4500 123456\nДатаУдЛичнРук:01.01.2010\n" +
                "АдрМЖРукРФ:643,101000,77,,МОСКВА,,ТВЕРСКАЯ УЛ,2,,3\nФИОБух:,,\nФИОУпПред:,,\n###\nПризФОтч:1\nКНД:1151001\n" +
                "ВерФОтч:2.01\nНачПериодОтч:01.10.2023\nКонПериодОтч:31.12.2023\n###\nКБК:18210301000011000110\nОКАТО:45286555000\n" +
                "СумНалУпл:0\nСумНалВозм:0\n###\n@@@\n===\n";
            var checker = new MNSFormatChecker("XDesc");
            Assert.Equal(0, checker.checkDocument(doc).size());
            var payer = (com.rennefen.mns.formatchecker.doc.SimpleMNSPayer)checker.getFileDigest().getPayers().get(0);
            // Here the info key is spelled exactly as in the document.
            Assert.Equal("ООО РОМАШКА", payer.getInfo().get("НаимЮЛПол"));
            // A period from 01.11.2023 to 31.12.2023 spans two months, which is neither one month
            // nor one quarter, and it is the only error.
            var errors = checker.checkDocument(doc.Replace("НачПериодОтч:01.10.2023", "НачПериодОтч:01.11.2023"));
            Assert.Equal(1, errors.size());
            Assert.Contains("не является ни месяцом, ни кварталом", ((com.rennefen.mns.formatchecker.intf.IMNSFormatError)errors.get(0)).getErrorDesc());
        }
    }
}
