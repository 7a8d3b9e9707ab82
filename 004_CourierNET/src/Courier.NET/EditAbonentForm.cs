/*
 * Builds a tabbed card for viewing and changing one abonent record: main fields, certificates,
 * users and subordinate abonents. init must supply the engine, and edit must supply the record
 * before any button is used, because list loading, the certificate menu and every handler read
 * Engine and Abonent. edit fills the fields, restores any data-field controls from the abonent's
 * extended XML, loads the three lists and shows the form modally. OK validates, writes those
 * controls back into the XML, copies the fields into the record and calls update. Actions on the
 * certificate, user and subordinate tabs write to the database at once and reload the lists,
 * whether or not the card is later confirmed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using MelveLin.DB;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;

namespace Courier.NET
{
    /// <summary>
    /// Карточка абонента (организации): наименование, код, идентификатор, e-mail, карточка ИНН, блокировка;
    /// закладки сертификатов, пользователей и подчиненных абонентов. Формы типов абонентов (ФТС и т.д.)
    /// наследуют ее и добавляют свои поля.
    /// </summary>
    public class EditAbonentForm : Form, ICourierAbnBaseForm
    {
        public CourierEngine Engine { get; set; }
        public CourierAbonent Abonent;
        /// <summary>
        /// Backing value for the virtual AbnType property; it is empty unless a subclass or caller
        /// sets it.
        /// </summary>
        private string abnType = "";
        public virtual string AbnType { get { return abnType; } set { abnType = value; } }

        /// <summary>
        /// AdditionalTabControl is nested inside tabPageExtra, so pages added to it appear under
        /// the "Дополнительно" tab.
        /// </summary>
        public TabControl tabControl1 = new TabControl { Dock = DockStyle.Fill }, AdditionalTabControl = new TabControl { Dock = DockStyle.Fill };
        public TabPage tabPageMain = new TabPage("Основные"), certs = new TabPage("Сертификаты"), tabPageUsers = new TabPage("Пользователи"),
            tabPageSubAbonents = new TabPage("Подчиненные"), tabPageExtra = new TabPage("Дополнительно");
        /// <summary>
        /// panel1 holds OK and Cancel under the whole card; the other three panels hold the buttons
        /// at the bottom of their own tabs.
        /// </summary>
        public Panel panel1 = new Panel { Dock = DockStyle.Bottom, Height = 40 }, panelCerts = new Panel { Dock = DockStyle.Bottom, Height = 36 },
            panelUsers = new Panel { Dock = DockStyle.Bottom, Height = 36 }, panelSubAbn = new Panel { Dock = DockStyle.Bottom, Height = 36 };
        public Label typeLabel, AbnNameLabel, CodeLabel, subjIdLabel, EmailLabel, AbnCardLabel, nameErrorLabel, codeErrorLabel, emailErrorLabel;
        public ComboBox typeComboBox;
        public TextBox nameTextBox, codeTextBox, identifierTextBox, emailTextBox, AbnCardTextEdit;
        public CheckBox blockedCheckBox;
        public Button okButton, cancelButton, addCertButton, addCertMyBtn, addCertOtherBtn, deleteCertButton,
            addUserButton, addOldUserButton, editUserButton, deleteUserButton, editCurrUserBtn, addAbonentButton, deleteAbonentButton;
        /// <summary>
        /// Each item's Tag holds its database record (set in loadLists), which selected&lt;T&gt;
        /// reads back.
        /// </summary>
        public ListView certListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true },
            usersListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true },
            abonentsListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public EditAbonentForm()
        {
            Text = "Карточка абонента";
            ClientSize = new Size(560, 420);
            StartPosition = FormStartPosition.CenterParent;
            // y is a running top coordinate shared by the three lambdas. label and box place at
            // the current y; error places 22 below it and advances y by 18, and each row then adds
            // 30. Trace: the type row sits at 12 and y becomes 42; the name box is at 42 with its
            // error label at 64; y then goes to 60 and on to 90 for the code row.
            int y = 12;
            Func<string, Label> label = t => { Label l = new Label { Text = t, Left = 10, Top = y + 3, Width = 140 }; tabPageMain.Controls.Add(l); return l; };
            Func<TextBox> box = () => { TextBox b = new TextBox { Left = 155, Top = y, Width = 380, Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right }; tabPageMain.Controls.Add(b); return b; };
            Func<Label> error = () => { Label l = new Label { Left = 155, Top = y + 22, Width = 380, ForeColor = Color.Red }; tabPageMain.Controls.Add(l); y += 18; return l; };
            typeLabel = label("Тип:"); typeComboBox = new ComboBox { Left = 155, Top = y, Width = 380, Enabled = false }; tabPageMain.Controls.Add(typeComboBox); y += 30;
            AbnNameLabel = label("Наименование:"); nameTextBox = box(); nameErrorLabel = error(); y += 30;
            CodeLabel = label("Код:"); codeTextBox = box(); codeErrorLabel = error(); y += 30;
            subjIdLabel = label("Идентификатор:"); identifierTextBox = box(); y += 30;
            EmailLabel = label("E-mail:"); emailTextBox = box(); emailErrorLabel = error(); y += 30;
            AbnCardLabel = label("Карточка (ИНН):"); AbnCardTextEdit = box(); y += 30;
            blockedCheckBox = new CheckBox { Text = "Заблокирован", Left = 155, Top = y, Width = 200 };
            tabPageMain.Controls.Add(blockedCheckBox);

            // Cancel gets no click handler; its DialogResult.Cancel closes the modal dialog on its
            // own.
            okButton = button(panel1, "OK", 380, (s, e) => onOK());
            cancelButton = button(panel1, "Отмена", 465, null);
            cancelButton.DialogResult = DialogResult.Cancel;
            addCertButton = button(panelCerts, "Из файла...", 5, (s, e) => addCertFromFile());
            addCertMyBtn = button(panelCerts, "Личные...", 90, (s, e) => addCertsFromStore(StoreName.My));
            addCertOtherBtn = button(panelCerts, "Других...", 175, (s, e) => addCertsFromStore(StoreName.AddressBook));
            deleteCertButton = button(panelCerts, "Удалить", 260, (s, e) => deleteSelected<CourierCert>(certListView));
            // Adds a user straight away with the default login, with no dialog, and refreshes the
            // lists.
            addUserButton = button(panelUsers, "Добавить", 5, (s, e) => { Abonent.createDefaultUser(Abonent.getDefaultUserLogin()); loadLists(); });
            addOldUserButton = button(panelUsers, "Имеющийся...", 90, (s, e) => addExistingUser());
            editUserButton = button(panelUsers, "Изменить", 175, (s, e) => editUser(selected<CourierUser>(usersListView)));
            deleteUserButton = button(panelUsers, "Удалить", 260, (s, e) => deleteUser());
            editCurrUserBtn = button(panelUsers, "Я", 345, (s, e) => { Engine.editCurrentUser(); loadLists(); });
            addAbonentButton = button(panelSubAbn, "Добавить...", 5, (s, e) => addSubAbonent());
            deleteAbonentButton = button(panelSubAbn, "Удалить", 90, (s, e) => deleteSelected<CourierAbonent>(abonentsListView));

            certListView.Columns.Add("Владелец", 200); certListView.Columns.Add("Действует по", 100); certListView.Columns.Add("Отпечаток", 220);
            certListView.Columns.Add("Полномочия", 120);
            certListView.ContextMenuStrip = new ContextMenuStrip(); // полномочия сертификата - правой клавишей мыши
            // The menu is rebuilt on each opening; it is cancelled when no certificate is
            // selected, because fillCertMenu then returns false.
            certListView.ContextMenuStrip.Opening += (s, e) => e.Cancel = !fillCertMenu(selected<CourierCert>(certListView));
            usersListView.Columns.Add("Логин", 120); usersListView.Columns.Add("ФИО", 250);
            abonentsListView.Columns.Add("Код", 120); abonentsListView.Columns.Add("Наименование", 300);
            certs.Controls.AddRange(new Control[] { certListView, panelCerts });
            tabPageUsers.Controls.AddRange(new Control[] { usersListView, panelUsers });
            tabPageSubAbonents.Controls.AddRange(new Control[] { abonentsListView, panelSubAbn });
            tabPageExtra.Controls.Add(AdditionalTabControl);
            tabControl1.TabPages.AddRange(new[] { tabPageMain, certs, tabPageUsers, tabPageSubAbonents, tabPageExtra });
            Controls.Add(tabControl1);
            Controls.Add(panel1);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Every button is 80 wide at top 6 in its panel; a null click adds no handler.
        /// </summary>
        private static Button button(Panel panel, string text, int left, EventHandler click)
        {
            Button b = new Button { Text = text, Left = left, Top = 6, Width = 80, BackColor = SystemColors.Control };
            if (click != null) b.Click += click;
            panel.Controls.Add(b);
            return b;
        }

        // поля кода и идентификатора стоят за своими подписями, подпись наименования - у его поля: карточки-наследники
        // переставляют в своем дизайнере подписи и поле наименования
        protected override void OnLoad(EventArgs e)
        {
            AbnNameLabel.Top = nameTextBox.Top + 3;
            // The 3-pixel offsets match the +3 used when labels were placed in the constructor,
            // keeping text aligned with its box wherever a subclass has moved the label.
            codeTextBox.Location = new Point(CodeLabel.Right + 3, CodeLabel.Top - 3);
            identifierTextBox.Location = new Point(subjIdLabel.Right + 3, subjIdLabel.Top - 3);
            base.OnLoad(e);
        }

        /// <summary>
        /// Must be called before edit, since loadLists reads Engine.SignRights.
        /// </summary>
        public void init(CourierEngine engine)
        {
            Engine = engine;
        }

        /// <summary>Показывает карточку; true - изменения сохранены.</summary>
        public bool edit(CourierAbonent abn)
        {
            Abonent = abn;
            // The type combo is disabled and holds only the current type, so the type is shown but
            // cannot be changed here.
            typeComboBox.Items.Clear();
            typeComboBox.Items.Add(abn.type);
            typeComboBox.SelectedIndex = 0;
            nameTextBox.Text = abn.Name;
            codeTextBox.Text = abn.code;
            identifierTextBox.Text = abn.subjectIdentifier;
            emailTextBox.Text = abn.email;
            AbnCardTextEdit.Text = abn.CardId;
            blockedCheckBox.Checked = abn.isBlocked;
            // Fills any data-field controls on the form from the abonent's extended XML; an empty
            // value gives just a bare root element.
            VisualComponentUtils.restoreControlsState(this, extInfo().DocumentElement);
            loadLists();
            return ShowDialog() == DialogResult.OK;
        }

        private void loadLists()
        {
            certListView.Items.Clear();
            // Certificates belong to the abonent's users through the subquery. This subquery does
            // not filter on USER_DELETED, so certificates of soft-deleted users are listed too.
            // The fourth column is the rights text, plus " шифр." for an encryption certificate.
            foreach (CourierCert c in AGenericDBRecord.getAll<CourierCert>("CERT_USER_ID IN (SELECT USER_ID FROM USERS WHERE USER_ABN_ID=@param1)", null, Abonent.Id))
                certListView.Items.Add(new ListViewItem(new[] { c.OwnerFIO, c.EndDate.HasValue ? c.EndDate.Value.ToString("dd.MM.yyyy") : "", c.Thumbprint,
                    Engine.SignRights.getSignRightsString(c.SignRights) + (c.IsForEncryption ? " шифр." : "") }) { Tag = c });
            usersListView.Items.Clear();
            // Only users not marked deleted are shown, which is how deleteUser's soft delete hides
            // them.
            foreach (CourierUser u in AGenericDBRecord.getAll<CourierUser>("USER_ABN_ID=@param1 AND USER_DELETED=0", null, Abonent.Id))
                usersListView.Items.Add(new ListViewItem(new[] { u.login, u.name }) { Tag = u });
            abonentsListView.Items.Clear();
            foreach (CourierAbonent a in AGenericDBRecord.getAll<CourierAbonent>("ABN_PARENT_ABN_ID=@param1 AND ABN_DELETED=0", null, Abonent.Id))
                abonentsListView.Items.Add(new ListViewItem(new[] { a.code, a.Name }) { Tag = a });
        }

        /// <summary>Проверка кода абонента (формы типов проверяют свой формат: ИНН, БИК и т.д.).</summary>
        protected virtual bool checkAbnCode(string val)
        {
            // Receives the trimmed code from onOK; the base rule only rejects empty or whitespace
            // input.
            return !String.IsNullOrWhiteSpace(val);
        }

        private void onOK()
        {
            // All three checks run before any return, so every error label is filled at once; an
            // empty label text means that field passed.
            nameErrorLabel.Text = nameTextBox.Text.Trim() == "" ? "Укажите наименование" : "";
            codeErrorLabel.Text = checkAbnCode(codeTextBox.Text.Trim()) ? "" : "Неверный код";
            tabControl1.SelectedTab = tabPageMain; // ошибки полей видны на основной вкладке; скрытое поле (e-mail карточки банка) не проверяется
            emailErrorLabel.Text = !emailTextBox.Visible || emailTextBox.Text.Trim() == "" || emailTextBox.Text.Contains("@") ? "" : "Неверный адрес e-mail";
            // A non-empty concatenation means at least one field failed, and the card stays open.
            if (nameErrorLabel.Text + codeErrorLabel.Text + emailErrorLabel.Text != "") return;
            // поля форм типов участников (XmlTagName - путь в доп. сведениях ABN_EXT_INFO, напр. Address/Index)
            List<ICourierVisualComponent> fields = VisualComponentUtils.getAllDatafieldControls(this);
            // With no data-field controls on the form, extendedInfo is left exactly as loaded.
            if (fields.Count > 0)
            {
                List<VisualComponentUtils.ComponentWithError> errors = VisualComponentUtils.checkGroup(this);
                if (errors.Count > 0)
                {
                    // Only the first error is reported, prefixed with the name used to navigate to
                    // its control.
                    GenericArmGUI.getInstance().showErrorMessage(VisualComponentUtils.getNavigatableName(errors[0].ctrl, this) + " - " + errors[0].errorMessage);
                    return;
                }
                XmlDocument x = extInfo();
                // Each field's existing node, found by its XmlTagName path, is removed before
                // saving; nodes at other paths in the XML are kept.
                foreach (ICourierVisualComponent f in fields)
                {
                    XmlNode n = x.DocumentElement.SelectSingleNode(f.XmlTagName);
                    if (n != null) n.ParentNode.RemoveChild(n);
                }
                VisualComponentUtils.saveControlsState(this, x.DocumentElement);
                Abonent.extendedInfo = x.OuterXml;
            }
            Abonent.Name = nameTextBox.Text.Trim();
            Abonent.code = codeTextBox.Text.Trim();
            Abonent.subjectIdentifier = identifierTextBox.Text.Trim();
            Abonent.email = emailTextBox.Text.Trim();
            Abonent.CardId = AbnCardTextEdit.Text.Trim();
            Abonent.isBlocked = blockedCheckBox.Checked;
            // The record is written before DialogResult is set, so edit returns true only after
            // update has run.
            Abonent.update();
            DialogResult = DialogResult.OK;
        }

        private XmlDocument extInfo()
        {
            XmlDocument x = new XmlDocument();
            // Null or empty extendedInfo gives "<extInfo/>"; stored text that is not valid XML
            // makes LoadXml throw.
            x.LoadXml(String.IsNullOrEmpty(Abonent.extendedInfo) ? "<extInfo/>" : Abonent.extendedInfo);
            return x;
        }

        /// <summary>Меню сертификата: флаги полномочий подписи (SignRights.xml, подходящие типу абонента) и сертификат шифрования</summary>
        private bool fillCertMenu(CourierCert cert)
        {
            ToolStripItemCollection items = certListView.ContextMenuStrip.Items;
            items.Clear();
            if (cert == null) return false;
            // Each item applies its toggle, saves the certificate at once and reloads the list;
            // Checked shows the current state.
            Action<string, bool, Action> item = (text, on, toggle) =>
                items.Add(new ToolStripMenuItem(text, null, (s, e) => { toggle(); cert.update(); loadLists(); }) { Checked = on });
            foreach (CourierSignRight r in Engine.SignRights.SignRights)
                if (r.isSuitableForAbnType(Abonent.type))
                {
                    int flag = r.Flag;
                    // XOR flips only this right's bit: rights 5 (bits 1 and 4) toggled with flag 4
                    // give 1, and toggled again give 5. The item is checked when the bit is set.
                    item(r.Description, (cert.SignRights & flag) != 0, () => cert.SignRights ^= flag);
                }
            item("Для шифрования", cert.IsForEncryption, () => cert.IsForEncryption = !cert.IsForEncryption);
            return true;
        }

        private static T selected<T>(ListView list) where T : class
        {
            // Returns the first selected item's Tag as T, or null when nothing is selected or the
            // Tag is of another type.
            return list.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag as T : null;
        }

        private void deleteSelected<T>(ListView list) where T : AGenericDBRecord
        {
            T rec = selected<T>(list);
            // With no selection, or if the user declines, nothing changes; confirmed records are
            // removed with delete, unlike users, which are only flagged.
            if (rec == null || !GenericArmGUI.getInstance().showConfirmDlgYesNo("Удалить выбранную запись?")) return;
            rec.delete();
            loadLists();
        }

        /// <summary>Сертификат - первому пользователю абонента; forEncryption - для шифрования, signRights - полномочия подписи.</summary>
        public void addCertificate(X509Certificate2 cert, bool forEncryption, int signRights, bool refreshList)
        {
            // The certificate goes to the abonent's non-deleted user with the lowest USER_ID; if
            // there is none, a default user is created first.
            CourierUser user = AGenericDBRecord.get<CourierUser>("USER_ABN_ID=@param1 AND USER_DELETED=0 ORDER BY USER_ID", Abonent.Id)
                ?? Abonent.createDefaultUser(Abonent.getDefaultUserLogin());
            // Owner name and e-mail come from the certificate subject; company and position are
            // stored empty; CertFile keeps the DER-encoded bytes.
            CourierCert c = new CourierCert(Engine.getDBConnection())
            {
                UserId = user.Id, Thumbprint = cert.Thumbprint, IsForEncryption = forEncryption, SignRights = signRights,
                OwnerFIO = cert.GetNameInfo(X509NameType.SimpleName, false), OwnerEmail = cert.GetNameInfo(X509NameType.EmailName, false),
                OwnerCompany = "", OwnerPosition = "", StartDate = cert.NotBefore, EndDate = cert.NotAfter, CertFile = cert.RawData
            };
            c.insert();
            // Batch callers pass false and reload once at the end.
            if (refreshList) loadLists();
        }

        private void addCertFromFile()
        {
            string file = GenericArmGUI.showOpenFileDlg("Выберите файл сертификата", "Сертификаты|*.cer;*.crt|Все файлы|*.*");
            // A file certificate is added with no sign rights and not for encryption; rights are
            // set later from the context menu.
            if (file != null) addCertificate(new X509Certificate2(file), false, 0, true);
        }

        private void addCertsFromStore(StoreName store)
        {
            using (SelectCertificateForm form = new SelectCertificateForm())
            {
                List<X509Certificate2> list = form.showSelectMultipleDialog(store, StoreLocation.CurrentUser, false);
                // A null list means the selection was cancelled; otherwise every chosen
                // certificate is inserted, and the list is reloaded once afterwards.
                if (list != null) foreach (X509Certificate2 cert in list) addCertificate(cert, false, 0, false);
            }
            loadLists();
        }

        private void addExistingUser()
        {
            using (ChooseOrgLoginForm frm = new ChooseOrgLoginForm())
            {
                string login = frm.chooseLogin();
                // A null login means the choice was cancelled; the chosen login is passed to
                // createDefaultUser for this abonent.
                if (login != null) Abonent.createDefaultUser(login);
            }
            loadLists();
        }

        private void editUser(CourierUser user)
        {
            // Without a selected user nothing opens; after the dialog the list is reloaded
            // whatever its result.
            if (user == null) return;
            using (EditUserForm form = new EditUserForm())
            {
                form.Engine = Engine;
                form.User = user;
                form.ShowDialog();
            }
            loadLists();
        }

        private void deleteUser()
        {
            CourierUser user = selected<CourierUser>(usersListView);
            if (user == null || !GenericArmGUI.getInstance().showConfirmDlgYesNo("Удалить пользователя " + user.login + "?")) return;
            // Soft delete: the user row stays in the table, flagged, and the USER_DELETED=0 filter
            // hides it.
            user.isDeleted = true;
            user.update();
            loadLists();
        }

        private void addSubAbonent()
        {
            using (CreateAbonentForm form = new CreateAbonentForm())
            {
                form.Engine = Engine;
                // CreateAbonentForm has already inserted the new abonent; here only its parent
                // link is set and saved. On Cancel the return skips the reload.
                if (form.ShowDialog() != DialogResult.OK) return;
                form.createdAbonent.parentAbnId = Abonent.Id;
                form.createdAbonent.update();
            }
            loadLists();
        }
    }
}
