/*
 * Builds OS and runtime version strings, adding the Linux distribution name and a Mono mark where
 * found.
 */
using System;
using System.IO;

namespace MelveLin.util
{
    /// <summary>Сведения о системе для журнала и сервера обновлений</summary>
    public static class SysInfoUtil
    {
        public static string getOSVersion()
        {
            string name = Environment.OSVersion.VersionString;
            // Where /etc/os-release exists, the PRETTY_NAME value is appended without quotes; 12
            // is the length of "PRETTY_NAME=".
            if (File.Exists("/etc/os-release"))
                foreach (string l in File.ReadAllLines("/etc/os-release"))
                    if (l.StartsWith("PRETTY_NAME=")) name += " (" + l.Substring(12).Trim('"') + ")";
            return name + (Environment.Is64BitOperatingSystem ? " x64" : " x86");
        }

        public static string getDotNetFrameworkVersion()
        {
            Type mono = Type.GetType("Mono.Runtime");
            return Environment.Version + (mono != null ? " (Mono)" : "");
        }
    }
}
