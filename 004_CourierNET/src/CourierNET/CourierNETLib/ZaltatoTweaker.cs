/*
 * Applies a fixed look to the main Courier.NET window at startup. It turns off tree and status-bar
 * icons, sets palette colors, hides the online toolbar and all theme menu items, and disables Aero
 * styling. onGUIStart separately hides one menu item on the form it is passed.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Forms;


namespace CourierNETLib
{
    public static class ZaltatoTweaker
    {
        public static void onEngineStart()
        {
            
            //ЭТ: не отображает элементы дерева
            Courier.NET.GUI.FoldersTreeView.useTreeIcons = false;

            
            //ЭТ: убирает иконки со статусбара
            Courier.NET.GUI.CourierGUIControls.useIconsInStatusBar = false;

          
            //Цвет основного текста интерфейса
            MelveLin.GUI.CustomColorPalette.MainForeColor = Color.FromArgb(37, 78, 95);

            //Цвет текста меню интерфейса
            MelveLin.GUI.CustomColorPalette.MainMenuForeColor = Color.SteelBlue;

            //Цвет текста статус-строки интерфейса
            MelveLin.GUI.CustomColorPalette.StatusBarForeColor = Color.SteelBlue;

            MelveLin.GUI.CustomColorPalette.AdvertisedActionColor = Color.SteelBlue;

            MelveLin.GUI.CustomColorPalette.SelectedTreeNodeBackColor = Color.LightSkyBlue;

            // The "as" cast yields null unless mainForm is a CourierNETMainForm, and every later
            // step dereferences it, so that form must already be set when this runs.
            Courier.NET.CourierNETMainForm mainForm = MelveLin.GUI.GenericArmGUI.mainForm as Courier.NET.CourierNETMainForm;

            //ЭТ: убирает кнопки панели инструментов онлайн выписывания сообщений
            mainForm.OnlineToolBar.Visible = false;
            // Enabled is cleared as well, so the toolbar's buttons take no input even if Visible
            // is set back to true.
            mainForm.OnlineToolBar.Enabled = false;

            //Цвет фона панели с предупреждениями
            mainForm.WarningsPanel.BackColor = Color.LightSteelBlue;

            ColorConverter colorConverter = new ColorConverter();
            // The hex string is parsed at runtime and stored in a static field, so it affects
            // every CourierTextBox that reads it afterwards.
            Courier.NET.VisualComponents.CourierTextBox.NOT_REQUIRED_BGCOLOR = (Color)colorConverter.ConvertFromString("#ebf3f9");

            //Рисовать текст внутри иконок статус-строки
            mainForm.DBInfoBtn.DisplayStyle = mainForm.newsloadLabel.DisplayStyle =
            mainForm.CryptoProItem.DisplayStyle = mainForm.DotNetVersLabel.DisplayStyle =
            mainForm.RASLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;


            // The official theme is checked, every theme item including it is hidden, and its Name
            // is saved as the Theme setting, so the menu offers no way to switch themes.
            mainForm.OfficialThemeToolStripMenuItem.Checked = true;

            mainForm.SmallIconsItem.Checked = false;

            mainForm.toolStripMenuItem34.Visible =
            mainForm.SmallIconsItem.Visible = mainForm.AzureThemeToolStripMenuItem.Visible = 
            mainForm.MetallicThemeToolStripMenuItem.Visible = mainForm.OfficialThemeToolStripMenuItem.Visible =
            mainForm.StandardThemeToolStripMenuItem.Visible = false;

            Properties.Settings.Default.Theme = mainForm.OfficialThemeToolStripMenuItem.Name;

            // This reuses MainMenuForeColor, which is set to SteelBlue above, so it must stay
            // after that assignment.
            mainForm.MainTreeView.LineColor = MelveLin.GUI.CustomColorPalette.MainMenuForeColor;

            //Отключение поддержки визуального стиля w7
            MelveLin.w7.W7Utils.isAeroModeSelected = false;
        }

        /// <summary>
        /// Gets the form as a parameter instead of casting GenericArmGUI.mainForm, and changes only
        /// the TeamViewer QS launch item.
        /// </summary>
        public static void onGUIStart(Courier.NET.CourierNETMainForm mainCourierForm)
        {
            mainCourierForm.launchTeamViewerQSStripMenuItem.Visible = false;

        }

    }
}
