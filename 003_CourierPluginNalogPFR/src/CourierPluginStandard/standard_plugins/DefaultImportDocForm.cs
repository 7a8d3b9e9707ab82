/*
 * Import dialog showing the recipient list, description, internal file name and a text preview of
 * a file. The calling plugin must be assigned to the plugin field, since the preview, recipient
 * and Tester handlers call into it. OK only hides the form with DialogResult OK, leaving its boxes
 * readable afterwards, while Cancel closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.GUI;
using MelveLin.engine;
using Courier.NET.GUI;
using System.Diagnostics;
using System.IO;
using MelveLin.util;

namespace Courier.NET.standard_plugins {
    public partial class DefaultImportDocForm : Form {
        #region Привязка вызывающего плугина
        protected CourierGUI gui;
        /// <summary>
        /// Every handler here uses plugin with no null check, so it must be set before the form is
        /// shown.
        /// </summary>
        public DefaultImportDocPlugin plugin;
        #endregion

        public DefaultImportDocForm() {
            InitializeComponent();
            // The engine's GUI must be a CourierGUI, or this cast throws.
            this.gui = (CourierGUI)CourierEngine.Instance.getGUI();
            this.pictureBox1.Image = (Image)GenericArmGUI.iconsCache.getIcon("download.png",64);
            FileInfoPanel.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            panel1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            OKBtn.Image = GenericArmGUI.OKBtnImg;
            CancelBtn.Image = GenericArmGUI.CancelBtnImg;
            EditFileNameBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit.png", 16);
            MelveLin.GUI.GenericArmGUI.setFormIconAsMainform(this);

            //корректная загрузка пути к Tester, если он там имеется
            testerPath =((CourierEngine)CourierEngine.Instance).getSetting("NOFormat", "TesterPath", testerPath);
            // The "NOFormat"/"TesterPath" setting overrides the path, with the current value as
            // the fallback. testerPath is static, so the loaded value is kept for later forms. The
            // Tester link is enabled only if that file exists.
            checkWithTesterLink.Enabled = File.Exists(testerPath);
        }

        public bool SetEnableViewFormLink {
            get {
                return previewDocLabel.Enabled;
            }
            set {
                previewDocLabel.Enabled = value;
            }
        }

        /// <summary>
        /// This is the default Tester location, used when no setting overrides it.
        /// </summary>
        public static string testerPath = @"c:\Program Files\Tester\Tester.exe";

        private void OKBtn_Click(object sender, EventArgs e) {

            DialogResult = DialogResult.OK;
            Hide();
        }

        private void CancelBtn_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void EditFileNameBtn_Click(object sender, EventArgs e) {
            // Unlocks the file name for manual edits. The white background marks the box as
            // editable, and the warning appears on every click.
            FileNameBox.ReadOnly = false;
            FileNameBox.BackColor = Color.White;
            ((GenericArmGUI)CourierEngine.Instance.getGUI()).showWarningMessage("Внимание! Используйте прямое редактирование имени файла лишь в крайних случаях - например, при возникновении нештатных ситуаций с дублями имен.");
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                // Shows the print form for the plugin's internal name and raw content. Any failure
                // is reported as an error message and is not thrown.
                this.plugin.showPrintForm(this.plugin.internalName, this.plugin.content);
            } catch (Exception ex) {
                gui.showErrorMessage("Ошибка просмотра печатной формы (возможно, ПО не умеет визуализировать данный тип документов?)",ex);
            }
        }

        private void RcptBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Passes the new index to the plugin, which is -1 when nothing is selected.
            plugin.onSelectedRecipientChanged(RcptBox.SelectedIndex);
    }

        private void checkWithTesterLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            gui.showWarningMessage("Программа Tester (разработка ГНИВЦ) может использоваться для дополнительной проверки НБО (совместно со встроенным ФЛК Курьер), а также для автоматизированых исправлений некоторых типичных ошибок. Может работать очень долго на больших файлах.\r\nПомните, что если Вы сохраните исправления, сделанные программой Tester - потребуется закрыть окно импорта и начать импорт заново, иначе изменения будут ПРОИГНОРИРОВАНЫ!");
            // Writes the content into a "tmp" folder under the startup path, named by
            // internalName. Tester gets the quoted path and is not waited on, so edits it saves
            // are never read back.
            String fname = Application.StartupPath + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar + plugin.internalName;
            File.WriteAllBytes(fname, plugin.content);

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(DefaultImportDocForm.testerPath, "\"" + fname + "\"");
            p.Start();

        }


        private void AutoRcptInfoLabel_Click(object sender, EventArgs e) {
            // Clicking the auto-recipient note enables the recipient box for a manual choice.
            RcptBox.Enabled = true;
        }
    }

}
