using System.Drawing;

namespace CourierNETLib.GUI
{
    /// <summary>
    /// Обычное оформление программы (в отличие от ZaltatoTweaker): значки дерева папок и строки состояния, стандартные цвета.
    /// </summary>
    public static class RennefenGUITweaker
    {
        public static void onEngineStart()
        {
            Courier.NET.GUI.FoldersTreeView.useTreeIcons = true;
            Courier.NET.GUI.CourierGUIControls.useIconsInStatusBar = true;
            MelveLin.GUI.CustomColorPalette.MainForeColor = SystemColors.ControlText;
            MelveLin.GUI.CustomColorPalette.MainMenuForeColor = SystemColors.MenuText;
            MelveLin.GUI.CustomColorPalette.StatusBarForeColor = SystemColors.ControlText;
        }
    }
}
