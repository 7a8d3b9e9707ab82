using System;

namespace MelveLin.w7
{
    /// <summary>
    /// Сведения о возможностях оформления Windows Vista/7 (Aero).
    /// </summary>
    public static class W7Utils
    {
        /// <summary>Режим Aero выбран в настройках (Debug/AeroGlassMode).</summary>
        public static bool isAeroModeSelected = true;

        public static bool isVista()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>Стекло Aero доступно: Vista и выше и режим выбран.</summary>
        public static bool isAeroGlassEnabled()
        {
            return isAeroModeSelected && isVista();
        }
    }
}
