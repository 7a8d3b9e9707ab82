/*
 * A modal Windows Forms dialog that lists the current user's signing certificates and returns the
 * ones the user picks. chooseCertificates calls fillCertList to build the list, shows the form,
 * then collects the CourierCert objects stored in the Tag of each selected row. fillCertList
 * cross-checks each database record against the CurrentUser "My" X509 store and marks every row
 * with a status icon. The OK handler reads that icon to choose checks and fixes: date warnings,
 * installing the certificate into the store, or binding it to key media. The status icon indexes
 * are static fields that setImageIndexes must fill before any list is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Data.Common;
using System.Windows.Forms;
using System.Net.Mail;

using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.forms;
using Courier.NET.GUI;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.GUI;
using MelveLin.GUI.CustomDialogBox;
using Courier.NET.VisualComponents;
using WindowsFormsAero.ThemeText;
using MelveLin.w7;
using ThemeText = WindowsFormsAero.ThemeText;

using cryptoprov = NCryptoProvider;
using System.Security.Cryptography.X509Certificates;

namespace Courier.NET
{
    public class ChooseCertForm : GlassedPanelsForm
    {
        /// <summary>
        /// Shared by all instances and left at -1 until setImageIndexes runs; button2_Click
        /// compares row ImageIndex values against these, so they must not change between filling
        /// the list and pressing OK.
        /// </summary>
        public static int IMG_INDEX_HAS_KEY_MEDIA = -1;
        public static int IMG_INDEX_NO_KEY_MEDIA = -1;
        public static int IMG_INDEX_NOT_IN_STORE = -1;
        public static int IMG_INDEX_EXPIRED = -1;

        private Button okBtn;
        private Button cancelBtn;
        private GroupBox groupBox1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        public RennefenListView CertList;
        public Panel panel2;
        public PictureBox pictureBox1;
        public Panel panel1;
        private ColumnHeader columnHeader5;
        private ThemedLabel themedLabel2;
        private ThemedLabel themedLabel3;
        private Panel panel4;
        public ThemedLabel showAllCertsLabel;
        public Panel panel3;
        /// <summary>
        /// Taken from the engine singleton once, when each form is created.
        /// </summary>
        protected CourierGUI gui = CourierEngine.Instance.getGUI();
        /// <summary>
        /// Kept so that the key-binding path in button2_Click and the "show all" handlers rebuild
        /// the list with the same exclusions.
        /// </summary>
        protected List<string> certsToExclude = null;
        /// <summary>
        /// Set only by the four-argument chooseCertificates; the three-argument overload with an
        /// exclusion list leaves the previous value in place.
        /// </summary>
        private LoadCertHandler currentLoadCertHandler = null;
        /// <summary>
        /// When null or empty, fillCertList loads the current user's certificates from the database
        /// instead.
        /// </summary>
        public List<CourierCert> certsToDisplay = null;
        /// <summary>
        /// Lets a caller keep the "show all" label disabled even when some certificates were hidden
        /// as expired or revoked.
        /// </summary>
        public bool ShowAllLabelEnabled = true;
        private IContainer components = null;

        /// <summary>
        /// The image list is assigned and the indexes resolved before any decoration, so the list
        /// can show icons even if the decoration block below fails. Any exception from that block
        /// is swallowed, leaving the form usable without its themed images.
        /// </summary>
        public ChooseCertForm()
        {
            InitializeComponent();
            CertList.SmallImageList = gui.getSmallIconImageList();
            setImageIndexes();
            try
            {
                if (!DesignMode)
                {
                    this.pictureBox1.Image = (Image)GenericArmGUI.iconsCache.getIcon("usb.png", 64);
                    this.panel1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
                    this.panel2.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
                    this.okBtn.Image = GenericArmGUI.OKBtnImg;
                    this.cancelBtn.Image = GenericArmGUI.CancelBtnImg;
                    GenericArmGUI.setListViewColors(CertList);
                    GenericArmGUI.setFormIconAsMainform(this);
                }
            }
            catch { }
        }

        /// <summary>
        /// Each index is looked up by icon file name in the shared small-icon list. The expired
        /// index also marks revoked certificates, so the OK handler treats both the same way.
        /// </summary>
        public static void setImageIndexes()
        {
            GenericArmGUI gui = GenericArmGUI.getInstance();
            IMG_INDEX_HAS_KEY_MEDIA = gui.getSmallIconIndex("usb.png");
            IMG_INDEX_NO_KEY_MEDIA = gui.getSmallIconIndex("yellowled.png");
            IMG_INDEX_NOT_IN_STORE = gui.getSmallIconIndex("messagebox_warning.png");
            IMG_INDEX_EXPIRED = gui.getSmallIconIndex("editdelete.png");
        }

        /// <summary>
        /// Rebuilds the rows from scratch on every call. With showAllCerts false, expired or
        /// revoked certificates are skipped, rows the handler rejects are dropped, and the "show
        /// all" label is enabled if anything was hidden. With showAllCerts true those rows stay,
        /// but excluded thumbprints are still removed.
        /// </summary>
        public void fillCertList(List<string> certsToExclude, bool showAllCerts, LoadCertHandler loadCertHandler)
        {
            CertList.Items.Clear();
            this.certsToExclude = certsToExclude;

            // Opened read-only and used only to look up each thumbprint and test HasPrivateKey; it
            // is closed after the catch, so an error inside the loop still releases it.
            X509Store _store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            _store.Open(OpenFlags.ReadOnly);

            // Starts disabled, so it becomes enabled only when this call actually hides an expired
            // or revoked certificate.
            showAllCertsLabel.Enabled = false;
            try
            {
                bool firstSelected = false;
                List<CourierCert> certs = certsToDisplay;
                if (certs == null || certs.Count == 0)
                {
                    certs = AGenericDBRecord.getAll<CourierCert>("CERT_USER_ID=@param1", "CERT_SIGN_FIO",
                        CourierEngine.Instance.User.Id);
                }
                foreach (CourierCert cert in certs)
                {
                    X509Certificate2 cert2 = CryptUtils.getCertFromBytes(cert.CertFile);
                    Dictionary<string, string> subjAttrs = ASN1Parser.parse(cert2.Subject);
                    string fio = ASN1Parser.getName(subjAttrs);
                    // The validity window comes from the X509 certificate itself, not from the
                    // record's StartDate and EndDate, which the OK handler checks instead.
                    bool certExpired = DateTime.Now > cert2.NotAfter || DateTime.Now < cert2.NotBefore;
                    if (!showAllCerts && (certExpired || cert.IsRevoked))
                    {
                        if (!showAllCertsLabel.Enabled && ShowAllLabelEnabled)
                            showAllCertsLabel.Enabled = true;
                        continue;
                    }
                    // Sub-items are added in the same order as the designer columns: name, sign
                    // rights, issued, valid until, thumbprint.
                    ListViewItem item = CertList.Items.Add(fio);
                    item.SubItems.Add(CourierEngine.Instance.SignRights.getSignRightsString(cert.SignRights));
                    item.SubItems.Add(cert2.NotBefore.ToShortDateString());
                    item.SubItems.Add(cert2.NotAfter.ToShortDateString());
                    item.SubItems.Add(cert2.Thumbprint);
                    item.Tag = cert;
                    item.ToolTipText = cert.OwnerFIO + "\r\n" + cert.OwnerPosition + " в " + cert.OwnerCompany +
                        "\r\n" + cert.StartDate.ToString() + " - " + cert.EndDate.ToString();
                    // The handler may restyle the row and returns whether the certificate suits
                    // the caller; a rejection only removes the row when showAllCerts is false.
                    bool certValid = true;
                    if (loadCertHandler != null)
                        certValid = loadCertHandler(item, cert, cert2);
                    if (!certValid && !showAllCerts)
                    {
                        item.Remove();
                        continue;
                    }
                    if (certsToExclude != null)
                    {
                        // The record's thumbprint is upper-cased before lookup, so entries in the
                        // exclusion list must already be upper-case to match.
                        if (certsToExclude.Contains(cert.Thumbprint.ToUpper()))
                        {
                            item.Remove();
                            continue;
                        }
                    }
                    // The branches below are checked in priority order. For example, an expired
                    // certificate missing from the store gets the not-in-store icon, so the OK
                    // handler offers installation and skips its date checks. The expired and
                    // revoked branches are reached only when showAllCerts is true, because such
                    // rows were skipped earlier.
                    var certs2 = _store.Certificates.Find(X509FindType.FindByThumbprint, cert2.Thumbprint, false);
                    if (certs2.Count == 0)
                    {
                        item.ImageIndex = IMG_INDEX_NOT_IN_STORE;
                        item.ToolTipText += "\r\nЭтот сертификат отсутствует в хранилище \"Личные\" (может привести к проблемам подписи и шифрования)";
                    }
                    else if (certExpired)
                    {
                        item.ImageIndex = IMG_INDEX_EXPIRED;
                        item.ForeColor = Color.Gray;
                        item.UseItemStyleForSubItems = true;
                        item.ToolTipText += "\r\nЭтот сертификат ПРОСРОЧЕН";
                    }
                    else if (cert.IsRevoked)
                    {
                        item.ImageIndex = IMG_INDEX_EXPIRED;
                        item.ForeColor = Color.Red;
                        item.UseItemStyleForSubItems = true;
                        item.ToolTipText += "\r\nЭтот сертификат ОТОЗВАН";
                    }
                    else if (certs2[0].HasPrivateKey)
                    {
                        // Only the first certificate with a private key is preselected; later ones
                        // get the icon but are not selected.
                        if (!firstSelected) item.Selected = true;
                        item.ImageIndex = IMG_INDEX_HAS_KEY_MEDIA;
                        item.ToolTipText += "\r\nСертификат привязан к ключевому носителю";
                        firstSelected = true;
                    }
                    else
                    {
                        item.ImageIndex = IMG_INDEX_NO_KEY_MEDIA;
                        item.ToolTipText += "\r\nЭтот сертификат не привязан к ключевому носителю (может привести к проблемам подписи и шифрования)";
                    }
                }
            }
            catch (Exception err)
            {
                // Rows added before the failure stay in the list, and the method goes on to close
                // the store and focus the list.
                gui.showErrorMessage("Ошибка заполнения списка сертификатов", err);
            }
            _store.Close();
            CertList.Focus();
        }

        /// <summary>
        /// The certificate is built from the CERT_FILE column by writing the bytes to a temporary
        /// file, loading that file and deleting it.
        /// </summary>
        public static X509Certificate2 getCert(DbDataReader reader)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, (byte[])reader["CERT_FILE"]);
            var retval = new X509Certificate2(path);
            File.Delete(path);
            return retval;
        }

        public List<CourierCert> chooseCertificates(string caption, bool multipleChoice)
        {
            return chooseCertificates(caption, multipleChoice, null, null);
        }

        public List<CourierCert> chooseCertificates(string caption, bool multipleChoice, LoadCertHandler loadCertHandler)
        {
            return chooseCertificates(caption, multipleChoice, null, loadCertHandler);
        }

        /// <summary>
        /// Returns null both when no certificate remains to choose from, after the explanatory
        /// warning, and when the dialog ends with anything other than OK.
        /// </summary>
        public List<CourierCert> chooseCertificates(string caption, bool multipleChoice,
            List<string> certsToExclude, LoadCertHandler loadCertHandler)
        {
            // Saved so that the list rebuilt after key binding in button2_Click applies the same
            // handler.
            currentLoadCertHandler = loadCertHandler;
            fillCertList(certsToExclude, false, loadCertHandler);
            if (CertList.Items.Count == 0)
            {
                // The explanation depends on the label state: an enabled "show all" label means
                // certificates existed but were hidden as expired or revoked. Otherwise it assumes
                // none with the needed rights are set up.
                string message = "Список доступных сертификатов пуст!\r\nЭто может быть вызвано следующими причинами:\r\n" +
                    (showAllCertsLabel.Enabled ? "- Ваши сертификат(ы) просрочены или отозваны\r\nНажмите на кнопку \"Настройки\", потом выберите пункт \"Моя организация (абонент)\", на вкладке \"Сертификаты\" добавьте свой сертификат через кнопку \"Добавить из Личных\" и укажите ему полномочия с помощью правой клавиши мыши.\r\nТакже, не забудьте удалить неактуальные/просроченные сертификаты."
                    : "- не задано ни одного сертификата подписи для Вас (с необходимыми полномочиями).\r\nНажмите на кнопку \"Настройки\", потом выберите пункт \"Моя организация (абонент)\", на вкладке \"Сертификаты\" добавьте свой сертификат через кнопку \"Добавить из Личных\" и укажите ему полномочия с помощью правой клавиши мыши.");
                if (certsToExclude != null && certsToExclude.Count > 0)
                    message += "\r\nВаши сертификаты уже использованы для операций с выбранными документами и потому исключены из списка (возможно, документ должен быть подписан кем-то еще?)";
                gui.showWarningMessage(message);
                return null;
            }
            CertList.MultiSelect = multipleChoice;
            Text = caption;
            // DialogResult becomes OK only through button2_Click; the cancel button and closing
            // the window give other results.
            if (ShowDialog() != DialogResult.OK)
                return null;
            List<CourierCert> result = new List<CourierCert>();
            foreach (ListViewItem item in CertList.Items)
            {
                if (item.Selected)
                    result.Add(item.Tag as CourierCert);
            }
            return result;
        }

        /// <summary>
        /// Unlike the four-argument overload, this one shows the dialog even when the list is empty
        /// and applies no load handler.
        /// </summary>
        public List<CourierCert> chooseCertificates(string caption, bool multipleChoice, List<string> certsToExclude)
        {
            fillCertList(certsToExclude, false, null);
            CertList.MultiSelect = multipleChoice;
            Text = caption;
            if (ShowDialog() != DialogResult.OK)
                return null;
            List<CourierCert> result = new List<CourierCert>();
            foreach (ListViewItem item in CertList.Items)
            {
                if (item.Selected)
                    result.Add(item.Tag as CourierCert);
            }
            return result;
        }

        /// <summary>
        /// Outside developer mode this always refuses, so the warnings in button2_Click then block
        /// the choice; in developer mode the user may override each warning.
        /// </summary>
        private static bool confirmChooseInvalidCert()
        {
            if (!GenericArmEngine.devMode)
                return false;
            return GenericArmGUI.getInstance().showConfirmDlgYesNo(
                "Игнорировать предупреждение (только в тестовых целях)?");
        }

        /// <summary>
        /// Walks the selected rows and acts on each row's status icon. Any declined warning or
        /// prompt returns early and leaves the dialog open. Binding a key rebuilds the list and
        /// also returns, so the user must press OK again. Only when every selected row passes is
        /// the dialog closed with OK.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (CertList.SelectedItems.Count == 0) return;
            foreach (ListViewItem item in CertList.SelectedItems)
            {
                // The row is deselected first and selected again only after all of its warnings
                // pass or are overridden, so an early return leaves it unselected.
                if (item.ImageIndex == IMG_INDEX_EXPIRED)
                {
                    CourierCert cert = (CourierCert)item.Tag;
                    item.Selected = false;
                    if (cert.IsRevoked)
                    {
                        gui.showWarningMessage("Сертификат \"" + item.Text + "\" отозван!");
                        if (!confirmChooseInvalidCert()) return;
                    }
                    try
                    {
                        // These dates come from the database record; if either is null, .Value
                        // throws and the catch shows one combined warning instead.
                        DateTime date = cert.EndDate.Value;
                        if (date.CompareTo(DateTime.Now) < 0)
                        {
                            gui.showWarningMessage("Срок действия сертификата \"" + item.Text + "\" закончился " + date.ToString("dd.MM.yyyy HH:mm:ss") + "!");
                            if (!confirmChooseInvalidCert()) return;
                        }
                        date = cert.StartDate.Value;
                        if (date.CompareTo(DateTime.Now) > 0)
                        {
                            gui.showWarningMessage("Срок действия сертификата \"" + item.Text + "\" начнется с " + date.ToString("dd.MM.yyyy HH:mm:ss") + "!");
                            if (!confirmChooseInvalidCert()) return;
                        }
                    }
                    catch
                    {
                        gui.showWarningMessage("Срок действия сертификата \"" + item.Text + "\" закончился или еще не наступил!");
                        if (!confirmChooseInvalidCert()) return;
                    }
                    item.Selected = true;
                }
                // Declining installation deselects the row and stops; if installation fails, the
                // error is shown but the dialog can still close with OK.
                if (item.ImageIndex == IMG_INDEX_NOT_IN_STORE)
                {
                    if (!gui.showWarningDlg("Сертификат \"" + item.Text + " не установлен в хранилище \"Личные\". Установить его?"))
                    {
                        item.Selected = false;
                        return;
                    }
                    CourierCert cert = (CourierCert)item.Tag;
                    try
                    {
                        CryptUtils.addCertToX509StoreMY(CryptUtils.getCertFromBytes(cert.CertFile));
                    }
                    catch (Exception err)
                    {
                        gui.showErrorMessage("Ошибка добавления сертификата в хранилище", err);
                    }
                }
                if (item.ImageIndex == IMG_INDEX_NO_KEY_MEDIA)
                {
                    if (!gui.showWarningDlg("Сертификат \"" + item.Text + "\" не привязан к ключевому носителю. Произвести привязку?"))
                    {
                        item.Selected = false;
                        return;
                    }
                    CourierCert cert = (CourierCert)item.Tag;
                    if (!CryptUtils.bindCertToKeyMedia(CryptUtils.getCertFromBytes(cert.CertFile), true))
                        gui.showErrorMessage("Ошибка привязки ключевого носителя - убедитесь, что носитель вставлен " +
                            "(обратите внимание, есть ли признаки его активности в момент привязки)");
                    // The rebuilt list uses showAllCerts false, so certificates shown through the
                    // "show all" label are hidden again.
                    fillCertList(certsToExclude, false, currentLoadCertHandler);
                    return;
                }
            }
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Also the form's CancelButton, so Escape comes here as well.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void ChooseCertForm_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Opens a help page from the Help folder next to the executable.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            GenericArmEngine.viewInShell("file://" + Application.StartupPath + "/Help/faq-crypto.htm");
        }

        /// <summary>
        /// Also wired to the click of panel3, which lies over the label area. The rebuild passes no
        /// load handler, so rows are neither restyled nor filtered by it.
        /// </summary>
        private void themedLabel1_Click(object sender, EventArgs e)
        {
            fillCertList(certsToExclude, true, null);
        }

        /// <summary>
        /// Shared with panel4, which has the same bounds as themedLabel2.
        /// </summary>
        private void themedLabel2_Click(object sender, EventArgs e)
        {
            CourierEngine.Instance.performAction("HELP ONLINE help_no3_1.htm");
        }

        /// <summary>
        /// A mouse click on the label raises both Click and MouseClick, so each handler rebuilds
        /// the list.
        /// </summary>
        private void showAllCertsLabel_MouseClick(object sender, MouseEventArgs e)
        {
            fillCertList(certsToExclude, true, null);
        }

        private void label1_Click(object sender, EventArgs e)
        {
gui.showMessage("dcdscdscdsc!");        }

        /// <summary>
        /// Disposes the designer component container, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the top and bottom panels become the glass areas. okBtn is the
        /// AcceptButton but has no DialogResult of its own, so Enter also runs the checks in
        /// button2_Click. The transparent panel3 and panel4 reuse the label click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.showAllCertsLabel = new ThemedLabel();
            this.okBtn = new Button();
            this.cancelBtn = new Button();
            this.panel3 = new Panel();
            this.groupBox1 = new GroupBox();
            this.CertList = new RennefenListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.panel2 = new Panel();
            this.themedLabel2 = new ThemedLabel();
            this.themedLabel3 = new ThemedLabel();
            this.pictureBox1 = new PictureBox();
            this.panel4 = new Panel();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel1.Controls.Add(this.showAllCertsLabel);
            this.panel1.Controls.Add(this.okBtn);
            this.panel1.Controls.Add(this.cancelBtn);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 251);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(668, 48);
            this.panel1.TabIndex = 0;
            // 
            // showAllCertsLabel
            // 
            this.showAllCertsLabel.BackColor = Color.Transparent;
            this.showAllCertsLabel.Cursor = Cursors.Hand;
            this.showAllCertsLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, ((byte)(204)));
            this.showAllCertsLabel.ForeColor = Color.Blue;
            this.showAllCertsLabel.GlowSize = 5;
            this.showAllCertsLabel.Location = new Point(12, 13);
            this.showAllCertsLabel.Name = "showAllCertsLabel";
            this.showAllCertsLabel.Size = new Size(422, 23);
            this.showAllCertsLabel.TabIndex = 3;
            this.showAllCertsLabel.Text = "Показать все мои сертификаты, включая просроченные и отозванные";
            this.showAllCertsLabel.TextAlign = HorizontalAlignment.Center;
            this.showAllCertsLabel.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            this.showAllCertsLabel.Click += new EventHandler(this.themedLabel1_Click);
            this.showAllCertsLabel.MouseClick += new MouseEventHandler(this.showAllCertsLabel_MouseClick);
            // 
            // okBtn
            // 
            this.okBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.okBtn.BackColor = Color.Transparent;
            this.okBtn.Location = new Point(500, 13);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new Size(75, 23);
            this.okBtn.TabIndex = 1;
            this.okBtn.Text = "OK";
            this.okBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.okBtn.UseVisualStyleBackColor = false;
            this.okBtn.Click += new EventHandler(this.button2_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cancelBtn.BackColor = Color.Transparent;
            this.cancelBtn.DialogResult = DialogResult.Cancel;
            this.cancelBtn.Location = new Point(581, 13);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new Size(75, 23);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = "Отмена";
            this.cancelBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.cancelBtn.UseVisualStyleBackColor = false;
            this.cancelBtn.Click += new EventHandler(this.button1_Click);
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.Transparent;
            this.panel3.Cursor = Cursors.Hand;
            this.panel3.Location = new Point(12, 13);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(367, 23);
            this.panel3.TabIndex = 4;
            this.panel3.Click += new EventHandler(this.themedLabel1_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.CertList);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 77);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(668, 174);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Сертификаты";
            // 
            // CertList
            // 
            this.CertList.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader5,
                this.columnHeader2,
                this.columnHeader3,
                this.columnHeader4});
            this.CertList.Dock = DockStyle.Fill;
            this.CertList.EvenBackColor = Color.Gainsboro;
            this.CertList.FullRowSelect = true;
            this.CertList.Location = new Point(3, 16);
            this.CertList.Name = "CertList";
            this.CertList.OddBackColor = Color.White;
            this.CertList.OwnerDraw = true;
            this.CertList.SelectedItemColor1 = Color.Gold;
            this.CertList.SelectedItemColor2 = Color.Yellow;
            this.CertList.ShowItemToolTips = true;
            this.CertList.Size = new Size(662, 155);
            this.CertList.TabIndex = 0;
            this.CertList.UseCompatibleStateImageBehavior = false;
            this.CertList.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ФИО";
            this.columnHeader1.Width = 151;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Полномочия";
            this.columnHeader5.Width = 110;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Выдан";
            this.columnHeader2.Width = 111;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Годен по";
            this.columnHeader3.Width = 102;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Отпечаток";
            this.columnHeader4.Width = 176;
            // 
            // panel2
            // 
            this.panel2.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel2.Controls.Add(this.themedLabel2);
            this.panel2.Controls.Add(this.themedLabel3);
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(668, 77);
            this.panel2.TabIndex = 2;
            // 
            // themedLabel2
            // 
            this.themedLabel2.BackColor = Color.Transparent;
            this.themedLabel2.Cursor = Cursors.Hand;
            this.themedLabel2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, ((byte)(204)));
            this.themedLabel2.ForeColor = Color.Blue;
            this.themedLabel2.GlowSize = 5;
            this.themedLabel2.Location = new Point(73, 42);
            this.themedLabel2.Name = "themedLabel2";
            this.themedLabel2.Size = new Size(306, 23);
            this.themedLabel2.TabIndex = 8;
            this.themedLabel2.Text = " Возникли проблемы с криптографией? Прочтите FAQ!";
            this.themedLabel2.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            this.themedLabel2.Click += new EventHandler(this.themedLabel2_Click);
            // 
            // themedLabel3
            // 
            this.themedLabel3.BackColor = Color.Transparent;
            this.themedLabel3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.themedLabel3.ForeColor = Color.Blue;
            this.themedLabel3.Location = new Point(73, 9);
            this.themedLabel3.Name = "themedLabel3";
            this.themedLabel3.SingleLine = false;
            this.themedLabel3.Size = new Size(592, 33);
            this.themedLabel3.TabIndex = 9;
            this.themedLabel3.Text = " Убедитесь, что ключевой носитель (дискета, eToken) выбранного сертификата подключен к компьютеру. ";
            this.themedLabel3.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            this.themedLabel3.WordBreak = true;
            this.themedLabel3.WordEllipsis = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Location = new Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(64, 64);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel4
            // 
            this.panel4.BackColor = Color.Transparent;
            this.panel4.Cursor = Cursors.Hand;
            this.panel4.Location = new Point(73, 42);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(306, 23);
            this.panel4.TabIndex = 10;
            this.panel4.Click += new EventHandler(this.themedLabel2_Click);
            // 
            // ChooseCertForm
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new Size(668, 299);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.GlassBottomPanel = this.panel1;
            this.GlassTopPanel = this.panel2;
            this.IsGlassEnabled = true;
            this.Name = "ChooseCertForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Выбор сертификатов";
            this.FormClosing += new FormClosingEventHandler(this.ChooseCertForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
