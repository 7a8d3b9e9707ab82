/*
 * Base dialog for document forms: it builds a toolbar and a bottom panel with OK/Cancel in code,
 * then moves the values of the Courier visual components between the form and an XML node through
 * VisualComponentUtils. init binds the engine and initializes the child components. edit,
 * autoCreate or loadFromXML fill the fields, with IsFormLoading raised while they are restored. OK
 * runs the field check and then customCheck, and only a passed check or an accepted draft lets the
 * dialog close with OK. Subclasses hook in through customCheck, onOKPressed, showDocPreview and
 * loadFormFromTemplate, and setFormsStateDir adds saving and loading of named templates of the
 * whole form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Базовая форма документа: панель инструментов (проверка, просмотр, шаблоны), кнопки ОК/Отмена внизу,
    /// запись/чтение полей формы (визуальных компонентов Курьера) в XML-узел документа и их проверка.
    /// </summary>
    public class CourierDocumentBaseForm : Form, ICourierDocumentBaseForm
    {
        /// <summary>в каком режиме открыта форма</summary>
        public enum FormEditMode { ADD, EDIT, CLONE, OTHER, NEW_DOC, EDIT_DOC }

        public FormEditMode EditMode { get; set; }

        protected ToolStrip toolBar;
        protected ToolStripItem checkBtn;
        protected ToolStripItem previewBtn;
        protected Panel panel1;
        protected Button okButton;
        protected Button cancelButton;
        protected Label F12HintLabel;
        /// <summary>
        /// Holds components tied to the form's lifetime; exposed through Components and disposed
        /// together with the form in Dispose.
        /// </summary>
        private IContainer components = new Container();

        public CourierDocumentBaseForm()
        {
            // Created first, so the ToolTips property is not null for anything that runs during
            // construction or init.
            ToolTips = new Dictionary<string, ToolTip>();
            toolBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            panel1 = new Panel { Dock = DockStyle.Bottom, Height = 47 };
            // Top = 11 with height 25 centres the buttons vertically in the 47-pixel panel; Left
            // is set by the panel's Layout handler, not here.
            okButton = new Button { Text = "OK", Size = new Size(90, 25), Top = 11, BackColor = SystemColors.Control };
            cancelButton = new Button { Text = "Отмена", Size = new Size(90, 25), Top = 11, DialogResult = DialogResult.Cancel, BackColor = SystemColors.Control };
            F12HintLabel = new Label { Text = "F12 - просмотр XML", AutoSize = true, Location = new Point(180, 16) };
            // у правого края панели при каждой ее раскладке (под Mono масштаб формы наследника сдвигает их и после Anchor)
            panel1.Layout += delegate { cancelButton.Left = panel1.Width - cancelButton.Width - 10; okButton.Left = cancelButton.Left - okButton.Width - 10; };
            panel1.Controls.AddRange(new Control[] { okButton, cancelButton, F12HintLabel });
            Controls.Add(panel1);
            Controls.Add(toolBar);
            // Goes through the virtual checkByXSD, so a subclass can replace what "Проверить" does
            // without touching the toolbar.
            checkBtn = addBtnToToolbar("Проверить", "button_ok.png", delegate { checkByXSD(); });
            previewBtn = addBtnToToolbar("Просмотр", "viewmag1.png", delegate { showDocPreview(); });
            // Hidden by default; a subclass that has a real preview makes it visible.
            previewBtn.Visible = false;
            // The OK button has no DialogResult of its own: the form gets OK only when
            // onOKBtnClick returns true, so a failed check keeps the modal dialog open.
            okButton.Click += delegate { if (onOKBtnClick()) DialogResult = DialogResult.OK; };
            // The button's own DialogResult.Cancel closes a modal dialog; this handler only
            // records that a closing button was pressed.
            cancelButton.Click += delegate { IsOKCancelPressed = true; };
            // With no AcceptButton, Enter in a field does not trigger OK and its checks.
            AcceptButton = null;
            CancelButton = cancelButton;
            // KeyPreview lets the form's KeyDown see F12 even while a child control has focus.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F12) showDocPreviewXML(); };
            StartPosition = FormStartPosition.CenterScreen;
        }

        #region ICourierDocumentBaseForm
        public CourierEngine Engine { get; set; }
        public string DocType { get; set; }
        public string DocCode { get; set; }
        public string DocVersion { get; set; }
        public string Description { get; set; }
        public CourierDocument Document { get; set; }
        public bool IsFormLoading { get; set; }
        public Dictionary<string, ToolTip> ToolTips { get; set; }
        public IContainer Components { get { return components; } }

        /// <summary>привязка формы к движку и инициализация всех визуальных компонентов</summary>
        public virtual void init(CourierEngine engine)
        {
            Engine = engine;
            VisualComponentUtils.initChildControls(this, this);
        }

        /// <summary>
        /// The finally block resets IsFormLoading even if restoring throws, so handlers that test
        /// the flag do not stay in loading mode.
        /// </summary>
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

        /// <summary>модальное редактирование: заполняет форму из узла, по ОК записывает в него поля формы</summary>
        public virtual bool edit(XmlNode node)
        {
            // A node without children leaves the fields at their defaults. On Cancel the node is
            // untouched; after OK all child nodes are removed before saving, so no stale fields
            // remain. The node's own attributes are not cleared.
            if (node.HasChildNodes) loadFromXML(node);
            if (ShowDialog() != DialogResult.OK) return false;
            while (node.HasChildNodes) node.RemoveChild(node.FirstChild);
            saveToXML(node);
            return true;
        }

        /// <summary>
        /// The shared error list is cleared first, so the result and any later highlighting cover
        /// only this check.
        /// </summary>
        public virtual List<VisualComponentUtils.ComponentWithError> check()
        {
            VisualComponentUtils.ControlsWithErrors.Clear();
            return VisualComponentUtils.checkGroup(this);
        }
        #endregion

        /// <summary>при последнем ОК форма содержала ошибки (документ сохраняется черновиком)</summary>
        public bool HasErrors { get; protected set; }

        /// <summary>разрешено ли сохранять форму с ошибками (как черновик)</summary>
        public bool AllowSavingIncorrectForm { get; set; }

        /// <summary>в ходе редактирования изменялись справочники</summary>
        public bool IsReferenceModified { get; set; }

        public bool IsOKCancelPressed { get; set; }

        /// <summary>папка сохраненных шаблонов (состояний) формы</summary>
        public string FormsStateDir { get; protected set; }

        public ToolStripItem addBtnToToolbar(string text, string iconName, EventHandler onClick)
        {
            ToolStripButton btn = new ToolStripButton(text) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
            try { btn.Image = GenericArmGUI.iconsCache.getIcon(iconName, 16); } catch { }
            btn.Click += onClick;
            toolBar.Items.Add(btn);
            return btn;
        }

        /// <summary>проверяет поля; текст ошибок (по строке на поле) в errorMessage, поля с ошибками подсвечиваются</summary>
        public bool checkAndShowErrors(out string errorMessage)
        {
            errorMessage = "";
            // Each field with an error adds one line of the form "<navigatable name>:
            // <message>\r\n"; an empty string after the loop means no field errors.
            foreach (VisualComponentUtils.ComponentWithError e in check())
                errorMessage += VisualComponentUtils.getNavigatableName(e.ctrl, this) + ": " + e.errorMessage + "\r\n";
            // Highlighting happens only while the form is visible, so a form filled without being
            // shown (autoCreate) only gets the text.
            if (errorMessage != "" && Visible) VisualComponentUtils.HighlightControlsWithErrors();
            return errorMessage == "";
        }

        /// <summary>проверка и завершение редактирования по кнопке ОК; false - форма должна остаться открытой</summary>
        public bool onOKBtnClick()
        {
            string errors;
            // The && short-circuits: customCheck runs only when the field check passed.
            bool ok = checkAndShowErrors(out errors) && customCheck();
            if (!ok)
            {
                // When errors is empty, the failure came from customCheck, and the generic "did
                // not pass" text is used.
                string msg = errors == "" ? "Документ не прошел проверку." : "Форма заполнена с ошибками:\r\n" + errors;
                // Without draft saving, a message box appears only for field errors. A customCheck
                // failure just returns false, leaving any message to customCheck itself.
                if (!AllowSavingIncorrectForm)
                {
                    if (errors != "") GenericArmGUI.getInstance().showErrorMessage(msg);
                    return false;
                }
                // Declining the draft prompt returns false, so the form stays open for correction.
                if (!GenericArmGUI.getInstance().showWarningDlg(msg + "\r\nСохранить документ как черновик?")) return false;
            }
            // HasErrors is true only when the user accepted saving the form as a draft.
            HasErrors = !ok;
            onOKPressed();
            IsOKCancelPressed = true;
            return true;
        }

        /// <summary>автоматическое заполнение: поля формы из узла документа, затем действие заполнения</summary>
        public void autoCreate(XmlNode body, Action<CourierDocumentBaseForm> fillAction)
        {
            // As in edit, an empty body node leaves the fields at their defaults before fillAction
            // runs.
            if (body.HasChildNodes) loadFromXML(body);
            if (fillAction != null) fillAction(this);
        }

        /// <summary>немодальная форма с ошибками переоткрывается модально для ручной правки</summary>
        public void hideAndShowAsDialog()
        {
            Hide();
            ShowDialog();
        }

        /// <summary>включает шаблоны формы: сохранить текущее заполнение, заполнить из сохраненного</summary>
        public void setFormsStateDir()
        {
            // Example: DocType "A", DocCode "B", DocVersion "5" gives
            // <StartupPath>\FormsState\A_B5. A null part adds nothing to the concatenation. Each
            // call appends another pair of buttons.
            FormsStateDir = Path.Combine(Path.Combine(Application.StartupPath, "FormsState"), DocType + "_" + DocCode + DocVersion);
            addBtnToToolbar("В шаблон", "filesave.png", delegate { saveFormAsTemplate(); });
            addBtnToToolbar("Из шаблона", "fileopen.png", delegate {
                // If the template folder does not exist yet, pressing the button does nothing and
                // no dialog appears.
                using (OpenFileDialog dlg = new OpenFileDialog { InitialDirectory = FormsStateDir, Filter = "Шаблоны (*.xml)|*.xml" })
                    if (Directory.Exists(FormsStateDir) && dlg.ShowDialog() == DialogResult.OK) loadFormFromTemplate(dlg.FileName);
            });
        }

        protected void saveFormAsTemplate()
        {
            string name;
            // Cancelling or entering only spaces gives "" and aborts. Otherwise the trimmed text
            // is used as the file name as is, and a template with the same name is overwritten.
            using (SimpleEnterTextForm f = new SimpleEnterTextForm { Text = "Имя шаблона" })
                name = f.ShowDialog() == DialogResult.OK ? f.textBox1.Text.Trim() : "";
            if (name == "") return;
            // Creates the folder on first save; does nothing if it already exists.
            Directory.CreateDirectory(FormsStateDir);
            XmlDocument xml = new XmlDocument();
            // Same root-element shape as the F12 preview, so a template is exactly what saveToXML
            // writes for the form.
            saveToXML(XmlUtil.AppendNode(xml, VisualComponentUtils.ROOT_ELEMENT_NAME));
            xml.Save(Path.Combine(FormsStateDir, name + ".xml"));
        }

        protected virtual void loadFormFromTemplate(string fileName)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(fileName);
            // Reset before loading, so fields absent from the template are cleared instead of
            // keeping their current values.
            VisualComponentUtils.resetControlsValue(this);
            loadFromXML(xml.DocumentElement);
        }

        /// <summary>дополнительная проверка конкретной формы (по схеме, плагином)</summary>
        protected virtual bool customCheck()
        {
            return true;
        }

        /// <summary>
        /// Runs after the check passed or a draft was accepted, just before the form is marked as
        /// closed by a button.
        /// </summary>
        protected virtual void onOKPressed() { }

        /// <summary>кнопка "Проверить"</summary>
        protected virtual void checkByXSD()
        {
            string errors;
            // A message appears only on success or when there are field errors; a customCheck
            // failure with no field errors shows nothing here.
            if (checkAndShowErrors(out errors) && customCheck()) GenericArmGUI.getInstance().showMessage("Проверка ошибок не выявила!");
            else if (errors != "") GenericArmGUI.getInstance().showWarningMessage("Обнаружены ошибки заполнения:\r\n" + errors);
        }

        protected virtual void showDocPreview()
        {
            showDocPreviewXML();
        }

        /// <summary>F12: заполнение формы как XML</summary>
        protected virtual void showDocPreviewXML()
        {
            XmlDocument xml = new XmlDocument();
            saveToXML(XmlUtil.AppendNode(xml, VisualComponentUtils.ROOT_ELEMENT_NAME));
            // Without a DocType the file is shown as "form.xml".
            GenericArmEngine.viewInShell((DocType ?? "form") + ".xml", XmlUtil.getXmlByteArray(xml, null, true));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
