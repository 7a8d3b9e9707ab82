using System.Diagnostics;

namespace MelveLin.util
{
    /// <summary>Удалённый доступ (RAS): свойства подключения открываются системным диалогом rasphone</summary>
    public static class RASUtils
    {
        public static void OpenRASSettings(string entryName)
        {
            string name = (entryName ?? "").Replace("Подключение:", "").Trim();
            if (name == "" || name == "LAN") Process.Start("rasphone.exe");
            else Process.Start("rasphone.exe", "-e \"" + name + "\"");
        }
    }
}
