/*
 * A filter panel that adds a document-state dropdown, an extended-state dropdown and an attachment
 * file-name box to the default filter, and turns their settings into an SQL condition with named
 * parameters. Index 0 of each dropdown is an "all" placeholder added in InitializeComponent, and
 * loadStatesList appends the real states after it. getSQLFilterExpression joins every active
 * criterion onto the base expression with AND, and resetFilter puts all of them back to their
 * defaults. A yellow background marks a criterion that is in effect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.VisualControls;
using Courier.NET.standard_plugins;
using Courier.NET.VisualComponents;
using System.Drawing;

namespace CourierPluginNalogPFR.standard_plugins
{
    [FilterPlugin]
    public class ArchiveFilterPlugin : DefaultFilterPlugin
    {
        protected ComboBox ExtStateBox;
        protected ComboBox StateBox;
        public Label label5;
        public FragmentTextBox AttFileNameBox;
        /// <summary>
        /// This is the column the file-name condition compares against. Subclasses replace it to
        /// search a different column.
        /// </summary>
        protected string fieldFilename = "DOC_FILENAME";
        private System.ComponentModel.IContainer components = null;
             
        public ArchiveFilterPlugin()
            : base()
        {
            // During plugin loading no child controls are created, so the instance stays bare.
            if (GenericPluginsManager.pluginsLoadingInProgress) return;

            InitializeComponent();

            // Moving from no selection to index 0 fires SelectedIndexChanged, which paints both
            // boxes white.
            StateBox.SelectedIndex = 0;
            ExtStateBox.SelectedIndex = 0;

            // In the designer only the placeholder items appear.
            if (!DesignMode)
            {
                loadStatesList();
            }
        }

        /// <summary>
        /// Each item pairs display text with a state code, and that code is what gets bound as the
        /// SQL parameter. Because the items are appended after the placeholder, any index above 0
        /// is a real state.
        /// </summary>
        protected void loadStatesList()
        {
            StateBox.Items.Add(new TextAndValueItem("Зафиксирован (частично подписан)", "SIGNING"));
            StateBox.Items.Add(new TextAndValueItem("Подготовлен к отправке", "CRYPTED"));
            StateBox.Items.Add(new TextAndValueItem("Обработан", "PROCESSED"));
            StateBox.Items.Add(new TextAndValueItem("Отправлен", "SENT"));
            StateBox.Items.Add(new TextAndValueItem("Подписан", "SIGNED"));
            StateBox.Items.Add(new TextAndValueItem("Получен", "RECEIVED"));
            StateBox.Items.Add(new TextAndValueItem("Получен ответ", "ANSWERED"));
            StateBox.Items.Add(new TextAndValueItem("Прошел ФЛК", "CHECKED"));
            StateBox.Items.Add(new TextAndValueItem("Удален", "DELETED"));
            StateBox.Items.Add(new TextAndValueItem("Черновик (не прошел ФЛК)", "DRAFT"));

            ExtStateBox.Items.Add(new TextAndValueItem("Принят получателем", "ACCEPTED"));
            ExtStateBox.Items.Add(new TextAndValueItem("Подтверждение отправки", "CONFIRMED"));
            ExtStateBox.Items.Add(new TextAndValueItem("Подтверждение доставки", "DELIVERED"));
            ExtStateBox.Items.Add(new TextAndValueItem("Отвергнут ЭОД (ошибка)", "EOD_ERROR"));
            ExtStateBox.Items.Add(new TextAndValueItem("Принят ЭОД", "EOD_OK"));
            ExtStateBox.Items.Add(new TextAndValueItem("Требование об уточнении от ЭОД", "EOD_UU"));
            ExtStateBox.Items.Add(new TextAndValueItem("Критическая ошибка", "ERROR"));
            ExtStateBox.Items.Add(new TextAndValueItem("Отвергнут получателем", "REJECTED"));
            ExtStateBox.Items.Add(new TextAndValueItem("Не прочитан", "UNREAD"));
        }

        public override string getSQLFilterExpression()
        {
            string res = base.getSQLFilterExpression();

            if (StateBox.SelectedIndex > 0)
            {
                // AND is added only when something already precedes it, so the expression never
                // starts with AND.
                if (res != "") res += " AND ";
                res += " DOC_STATE=@state ";
                parameters.Add("state", (StateBox.SelectedItem as TextAndValueItem).value);
            }

            if (ExtStateBox.SelectedIndex > 0)
            {
                if (res != "") res += " AND ";
                res += " DOC_EXT_STATE=@state2 ";
                parameters.Add("state2", (ExtStateBox.SelectedItem as TextAndValueItem).value);
            }

            if (AttFileNameBox.textBox.Text != "")
            {
                if (res != "") res += " AND ";
                string s1;
                string s2;
                // FragmentTextBox builds the condition on fieldFilename using the parameter name
                // "filename". s1 is the value bound to that parameter.
                res += AttFileNameBox.getSQLCondition(fieldFilename, "filename", out s1, out s2);
                parameters.Add("filename", s1);
            }            

            return res;
        }

        /// <summary>
        /// Both dropdowns share this handler. The placeholder gives white and any chosen state
        /// gives yellow.
        /// </summary>
        private void ExtStateBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!(sender is ComboBox)) return;
            (sender as ComboBox).BackColor = (sender as ComboBox).SelectedIndex == 0 ? Color.White : Color.Yellow;
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // Forwards to the base class's description-box handler.
            DescBox_TextChanged(sender, e);
        }
        
        private void FileNameBox_TextBoxTextChanged(object sender, EventArgs e)
        {
            // The box turns yellow while it holds text, matching the point at which
            // getSQLFilterExpression adds its condition.
            AttFileNameBox.textBox.BackColor = AttFileNameBox.textBox.Text == "" ? Color.White : Color.Yellow;
        }

        protected override void resetFilter()
        {
            // The base criteria are reset first. Setting the indices and clearing the text then
            // fire the handlers that turn the backgrounds white again.
            base.resetFilter();
            StateBox.SelectedIndex = 0;
            ExtStateBox.SelectedIndex = 0;
            AttFileNameBox.textBox.Text = "";
            AttFileNameBox.setSearchType(FragmentTextBox.TextSearchTypes.во_всех_полях);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates both dropdowns with their placeholder items, and creates label5 and
        /// AttFileNameBox hidden, to be shown by subclasses. Calling SetChildIndex to 0 in sequence
        /// leaves the last control, AttFileNameBox, frontmost.
        /// </summary>
        private void InitializeComponent()
        {
            this.ExtStateBox = new System.Windows.Forms.ComboBox();
            this.StateBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.AttFileNameBox = new MelveLin.VisualControls.FragmentTextBox();
            this.SuspendLayout();
            // 
            // ExtStateBox
            // 
            this.ExtStateBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ExtStateBox.FormattingEnabled = true;
            this.ExtStateBox.Items.AddRange(new object[] {
            "[Все расш статусы]"});
            this.ExtStateBox.Location = new System.Drawing.Point(157, 64);
            this.ExtStateBox.Name = "ExtStateBox";
            this.ExtStateBox.Size = new System.Drawing.Size(160, 21);
            this.ExtStateBox.TabIndex = 15;
            this.ExtStateBox.SelectedIndexChanged += new System.EventHandler(this.ExtStateBox_SelectedIndexChanged);
            // 
            // StateBox
            // 
            this.StateBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.StateBox.FormattingEnabled = true;
            this.StateBox.Items.AddRange(new object[] {
            "[Все статусы]"});
            this.StateBox.Location = new System.Drawing.Point(11, 64);
            this.StateBox.Name = "StateBox";
            this.StateBox.Size = new System.Drawing.Size(140, 21);
            this.StateBox.TabIndex = 14;
            this.StateBox.SelectedIndexChanged += new System.EventHandler(this.ExtStateBox_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(323, 72);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Вложение";
            this.label5.Visible = false;
            // 
            // AttFileNameBox
            // 
            this.AttFileNameBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.AttFileNameBox.CurrentSearchType = MelveLin.VisualControls.FragmentTextBox.TextSearchTypes.во_всех_полях;
            this.AttFileNameBox.Location = new System.Drawing.Point(387, 64);
            this.AttFileNameBox.Name = "FileNameBox";
            this.AttFileNameBox.Size = new System.Drawing.Size(410, 28);
            this.AttFileNameBox.TabIndex = 19;
            this.AttFileNameBox.Visible = false;
            this.AttFileNameBox.TextBoxTextChanged += new System.EventHandler(this.FileNameBox_TextBoxTextChanged);
            // 
            // ArchiveFilterPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.AttFileNameBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ExtStateBox);
            this.Controls.Add(this.StateBox);
            this.Name = "ArchiveFilterPlugin";
            this.Size = new System.Drawing.Size(800, 93);
            this.Controls.SetChildIndex(this.filenamelabel, 0);
            this.Controls.SetChildIndex(this.FileNameEdit, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.dateFromPicker, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.dateToPicker, 0);
            this.Controls.SetChildIndex(this.predefinedPeriodsCB, 0);
            this.Controls.SetChildIndex(this.searchButton, 0);
            this.Controls.SetChildIndex(this.DescBox, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.StateBox, 0);
            this.Controls.SetChildIndex(this.ExtStateBox, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.AttFileNameBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
