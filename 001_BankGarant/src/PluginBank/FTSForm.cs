/*
 * Dialog for editing an abonent whose type is reported as "ФТС", built on the shared
 * abonent-editing form. It only recolours the inherited buttons and panel and sets the size and
 * caption. While plugins are still loading, the constructor skips designer setup.
 */
using System.Windows.Forms;
using System.Drawing;

using MelveLin.util;

namespace CourierPluginBank
{
    [Courier.NET.engine.CourierAbnForm]
    public class FTSForm : Courier.NET.EditAbonentForm
    {
        private System.ComponentModel.IContainer components = null;

        public FTSForm()
        {
            //Это нужно для правильной инициализации, т.к. здесь конструктор вызывается ДО установки mode
            if (MelveLin.engine.GenericPluginsManager.pluginsLoadingInProgress)
                return;

            InitializeComponent();
        }

        /// <summary>
        /// The getter always returns the constant, so a value passed to the setter is handed to the
        /// base class but never read back through this property.
        /// </summary>
        public override string AbnType
        {
            get { return "ФТС"; }
            set { base.AbnType = value; }
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// Components are released only on an explicit dispose, not on finalization; the base
        /// dispose runs in both cases.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabPageMain.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.certs.SuspendLayout();
            this.tabPageUsers.SuspendLayout();
            this.tabPageSubAbonents.SuspendLayout();
            this.panelSubAbn.SuspendLayout();
            this.tabPageExtra.SuspendLayout();
            this.panelUsers.SuspendLayout();
            this.AdditionalTabControl.SuspendLayout();
            this.panelCerts.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.ForeColor = Color.FromArgb(0,0,1);
            this.okButton.UseCompatibleTextRendering = true;
            // 
            // cancelButton
            // 
            this.cancelButton.ForeColor = Color.FromArgb(0,0,1);
            this.cancelButton.UseCompatibleTextRendering = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Black;
            // 
            // FTSForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 509, 399 );
            this.Name = "FTSForm";
            this.Text = "Федеральная Таможенная Служба";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.tabControl1, 0);
            this.tabPageMain.ResumeLayout(false);
            this.tabPageMain.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.certs.ResumeLayout(false);
            this.certs.PerformLayout();
            this.tabPageUsers.ResumeLayout(false);
            this.tabPageSubAbonents.ResumeLayout(false);
            this.panelSubAbn.ResumeLayout(false);
            this.tabPageExtra.ResumeLayout(false);
            this.panelUsers.ResumeLayout(false);
            this.AdditionalTabControl.ResumeLayout(false);
            this.panelCerts.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
