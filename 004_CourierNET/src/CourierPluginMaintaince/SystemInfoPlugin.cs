/*
 * Opens crypto provider control panels and the MMC console, starts and queries Windows services,
 * and reports crypto provider versions and system details. Program launches go through run, which
 * logs a failure and rethrows it. The service helpers catch every exception and turn it into false
 * or a not-installed text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using MelveLin.Utils;
using MelveLin.util;

namespace CourierPluginMaintaince
{
    /// <summary>
    /// Обслуживание рабочего места: панели управления СКЗИ, консоль MMC, состояние и запуск служб Windows, сведения о системе в журнал.
    /// </summary>
    public static class SystemInfoPlugin
    {
        /// <summary>
        /// A failure is logged here with the exact command line and then rethrown, so callers still
        /// get the exception.
        /// </summary>
        static void run(string file, string args = "")
        {
            try { Process.Start(file, args); }
            catch (Exception ex) { RennefenLogger.error("Не удалось запустить " + file + " " + args, ex); throw; }
        }

        public static void OpenCryptoProCPL() { run("control.exe", "cpconfig.cpl"); }

        public static void OpenVipNetCPL() { run("control.exe", "vipnetcsp.cpl"); }

        /// <summary>Консоль управления: по умолчанию - сертификаты пользователя</summary>
        public static void RunMMC(string snapIn = "certmgr.msc") { run("mmc.exe", "\"" + snapIn + "\""); }

        public static bool startService(string name)
        {
            try
            {
                using (ServiceController sc = new ServiceController(name))
                {
                    // A service that is already running is left alone and counts as success.
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        // Waits at most 30 seconds; a timeout throws into the catch below and
                        // returns false, even though the service may still finish starting later.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                RennefenLogger.error("Не удалось запустить службу " + name, ex);
                return false;
            }
        }

        /// <summary>"Работает", "Остановлен", ... или "Не установлен!"; displayName - отображаемое имя службы</summary>
        public static string queryServiceState(string name, out string displayName)
        {
            // Set before the lookup so that a missing service still reports the name it was asked
            // for.
            displayName = name;
            try
            {
                using (ServiceController sc = new ServiceController(name))
                {
                    // Reading DisplayName or Status of a service that does not exist throws, and
                    // the catch turns that into the not-installed text.
                    displayName = sc.DisplayName;
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Running: return "Работает";
                        case ServiceControllerStatus.Stopped: return "Остановлен";
                        case ServiceControllerStatus.Paused: return "Приостановлен";
                        // Pending states such as StartPending and StopPending all end up here.
                        default: return "Запускается или останавливается";
                    }
                }
            }
            catch (Exception) { return "Не установлен!"; }
        }

        /// <summary>версия КриптоПро CSP из реестра; "Файлы не обнаружены", если не установлен</summary>
        public static string getCryptoProVersionFromRegister() { return CSPInfoUtil.getCryptoProVersionFromRegistry() ?? "Файлы не обнаружены"; }

        public static string getVipNetVersion() { return CSPInfoUtil.getVipNetVersion() ?? ""; }

        public static void logMainDiagInfo()
        {
            // A missing crypto provider version is logged as "нет" rather than as empty text.
            RennefenLogger.info("ОС: " + SysInfoUtil.getOSVersion() + "; .NET: " + SysInfoUtil.getDotNetFrameworkVersion()
                + "; КриптоПро: " + (CSPInfoUtil.getCryptoProVersionFromRegistry() ?? "нет") + "; ViPNet: " + (CSPInfoUtil.getVipNetVersion() ?? "нет")
                + "; каталог: " + Directory.GetCurrentDirectory());
        }
    }
}
