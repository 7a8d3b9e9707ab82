/*
 * Shows one courier user record in a dialog for viewing or editing. The dialog has four sections:
 * main data (login, name, position, phone, email, role), the certificates tied to the user with
 * their sign-rights and encryption flags, group membership, and, for a multi-user database, the
 * state of the matching server login and database user. OnLoad fills every control from User, then
 * disables sections depending on whether the current engine user is an administrator.
 * okButton_Click writes back only the sections that stayed enabled. Flag edits and deletions of
 * single certificates are saved through cert.update() or cert.delete() as soon as they happen,
 * while the whole list goes to setUserCerts only on OK. User must be assigned before the form
 * loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Courier.NET.VisualComponents;
using Courier.NET.DB;
using Courier.NET.GUI;
using MelveLin.GUI;
using Courier.NET.engine;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using System.IO;
using MelveLin.util;
using System.Drawing;
using MelveLin.w7;
using MelveLin.engine;
namespace Courier.NET {
    /// <summary>
    /// Derives from GlassedPanelsForm; InitializeComponent assigns panel1 as GlassBottomPanel and
    /// turns IsGlassEnabled on, so the OK/Cancel strip is the glassed bottom area.
    /// </summary>
    public class EditUserForm : GlassedPanelsForm {
        /// <summary>
        /// Red asterisk labels that validateForm shows next to an empty required field; they are
        /// paired by index with the text boxes through errorLabels.
        /// </summary>
        private Label positionErrorLabel,nameErrorLabel,loginErrorLabel;
        private ComboBox roleComboBox;
        private Label label4;
        private Label label3;
        private TextBox positionTextBox;
        private TextBox nameTextBox;
        private TextBox loginTextBox;
        private Label label2;
        private Label label1;
        private Button okButton,cancelButton;
        private ContextMenuStrip certContextMenu;
        private ToolStripMenuItem CryptFlagItem;
        private ToolStripSeparator toolStripSeparator1;
        private Panel panel1;
        private PictureBox pictureBox1;
        private ToolStripMenuItem сохранитьСертификатВФайлToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem просмотрСертификатаToolStripMenuItem;
        private LinkLabel createLoginLabel;
        private CheckBox updateClonUsersBox;
        private ToolStripMenuItem bindToContainerMenuItem;
        private LinkLabel createDBUserLabel;
        private Label UserInfoLabel;
        private Label LoginInfoLabel;
        private LinkLabel linkLabel2;
        private GroupBox ServerDBInfoPanel;
        private TextBox ServerInfoEdit;
        private GroupBox MainDataGroupBox;
        private Label SysAdminWarnLabel;
        private GroupBox groupBox2;
        private Label label6;
        private TextBox EmailEdit;
        private Label label5;
        private TextBox PhoneEdit;
        private TabControl ExtraTabControl;
        private TabPage tabPage1;
        private GroupBox CertsGroupBox;
        private Button addOtherCertBtn;
        private Button addMyCertBtn;
        private Button deleteCertButton;
        private Button addCertButton;
        private RennefenListView certListView;
        private ColumnHeader rights;
        private ColumnHeader name;
        private ColumnHeader org;
        private ColumnHeader position;
        private ColumnHeader startDate;
        private ColumnHeader endDate;
        private ColumnHeader revoke;
        private ColumnHeader thumbprint;
        private LinkLabel linkLabel1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private ListView UserGroupsListView;
        private Label label7;
        private ColumnHeader columnHeader1;
        /// <summary>
        /// textBoxes and errorLabels are parallel arrays built in the constructor: index 0 is
        /// login, 1 is name, 2 is position. validateForm relies on both having the same order and
        /// length.
        /// </summary>
        private TextBox[] textBoxes = null;
        private Label[] errorLabels = null;
        /// <summary>
        /// Copy of User.name taken in OnLoad before the user types anything.
        /// </summary>
        protected String oldFIO = "";
        /// <summary>
        /// Set in the constructor to CourierEngine.Instance unless the constructor returned early.
        /// </summary>
        public CourierEngine Engine { get; set; }
        /// <summary>
        /// The record being edited; OnLoad dereferences it without a null check, so the caller must
        /// assign it before showing the form.
        /// </summary>
        public CourierUser User { get; set; }
        /// <summary>
        /// State-image index of the password icon, shown on certificate items flagged for
        /// encryption; CryptFlagItem_Click writes -1 to clear it.
        /// </summary>
        protected int cryptImgIndex = 0;
        /// <summary>
        /// Set by refreshUserAndLoginInfo from CheckDBUser; it picks the text of createLoginLabel
        /// and the wording of the error in createDBUserLabel_LinkClicked.
        /// </summary>
        protected bool isExistCourierUserInDB = false;
        /// <summary>
        /// Set only when the adapter is the SQL Server one; createLoginLabel_LinkClicked uses it to
        /// choose between changing a password and creating a new login.
        /// </summary>
        protected bool isExistLoginInDB = false;
        /// <summary>
        /// Maps upper-cased thumbprint to the thumbprint as stored, so a duplicate is detected
        /// whatever its letter case. It is cleared together with certListView and kept in step by
        /// addCertItemToListView and deleteCertButton_Click.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, string> certThumbs = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Cached result of Engine.User.isAdmin() taken in OnLoad.
        /// </summary>
        private bool isAdmin = false;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Конструктор формы
        /// </summary>
        public EditUserForm() {
            // While plugins are loading, the constructor returns before InitializeComponent, so
            // such an instance has no controls at all.
            if (GenericPluginsManager.pluginsLoadingInProgress)
                return; //если грузится плагин, форма не создается
            InitializeComponent();
            // In the designer there is no running engine, so everything below assumes
            // CourierEngine.Instance and its GUI are available.
            if (DesignMode) // для конструктора
                return;
            //конфигурируем отображение окна
            Engine = CourierEngine.Instance;
            // The combo is bound to CourierUserRole objects from loadUserRoles. SelectedValue is
            // their Id, which OnLoad sets from User.userRoleId and updateUserData reads back with
            // Convert.ToInt32.
            roleComboBox.DisplayMember = "name";
            roleComboBox.ValueMember = "Id";
            // Order here must match: login, name, position in both arrays.
            textBoxes = new TextBox[] { loginTextBox, nameTextBox, positionTextBox };
            errorLabels = new Label[] { loginErrorLabel, nameErrorLabel, positionErrorLabel};
            //конфигурируем список сертификатов - список иконок
            certListView.SmallImageList = Engine.getGUI().getSmallIconImageList();
            certListView.StateImageList = Engine.getGUI().getStateIconImageList();
            cryptImgIndex = CourierEngine.Instance.getGUI().getStateIconIndex("password.png");

            okButton.Image = GenericArmGUI.OKBtnImg;
            cancelButton.Image = GenericArmGUI.CancelBtnImg;
            panel1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            pictureBox1.Image = (Image)GenericArmGUI.iconsCache.getIcon("personal.png", 64);
            // Called before any certificate item is drawn, because setCertItemAppearance reads the
            // ChooseCertForm.IMG_INDEX_* values.
            ChooseCertForm.setImageIndexes();

            GenericArmGUI.setFormIconAsMainform(this);
            GenericArmGUI.setListViewColors(certListView);            
        }
        /// <summary>
        /// На загрузку, соответственно, грузим данные в контролы.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            // Order below matters: roles are bound before SelectedValue is assigned, the
            // sign-rights menu items are built before the list can be right-clicked, and
            // refreshUserAndLoginInfo must run before createLoginLabel.Text is chosen.
            base.OnLoad(e);
            //присваиваем ComboBox'у роль пользователя
            hideErrorLabels();
            loadUserRoles();
            loadCertContextMenu();
            loadCertListView();
            loadUserGroupsListView();
            
            loginTextBox.Text = User.login;
            nameTextBox.Text = User.name;
            oldFIO = User.name;
            // Any exception from getAbonent or isLocal is swallowed and leaves the menu item at
            // its designer default, which is enabled.
            try {
                bindToContainerMenuItem.Enabled = User.getAbonent().isLocal();                
            } catch { }
            // The clone-update checkbox is offered only when the name is non-empty and is not the
            // fixed primary-user name.
            updateClonUsersBox.Visible = (!string.IsNullOrEmpty(User.name)) && (!User.name.Equals("Первичный пользователь"));
            updateClonUsersBox.Text = "Обновить информацию у всех пользователей с логином " + User.login;
            positionTextBox.Text = User.position;
            PhoneEdit.Text = User.phone;
            EmailEdit.Text = User.email;
            roleComboBox.SelectedValue = User.userRoleId;
            // Starts disabled; only the multi-user branch below can enable it.
            createLoginLabel.Enabled = false; //включим, если не мультипользователь
            // Both server links live in this panel, so in single-user mode they are hidden
            // whatever their Enabled state.
            ServerDBInfoPanel.Visible = Engine.dbAdapter.isMultiUser; //если клиент-серверное решение, покажем информацию по пользователю
            
            CourierDBAdapter dbAdapter = Engine.dbAdapter;
            isExistLoginInDB = false;
            // Both server links are enabled only if the owning abonent exists, is local, is
            // neither deleted nor blocked, and the current user is an administrator.
            if (dbAdapter.isMultiUser) {
                CourierAbonent owner = AGenericDBRecord.get<CourierAbonent>("ABN_ID=@param1", User.abnId);
                createDBUserLabel.Enabled = createLoginLabel.Enabled = (owner != null) && owner.isLocal() && (!owner.isDeleted) && (!owner.isBlocked) && Engine.User.isAdmin();
            }
            isAdmin = Engine.User.isAdmin();
            // A non-admin can change certificates only on their own record and only if their role
            // allows EDIT_MY_CERTS. OK is enabled with the same flag, so for other users the
            // dialog is view-only.
            if (!isAdmin) { //обычному пользователю можно только просматривать информацию
                bool perm = (Engine.User.Id == User.Id) && Engine.User.getUserRole().isActionAllowed("EDIT_MY_CERTS");
                // This runs after loadUserGroupsListView, so for non-admins it overrides the
                // Enabled value set there.
                MainDataGroupBox.Enabled = UserGroupsListView.Enabled  = ServerDBInfoPanel.Enabled = false;
                okButton.Enabled = CertsGroupBox.Enabled = perm;
            }
            if (!isAdmin) 
                GenericArmGUI.getInstance().showWarningMessage("Данная информация доступна Вам для просмотра. Редактировать основную ее часть может только Администратор.\r\nДанные других пользователей могут быть скрыты от Вас на уровне сервера БД.");
            
            refreshUserAndLoginInfo();
            if (isExistCourierUserInDB)
                createLoginLabel.Text = "Восстановить логин/изменить пароль";
            else
                createLoginLabel.Text = "Создать логин на сервере БД";
        }

        /// <summary>
        /// Lists the groups the user's abonent makes available, checked where the user is already a
        /// member; each item's Tag keeps the group for updateUserGroups.
        /// </summary>
        private void loadUserGroupsListView() {
            List<CourierUserGroup> groups = User.getAbonent().getAvailableUserGroups();
            UserGroupsListView.Items.Clear();
            foreach (CourierUserGroup group in groups) {
                ListViewItem item = new ListViewItem(group.Name);
                item.Tag = group;
                UserGroupsListView.Items.Add(item);
                item.Checked = User.isUserInGroup(group);
            }
            // For admins the list is editable only when isRestictedByGroup(false) returns true; OK
            // saves group membership only while it is enabled.
            UserGroupsListView.Enabled = User.isRestictedByGroup(false);
        }

        /// <summary>
        /// Refreshes the server-side status labels, only in multi-user mode. The database-user
        /// check uses User.login, while the server-login check uses the current loginTextBox text.
        /// The login check and the info text are filled only for the SQL Server adapter, so with
        /// another adapter LoginInfoLabel keeps its previous text.
        /// </summary>
        private void refreshUserAndLoginInfo() {
            CourierDBAdapter dbAdapter = Engine.dbAdapter;
            if (dbAdapter.isMultiUser) {

                isExistCourierUserInDB = CheckDBUser(User.login);
                UserInfoLabel.Text = "Пользователь уровня БД: " + (isExistCourierUserInDB ? "имеется" : "не создан или неверно сконфигурирован");
                UserInfoLabel.ForeColor = (isExistCourierUserInDB ? CustomColorPalette.MainForeColor : Color.Red);

                if (dbAdapter is CourierMSSQLDBAdapter) {
                    CourierMSSQLDBAdapter adapter = dbAdapter as CourierMSSQLDBAdapter;
                    //проверяем существование логина
                    isExistLoginInDB = adapter.CheckDBLogin(dbAdapter.getDBConnection() as SqlConnection, loginTextBox.Text);
                    LoginInfoLabel.Text = "Имя входа уровня сервера: " + (isExistLoginInDB ? "имеется" : "не создано");
                    LoginInfoLabel.ForeColor = (isExistLoginInDB ? CustomColorPalette.MainForeColor : Color.Red);

                    //обновляем информацию
                    ServerInfoEdit.Text = adapter.getDBUserInfo(User.login);
                }
            }
        }

        /// <summary>
        /// Returns false only when sp_helpuser yields no rows. It returns true for a sysadmin
        /// login, after checking the first result row, and also after an exception, which is shown
        /// as an error. A role or schema outside the expected sets produces a warning, not false.
        /// </summary>
        private bool CheckDBUser(string login) {
            if (CourierEngine.Instance.isUserSysadmin(login)) //сисадмин => предположим, что запускали tSQL и все его права в Ок
                return true; 
            try {
                // Falls back to the login itself when the adapter reports no mapped database user
                // name.
                string uname = Engine.dbAdapter.getDBUserNameForLogin(login);
                if (string.IsNullOrEmpty(uname))
                    uname = login;
                // Single quotes in the name are doubled so the value stays one T-SQL string
                // literal; for example O'Neil becomes 'O''Neil'.
                List<Dictionary<string, object>> results = DBHelper.executeQuery("EXEC sp_helpuser '" + uname.Replace("'", "''") + "'");
                if ((results == null) || (results.Count == 0)) {
                    CourierGUI.Instance.showMessage("Пользователь " + login + "[" + uname + "] не существует на сервере (или Вы не имеете прав на просмотр информации о нем)");
                    return false;
                }
                foreach (Dictionary<string, object> user in results) {
                    object role = "[не удалось получить]";
                    // The role is looked up under ROLENAME first and, if that key is missing,
                    // under GROUPNAME.
                    if (! user.TryGetValue("ROLENAME", out role))
                        user.TryGetValue("GROUPNAME", out role);
                    object schema = "[не удалось получить]";
                    // The accepted roles are the same three that createDBUserLabel_LinkClicked
                    // offers.
                    if (
                        (!role.Equals("CourierUser"))
                        && (!role.Equals("CourierGroupUser"))
                        && (!role.Equals("CourierPowerUser"))) {
                            CourierGUI.Instance.showWarningMessage("Роль пользователя " + login + " не определена или не равна ожидаемым (CourierUser, CourierGroupUser, CourierPowerUser)." +
                                "\r\nИспользуйте \"Создать/восстановить пользователя БД\" для корректной настройки полномочий." +
                                "\r\nИгнорируйте данное предупреждение, если Вы создали собственный набор ролей и схем данных (требует необходимой квалификации от администратора БД).");
                    }
                    user.TryGetValue("DEFSCHEMANAME", out schema);
                    // The accepted schemas match the ones paired with those roles in
                    // createDBUserLabel_LinkClicked, with dbo belonging to CourierPowerUser.
                    if (
                        (!schema.Equals("CourierUserSchema"))
                        && (!schema.Equals("CourierGroupUserSchema"))
                        && (!schema.Equals("dbo"))) {
                                CourierGUI.Instance.showWarningMessage("Схема пользователя " + login + " не определена или не равна ожидаемым (CourierUserSchema, CourierGroupUserSchema, dbo)." +
                                    "\r\nИспользуйте \"Создать/восстановить пользователя БД\" для корректной настройки схемы данных." +
                                    "\r\nИгнорируйте данное предупреждение, если Вы создали собственный набор ролей и схем данных (требует необходимой квалификации от администратора БД).");
                    }
                    // Only the first row is examined; the method returns true after its warnings.
                    return true;
                }
            } catch (Exception ex) {
                CourierGUI.Instance.showErrorMessage("Ошибка получения сведений о БД", ex);
            }
            return true;
        }

        /// <summary>Загружаем список ролей.</summary>
        private void loadUserRoles() {
            // Becomes the combo's DataSource, so the combo items are the role objects themselves.
            List<CourierUserRole> lst = Engine.Database.getAllUserRoles();
            roleComboBox.DataSource = lst;
        }
        /// <summary>Загружаем список файлов сертификатов пользователя.</summary>
        private void loadCertListView() {
            // Disabled until certListView_ItemSelectionChanged reports a selection, since
            // reloading drops any selection.
            deleteCertButton.Enabled = false;
            List<CourierCert> list = Engine.Database.getUserCertificates(User.Id);
            certListView.Items.Clear();
            // Cleared together with the list so the duplicate map mirrors exactly what is shown.
            certThumbs.Clear();            
            bool isLocal = User.getAbonent().isLocal();
            // The personal store of the current user is opened read-only once and shared by every
            // item, so each certificate can be checked for presence and for a private key.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // An exception on one certificate stops the loop; items added before it stay in the
            // list, and the store is still closed.
            try {
                //добавляем сведения о сертификатах в ListView
                foreach (CourierCert cert in list)
                    addCertItemToListView(cert, store, isLocal);
            } catch (Exception ex) {
                GenericArmGUI.getInstance().showErrorMessage("Ошибка загрузки списка сертификатов", ex);
            }
            store.Close();
        }

        private void addCertItemToListView(CourierCert cert, X509Store store, bool isLocal) {
            // Registers the thumbprint before the item is added; an already known key is not added
            // again.
            if (!certThumbs.ContainsKey(cert.Thumbprint.ToUpper())) {
                certThumbs.Add(cert.Thumbprint.ToUpper(), cert.Thumbprint);
            }
            // Subitem order matches the columns: rights, name, organisation, position, start, end,
            // revoked, thumbprint.
            ListViewItem item = new ListViewItem(new String[] { Engine.SignRights.getSignRightsString(cert.SignRights),
                                                                cert.OwnerFIO, cert.OwnerCompany, 
                                                                cert.OwnerPosition, cert.StartDate.ToString(), cert.EndDate.ToString(), 
                                                                cert.IsRevoked ? "Да" : "Нет",cert.Thumbprint});
            item.Tag = cert;
            certListView.Items.Add(item);
            setCertItemAppearance(cert, store, isLocal, item);
        }

        /// <summary>
        /// Rebuilds the tooltip from scratch, then adds notes for each case. Later store checks can
        /// replace the image chosen for an expired certificate: an expired certificate found in the
        /// store with a private key ends red but with the key-media icon. For a non-local abonent,
        /// a certificate missing from the store gets no store-related icon or note.
        /// </summary>
        private void setCertItemAppearance(CourierCert cert, X509Store store, bool isLocal, ListViewItem item) {
            item.ToolTipText = cert.OwnerFIO + "\r\n" + cert.OwnerPosition + " в " + cert.OwnerCompany + "\r\n" + cert.StartDate.ToString() + " - " + cert.EndDate.ToString();
            // A revoked certificate, or one whose end date has already passed, is treated as
            // expired.
            if (cert.IsRevoked || ((cert.EndDate != null) && (cert.EndDate < DateTime.Now))) {
                //просрочен
                item.ForeColor = Color.Red;
                item.ImageIndex = ChooseCertForm.IMG_INDEX_EXPIRED;
                item.ToolTipText += "\r\nЭтот сертификат ПРОСРОЧЕН";
            }
            if (cert.IsForEncryption) {
                item.StateImageIndex = this.cryptImgIndex;
                item.ToolTipText += "\r\nЭтот сертификат используется для шифрования";
            }
            // A certificate without its raw data triggers a warning each time it is drawn and is
            // shown struck through.
            if (cert.CertFile == null) {
                GenericArmGUI.getInstance().showWarningMessage("Предположительно, сертификат " + cert.OwnerFIO + " " + cert.Thumbprint + " внесен в БД без данных открытого ключа. Рекомендуется удалить его и добавить при необходимости заново!");
                item.Font = new Font(item.Font, FontStyle.Strikeout);
            }
            // The last argument is false, so expired or untrusted certificates are still found by
            // thumbprint.
            X509Certificate2Collection coll = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false);
            bool certNotInStore = (coll.Count==0);
            if (certNotInStore && isLocal) {
                item.ImageIndex = ChooseCertForm.IMG_INDEX_NOT_IN_STORE;
                item.ToolTipText += "\r\nЭтот сертификат отсутствует в хранилище \"Личные\" (может привести к проблемам подписи и шифрования)";
            } else if (!certNotInStore && (coll[0].HasPrivateKey)) {
                item.ImageIndex = ChooseCertForm.IMG_INDEX_HAS_KEY_MEDIA;
                item.ToolTipText += "\r\nСертификат привязан к ключевому носителю";
            } else if ((!certNotInStore) && isLocal && (!coll[0].HasPrivateKey)) {
                item.ImageIndex = ChooseCertForm.IMG_INDEX_EXPIRED;
                item.ToolTipText += "\r\nЭтот сертификат не привязан к ключевому носителю (может привести к проблемам подписи и шифрования)";
            }
        }

        /// <summary>Формирует контекстное меню списка сертификатов</summary>
        protected void loadCertContextMenu() {
            // Appends one checkable item per sign right after the designer items; each Tag holds
            // the right so certContextMenu_Opening can find it. Items whose right does not suit
            // the abonent type are disabled.
            CourierAbonent abnType = User.getAbonent();
            foreach (CourierSignRight right in Engine.SignRights.SignRights) {
                ToolStripMenuItem mi = new ToolStripMenuItem();
                mi.Text = right.Description;
                mi.Tag = right;
                mi.Click += new EventHandler(certMenuItem_Click);
                certContextMenu.Items.Add(mi);
                mi.Enabled = right.isSuitableForAbnType(abnType.type);
            }
        }

        /// <summary>
        /// Does nothing for abonent type "НП". Otherwise, after confirmation, it sets the
        /// encryption flag and ORs in every right that suits the type and is set by default. For
        /// example, defaults with flags 1 and 4 turn SignRights 0 into 5.
        /// </summary>
        public static void addDefaultCertFlags(CourierCert cert, CourierAbonent abn) {
            if (abn.type != "НП") 
                if (CourierGUI.Instance.showConfirmDlg("Установить данному сертификату флаг шифрования и подходящие права подписи по умолчанию (Вы сможете позднее отредактировать их вручную)?")) { 
                    cert.IsForEncryption = true;
                    foreach (var right in CourierEngine.Instance.SignRights.SignRights) {
                        if (right.isSuitableForAbnType(abn.type)&&right.IsSetByDefault)
                            cert.SignRights |= right.Flag;
                    }
                }
        }

        /// <summary>
        /// These items do not toggle themselves, so Checked is flipped here. The flag is then added
        /// or subtracted, for example 5 with flag 4 unchecked gives 1. This arithmetic relies on
        /// certContextMenu_Opening having synced Checked with the current flags.
        /// </summary>
        private void certMenuItem_Click(object sender, EventArgs e) { 
            ToolStripMenuItem mi = (sender as ToolStripMenuItem);
            CourierSignRight right = (mi.Tag as CourierSignRight);

            mi.Checked = !mi.Checked;
            CourierCert cert = getSelectedCert();
            if (cert != null) {
                cert.SignRights += right.Flag * (mi.Checked ? 1 : -1);
                // Saved at once, independent of OK or Cancel, and the rights column is redrawn
                // from the new value.
                cert.update();
                //случай множества выделенных невероятен, поэтому все сделано для SelectedItems[0]
                certListView.SelectedItems[0].SubItems[0].Text = Engine.SignRights.getSignRightsString(cert.SignRights);
            }
        }

        /// <summary>
        /// Cancels the menu when nothing is selected. Otherwise it sets every sign-right item's
        /// check from the selected certificate's flags, skipping the designer items, whose Tag is
        /// null.
        /// </summary>
        private void certContextMenu_Opening(object sender, CancelEventArgs e) {//событие открытия контекстного меню списка сертификатов
            CourierCert cert = getSelectedCert();
            if (cert == null) {
                e.Cancel = true;
            } else {
                //гашение и поддержание checked - для пунктов выставления прав на подписи
                foreach (ToolStripItem item in certContextMenu.Items) {
                    if ((item.Tag == null) || (!(item.Tag is CourierSignRight)) || !(item is ToolStripMenuItem))
                        continue;
                    CourierSignRight right = (item.Tag as CourierSignRight);
                    (item as ToolStripMenuItem).Checked = (cert.SignRights & right.Flag) == right.Flag;
                }
                CryptFlagItem.Checked = cert.IsForEncryption;
            }
        }

        /// <summary>
        /// Called at the start of OnLoad so the asterisks appear only after a failed validation.
        /// </summary>
        protected void hideErrorLabels() {
            foreach (Label errorLabel in errorLabels)
                errorLabel.Visible=false;
        }

        /// <summary>
        /// Marks every empty required field and returns false if any is empty. For example, a blank
        /// position with login and name filled shows only positionErrorLabel and returns false.
        /// </summary>
        protected bool validateForm() {
            bool result = true;
            for (int i = 0; i < textBoxes.Length; i++) {
                errorLabels[i].Visible = (textBoxes[i].Text == "");
                if (errorLabels[i].Visible) //если хоть одно поле не заполнено
                    result = false;
            }
            return result;
        }

        /// <summary>
        /// Nothing is saved and the form stays open while validation fails. Each section is saved
        /// only if its group stayed enabled, in this order: main data, certificates, groups,
        /// clones.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e) {
            if (!validateForm()) return;
            //обновляем все поля в БД
            User.login = loginTextBox.Text;
            if (MainDataGroupBox.Enabled)
                updateUserData(User);
            if (CertsGroupBox.Enabled)
                updateUserCerts(User);
            if (UserGroupsListView.Enabled)
                updateUserGroups(User);
            if (updateClonUsersBox.Visible && updateClonUsersBox.Checked)
                updateCloneUsers(User.login);
            Close();
        }

        /// <summary>
        /// Applies every listed group, adding the user where checked and removing where unchecked,
        /// without comparing to the previous state.
        /// </summary>
        private void updateUserGroups(CourierUser User) {
            if (!UserGroupsListView.Enabled)
                return;
            foreach (ListViewItem item in UserGroupsListView.Items) {
                CourierUserGroup group = item.Tag as CourierUserGroup;
                if (item.Checked)
                    group.addUserToGroup(User);
                else
                    group.removeUserFromGroup(User);
            }
        }
        
        /// <summary>
        /// Works in two stages for other users sharing this login. First it copies this form's main
        /// data into each of them. Then it lets the user pick clones whose certificate list is
        /// replaced by this form's list. Each stage needs confirmation; declining the second one
        /// returns after the main data is already saved. The finally block hides the progress form
        /// on every exit path, including those early returns.
        /// </summary>
        private void updateCloneUsers(string login) {
            try {
                if (!GenericArmGUI.getInstance().showWarningDlg("Обновить данные синхронно для всех пользователей-клонов с логином " + login + "?"))
                    return;
                GenericArmGUI.showProgressForm("Обновляем основные данные клонов...", -1);
                // USER_ID<>@param2 excludes the record open in this form, which okButton_Click has
                // already saved.
                List<CourierUser> users = AGenericDBRecord.getAll<CourierUser>("USER_LOGIN=@param1 AND USER_ID<>@param2", "USER_LOGIN", login, User.Id);
                foreach (CourierUser user in users)
                    updateUserData(user);
                GenericArmGUI.hideProgressForm();
                if (users.Count > 0)
                    GenericArmGUI.getInstance().showMessage("Синхронно обновлены данные " + users.Count + " пользователей-клонов с логином " + login);
                //обновляем сертификаты
                string abnCardId = User.getAbonent().CardId;
                // With the UpdateCertsInAllUserOrgs setting on, clones in any active abonent are
                // listed; otherwise only those whose abonent has the same card id.
                if (CourierEngine.Instance.getBoolSetting("GUI", "UpdateCertsInAllUserOrgs", false)) {
                    if (!GenericArmGUI.getInstance().showWarningDlg("Обновить СЕРТИФИКАТЫ синхронно для всех пользователей-клонов с логином " + login + " (по умолчанию будут выделены принадлежащие той же организации (по ИНН))?"))
                        return;
                    GenericArmGUI.showProgressForm("Получение информации об организациях...", -1);
                    users = AGenericDBRecord.getAll<CourierUser>("USER_LOGIN=@param1 AND USER_ID<>@param2 AND USER_ABN_ID IN (SELECT ABN_ID FROM ABONENTS WHERE ABN_DELETED=0 AND ABN_BLOCKED=0)", "USER_LOGIN", login, User.Id, abnCardId);
                } else {
                    if (!GenericArmGUI.getInstance().showWarningDlg("Обновить СЕРТИФИКАТЫ синхронно для всех пользователей-клонов с логином " + login + " и принадлежащих той же организации (по ИНН)?"))
                        return;
                    GenericArmGUI.showProgressForm("Получение информации об организациях...", -1);
                    users = AGenericDBRecord.getAll<CourierUser>("USER_LOGIN=@param1 AND USER_ID<>@param2 AND USER_ABN_ID IN (SELECT ABN_ID FROM ABONENTS WHERE ABN_CARD_ID=@param3 AND ABN_DELETED=0 AND ABN_BLOCKED=0)", "USER_LOGIN", login, User.Id, abnCardId);
                }
                int i = 0;
                using (SelectListItemForm form = new SelectListItemForm()) {
                    form.fillColumns("Наименование", "Код", "Тип");
                    form.list.BeginUpdate();
                    foreach (CourierUser user in users) {
                        i++;
                        // Integer percentage of items processed; with 4 users it shows 25, 50, 75,
                        // 100.
                        GenericArmGUI.showProgressForm("Обновление списков сертификатов...", 100 * i / users.Count);
                        Application.DoEvents();
                        CourierAbonent abn = user.getAbonent();
                        ListViewItem item = new ListViewItem(abn.Name);
                        item.SubItems.Add(abn.code);
                        item.SubItems.Add(abn.type);
                        // Clones in an abonent with the same card id are pre-checked; the user can
                        // change the selection.
                        item.Checked = abn.CardId == abnCardId;
                        item.Tag = user;
                        form.list.Items.Add(item);
                    }
                    form.list.EndUpdate();
                    GenericArmGUI.hideProgressForm();
                    // Only the users the user leaves selected get their certificates replaced.
                    users = form.selectItems<CourierUser>();
                }
                if (users == null || users.Count == 0)
                    return;
                i = 0;
                foreach (CourierUser user in users) {
                    i++;
                    GenericArmGUI.showProgressForm("Обновление списков сертификатов...", 100 * i / users.Count);
                    Application.DoEvents();
                    updateUserCerts(user);
                }
            } finally { 
                GenericArmGUI.hideProgressForm(); 
            }
        }

        /// <summary>
        /// Copies the form's field values into the given record and saves it. It serves both User
        /// and each clone, so clones receive exactly what is typed here.
        /// </summary>
        private void updateUserData(CourierUser user) {
            user.name = nameTextBox.Text;
            user.position = positionTextBox.Text;
            user.phone = PhoneEdit.Text;
            user.email = EmailEdit.Text;
            user.userRoleId = Convert.ToInt32(roleComboBox.SelectedValue);
            user.update();
        }

        /// <summary>Обновляет список сертификатов и прав подписи в локальной БД</summary>
        public void updateUserCerts(CourierUser user) {
            List<CourierCert> certs = new List<CourierCert>();
            foreach (ListViewItem item in certListView.Items)
                certs.Add(item.Tag as CourierCert);
            user.setUserCerts(certs);
        }

        private void canselButton_Click(object sender, EventArgs e) {
            //закрываем без изменений
            Close();
        }

        /// <summary>
        /// A file that cannot be read as a certificate is reported and nothing is added. Otherwise
        /// the certificate is also installed into the personal store when the user belongs to the
        /// local organisation, and into the address book otherwise. The install runs whether or not
        /// addCertificate accepted the certificate.
        /// </summary>
        private void addCertButton_Click(object sender, EventArgs e) {
            string filename = GenericArmGUI.showOpenFileDlg("Выбор сертификата", "X509 Сертификаты (*.cer)|*.cer|Все файлы (*.*)|*.*");
            if (filename != null) {
                X509Certificate2 cert = null;
                try {
                    cert = new X509Certificate2(filename);
                } catch (Exception ex) {
                    Engine.getGUI().showErrorMessage("Не удалось прочитать сертификат", ex);
                    return;
                }
                addCertificate(User.Id, cert);
                if (User.abnId == Engine.LocalOrganization.Id)
                    CryptUtils.addCertToX509StoreMY(cert);
                else
                    CryptUtils.addCertToX509Store(cert, StoreName.AddressBook, StoreLocation.CurrentUser);
            }
        }

        /// <summary>
        /// Builds a CourierCert from the subject fields and adds it to the list only. No save call
        /// is made on the new record here; the duplicate check on the upper-cased thumbprint runs
        /// after the fields are filled.
        /// </summary>
        private void addCertificate(int userId, X509Certificate2 cert) {
            Dictionary<string, string> map = ASN1Parser.parse(cert.Subject);
            //заполняем сертификат
            CourierCert courierCert = new CourierCert(Engine.getDBConnection());
            courierCert.OwnerFIO = ASN1Parser.getName(map);
            courierCert.OwnerCompany = CollectionUtils.getMapValue(map, "O");
            // Position comes from the T attribute, or from OU when T is empty.
            string ownerPos = CollectionUtils.getMapValue(map, "T");
            if (string.IsNullOrEmpty(ownerPos))
                ownerPos = CollectionUtils.getMapValue(map, "OU");
            courierCert.OwnerPosition = ownerPos;
            courierCert.OwnerEmail = CollectionUtils.getMapValue(map, "E");
            courierCert.UserId = userId;
            courierCert.IsForEncryption = false;
            // Dates are parsed back from the strings the certificate API formats.
            courierCert.StartDate = DateTime.Parse(cert.GetEffectiveDateString());
            courierCert.EndDate = DateTime.Parse(cert.GetExpirationDateString());
            courierCert.CertFile = cert.RawData;
            courierCert.Thumbprint = cert.Thumbprint;
            //добавляем сертификат в список
            if (certThumbs.ContainsKey(cert.Thumbprint.ToUpper())) {
                GenericArmGUI.getInstance().showWarningMessage("Сертификат " + courierCert.OwnerFIO + " с отпечатком " + courierCert.Thumbprint + " уже закреплен за данным абонентом!");
                return;
            }
            CourierAbonent abn = User.getAbonent();
            // Asks about default flags only after the duplicate check, so a rejected certificate
            // never prompts.
            EditUserForm.addDefaultCertFlags(courierCert, abn);
            bool isLocal = abn.isLocal();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            addCertItemToListView(courierCert, store, isLocal);
            store.Close();
        }

        /// <summary>
        /// Removes the certificate from the duplicate map, deletes its record at once, and then
        /// removes the item; Cancel does not bring it back.
        /// </summary>
        private void deleteCertButton_Click(object sender, EventArgs e) {
            if (certListView.SelectedItems.Count == 0)
                return;
            //удаляем сертификат из списка
            certThumbs.Remove((certListView.SelectedItems[0].Tag as CourierCert).Thumbprint.ToUpper());
            (certListView.SelectedItems[0].Tag as CourierCert).delete();
            certListView.Items.Remove(certListView.SelectedItems[0]);
        }

        /// <summary>
        /// Returns the first selected certificate or null; the list is single-select.
        /// </summary>
        protected CourierCert getSelectedCert() {
            if (certListView.SelectedItems.Count > 0)
                return (certListView.SelectedItems[0].Tag as CourierCert);
            else
                return null;
        }

        private void certListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            deleteCertButton.Enabled = e.IsSelected;
        }

        /// <summary>
        /// CryptFlagItem has CheckOnClick set, so Checked already holds the new value when this
        /// runs. The flag is saved at once and the item is redrawn. A redraw error is only logged.
        /// </summary>
        private void CryptFlagItem_Click(object sender, EventArgs e) {
            //устанавливаем флаг IsForEncryption для курьерского сертификата
            CourierCert cert = getSelectedCert();
            if (cert == null) return;
            cert.IsForEncryption = CryptFlagItem.Checked;
            cert.update();
            // -1 clears the icon for a certificate no longer used for encryption;
            // setCertItemAppearance below sets it again only when the flag is on.
            certListView.SelectedItems[0].StateImageIndex = cert.IsForEncryption ? this.cryptImgIndex : -1;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try {
                setCertItemAppearance(cert, store, User.getAbonent().isLocal(), certListView.SelectedItems[0]);
            } catch (Exception ex) {
                RennefenLogger.warn("Ошибка обновления статуса сертификата: " + ex.Message);
            }
            store.Close();
        }

        private void сохранитьСертификатВФайлToolStripMenuItem_Click(object sender, EventArgs e) {
            CourierCert cert = getSelectedCert();
            if (cert == null) 
                return;
            // Suggests the owner's name as the file name; a cancelled dialog gives null or empty
            // and nothing is written.
            string filename = GenericArmGUI.showSaveFileDlg("Сохранение сертификата", "Файлы сертификатов|*.cer", cert.OwnerFIO + ".cer");
            if (String.IsNullOrEmpty(filename))
                return;
            File.WriteAllBytes(filename, cert.CertFile);
            Engine.getGUI().showMessage("Сертификат успешно сохранен!");
        }

        /// <summary>
        /// Lets the user pick several certificates from the current user's personal store; each
        /// goes through addCertificate, so duplicates are rejected one by one.
        /// </summary>
        private void addMyCert_Click(object sender, EventArgs e) {
            using (SelectCertificateForm form = new SelectCertificateForm()) {
                var certList = form.showSelectMultipleDialog(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, false);
                if ((certList == null) || (certList.Count == 0)) return;
                foreach (var cert in certList) {
                    addCertificate(User.Id, cert);
                }
            }
        }

        /// <summary>
        /// Same as addMyCert_Click but reads from the address-book store.
        /// </summary>
        private void addOthersCert_Click(object sender, EventArgs e) {
            using (SelectCertificateForm form = new SelectCertificateForm()) {
                var certList = form.showSelectMultipleDialog(System.Security.Cryptography.X509Certificates.StoreName.AddressBook, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, false);
                if ((certList == null) || (certList.Count == 0)) return;
                foreach (var cert in certList) {
                    addCertificate(User.Id, cert);
                }
            }
        }

        /// <summary>
        /// Also wired to the "view certificate" context-menu item; it passes both the thumbprint
        /// and the stored raw data to CryptUtils.showCertInfo.
        /// </summary>
        private void certListView_DoubleClick(object sender, EventArgs e) {
            if (certListView.SelectedItems.Count == 0) 
                return;
            CourierCert cert = certListView.SelectedItems[0].Tag as CourierCert;
            CryptUtils.showCertInfo(cert.Thumbprint, cert.CertFile);
        }

        private void createDBUserLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            CourierDBAdapter dbAdapter = CourierEngine.Instance.dbAdapter;

            // Single quotes are stripped from the login before it goes to the adapter.
            string newLogin = loginTextBox.Text.Replace("'", "");
            string db = Engine.getDBConnection().Database;
            // Each tuple holds role, schema and description. These are the pairs CheckDBUser
            // accepts without a warning.
            var rolePd = new Tuple<string, string, string>("CourierPowerUser", "dbo", "Полный доступ к документам БД");
            var roleUd = new Tuple<string, string, string>("CourierUser", "CourierUserSchema", "Доступ в рамках назначенных учетных записей");
            var roleUg = new Tuple<string, string, string>("CourierGroupUser", "CourierGroupUserSchema", "Доступ в рамках назначенных учетных записей и групп");

            using (SelectListItemForm form = new SelectListItemForm() { Text = "Выберите роль и схему в БД", Width = 700 }) {
                form.fillColumns("Роль", "Схема", "Описание");
                addUserRoleToList(rolePd, form);
                addUserRoleToList(roleUd, form);
                addUserRoleToList(roleUg, form);
                // Cancelling the choice returns at once, so the status labels are not refreshed.
                var item = form.selectItem() as Tuple<string, string, string>;
                if (item == null)
                    return;
                try {
                    (dbAdapter as CourierMSSQLDBAdapter).SetDBUser(newLogin, db, item.Item1, item.Item2);
                    CourierGUI.Instance.showMessage("Пользователь уровня БД успешно создан!");
                } catch (Exception ex) {
                    if (isExistCourierUserInDB)
                        CourierGUI.Instance.showErrorMessage("Не удалось изменить пользователя уровня БД " + newLogin + ".", ex);
                    else
                        CourierGUI.Instance.showErrorMessage("Ошибка создания пользователя уровня БД! Попытайтесь создать его вручную штатными средствами БД.", ex);
                }
            }
            // Runs after success or failure so the labels show the server's current state.
            refreshUserAndLoginInfo();
        }

        /// <summary>
        /// Puts one role/schema/description row into the chooser; its Tag keeps the tuple that
        /// selectItem hands back.
        /// </summary>
        private static ListViewItem addUserRoleToList(Tuple<string, string, string> courierUser, SelectListItemForm form) {
            ListViewItem item = new ListViewItem(new string[] { courierUser.Item1, courierUser.Item2, courierUser.Item3 });
            item.Tag = courierUser;
            form.list.Items.Add(item);
            return item;
        }

        private void createLoginLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            string login = loginTextBox.Text.ToLower().Trim();
            if (CourierEngine.Instance.isUserSysadmin(login) || login.Equals("dbo")) {
                CourierGUI.Instance.showWarningMessage("Вы не можете пересоздать логин системного администратора или владельца БД!");
                return;
            }
            string password = "";
            
            string newLogin = loginTextBox.Text.Replace("'","");
            string db = Engine.getDBConnection().Database;
            
            bool isWinAuth = newLogin.IndexOf("\\") >= 0;

            //если не логин Windows, нужно указать пароль для логина
            if (!isWinAuth) {
                SimpleEnterTextForm passEditForm = new SimpleEnterTextForm();
                passEditForm.Text = "Введите пароль для пользователя";
                passEditForm.textBox1.PasswordChar = '*';
                if (passEditForm.ShowDialog() != DialogResult.OK)
                    return;
                // The length check runs before quotes are stripped, so ab'cdef passes with 7
                // characters and becomes the 6-character abcdef.
                if (passEditForm.textBox1.Text.Length < 6) {
                    CourierGUI.Instance.showWarningMessage("Пароль слишком короткий (менее 6 символов)!");
                    return;
                }
                password = passEditForm.textBox1.Text.Replace("'", "");
            }
            CourierDBAdapter dbAdapter = CourierEngine.Instance.dbAdapter;
            
            try {
                //если есть необходимость - обновляем пароль
                if (isExistLoginInDB) {
                    if (isWinAuth) {
                        CourierGUI.Instance.showMessage("Логин на сервере имеется, никаких действий по его восстановлению производить не нужно!");
                    } else {
                        dbAdapter.AlterUserPassword(newLogin, password, db);
                        CourierGUI.Instance.showMessage("Пароль успешно изменен!");
                    }
                } else {
                    dbAdapter.CreateDBLogin(newLogin, password, db);   
                }
            } catch (Exception ex) {
                CourierGUI.Instance.showErrorMessage("Ошибка создания/восстановления логина", ex);
            }
            // Refreshes the labels after the attempt, whatever its outcome.
            refreshUserAndLoginInfo();   
        }

        /// <summary>
        /// After binding, the item is redrawn as if the abonent were local, so a certificate still
        /// missing from the store is flagged as such.
        /// </summary>
        private void bindToContainerMenuItem_Click(object sender, EventArgs e) {
            CourierCert cert = getSelectedCert();
            if (cert == null) 
                return;
            bindCertToContainer(cert);
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try {
                setCertItemAppearance(cert, store, true, certListView.SelectedItems[0]);
            } catch (Exception ex) {
                RennefenLogger.warn("не удалось обновить сертификат в списке: " + ex.Message);
            } finally {
                store.Close();
            }

        }

        /// <summary>
        /// Builds a certificate from the stored raw data and binds it to key media, reporting
        /// success or failure in a message.
        /// </summary>
        public static void bindCertToContainer(CourierCert cert) {
            if (!CryptUtils.bindCertToKeyMedia(CryptUtils.getCertFromBytes(cert.CertFile), true))
                GenericArmGUI.getInstance().showErrorMessage("Ошибка привязки ключевого носителя - убедитесь, что носитель вставлен (обратите внимание, есть ли признаки его активности в момент привязки)");
            else
                GenericArmGUI.getInstance().showMessage("Привязка к ключевому носителю прошла успешно!");
        }

        /// <summary>
        /// Re-reads the server state on demand and confirms it with a message naming the current
        /// login text.
        /// </summary>
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            refreshUserAndLoginInfo();
            CourierGUI.Instance.showMessage("Данные об имени входа и пользователе БД " + loginTextBox.Text + " обновлены.");
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {            
            // Opens the help page named in the action string through the engine's action
            // dispatcher.
            CourierEngine.Instance.performAction("HELP ONLINE help_no3_1.htm");
        }

        private void roleComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // The warning is shown when the selected role's display text equals the sysadmin role
            // name.
            SysAdminWarnLabel.Visible = (roleComboBox.Text == "Сисадмин");
        }

        protected override void Dispose(bool disposing) {
            // Disposes designer components such as certContextMenu, which was created with
            // components as its container.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Among its settings: loginTextBox is disabled, CryptFlagItem has
        /// CheckOnClick, certListView is single-select with certContextMenu attached, and the
        /// view-certificate menu item shares certListView_DoubleClick. The form's AcceptButton and
        /// CancelButton are okButton and cancelButton.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditUserForm));
            positionErrorLabel = new Label();
            nameErrorLabel = new Label();
            loginErrorLabel = new Label();
            roleComboBox = new ComboBox();
            label4 = new Label();
            label3 = new Label();
            positionTextBox = new TextBox();
            nameTextBox = new TextBox();
            loginTextBox = new TextBox();
            label2 = new Label();
            label1 = new Label();
            certContextMenu = new ContextMenuStrip(components);
            просмотрСертификатаToolStripMenuItem = new ToolStripMenuItem();
            сохранитьСертификатВФайлToolStripMenuItem = new ToolStripMenuItem();
            bindToContainerMenuItem = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            CryptFlagItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            okButton = new Button();
            cancelButton = new Button();
            panel1 = new Panel();
            createLoginLabel = new LinkLabel();
            pictureBox1 = new PictureBox();
            updateClonUsersBox = new CheckBox();
            createDBUserLabel = new LinkLabel();
            UserInfoLabel = new Label();
            LoginInfoLabel = new Label();
            linkLabel2 = new LinkLabel();
            ServerDBInfoPanel = new GroupBox();
            ServerInfoEdit = new TextBox();
            SysAdminWarnLabel = new Label();
            MainDataGroupBox = new GroupBox();
            groupBox2 = new GroupBox();
            label6 = new Label();
            EmailEdit = new TextBox();
            label5 = new Label();
            PhoneEdit = new TextBox();
            ExtraTabControl = new TabControl();
            tabPage2 = new TabPage();
            tabPage1 = new TabPage();
            CertsGroupBox = new GroupBox();
            addOtherCertBtn = new Button();
            addMyCertBtn = new Button();
            deleteCertButton = new Button();
            addCertButton = new Button();
            certListView = new RennefenListView();
            rights = new ColumnHeader();
            name = new ColumnHeader();
            org = new ColumnHeader();
            position = new ColumnHeader();
            startDate = new ColumnHeader();
            endDate = new ColumnHeader();
            revoke = new ColumnHeader();
            thumbprint = new ColumnHeader();
            linkLabel1 = new LinkLabel();
            tabPage3 = new TabPage();
            UserGroupsListView = new ListView();
            columnHeader1 = new ColumnHeader();
            label7 = new Label();
            certContextMenu.SuspendLayout();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            ServerDBInfoPanel.SuspendLayout();
            MainDataGroupBox.SuspendLayout();
            groupBox2.SuspendLayout();
            ExtraTabControl.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage1.SuspendLayout();
            CertsGroupBox.SuspendLayout();
            tabPage3.SuspendLayout();
            SuspendLayout();
            // 
            // positionErrorLabel
            // 
            positionErrorLabel.AutoSize = true;
            positionErrorLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            positionErrorLabel.ForeColor = Color.Red;
            positionErrorLabel.Location = new Point(162, 58);
            positionErrorLabel.Name = "positionErrorLabel";
            positionErrorLabel.Size = new Size(15, 20);
            positionErrorLabel.TabIndex = 24;
            positionErrorLabel.Text = "*";
            // 
            // nameErrorLabel
            // 
            nameErrorLabel.AutoSize = true;
            nameErrorLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            nameErrorLabel.ForeColor = Color.Red;
            nameErrorLabel.Location = new Point(403, 32);
            nameErrorLabel.Name = "nameErrorLabel";
            nameErrorLabel.Size = new Size(15, 20);
            nameErrorLabel.TabIndex = 23;
            nameErrorLabel.Text = "*";
            // 
            // loginErrorLabel
            // 
            loginErrorLabel.AutoSize = true;
            loginErrorLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            loginErrorLabel.ForeColor = Color.Red;
            loginErrorLabel.Location = new Point(162, 32);
            loginErrorLabel.Name = "loginErrorLabel";
            loginErrorLabel.Size = new Size(15, 20);
            loginErrorLabel.TabIndex = 22;
            loginErrorLabel.Text = "*";
            // 
            // roleComboBox
            // 
            roleComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            roleComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            roleComboBox.FormattingEnabled = true;
            roleComboBox.Location = new Point(424, 55);
            roleComboBox.Name = "roleComboBox";
            roleComboBox.Size = new Size(362, 21);
            roleComboBox.TabIndex = 3;
            roleComboBox.SelectedIndexChanged += new EventHandler(roleComboBox_SelectedIndexChanged);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(362, 58);
            label4.Name = "label4";
            label4.Size = new Size(35, 13);
            label4.TabIndex = 20;
            label4.Text = "Роль:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(88, 58);
            label3.Name = "label3";
            label3.Size = new Size(68, 13);
            label3.TabIndex = 19;
            label3.Text = "Должность:";
            // 
            // positionTextBox
            // 
            positionTextBox.Location = new Point(183, 55);
            positionTextBox.MaxLength = 100;
            positionTextBox.Name = "positionTextBox";
            positionTextBox.Size = new Size(171, 20);
            positionTextBox.TabIndex = 2;
            // 
            // nameTextBox
            // 
            nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            nameTextBox.Location = new Point(424, 29);
            nameTextBox.MaxLength = 100;
            nameTextBox.Name = "nameTextBox";
            nameTextBox.Size = new Size(362, 20);
            nameTextBox.TabIndex = 1;
            // 
            // loginTextBox
            // 
            loginTextBox.Enabled = false;
            loginTextBox.Location = new Point(183, 29);
            loginTextBox.MaxLength = 50;
            loginTextBox.Name = "loginTextBox";
            loginTextBox.Size = new Size(171, 20);
            loginTextBox.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(363, 32);
            label2.Name = "label2";
            label2.Size = new Size(37, 13);
            label2.TabIndex = 15;
            label2.Text = "ФИО:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(115, 32);
            label1.Name = "label1";
            label1.Size = new Size(41, 13);
            label1.TabIndex = 14;
            label1.Text = "Логин:";
            // 
            // certContextMenu
            // 
            certContextMenu.Items.AddRange(new ToolStripItem[] { просмотрСертификатаToolStripMenuItem, сохранитьСертификатВФайлToolStripMenuItem, bindToContainerMenuItem, toolStripMenuItem1, CryptFlagItem, toolStripSeparator1 });
            certContextMenu.Name = "certContextMenu";
            certContextMenu.ShowCheckMargin = true;
            certContextMenu.ShowImageMargin = false;
            certContextMenu.Size = new Size(266, 104);
            certContextMenu.Opening += new CancelEventHandler(certContextMenu_Opening);
            // 
            // просмотрСертификатаToolStripMenuItem
            // 
            просмотрСертификатаToolStripMenuItem.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            просмотрСертификатаToolStripMenuItem.Name = "просмотрСертификатаToolStripMenuItem";
            просмотрСертификатаToolStripMenuItem.Size = new Size(265, 22);
            просмотрСертификатаToolStripMenuItem.Text = "Просмотр сертификата";
            просмотрСертификатаToolStripMenuItem.Click += new EventHandler(certListView_DoubleClick);
            // 
            // сохранитьСертификатВФайлToolStripMenuItem
            // 
            сохранитьСертификатВФайлToolStripMenuItem.Name = "сохранитьСертификатВФайлToolStripMenuItem";
            сохранитьСертификатВФайлToolStripMenuItem.Size = new Size(265, 22);
            сохранитьСертификатВФайлToolStripMenuItem.Text = "Сохранить сертификат в файл";
            сохранитьСертификатВФайлToolStripMenuItem.Click += new EventHandler(сохранитьСертификатВФайлToolStripMenuItem_Click);
            // 
            // bindToContainerMenuItem
            // 
            bindToContainerMenuItem.Name = "bindToContainerMenuItem";
            bindToContainerMenuItem.Size = new Size(265, 22);
            bindToContainerMenuItem.Text = "Привязать к ключевому носителю";
            bindToContainerMenuItem.Click += new EventHandler(bindToContainerMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(262, 6);
            // 
            // CryptFlagItem
            // 
            CryptFlagItem.CheckOnClick = true;
            CryptFlagItem.Name = "CryptFlagItem";
            CryptFlagItem.Size = new Size(265, 22);
            CryptFlagItem.Text = "Используется для шифрования";
            CryptFlagItem.Click += new EventHandler(CryptFlagItem_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(262, 6);
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point(630, 14);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 0;
            okButton.Text = "OK";
            okButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(711, 14);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Отмена";
            cancelButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(canselButton_Click);
            // 
            // panel1
            // 
            panel1.BackgroundImageLayout = ImageLayout.Stretch;
            panel1.Controls.Add(okButton);
            panel1.Controls.Add(cancelButton);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 451);
            panel1.Name = "panel1";
            panel1.Size = new Size(798, 49);
            panel1.TabIndex = 28;
            // 
            // createLoginLabel
            // 
            createLoginLabel.AutoSize = true;
            createLoginLabel.BackColor = Color.Transparent;
            createLoginLabel.Location = new Point(12, 36);
            createLoginLabel.Name = "createLoginLabel";
            createLoginLabel.Size = new Size(235, 13);
            createLoginLabel.TabIndex = 2;
            createLoginLabel.TabStop = true;
            createLoginLabel.Text = "Создать/восстановить логин на сервере БД";
            createLoginLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(createLoginLabel_LinkClicked);
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(9, 21);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(64, 64);
            pictureBox1.TabIndex = 29;
            pictureBox1.TabStop = false;
            // 
            // updateClonUsersBox
            // 
            updateClonUsersBox.AutoSize = true;
            updateClonUsersBox.Location = new Point(91, 81);
            updateClonUsersBox.Name = "updateClonUsersBox";
            updateClonUsersBox.Size = new Size(270, 17);
            updateClonUsersBox.TabIndex = 30;
            updateClonUsersBox.Text = "Обновить всех пользователей с таким логином";
            updateClonUsersBox.UseVisualStyleBackColor = true;
            // 
            // createDBUserLabel
            // 
            createDBUserLabel.AutoSize = true;
            createDBUserLabel.BackColor = Color.Transparent;
            createDBUserLabel.Location = new Point(253, 36);
            createDBUserLabel.Name = "createDBUserLabel";
            createDBUserLabel.Size = new Size(217, 13);
            createDBUserLabel.TabIndex = 31;
            createDBUserLabel.TabStop = true;
            createDBUserLabel.Text = "Создать/восстановить пользователя БД";
            createDBUserLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(createDBUserLabel_LinkClicked);
            // 
            // UserInfoLabel
            // 
            UserInfoLabel.AutoSize = true;
            UserInfoLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            UserInfoLabel.Location = new Point(281, 16);
            UserInfoLabel.Name = "UserInfoLabel";
            UserInfoLabel.Size = new Size(167, 13);
            UserInfoLabel.TabIndex = 32;
            UserInfoLabel.Text = "Пользователь уровня БД: ";
            // 
            // LoginInfoLabel
            // 
            LoginInfoLabel.AutoSize = true;
            LoginInfoLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            LoginInfoLabel.Location = new Point(12, 16);
            LoginInfoLabel.Name = "LoginInfoLabel";
            LoginInfoLabel.Size = new Size(172, 13);
            LoginInfoLabel.TabIndex = 33;
            LoginInfoLabel.Text = "Имя входа уровня сервера:";
            // 
            // linkLabel2
            // 
            linkLabel2.AutoSize = true;
            linkLabel2.BackColor = Color.Transparent;
            linkLabel2.Location = new Point(493, 36);
            linkLabel2.Name = "linkLabel2";
            linkLabel2.Size = new Size(151, 13);
            linkLabel2.TabIndex = 34;
            linkLabel2.TabStop = true;
            linkLabel2.Text = "Обновить данные с сервера";
            linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel2_LinkClicked);
            // 
            // ServerDBInfoPanel
            // 
            ServerDBInfoPanel.Controls.Add(LoginInfoLabel);
            ServerDBInfoPanel.Controls.Add(UserInfoLabel);
            ServerDBInfoPanel.Controls.Add(linkLabel2);
            ServerDBInfoPanel.Controls.Add(createLoginLabel);
            ServerDBInfoPanel.Controls.Add(createDBUserLabel);
            ServerDBInfoPanel.Controls.Add(ServerInfoEdit);
            ServerDBInfoPanel.Controls.Add(SysAdminWarnLabel);
            ServerDBInfoPanel.Dock = DockStyle.Fill;
            ServerDBInfoPanel.Location = new Point(3, 3);
            ServerDBInfoPanel.Name = "ServerDBInfoPanel";
            ServerDBInfoPanel.Size = new Size(784, 259);
            ServerDBInfoPanel.TabIndex = 35;
            ServerDBInfoPanel.TabStop = false;
            ServerDBInfoPanel.Text = "Данные пользователя уровня сервера БД (для клиент-серверных решений)";
            // 
            // ServerInfoEdit
            // 
            ServerInfoEdit.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ServerInfoEdit.Location = new Point(6, 52);
            ServerInfoEdit.Multiline = true;
            ServerInfoEdit.Name = "ServerInfoEdit";
            ServerInfoEdit.ReadOnly = true;
            ServerInfoEdit.ScrollBars = ScrollBars.Vertical;
            ServerInfoEdit.Size = new Size(775, 142);
            ServerInfoEdit.TabIndex = 35;
            // 
            // SysAdminWarnLabel
            // 
            SysAdminWarnLabel.BackColor = Color.Bisque;
            SysAdminWarnLabel.Dock = DockStyle.Bottom;
            SysAdminWarnLabel.ForeColor = Color.Maroon;
            SysAdminWarnLabel.Location = new Point(3, 197);
            SysAdminWarnLabel.Name = "SysAdminWarnLabel";
            SysAdminWarnLabel.Size = new Size(778, 59);
            SysAdminWarnLabel.TabIndex = 36;
            SysAdminWarnLabel.Text = resources.GetString("SysAdminWarnLabel.Text");
            // 
            // MainDataGroupBox
            // 
            MainDataGroupBox.Controls.Add(groupBox2);
            MainDataGroupBox.Controls.Add(nameTextBox);
            MainDataGroupBox.Controls.Add(label1);
            MainDataGroupBox.Controls.Add(label2);
            MainDataGroupBox.Controls.Add(updateClonUsersBox);
            MainDataGroupBox.Controls.Add(loginTextBox);
            MainDataGroupBox.Controls.Add(pictureBox1);
            MainDataGroupBox.Controls.Add(positionTextBox);
            MainDataGroupBox.Controls.Add(label3);
            MainDataGroupBox.Controls.Add(positionErrorLabel);
            MainDataGroupBox.Controls.Add(label4);
            MainDataGroupBox.Controls.Add(nameErrorLabel);
            MainDataGroupBox.Controls.Add(roleComboBox);
            MainDataGroupBox.Controls.Add(loginErrorLabel);
            MainDataGroupBox.Dock = DockStyle.Top;
            MainDataGroupBox.Location = new Point(0, 0);
            MainDataGroupBox.Name = "MainDataGroupBox";
            MainDataGroupBox.Size = new Size(798, 160);
            MainDataGroupBox.TabIndex = 36;
            MainDataGroupBox.TabStop = false;
            MainDataGroupBox.Text = "Основные данные пользователя";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(EmailEdit);
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(PhoneEdit);
            groupBox2.Dock = DockStyle.Bottom;
            groupBox2.Location = new Point(3, 102);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(792, 55);
            groupBox2.TabIndex = 31;
            groupBox2.TabStop = false;
            groupBox2.Text = "Поля для автозаполнения форм (необязательны)";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(380, 22);
            label6.Name = "label6";
            label6.Size = new Size(35, 13);
            label6.TabIndex = 22;
            label6.Text = "Email:";
            // 
            // EmailEdit
            // 
            EmailEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            EmailEdit.BackColor = Color.Beige;
            EmailEdit.Location = new Point(421, 19);
            EmailEdit.MaxLength = 64;
            EmailEdit.Name = "EmailEdit";
            EmailEdit.Size = new Size(201, 20);
            EmailEdit.TabIndex = 21;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(119, 22);
            label5.Name = "label5";
            label5.Size = new Size(55, 13);
            label5.TabIndex = 20;
            label5.Text = "Телефон:";
            // 
            // PhoneEdit
            // 
            PhoneEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            PhoneEdit.BackColor = Color.Beige;
            PhoneEdit.Location = new Point(180, 19);
            PhoneEdit.MaxLength = 64;
            PhoneEdit.Name = "PhoneEdit";
            PhoneEdit.Size = new Size(171, 20);
            PhoneEdit.TabIndex = 19;
            // 
            // ExtraTabControl
            // 
            ExtraTabControl.Controls.Add(tabPage2);
            ExtraTabControl.Controls.Add(tabPage1);
            ExtraTabControl.Controls.Add(tabPage3);
            ExtraTabControl.Dock = DockStyle.Fill;
            ExtraTabControl.Location = new Point(0, 160);
            ExtraTabControl.Name = "ExtraTabControl";
            ExtraTabControl.SelectedIndex = 0;
            ExtraTabControl.Size = new Size(798, 291);
            ExtraTabControl.TabIndex = 37;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(ServerDBInfoPanel);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(790, 265);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Логин на сервере БД";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(CertsGroupBox);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(790, 265);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Сертификаты";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // CertsGroupBox
            // 
            CertsGroupBox.Controls.Add(addOtherCertBtn);
            CertsGroupBox.Controls.Add(addMyCertBtn);
            CertsGroupBox.Controls.Add(deleteCertButton);
            CertsGroupBox.Controls.Add(addCertButton);
            CertsGroupBox.Controls.Add(certListView);
            CertsGroupBox.Controls.Add(linkLabel1);
            CertsGroupBox.Dock = DockStyle.Fill;
            CertsGroupBox.Location = new Point(3, 3);
            CertsGroupBox.Name = "CertsGroupBox";
            CertsGroupBox.Size = new Size(784, 259);
            CertsGroupBox.TabIndex = 26;
            CertsGroupBox.TabStop = false;
            CertsGroupBox.Text = "Сертификаты";
            // 
            // addOtherCertBtn
            // 
            addOtherCertBtn.Location = new Point(269, 19);
            addOtherCertBtn.Name = "addOtherCertBtn";
            addOtherCertBtn.Size = new Size(131, 23);
            addOtherCertBtn.TabIndex = 4;
            addOtherCertBtn.Text = "Добавить из \"Других\"";
            addOtherCertBtn.UseVisualStyleBackColor = true;
            addOtherCertBtn.Click += new EventHandler(addOthersCert_Click);
            // 
            // addMyCertBtn
            // 
            addMyCertBtn.Location = new Point(132, 19);
            addMyCertBtn.Name = "addMyCertBtn";
            addMyCertBtn.Size = new Size(131, 23);
            addMyCertBtn.TabIndex = 3;
            addMyCertBtn.Text = "Добавить из \"Личных\"";
            addMyCertBtn.UseVisualStyleBackColor = true;
            addMyCertBtn.Click += new EventHandler(addMyCert_Click);
            // 
            // deleteCertButton
            // 
            deleteCertButton.Location = new Point(406, 19);
            deleteCertButton.Name = "deleteCertButton";
            deleteCertButton.Size = new Size(75, 23);
            deleteCertButton.TabIndex = 1;
            deleteCertButton.Text = "Удалить";
            deleteCertButton.UseVisualStyleBackColor = true;
            deleteCertButton.Click += new EventHandler(deleteCertButton_Click);
            // 
            // addCertButton
            // 
            addCertButton.Location = new Point(6, 19);
            addCertButton.Name = "addCertButton";
            addCertButton.Size = new Size(120, 23);
            addCertButton.TabIndex = 0;
            addCertButton.Text = "Добавить из файла";
            addCertButton.UseVisualStyleBackColor = true;
            addCertButton.Click += new EventHandler(addCertButton_Click);
            // 
            // certListView
            // 
            certListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            certListView.Columns.AddRange(new ColumnHeader[] { rights, name, org, position, startDate, endDate, revoke, thumbprint });
            certListView.ContextMenuStrip = certContextMenu;
            certListView.EvenBackColor = Color.Gainsboro;
            certListView.FullRowSelect = true;
            certListView.Location = new Point(3, 48);
            certListView.MultiSelect = false;
            certListView.Name = "certListView";
            certListView.OddBackColor = Color.White;
            certListView.OwnerDraw = true;
            certListView.SelectedItemColor1 = Color.Gold;
            certListView.SelectedItemColor2 = Color.Yellow;
            certListView.ShowItemToolTips = true;
            certListView.Size = new Size(778, 195);
            certListView.TabIndex = 2;
            certListView.UseCompatibleStateImageBehavior = false;
            certListView.View = View.Details;
            certListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(certListView_ItemSelectionChanged);
            certListView.DoubleClick += new EventHandler(certListView_DoubleClick);
            // 
            // rights
            // 
            rights.Text = "Полномочия";
            rights.Width = 94;
            // 
            // name
            // 
            name.Text = "ФИО";
            // 
            // org
            // 
            org.Text = "Организация";
            org.Width = 84;
            // 
            // position
            // 
            position.Text = "Должность";
            position.Width = 77;
            // 
            // startDate
            // 
            startDate.Text = "Начало действия";
            startDate.Width = 84;
            // 
            // endDate
            // 
            endDate.Text = "Окончание действия";
            endDate.Width = 80;
            // 
            // revoke
            // 
            revoke.Text = "Отозван";
            revoke.Width = 61;
            // 
            // thumbprint
            // 
            thumbprint.Text = "Отпечаток";
            thumbprint.Width = 64;
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.BackColor = Color.Transparent;
            linkLabel1.Dock = DockStyle.Bottom;
            linkLabel1.Location = new Point(3, 243);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(284, 13);
            linkLabel1.TabIndex = 7;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "Возникли проблемы с криптографией? Прочтите FAQ!";
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(UserGroupsListView);
            tabPage3.Controls.Add(label7);
            tabPage3.Location = new Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Size = new Size(790, 265);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "Группы пользователей";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // UserGroupsListView
            // 
            UserGroupsListView.CheckBoxes = true;
            UserGroupsListView.Columns.AddRange(new ColumnHeader[] { columnHeader1 });
            UserGroupsListView.Dock = DockStyle.Fill;
            UserGroupsListView.FullRowSelect = true;
            UserGroupsListView.Location = new Point(0, 0);
            UserGroupsListView.MultiSelect = false;
            UserGroupsListView.Name = "UserGroupsListView";
            UserGroupsListView.Size = new Size(790, 235);
            UserGroupsListView.TabIndex = 38;
            UserGroupsListView.UseCompatibleStateImageBehavior = false;
            UserGroupsListView.View = View.Details;
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Наименование группы";
            columnHeader1.Width = 500;
            // 
            // label7
            // 
            label7.BackColor = Color.Bisque;
            label7.Dock = DockStyle.Bottom;
            label7.ForeColor = Color.Red;
            label7.Location = new Point(0, 235);
            label7.Name = "label7";
            label7.Size = new Size(790, 30);
            label7.TabIndex = 37;
            label7.Text = resources.GetString("label7.Text");
            // 
            // EditUserForm
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(798, 500);
            Controls.Add(ExtraTabControl);
            Controls.Add(panel1);
            Controls.Add(MainDataGroupBox);
            GlassBottomPanel = panel1;
            IsGlassEnabled = true;
            Name = "EditUserForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Редактирование пользователя";
            certContextMenu.ResumeLayout(false);
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ServerDBInfoPanel.ResumeLayout(false);
            ServerDBInfoPanel.PerformLayout();
            MainDataGroupBox.ResumeLayout(false);
            MainDataGroupBox.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ExtraTabControl.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            CertsGroupBox.ResumeLayout(false);
            CertsGroupBox.PerformLayout();
            tabPage3.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
