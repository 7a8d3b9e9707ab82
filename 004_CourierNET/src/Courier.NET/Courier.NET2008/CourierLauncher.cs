/*
 * Starts the desktop application. It builds cross-process mutex names from the product code name,
 * passes a bitness-specific DLL folder to FileUtils, applies a pending update archive, and then
 * either hands off to the updater or runs the main form. The first command-line argument selects
 * developer mode or the update-and-restart path, and "-nomutex" anywhere on the command line skips
 * the single-instance checks. The main mutex is held while the main form runs and is released in
 * the finally block only when it was acquired.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using MelveLin.util;
using MelveLin.engine;
using Courier.NET.engine;

namespace CourierNETLib
{
    public class CourierLauncher
    {
        /// <summary>
        /// Named after the product code name and owned while the main form runs, so a second launch
        /// finds it taken.
        /// </summary>
        static Mutex mutex;
        /// <summary>
        /// Shared by name with the diagnostic utility; the launcher only probes this mutex and
        /// releases it at once.
        /// </summary>
        static Mutex mutex1;
        const string DEFAULT_MUTEX_NAME = "Courier.NET";        

        /// <summary>
        /// Reads the codename attribute of the first ProductInfo element in config/settings.xml
        /// under the startup folder. DEFAULT_MUTEX_NAME is passed as the fallback argument and is
        /// also returned from the catch on any exception, such as a missing file.
        /// </summary>
        public static String getMainAppCodeName()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.StartupPath + "/config/settings.xml");
                return XmlUtil.getAttrValue(doc.GetElementsByTagName("ProductInfo")[0], "codename", DEFAULT_MUTEX_NAME);
            }
            catch
            {
                return DEFAULT_MUTEX_NAME;
            }
        }

        /// <summary>
        /// Prefixes the target name with the code name unless that is the default: code name "Demo"
        /// gives "Demo.CourierDoctor", while the default gives plain "CourierDoctor".
        /// </summary>
        static String getMutexName(String mainMutexName, String targetMutexName)
        {
            if (mainMutexName != DEFAULT_MUTEX_NAME)
            {
                return mainMutexName + "." + targetMutexName;
            }
            else return targetMutexName;
        }

        public static void start()
        {
            String productCodeName = getMainAppCodeName();
            mutex = new Mutex(initiallyOwned: false, name: productCodeName);
            mutex1 = new Mutex(initiallyOwned: false, name: getMutexName(productCodeName, "CourierDoctor"));

            //Задаем рабочий каталог для разных платформ
            string path = Application.StartupPath;
            if (Environment.Is64BitProcess)
            {
                RennefenLogger.info("Задаем каталог DLL для 64-разрядного процесса: " + path + "\\x64");
                FileUtils.SetDllDirectory(path + "\\x64");
            }
            else
            {
                RennefenLogger.info("Задаем каталог DLL для 32-разрядного процесса: " + path + "\\x86");
                FileUtils.SetDllDirectory(path + "\\x86");
            }

            // The archive name is relative, so it is looked up in the current working directory,
            // while its contents go into the startup folder. It is deleted only after a successful
            // unzip, and a failure is shown to the user but does not stop startup.
            if (File.Exists("criticalupdate.zip"))
            {
                try
                {
                    using (FileStream fis = new FileStream("criticalupdate.zip", FileMode.Open, FileAccess.Read))
                    {
                        ZipUtils.unzip(fis, path);
                    }
                    File.Delete("criticalupdate.zip");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось распаковать и обновить пакет criticalupdates.zip.\r\nОбратитесь в Службу Поддержки за помощью!\r\n" + ex.Message);
                }
            }

            MultiCoreJITOptimizer.initMultiCoreJIT(Application.ProductName);

            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Index 0 is the executable path, so only index 1 is checked for -devmode or
            // -updateandrestart.
            if (commandLineArgs.Length > 1)
            {
                GenericArmEngine.devMode = commandLineArgs[1].Equals("-devmode");

                // Refreshes the updater, applies updateSettings.xml if present, and starts
                // CourierUpdater.exe with -auto plus every argument after the second, each one
                // quoted. For the arguments a and b c this gives -auto "a" "b c". It returns
                // before the mutex checks, so this path takes no instance lock.
                if (commandLineArgs[1].Equals("-updateandrestart"))
                {
                    CourierEngine.updateCourierUpdaterFileStatic();
                    if (File.Exists("updateSettings.xml")) GenericArmEngine.updateSettingsStatic("updateSettings.xml");
                    String extArgs = "";
                    for (int i = 2; i < commandLineArgs.Length; i++)
                    {
                        extArgs += " \"" + commandLineArgs[i] + "\"";
                    }
                    Process.Start("CourierUpdater.exe", "-auto" + extArgs);
                    return;
                }
            }

            // Set only after devMode has its final value, so developer mode also turns on
            // collecting unseen warnings.
            RennefenLogger.collectUnseenWarnings = GenericArmEngine.devMode;
            if (!commandLineArgs.Contains("-nomutex")) 
            { 
                // Waits up to one second for the main mutex; failing to get it means another
                // instance owns it.
                if (!mutex.WaitOne(1000, false))
                {
                    MessageBox.Show("Приложение уже запущено! Данный экземпляр будет закрыт.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else if (!mutex1.WaitOne(1000, false))
                {
                    MessageBox.Show("Запущена утилита восстановления и диагностики. Основное ПО и утилита не должны запускаться одновременно!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    // Taking and at once releasing the diagnostic mutex only proves that the
                    // utility is not running; the launcher does not keep it.
                    mutex1.ReleaseMutex();
                }
            }

            try
            {
                // Both handlers log the message and stack trace and then show the error. Their own
                // empty catch swallows any failure while reporting, so a handler cannot throw
                // again.
                Application.ThreadException += (s, e) =>
                {
                    try
                    {
                        RennefenLogger.error(e.Exception.Message + "\r\n" + e.Exception.StackTrace);
                        MessageBox.Show(Form.ActiveForm, e.Exception.Message);
                    }
                    catch { }
                };
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    try
                    {
                        Exception ex = (Exception)e.ExceptionObject;
                        RennefenLogger.error(ex.Message + "\r\n" + ex.StackTrace);
                        MessageBox.Show(Form.ActiveForm, e.ExceptionObject.ToString());
                    }
                    catch { }
                };
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    Application.Run(new Courier.NET.CourierNETMainForm());
                }
                catch (ObjectDisposedException ex)
                {
                    // This exception is expected while the GUI restarts for an update and is then
                    // only logged. Otherwise it is wrapped in a new Exception, with the original
                    // as the inner exception, and rethrown.
                    if (Courier.NET.GUI.CourierGUI.isRestartingForUpdateApp) RennefenLogger.info("Штатное исключение ObjectDisposedException"); else
                    throw new Exception("Ошибка (обычно связана с рестартом приложения при наличии активных модальных окон)", ex);
                }
            }
            finally
            {
                // Uses the same condition as the acquisition, so ReleaseMutex is called only when
                // WaitOne ran.
                if (!commandLineArgs.Contains("-nomutex")) 
                { 
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
