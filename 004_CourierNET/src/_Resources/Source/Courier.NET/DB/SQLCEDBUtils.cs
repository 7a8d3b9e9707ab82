/*
 * Maintenance routines for the local SQL Server Compact file named by DbName: zipped backups,
 * integrity checks, compaction, repair and an in-place upgrade from 3.5 to 4.0 format. Each
 * routine builds its own SqlCeEngine, and the upgrade uses the caller's connection string. Long
 * work is wrapped in the shared progress form. checkDBSQLCE chains the pieces: a visible verify, a
 * prefixed backup of the damaged file, setting aside the last plain backup, then repairDB with no
 * second check and no backup prompt. compactDB and repairDB also call verifyDB and may call
 * backupDB first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlServerCe;
using System.Security.Permissions;
using CourierNETLib;
using Courier.NET.GUI;
using MelveLin.GUI;
using MelveLin.util;
using System.Windows.Forms;
using Courier.NET.engine;

namespace Courier.NET.DB
{
    /// <summary>
    /// класс реализует основные алгоритмы работы с SQL CE
    /// </summary>
    public class SQLCEDBUtils
    {

        /// <summary>
        /// File formats told apart by the header value DetermineVersion reads; only SQLCE35 leads
        /// to an upgrade.
        /// </summary>
        private enum SQLCEVersion
        {
            SQLCE20,
            SQLCE30,
            SQLCE35,
            SQLCE40
        };

        /// <summary>
        /// Relative file name that the engines here open through "Data Source = " + DbName, and the
        /// file that backups zip.
        /// </summary>
        public static string DbName = "courier6.sdf";

        /// <summary>
        /// Shortcut that shows the completion message and uses no file prefix.
        /// </summary>
        public static bool backupDB(bool uniqueName)
        {
            return backupDB(uniqueName, false, "");
        }
        /// <summary>
        /// бэкап
        /// </summary>
        public static bool backupDB(bool uniqueName, bool silent, string prefix)
        {
            // Zips DbName into StartupPath/backup and returns true only if zipping finished. An
            // exception is reported to the user even in silent mode and yields false. The progress
            // form is hidden on both paths.
            CourierGUI gui = CourierEngine.Instance.getGUI();
            GenericArmGUI.showProgressForm("Резервное копирование БД...");
            bool res = false;
            try
            {
                Directory.CreateDirectory("backup");
                // With uniqueName the archive is named from the file stem plus a yy-MM-dd_HH-mm-ss
                // stamp, e.g. courier6_<stamp>.sdf. Otherwise it is just courier6.sdf, so every
                // plain backup targets backup/courier6.sdf.zip, the path checkDBSQLCE later
                // copies.
                string fn = uniqueName ? Path.GetFileNameWithoutExtension(DbName) + "_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + ".sdf" : DbName;
                List<string> lst = new List<string>();
                lst.Add(DbName);
                ZipUtils.zip(Application.StartupPath+"/backup/" + prefix + fn + ".zip", lst, 4);
                if (!silent)
                    gui.showMessage("Создана резервная копия БД с именем " + fn);
                res = true;
            }
            catch (Exception ex)
            {
                gui.showErrorMessage("Ошибка создания резервной копии БД", ex);
            }
            GenericArmGUI.hideProgressForm();
            return res;
        }

        /// <summary>
        /// сжатие
        /// </summary>
        public static void compactDB()
        {
            CourierGUI gui = CourierEngine.Instance.getGUI();
            // A silent enhanced verify gates compaction: a damaged file is only reported, never
            // compacted.
            if (!verifyDB(true))
                gui.showWarningMessage("База данных содержит ошибки нуждается в восстановлении!\r\nДо устранения ошибок ее оптимизация невозможна.");
            else
            {
                // The backup is optional and timestamped; compaction goes ahead whether or not the
                // user agreed to the backup.
                if (gui.showConfirmDlg("Рекомендуется создать резервную копию БД перед оптимизацией!"))
                    backupDB(true);

                GenericArmGUI.showProgressForm("Сжатие и оптимизация БД...");
                SqlCeEngine en = new SqlCeEngine("Data Source = " + DbName);
                en.Compact(null);
                GenericArmGUI.hideProgressForm();
                gui.showMessage("База данных успешно оптимизирована!");
            }
        }

        /// <summary>
        /// Default repair: verify first and offer a backup.
        /// </summary>
        public static bool repairDB()
        {
            return repairDB(true, true);
        }
        /// <summary>
        /// восстановление
        /// </summary>
        public static bool repairDB(bool verifyBeforeRepair, bool askForBackup)
        {
            bool res = false;
            CourierGUI gui = CourierEngine.Instance.getGUI();
            // When verification is requested and passes, returns true at once without touching the
            // file or showing the progress form.
            if (verifyBeforeRepair && verifyDB(true))
            {
                gui.showMessage("База данных не нуждается в восстановлении!");
                return true;
            }
            if(askForBackup && gui.showConfirmDlg("Рекомендуется создать резервную копию БД перед восстановлением!"))
                backupDB(true);
            
            GenericArmGUI.showProgressForm("Восстановление БД...");
            SqlCeEngine en = new SqlCeEngine("Data Source = " + DbName);
            try
            {
                // The first attempt insists on recovering every row and throws if it cannot.
                en.Repair("Data Source = courier6.sdf", RepairOption.RecoverAllOrFail);
                gui.showMessage("База данных успешно восстановлена!");
                res=true;
            }
            catch (Exception ex)
            {
                // The second pass runs only if the user agrees; it keeps whatever rows are
                // readable and may drop others. Declining leaves res false.
                if (gui.showErrorDlg("Ошибка восстановления базы данных: " + ex.Message +
                    "\r\nПроизвести восстановление БД с возможной потерей/порчей некоторой части данных?\r\n" +
                    "(В качестве альтернативы - Вы можете попытаться восстановить из каталога backup наиболее свежую резервную копию БД с именем recentCorrect_courier6.sdf.zip)."))
                {
                    try
                    {
                        en.Repair("Data Source = "+DbName, RepairOption.RecoverAllPossibleRows);
                        gui.showMessage("База данных восстановлена (возможна незначительная потеря данных)!");
                        res = true;
                    }
                    catch (Exception ex2)
                    {
                        gui.showErrorMessage("Восстановление завершилось ошибкой: " + ex2.Message + "\r\nОбратитесь в Центр поддержки клиентов!");
                    }

                }
            }
            GenericArmGUI.hideProgressForm();
            return res;
        }

        /// <summary>
        /// верификация
        /// </summary>
        public static bool verifyDB(bool silent)
        {
            // silent suppresses both the progress form and the result message; the Enhanced verify
            // result is returned unchanged in both modes.
            CourierGUI gui = CourierEngine.Instance.getGUI();
            if (!silent)
                GenericArmGUI.showProgressForm("Проверка целостности БД...");

            SqlCeEngine en = new SqlCeEngine("Data Source = " + DbName);
            bool res = en.Verify(VerifyOption.Enhanced);
            if (!silent)
                GenericArmGUI.hideProgressForm();
            if (silent)
                return res;
            else
            {
                if (!res)
                    gui.showWarningMessage("Вероятно, база данных повреждена и нуждается в восстановлении!");
                else
                    gui.showMessage("Проверка базы данных успешно завершена! Ошибок не обнаружено!");

                return res;
            }

        }

        /// <summary>
        /// проверить БД и при необходимости - восстановить
        /// </summary>
        /// <returns>true, если с БД все в порядке или ее удалось исправить</returns>
        public static bool checkDBSQLCE()
        {
            // The verify here is not silent, so the user has already seen the damage warning
            // before this longer explanation.
            CourierGUI gui = CourierGUI.Instance;
            bool verified = verifyDB(false);
            if (!verified)
            {
                gui.showWarningMessage("ПОЖАЛУЙСТА, ПРОЧИТАЙТЕ ВНИМАТЕЛЬНО список типичных причин, которые могут приводить к нарушению целостности БД, и постарайтесь не допускать их впредь:\r\n" +
                    "- внезапное отключение питания (используйте источники бесперебойного питания)\r\n"
                    + "- зависание операционной системы (\"синий экран\" и т.д.) - старайтесь поддерживать ОС в стабильном состоянии, устанавливайте сервис-паки и патчи\r\n"+
                    "- аппаратные проблемы с жестким диском (время от времени сканируйте его на наличие ошибок, отслеживайте статус SMART)\r\n"+
                    "- снятие АРМ через Диспечтер Задач в момент активного обмена данными с БД (постарайтесь никогда этого не делать без крайней необходимости)\r\n"+
                    "- сетевая работа с базой SQLCE, особенно при неполадках в сети (для сетевой многопользовательской работы, используйте БД MSSQL Server, версия Express которой бесплатна).");
                // Saves the damaged file, with a corruptedBeforeRepair_ prefix and a timestamp,
                // before repair modifies it.
                backupDB(true, true, "corruptedBeforeRepair_");
                try
                {
                    // Copies the last plain backup, backup/courier6.sdf.zip as written by
                    // backupDB(false), to a recentCorrect_ name. Any failure, such as no plain
                    // backup existing, is swallowed so repair still proceeds.
                    File.Copy("backup/"+DbName + ".zip", "backup/recentCorrect_" + DbName + ".zip", true);
                }
                catch (Exception)
                {
                }
                gui.showWarningMessage("Сейчас будет произведена попытка восстановления БД.\r\nЕе текущая копия будет сохранена в каталоег backup с именем corruptedBeforeRepair_*.zip, а последняя корректная копия - с именем recentCorrect_" + DbName + ".zip");
                // Repair skips its own verify and backup prompt, since both were just done; its
                // result becomes this method's result.
                return repairDB(false, false);
            }
            else
                return true;
        }

        /// <summary>
        /// Ensures the file exists and is in 4.0 format. A missing file is created through the
        /// adapter first, so the version check has a header to read. A 3.5 file is backed up and
        /// upgraded in place, and 2.0, 3.0 or 4.0 files are left unchanged. An unrecognized header
        /// throws from DetermineVersion.
        /// </summary>
        public static void UpgradeTo40IfNecessary(string sqlconn) 
        {
            if (!File.Exists(DbName)) CourierSQLCEDBAdapter.createDatabase(sqlconn); // новая установка: пустая БД по схеме
            SQLCEVersion version = DetermineVersion(DbName);
            if (version == SQLCEVersion.SQLCE35) {
                MessageBox.Show(Form.ActiveForm, "Сейчас будет произведено обновление БД " + DbName + " до версии SQLCE 4.0.\r\n"+
                    "Это очень ответственная операция, и она может занять какое-то время.\r\n"+
                    "Пожалуйста, не прерывайте работу программы, не выключайте компьютер и т.д., пока данная операция не будет завершена, иначе файл БД может быть испорчен!", "Обновление версии БД");
                // The silent, prefixed backup is made before Upgrade, so the 3.5 file is still
                // kept if conversion goes wrong.
                backupDB(true, true, "UpgradeFrom35_");
                SqlCeEngine en = new SqlCeEngine(sqlconn);
                GenericArmGUI.showProgressForm("Конвертация БД в формат SQLCE4.0...");
                RennefenLogger.info("Начало конвертации в SQLCE4.0...");
                // Upgrade and the following Verify use the caller's connection string, not DbName.
                en.Upgrade();
                GenericArmGUI.showProgressForm("Проверка целостности после конвертации...");
                RennefenLogger.info("Конвертация окончена. Проверяем целостность...");
                // A failed verify only warns; the converted file is kept and the method returns
                // normally.
                if (!en.Verify(VerifyOption.Enhanced))
                {
                    GenericArmGUI.hideProgressForm();
                    CourierGUI.Instance.showWarningMessage("Верификация БД после конвертации прошла с ошибкой. По возможности, обратитесь в Техподдержку!");
                }
                GenericArmGUI.hideProgressForm();
            }
        }

        /// <summary>
        /// Reads the 32-bit value at byte offset 16 of the file and maps it through the signature
        /// table.
        /// </summary>
        private static SQLCEVersion DetermineVersion(string filename)
        {
            var signatures = new Dictionary<int, SQLCEVersion>() {{0x73616261, SQLCEVersion.SQLCE20},{0x002DD714, SQLCEVersion.SQLCE30},{0x00357B9D, SQLCEVersion.SQLCE35},{0x003D0900, SQLCEVersion.SQLCE40}};
            int headerSignature = 0;
            try {
                // The file is opened only to read four bytes. A file shorter than 20 bytes makes
                // ReadInt32 throw, and the rethrow passes any I/O error to the caller.
                using (FileStream fs = new FileStream(filename, FileMode.Open)) {
                    fs.Seek(16, SeekOrigin.Begin);
                    using (BinaryReader reader = new BinaryReader(fs))   {
                        headerSignature = reader.ReadInt32();
                    }
                }
            } catch {
                throw;
            }
            // Any value not in the table ends in ApplicationException rather than a default
            // version.
            if (signatures.ContainsKey(headerSignature)) {
                return signatures[headerSignature];
            } else {
                throw new ApplicationException(@"Не удалось определить версию БД SQLCE, возможно, это не файл БД!");
            }
        } 
    }
}
