/*
 * Sets up a filter panel that reuses the archive filter base, makes the attachment file-name label
 * and box visible, and filters on the ATT_FILENAME field instead.
 */
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.VisualControls;
using Courier.NET.standard_plugins;

namespace CourierPluginNalogPFR.standard_plugins
{
    [FilterPlugin]
    public class ArchiveAttFilterPlugin : ArchiveFilterPlugin
    {
        private System.ComponentModel.IContainer components = null;

        public ArchiveAttFilterPlugin()
            : base()
        {
            // While the plugin manager is still loading plugins, construction stops here, skipping
            // layout, the default selections and the state list load.
            if (GenericPluginsManager.pluginsLoadingInProgress) return;

            InitializeComponent();

            // Selecting index 0 requires each box to already hold at least one item.
            StateBox.SelectedIndex = 0;
            ExtStateBox.SelectedIndex = 0;
            fieldFilename = "ATT_FILENAME";

            if (!DesignMode && StateBox.Items.Count == 1) // списки не заполнены конструктором базового класса
            {
                loadStatesList();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.Visible = true;
            // 
            // AttFileNameBox
            // 
            this.AttFileNameBox.Visible = true;
            // 
            // ArchiveAttFilterPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ArchiveAttFilterPlugin";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
