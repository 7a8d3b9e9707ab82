using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Основа форм редактирования документов: панель инструментов сверху, кнопки ОК/Отмена снизу (panel1),
    /// чтение и запись полей формы в XML документа и их проверка через VisualComponentUtils.
    /// </summary>
    public class CourierDocumentBaseForm : Form, ICourierDocumentBaseForm
    {
        public enum FormEditMode { ADD, EDIT, CLONE, OTHER, NEW_DOC, EDIT_DOC }

        protected IContainer components = new Container();
        protected ToolStrip toolBar;
        protected Panel panel1;
        protected Button okButton, cancelButton, previewBtn;
        protected Label F12HintLabel;

        public CourierEngine Engine { get; set; }
        public string DocType { get; set; }
        public string DocCode { get; set; }
        public string DocVersion { get; set; }
        public string Description { get; set; }
        public CourierDocument Document { get; set; }
        public bool IsFormLoading { get; set; }
        public Dictionary<string, ToolTip> ToolTips { get; set; }
        public IContainer Components { get { return components; } }
        public FormEditMode EditMode { get; set; }
        /// <summary>справочники изменены во время редактирования</summary>
        public bool IsReferenceModified { get; set; }
        public bool IsOKCancelPressed { get; set; }
        /// <summary>ошибки заполнения на момент последней проверки</summary>
        public bool HasErrors { get; private set; }

        public CourierDocumentBaseForm()
        {
            ToolTips = new Dictionary<string, ToolTip>();
            EditMode = FormEditMode.EDIT;
            toolBar = new ToolStrip { Dock = DockStyle.Top };
            panel1 = new Panel { Dock = DockStyle.Bottom, Height = 47 };
            okButton = new Button { Text = "ОК", Width = 90 };
            cancelButton = new Button { Text = "Отмена", Width = 90, DialogResult = DialogResult.Cancel };
            previewBtn = new Button { Text = "Просмотр", Width = 90, Visible = false };
            F12HintLabel = new Label { Text = "F12 - проверка", AutoSize = true, Top = 16, Left = 8 };
            okButton.Top = cancelButton.Top = previewBtn.Top = 12;
            panel1.Controls.AddRange(new Control[] { F12HintLabel, previewBtn, okButton, cancelButton });
            panel1.Resize += (s, e) =>
            {
                cancelButton.Left = panel1.Width - cancelButton.Width - 10;
                okButton.Left = cancelButton.Left - okButton.Width - 10;
                previewBtn.Left = okButton.Left - previewBtn.Width - 10;
            };
            okButton.Click += (s, e) => onOKButton();
            previewBtn.Click += (s, e) => showDocPreview();
            cancelButton.Click += (s, e) => IsOKCancelPressed = true;
            addBtnToToolbar("Проверить", "button_ok.png", (s, e) => checkByXSD());
            addBtnToToolbar("XML", "viewmag1.png", (s, e) => showDocPreviewXML());
            Controls.Add(panel1);
            Controls.Add(toolBar);
            AcceptButton = null;
            CancelButton = cancelButton;
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F12) checkByXSD(); };
        }

        public ToolStripItem addBtnToToolbar(string text, string icon, EventHandler onClick)
        {
            ToolStripButton btn = new ToolStripButton(text) { TextImageRelation = TextImageRelation.ImageBeforeText };
            if (!DesignMode && GenericArmGUI.iconsCache != null) btn.Image = GenericArmGUI.iconsCache.getIcon(icon, 16);
            btn.Click += onClick;
            toolBar.Items.Add(btn);
            return btn;
        }

        public virtual void init(CourierEngine engine)
        {
            Engine = engine;
            VisualComponentUtils.initChildControls(this, this);
        }

        public virtual void loadFromXML(XmlNode docNode)
        {
            IsFormLoading = true;
            try { VisualComponentUtils.restoreControlsState(this, docNode); }
            finally { IsFormLoading = false; }
        }

        public virtual void saveToXML(XmlNode docNode)
        {
            VisualComponentUtils.saveControlsState(this, docNode);
        }

        /// <summary>Показывает форму с данными узла; по ОК записывает поля обратно в узел</summary>
        public virtual bool edit(XmlNode node)
        {
            if (node.HasChildNodes) loadFromXML(node);
            if (ShowDialog() != DialogResult.OK) return false;
            saveToXML(node);
            return true;
        }

        /// <summary>Заполнение без участия пользователя: данные узла, затем действие вызывающего</summary>
        public void autoCreate(XmlNode node, Action<CourierDocumentBaseForm> fillAction)
        {
            if (node.HasChildNodes) loadFromXML(node);
            if (fillAction != null) fillAction(this);
        }

        public virtual List<VisualComponentUtils.ComponentWithError> check()
        {
            VisualComponentUtils.ControlsWithErrors.Clear();
            return VisualComponentUtils.checkGroup(this);
        }

        public bool checkAndShowErrors(out string errorMessage)
        {
            List<VisualComponentUtils.ComponentWithError> errors = check();
            HasErrors = errors.Count > 0;
            errorMessage = string.Join("\r\n", errors.Select(e => VisualComponentUtils.getNavigatableName(e.ctrl) + ": " + e.errorMessage));
            if (HasErrors)
            {
                VisualComponentUtils.ControlsWithErrors.AddRange(errors.Select(e => e.ctrl));
                VisualComponentUtils.HighlightControlsWithErrors();
            }
            return !HasErrors;
        }

        /// <summary>Проверка перед закрытием по ОК: true, если ошибок нет</summary>
        public bool onOKBtnClick()
        {
            string errors;
            bool ok = checkAndShowErrors(out errors) && customCheck();
            if (ok) onOKPressed();
            return ok;
        }

        private void onOKButton()
        {
            if (!onOKBtnClick())
            {
                if (!GenericArmGUI.getInstance().showWarningDlg("В документе есть ошибки заполнения. Сохранить его как черновик?")) return;
                HasErrors = true;
                onOKPressed();
            }
            IsOKCancelPressed = true;
            DialogResult = DialogResult.OK;
        }

        public void hideAndShowAsDialog()
        {
            Hide();
            ShowDialog();
        }

        protected virtual void onOKPressed() { }

        protected virtual bool customCheck() { return true; }

        protected virtual void checkByXSD()
        {
            string errors;
            if (checkAndShowErrors(out errors) && customCheck()) GenericArmGUI.getInstance().showMessage("Ошибок заполнения не обнаружено");
            else if (errors.Length > 0) GenericArmGUI.getInstance().showWarningMessage("Ошибки заполнения:\r\n" + errors);
        }

        protected virtual void showDocPreview()
        {
            showDocPreviewXML();
        }

        protected virtual void showDocPreviewXML()
        {
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("Документ"));
            saveToXML(xml.DocumentElement);
            GenericArmEngine.viewInShell((DocType ?? "doc") + "_preview.xml", Encoding.UTF8.GetBytes(xml.OuterXml));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
