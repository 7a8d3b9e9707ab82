/*
 * Runs the reissue of an existing certificate through a certification-center portal. Each request
 * is keyed by the old certificate's thumbprint, and its files in CertRequestDir all carry that
 * key: cer_ (the request data), request_ (the output of the external utility), cerws_ (the package
 * sent to the portal), answer_ (the certificate that comes back) and InstCer_ (the install job).
 * CertRequestStore holds one node per request, and that node's state attribute moves a request
 * from step to step. addCer_Click writes the request data and runs the generator utility.
 * exhangeButton_Click sends prepared requests and polls sent ones, and appendNewCert installs the
 * answer certificate and adds it to every account that used the old one. The list view is rebuilt
 * from the store after each action, and its status column decides which buttons and menu items are
 * allowed.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.ServiceModel;
using MelveLin.util;
using MelveLin.network;
using MelveLin.engine;
using Courier.NET.Services;
using Courier.NET.VisualComponents;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;

using System.Globalization;
using MelveLin.GUI;
using System.Text;

namespace Courier.NET
{
    public partial class CertRequestForm : MelveLin.w7.GlassedPanelsForm
    {
        public const string ERRMSG_NOT_ISSUED_YET = "не сформирован";
        /// <summary>
        /// The same executable is started from Application.StartupPath both to generate a request
        /// (startCerGenUtil) and to install an answer certificate (startCerInstUtil); only the
        /// input XML and the extra flags differ.
        /// </summary>
        public const string UTILNAME = @"GenReissueRequest.exe";

        public Button chooseCert;
        public Panel panel2;

        /// <summary>
        /// CERT_REQ_SUBDIR is a const, so this static initializer can use it even though it is
        /// declared further down; a non-const static field there would still be null at this point.
        /// </summary>
        public static string CertRequestDir = Path.Combine(Application.StartupPath, CERT_REQ_SUBDIR);

        public const string CERT_REQ_SUBDIR = "CertIssueRequests";

        /// <summary>
        /// These PEM armour lines are removed by getCertBase64String before the certificate text is
        /// decoded.
        /// </summary>
        private const string beginCert = "-----BEGIN CERTIFICATE-----";
        private const string endCert = "-----END CERTIFICATE-----";

        private Button cancelButton;
        private CourierLabel certLabel;
        private CourierGroupBox courierGroupBox1;
        private Button exhangeButton;
        private ListView listView1;
        private ColumnHeader Fio;
        private ColumnHeader Date;
        private ColumnHeader State;
        private GroupBox groupBox1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem generateUCRequestItem;
        private ToolStripMenuItem InstallCertItem;
        private Label label1;
        private ToolStripMenuItem deleteCertItem;
        /// <summary>
        /// The certificate chosen for reissue. It stays null until button1_Click or
        /// setCertToReissue sets it, canAddCer enables the add button only when it is non-null, and
        /// addCer_Click resets it after generateXml returns.
        /// </summary>
        public CourierCert oldCert = null;
        /// <summary>
        /// Passed to CertRequestStore.appendCer for each new request and stored with that request
        /// in the store.
        /// </summary>
        public String accountType = "Certificate";
        private Button addCer;
        private GroupBox groupBox2;
        private ColumnHeader guid;
        private ColumnHeader orgname;
        private Button getInvoiceBtn;
        private CourierLabeledEdit CdPhone;
        private CourierLabeledEdit CdEmail;
        private CourierLabeledEdit CdFioField;
        private CheckBox AgreementCheckBox;
        private ToolStripMenuItem resetErrorFlagItem;
        private GroupBox groupBox4;
        private GroupBox groupBox3;
        private Label label2;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelStreet;
        private Label labelHouse;
        private Label labelBuilding;
        private Label labelRoom;
        private CourierTextBox StreetEdit;
        private CourierTextBox HouseEdit;
        private CourierTextBox BuildingEdit;
        private CourierTextBox RoomEdit;
        private Label labelAdress;
        private CourierCheckBox chkChangeCertData;
        private CourierLabeledEdit EmailInCertEdit;

        /// <summary>
        /// Set in the constructor after fillViewList has already run. Any handler that uses it
        /// therefore depends on the constructor having completed.
        /// </summary>
        private CourierEngine Engine { get; set; }

        /// <summary>
        /// Builds the controls first, so that every field used below exists. It then applies
        /// images, makes sure the request store exists, attaches the sorter, loads the list and
        /// disables the optional data fields. An exception anywhere in this sequence is swallowed,
        /// which can leave later steps (icons, the Engine reference) unset.
        /// </summary>
        public CertRequestForm()
        {
            InitializeComponent();

            try
            {
                if (DesignMode) return;

                panel2.BackgroundImage = GenericArmGUI.ToolbarGradientImage;

                cancelButton.Image = GenericArmGUI.CancelBtnImg;

                // When the store settings file is missing, an empty store is created here so that
                // fillViewList has a document to read on first use.
                if (!hasSettings()) CertRequestStore.createStoreXml();

                // The sorter must be attached before Sort is called. Its defaults (column 0,
                // ascending) order the first view by full name.
                listView1.ListViewItemSorter = sorter;

                fillViewList();
                listView1.Sort();

                Engine = CourierEngine.Instance;
                addCer.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit_add.png", 32);
                chooseCert.Image = (Image)GenericArmGUI.iconsCache.getIcon("folder.png", 32);
                getInvoiceBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("business.png", 32);
                exhangeButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("server.png", 32);

                // Matches the designer state, where chkChangeCertData starts unchecked, so the
                // email and address fields begin disabled and greyed.
                disableChangingFields();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports only whether the store's settings file exists on disk; the file's contents are
        /// not examined.
        /// </summary>
        private bool hasSettings()
        {
            if (File.Exists(CertRequestStore.settingsFileName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the certificate picker with an extra column for the request status. The callback
        /// looks up each certificate's thumbprint in CertRequestStore and fills the column with
        /// that node's status, or an empty string when there is no node. The callback returns true
        /// for every row.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (var dlg = new ChooseCertForm())
            {
                dlg.CertList.Columns.Add("Статус запроса", -2);
                var list = new List<CourierCert>();

                (dlg as Form).Width += 150;
                dlg.ShowAllLabelEnabled = false;
                var selectedCerts = dlg.chooseCertificates("Выберите сертификат для перевыпуска", false, (item, crt, x509) =>
                {
                    var node = CertRequestStore.getCertNode(crt.Thumbprint, true);
                    string state = "";
                    if (node != null)
                    {
                        state = CertRequestStore.cerStatus(node);
                    }

                    item.SubItems.Add(state);
                    return true;
                });
                // The user cancelled, or nothing was picked, so there is nothing to reissue.
                if (selectedCerts == null || selectedCerts.Count == 0) return;

                // Only the first returned certificate is used.
                var cert = selectedCerts[0];

                // A certificate whose end date has passed is refused with a warning. In devMode
                // only, a Yes in the second dialog lets the flow continue to setCertToReissue.
                if (cert.EndDate <= DateTime.Now)
                {
                    GenericArmGUI.getInstance().showWarningMessage("К сожалению, срок действия Вашего сертификата уже истек. Для изготовления нового сертификата, Вам необходимо обратиться в обслуживающий Вас Удостоверяющий центр.");
                    if (GenericArmEngine.devMode && GenericArmGUI.getInstance().showConfirmDlgYesNo("Всё равно выбрать (только в тестовых целях)?"))
                    {
                        /*go forward*/
                    }
                    else
                        return;
                }

                setCertToReissue(cert);
            }
        }

        /// <summary>
        /// Stores the certificate and shows a summary parsed from its Subject: the owner name, then
        /// " организации &lt;company&gt;" only when the company is not blank, then the street and
        /// the email on separate lines. For example, a subject with no company produces two lines
        /// after the name, with no organization part. Setting oldCert is what makes canAddCer
        /// return true.
        /// </summary>
        public void setCertToReissue(CourierCert cert)
        {
            oldCert = cert;
            var x509cert = new X509Certificate2(cert.CertFile);
            var dict = ASN1Parser.parse(x509cert.Subject);
            string legal = ASN1Parser.getCompany(dict);
            this.certLabel.Text = "Выбран сертификат на имя " + ASN1Parser.getName(dict) +
                (string.IsNullOrWhiteSpace(legal) ? "" : " организации " + legal) +
                "\r\nАдрес: " + ASN1Parser.getStreet(dict) +
                "\r\nEmail: " + ASN1Parser.getEmail(dict);
            this.certLabel.Visible = true;
            addCer.Enabled = canAddCer();
        }

        /// <summary>
        /// Turns any stored form of the certificate into line-wrapped base64 of its DER bytes. The
        /// bytes are read as text, the PEM markers are removed and doubled CRLFs are collapsed. If
        /// what remains begins with "M" (possibly after one CRLF), it is base64 text and is
        /// decoded; Convert.FromBase64String skips the whitespace. Otherwise the raw bytes are
        /// taken as DER. The "M" test works because DER starts with a SEQUENCE tag, 0x30, whose
        /// base64 begins with "M".
        /// </summary>
        private string getCertBase64String(byte[] cert)
        {
            string oldCertTxt = Encoding.Default.GetString(cert);
            oldCertTxt = oldCertTxt.Replace(beginCert, "").Replace(endCert, "").Replace("\r\n\r\n", "\r\n");
            byte[] arr = null;
            if (oldCertTxt.StartsWith("M") || oldCertTxt.StartsWith("\r\nM"))
                arr = Convert.FromBase64String(oldCertTxt);
            else
                arr = cert;
            // InsertLineBreaks wraps the output every 76 characters.
            return Convert.ToBase64String(arr, Base64FormattingOptions.InsertLineBreaks);
        }

        /// <summary>
        /// Writes cer_&lt;thumbprint&gt;.xml from the old certificate and the optional user edits.
        /// It then records the request in the store, runs the generator utility, and on success
        /// offers an immediate exchange. Any throw escapes to addCer_Click before the file is
        /// saved. Declining the INN warning returns without writing anything.
        /// </summary>
        public void generateXml()
        {
            Dictionary<string, string> oldDict;
            X509Certificate2 cert = CryptUtils.getCertFromBytes(oldCert.CertFile);
            oldDict = ASN1Parser.parse(cert.Subject);
            string oldCerInn = ASN1Parser.getINN(oldDict);
            string currentInn = Engine.LocalOrganization.code;
            string topInn = currentInn;
            ASN1Parser.dumpCertSubject(oldDict);

            // The INN is required because it goes into the request and is compared with the
            // organization's INN just below.
            if (string.IsNullOrEmpty(oldCerInn)) throw new Exception("В выбранном сертификате для перевыпуска не указан ИНН!");

            // Lets a 10-digit organization INN match a 12-digit certificate INN that is padded
            // with "00". For example, current "1234567890" and certificate "001234567890" give
            // topInn "001234567890", the values match, and no warning is shown.
            if (currentInn.Length == 10 && oldCerInn.Length == 12 && oldCerInn.StartsWith("00"))
            {
                topInn = ("00" + currentInn);
            }

            // The mismatch warning is shown only when the local organization's type is "НП". For
            // any other type, a mismatched INN goes into the request without a prompt.
            if (topInn != oldCerInn && Engine.LocalOrganization.type == "НП")
            {
                if (!GenericArmGUI.getInstance().showWarningDlg("ИНН в выбранном сертификате: " + oldCerInn + 
                    " не совпадает с ИНН выбранной организации: " + currentInn + 
                    ". Скорее всего, это приведет к отказу в перевыпуске сертификата.\r\nПродолжить?"))
                {
                    return;
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            // The request file is declared as windows-1251, so XmlDocument.Save writes it in that
            // encoding.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "windows-1251", null);
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("generateReissueRequest");
            XmlUtil.setAttrValue(root, "version", "1.0");
            xmlDoc.AppendChild(root);

            XmlElement innelement = xmlDoc.CreateElement("inn");
            innelement.InnerText = oldCerInn;
            root.AppendChild(innelement);

            XmlElement snils = xmlDoc.CreateElement("snils");
            snils.InnerText = ASN1Parser.getSnils(oldDict);
            root.AppendChild(snils);

            XmlElement ogrn = xmlDoc.CreateElement("ogrn");
            ogrn.InnerText = ASN1Parser.getOgrn(oldDict);
            root.AppendChild(ogrn);

            XmlElement serial = xmlDoc.CreateElement("serial");
            serial.InnerText = cert.SerialNumber;
            root.AppendChild(serial);

            XmlElement thumb = xmlDoc.CreateElement("thumb");
            thumb.InnerText = cert.Thumbprint;
            root.AppendChild(thumb);

            // The partner element is written only when the OnlineService/ReissueCertPartner
            // setting is non-empty. exhangeButton_Click copies it to the outgoing package only
            // when it is present.
            string partnerCode = Engine.getSetting("OnlineService", "ReissueCertPartner", "");
            if (!string.IsNullOrEmpty(partnerCode))
            {
                XmlElement partner = xmlDoc.CreateElement("partner");
                partner.InnerText = partnerCode;
                root.AppendChild(partner);
            }

            XmlElement addr = xmlDoc.CreateElement("legaladdress");
            // The legal address is always taken from the STREET value in the old certificate's
            // subject, whatever the user typed in the address fields.
            addr.InnerText = ASN1Parser.getCustomOidValue(oldDict, "STREET");
            root.AppendChild(addr);

            // The replacement email is used only while chkChangeCertData is checked and the field
            // is not empty. The unchecked state hides the field, but any text left in it stays and
            // is ignored here.
            var email = EmailInCertEdit.getValue();
            if (!string.IsNullOrEmpty(email) && chkChangeCertData.Checked)
            {
                XmlUtil.AppendNode(root, "email", email);
            }
            var arr = getAddrString();
            if (!string.IsNullOrEmpty(arr))
            {
                // The 128-character limit applies to the joined string, separators included.
                // Because the check throws before Save, no cer_ file is left behind for an address
                // that is too long.
                if (arr.Length > 128)
                    throw new Exception("Общая длина поля \"Адрес\" " + arr.Length + " символов превышает допустимый лимит 128 символов.");
                XmlUtil.AppendNode(root, "address", arr);
            }

            XmlElement certificate = xmlDoc.CreateElement("certificate");
            certificate.InnerText = getCertBase64String(oldCert.CertFile);
            root.AppendChild(certificate);

            // Every later step reaches this request through the same thumbprint: request_, cerws_,
            // answer_ and InstCer_ files all use it, and exhangeButton_Click rebuilds these paths
            // from the store's thumbprints.
            string filename = CertRequestDir + "/cer_" + oldCert.Thumbprint + ".xml";

            xmlDoc.Save(filename);

            // The store entry is added only after the file is saved, with trimmed contact fields,
            // so the store never lists a request whose cer_ file was not written.
            CertRequestStore.appendCer(cert, CdFioField.textBox.Text.Trim(), CdEmail.textBox.Text.Trim(), CdPhone.textBox.Text.Trim(), accountType);
            // The exchange prompt is offered only when the generator succeeds, because that is
            // what moves the request to "Подготовлен", the state the exchange sends.
            if (startUtil(oldCert.Thumbprint))
            {
                if (GenericArmGUI.getInstance().showConfirmDlg("Произвести обмен с сервером УЦ для передачи созданного запроса?"))
                    exhangeButton_Click(exhangeButton, null);
            }
            fillViewList();
        }

        /// <summary>
        /// Joins the non-empty address parts with ", ". For example, street "Lenina", house "5",
        /// building "" and room "12" give "Lenina, 5, 12". It returns "" when the checkbox is off
        /// or all parts are empty. The parts are not trimmed, so a field holding only spaces still
        /// adds a segment.
        /// </summary>
        private string getAddrString()
        {
            string res = "";

            if (!chkChangeCertData.Checked) return res;

            res += StreetEdit.Text.Length == 0 ? "" : StreetEdit.Text + ", ";
            res += HouseEdit.Text.Length == 0 ? "" : HouseEdit.Text + ", ";
            res += BuildingEdit.Text.Length == 0 ? "" : BuildingEdit.Text + ", ";
            res += RoomEdit.Text.Length == 0 ? "" : RoomEdit.Text + ", ";

            // Cuts the trailing ", " that the last appended part left behind.
            return res.Length == 0 ? "" : res.Substring(0, res.Length - 2);
        }

        /// <summary>
        /// Makes one pass over the thumbprints that the store reports as pending, using a single
        /// portal client. Each request is handled by its state, inside its own try, so one failure
        /// does not stop the others. A failed request keeps its state and is tried again on the
        /// next exchange. The list is rebuilt once, at the end.
        /// </summary>
        private void exhangeButton_Click(object sender, EventArgs e)
        {
            var filesToSend = CertRequestStore.getFileInfoToSend();

            var source = createReissueClient();

            foreach (var cerInfo in filesToSend)
            {
                var xmlNode = CertRequestStore.getCertNode(cerInfo.Trim(), true);

                // A thumbprint with no store node is logged and skipped, with no message to the
                // user.
                if (xmlNode == null)
                {
                    RennefenLogger.warn("Не нашли тэг для отпечатка " + cerInfo);
                    continue;
                }
                string state = CertRequestStore.cerStatus(xmlNode);

                switch (state)
                {
                    // A prepared request is packed into a version 1.1 certificateReissueRequest.
                    // The identity fields come from the cer_ file, the contacts come from the
                    // store, and signedRequest comes from the request_ file that the utility
                    // wrote. The package is saved as cerws_<thumbprint>.xml and its bytes are
                    // sent.
                    case "Подготовлен":
                        try
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.Load(CertRequestDir + "/cer_" + cerInfo + ".xml");

                            var reqDocument = new XmlDocument();
                            reqDocument.Load(CertRequestDir + "/request_" + cerInfo + ".xml");

                            var newCertDocument = new XmlDocument();
                            var rootNode = XmlUtil.AppendNode(newCertDocument, "certificateReissueRequest");
                            XmlUtil.setAttrValue(rootNode, "version", "1.1");

                            XmlUtil.AppendNode(rootNode, "name", CertRequestStore.getCerOwnerInfo(xmlNode));
                            // Indexing [0] throws if the cer_ file lacks inn, snils or ogrn. The
                            // outer catch then shows the message and the request stays
                            // "Подготовлен".
                            XmlUtil.AppendNode(rootNode, "inn", xmlDocument.GetElementsByTagName("inn")[0].InnerText);
                            XmlUtil.AppendNode(rootNode, "snils", xmlDocument.GetElementsByTagName("snils")[0].InnerText);
                            XmlUtil.AppendNode(rootNode, "ogrn", xmlDocument.GetElementsByTagName("ogrn")[0].InnerText);

                            var partnerNodes = xmlDocument.GetElementsByTagName("partner");
                            if (partnerNodes != null && partnerNodes.Count > 0)
                            {
                                XmlUtil.AppendNode(rootNode, "partner", partnerNodes[0].InnerText);
                            }

                            // в первой версии формата этих двух параметров нет, они появились во второй и предназначены для обработки администраторов УЦ
                            try
                            {
                                XmlUtil.AppendNode(rootNode, "serial", xmlDocument.GetElementsByTagName("serial")[0].InnerText);
                                XmlUtil.AppendNode(rootNode, "thumb", xmlDocument.GetElementsByTagName("thumb")[0].InnerText);
                            } 
                            catch(Exception ex)
                            {
                                RennefenLogger.warn("Не получилось добавить серийник или отпечаток: " + ex.Message);
                            }

                            // The name, fio, email and phone values are read from the store entry
                            // written by appendCer, not from the form fields, which may have
                            // changed since then.
                            XmlUtil.AppendNode(rootNode, "contactFio", CertRequestStore.getCerContactInfo("fio", cerInfo));

                            // contactEmail is omitted when the stored email is blank, while
                            // contactFio and contactPhone are always written.
                            if (!String.IsNullOrWhiteSpace(CertRequestStore.getCerContactInfo("email", cerInfo))) XmlUtil.AppendNode(rootNode, "contactEmail", CertRequestStore.getCerContactInfo("email", cerInfo));

                            XmlUtil.AppendNode(rootNode, "contactPhone", CertRequestStore.getCerContactInfo("phone", cerInfo));

                            var signedRequest = reqDocument.GetElementsByTagName("signedRequest")[0];
                            XmlUtil.AppendNode(rootNode, "signedRequest", signedRequest.InnerText);

                            XmlUtil.AppendNode(rootNode, "certificateEndDate", CertRequestStore.getCerEndDate(xmlNode));
                            XmlUtil.AppendNode(rootNode, "typeAccount", CertRequestStore.getAccountTypeInfo(xmlNode));

                            newCertDocument.Save(CertRequestDir + "/cerws_" + cerInfo + ".xml");

                            var fileContent = File.ReadAllBytes(CertRequestDir + "/cerws_" + cerInfo + ".xml");

                            string serverError = "";
                            var guid = source.reissueCert(fileContent, out serverError);

                            // A null identifier counts as failure. The server's own error text is
                            // used when it has one, otherwise a message naming the certificate
                            // owner, and the state is not changed.
                            if (guid == null) throw new Exception(string.IsNullOrEmpty(serverError) ? "Ошибка: Запросу на перевыпуск сертификата пользователя '" + CertRequestStore.getFioFromStorage(xmlNode) + "' не был присвоен идентификатор!" : serverError);

                            // The identifier is stored before the state changes, because the
                            // "Отправлен" branch reads the guid attribute to poll for the answer.
                            CertRequestStore.appendGiud(guid, cerInfo);
                            CertRequestStore.changeCerStatus("Отправлен", cerInfo);
                            GenericArmGUI.getInstance().showMessage("Ваш запрос на перевыпуск сертификата пользователя '" + CertRequestStore.getFioFromStorage(xmlNode) +
                                "' (отпечаток " + cerInfo + ") отправлен в Удостоверяющий Центр." +
                                "\r\nОбратите внимание, что срок действия данного запроса составляет 30 календарных дней." +
                                "\r\nПри необходимости выставления счета, он будет направлен Вам на электронную почту." +
                                "\r\nПри наличии оплаты по счету, новый сертификат будет изготовлен не позднее даты окончания срока действия предыдущего, в часы работы Удостоверяющего Центра." +
                                "\r\nПо истечении 30 дней запрос автоматически аннулируется." +
                                "\r\nДля его получения Вам необходимо выполнить обмен с сервером УЦ.");
                        }
                        catch (Exception ex)
                        {
                            RennefenLogger.error("Ошибка запроса на перевыпуск сертификата", ex);
                            GenericArmGUI.getInstance().showMessage(ex.Message);
                        }

                        break;

                    case "Отправлен":
                        try
                        {
                            // Polls the portal with the stored identifier. When the request is not
                            // ready, the client is expected to throw an HttpPortalException, which
                            // is handled below.
                            var answer = source.getCertIssueResponse(XmlUtil.getAttrValue(xmlNode, "guid"));

                            // Parsing the answer before writing it means a body that is not a
                            // certificate throws here. No answer_ file is written and the state
                            // stays "Отправлен".
                            var certToInstall = new X509Certificate2(answer);
                            File.WriteAllBytes(CertRequestDir + "/answer_" + cerInfo + ".cer", answer);

                            // The state is set to "Получен" before installation. If appendNewCert
                            // then fails, the request stays "Получен" and can be installed again
                            // from the context menu.
                            CertRequestStore.changeCerStatus("Получен", cerInfo);

                            GenericArmGUI.getInstance().showMessage("Перевыпущенный сертификат пользователя '" + CertRequestStore.getFioFromStorage(xmlNode)
                                    + "' получен от УЦ.\n\r\nСейчас он будет установлен и привязан к носителю."
                                    + "\r\nПожалуйста, убедитесь, что ключевой носитель с НОВЫМ секретным ключом вставлен в разъём.");

                            appendNewCert(cerInfo);
                        }
                        catch (Exception ex)
                        {
                            if (ex is HttpPortalException)
                            {
                                var httpPortalException = ex as HttpPortalException;
                                var messageFromServer = httpPortalException.PortalResponse;
                                // The [ERROR], [FATAL] and [NOTREADY] tags are removed only from
                                // the text shown to the user; the check below is made on the raw
                                // response.
                                var trimmedMessageFromServer = messageFromServer.Replace("[ERROR]", "").Replace("[FATAL]", "").Replace("[NOTREADY]", "");
                                // Only a response containing "[ERROR][FATAL]" marks the request as
                                // "Ошибка". Any other portal response is only a warning and leaves
                                // it "Отправлен" for the next poll. For example,
                                // "[NOTREADY]queued" shows "...не обработан...:\r\nqueued".
                                if (messageFromServer.Contains("[ERROR][FATAL]"))
                                {
                                    CertRequestStore.changeCerStatus("Ошибка", cerInfo);
                                    CourierGUI.Instance.showErrorMessage("Запрос на сертификат " + cerInfo + " пометили как ошибочный:\r\n" + trimmedMessageFromServer);
                                }
                                else
                                    CourierGUI.Instance.showWarningMessage("Запрос на сертификат " + cerInfo + " еще не обработан Удостоверяющим Центром:\r\n" + trimmedMessageFromServer);
                            }
                            else
                                GenericArmGUI.getInstance().showErrorMessage("Ошибка обмена с порталом при получении статуса запроса " + cerInfo, ex);
                        }

                        break;

                    // Requests already received or installed need nothing from the server; they
                    // are completed through the context menu.
                    case "Получен":
                        break;

                    case "Установлен":
                        break;
                }
            }
            fillViewList();
        }

        /// <summary>
        /// The service address comes from the OnlineService/ReissueCertServiceURL setting, with the
        /// built-in default used when the setting is absent.
        /// </summary>
        private ReissueCertPortalUtil createReissueClient()
        {
            var res = new ReissueCertPortalUtil();
            res.ServiceURL = Engine.getSetting("OnlineService", "ReissueCertServiceURL", "http://soap-uc.ca-reissue.example:8080/reissuecert/ReissueService");
            return res;
        }

        /// <summary>
        /// Runs the external utility on a cer_ file to produce request_ output, and returns false
        /// after showing an error itself. Paths are relative to CertRequestDir. The output name
        /// must end in _&lt;thumbprint&gt;.xml, because the thumbprint whose state is set is parsed
        /// from it.
        /// </summary>
        public static bool startCerGenUtil(string filenamein, string filenameout)
        {
            GenericArmGUI.getInstance().showWarningMessage("Сейчас автоматически будет сформирован запрос на перевыпуск сертификата." +
                "\r\nПожалуйста, убедитесь, что ключевой носитель для сохранения НОВОГО секретного ключа вставлен в разъём. " +
                "Также, необходимо наличие носителя с тем сертификатом, который подлежит перевыпуску (это могут быть как один и тот же, так и разные носители).");

            var procInfo = new ProcessStartInfo();
            // An old output file is deleted first, so the existence checks below only ever see
            // output from this run.
            File.Delete(CertRequestDir + "/" + filenameout);
            procInfo.FileName = Application.StartupPath + "/" + UTILNAME;
            procInfo.Arguments = " \"" + CertRequestDir + "/" + filenamein + "\" \"" + CertRequestDir + "/" + filenameout + "\"";
            // The flags come from the Cryptography settings. offccfat takes precedence over offcc,
            // so at most one of them is passed, while setbin is added on its own.
            if (CourierEngine.Instance.getBoolSetting("Cryptography", "offccfat", false))
                procInfo.Arguments += " -offccfat";
            else if (CourierEngine.Instance.getBoolSetting("Cryptography", "offcc", false))
                procInfo.Arguments += " -offcc";
            if (CourierEngine.Instance.getBoolSetting("Cryptography", "setbin", false))
                procInfo.Arguments += " -setbin";
            procInfo.WorkingDirectory = Application.StartupPath;
            procInfo.UseShellExecute = false;
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procInfo.RedirectStandardOutput = true;
            procInfo.CreateNoWindow = true;
            try
            {
                RennefenLogger.info("Запуск утилиты, параметры: " + procInfo.Arguments);
                using (Process process = Process.Start(procInfo))
                {
                    // Reading all of stdout before WaitForExit prevents the child from blocking on
                    // a full pipe buffer while this process waits for it to exit.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    RennefenLogger.info("===================ЛОГ УТИЛИТЫ==================\r\n" + output);

                    // On a non-zero exit code, the output XML's errorMessage is shown if the file
                    // exists, with "[Неизвестная ошибка]" when that tag is absent. If there is no
                    // file, or it cannot be parsed, the code throws to the outer catch, which
                    // shows the exit code and returns false.
                    if (process.ExitCode != 0)
                    {
                        try
                        {
                            if (File.Exists(CertRequestDir + "/" + filenameout))
                            {
                                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                                xml.Load(CertRequestDir + "/" + filenameout);
                                string text = "[Неизвестная ошибка]";
                                var lst = xml.GetElementsByTagName("errorMessage");
                                if (lst.Count > 0)
                                    text = lst[0].InnerText;
                                GenericArmGUI.getInstance().showErrorMessage("Утилита генерации запроса вернула код ошибки: " + process.ExitCode.ToString() + "\r\n" + text);
                                return false;
                            }
                        }
                        catch
                        { }
                        throw (new Exception("Утилита генерации запроса вернула код ошибки: " + process.ExitCode.ToString()));
                    }

                    // A zero exit code alone is not accepted as success; the output file must also
                    // exist.
                    if (!System.IO.File.Exists(CertRequestDir + "/" + filenameout))
                    {
                        throw (new Exception("Утилита генерации запроса не создала выходной файл (попробуйте еще раз)!"));
                    }
                    RennefenLogger.info("Утилита отработала с кодом выходм 0, считаем сертификат установленным в хранилище");
                    // For example, "request_AB12.xml" resolves to thumbprint "AB12", and that
                    // request becomes "Подготовлен".
                    CertRequestStore.changeCerStatus("Подготовлен", takeThumbprintFromFileName(filenameout));
                }
            }
            catch (Exception e)
            {
                GenericArmGUI.getInstance().showErrorMessage("Ошибка утилиты генерации сертификата", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same protocol as startCerGenUtil, applied to an InstCer_ file. It uses backslash paths
        /// and passes no Cryptography flags, and on success it marks the request "Установлен",
        /// using the thumbprint parsed from the output name.
        /// </summary>
        public static bool startCerInstUtil(string filenamein, string filenameout)
        {
            var procInfo = new ProcessStartInfo();
            File.Delete(CertRequestDir + "\\" + filenameout);
            procInfo.FileName = Application.StartupPath + "\\" + UTILNAME;
            procInfo.Arguments = " \"" + CertRequestDir + "\\" + filenamein + "\" \"" + CertRequestDir + "\\" + filenameout + "\"";

            procInfo.WorkingDirectory = Application.StartupPath;
            procInfo.UseShellExecute = false;
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procInfo.RedirectStandardOutput = true;
            procInfo.CreateNoWindow = true;
            try
            {
                using (var proc = Process.Start(procInfo))
                {
                    string output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    RennefenLogger.info("===================ЛОГ УТИЛИТЫ==================\r\n" + output);
                    if (proc.ExitCode != 0)
                    {
                        try
                        {
                            if (File.Exists(CertRequestDir + "\\" + filenameout))
                            {
                                var xml = new System.Xml.XmlDocument();
                                xml.Load(CertRequestDir + "\\" + filenameout);
                                string text = "[Неизвестная ошибка]";
                                var lst = xml.GetElementsByTagName("errorMessage");
                                if (lst.Count > 0)
                                    text = lst[0].InnerText;
                                GenericArmGUI.getInstance().showErrorMessage("Утилита установки сертификата вернула код ошибки: " + proc.ExitCode.ToString() + "\r\n" + text);
                                return false;
                            }
                        }
                        catch
                        { }
                        throw (new Exception("Утилита установки сертификата вернула код ошибки: " + proc.ExitCode.ToString()));
                    }

                    if (!System.IO.File.Exists(CertRequestDir + "\\" + filenameout))
                    {
                        throw (new Exception("Утилита установки сертификата не создала выходной файл (попробуйте еще раз)!"));
                    }
                    CertRequestStore.changeCerStatus("Установлен", takeThumbprintFromFileName(filenameout));
                }
            }
            catch (Exception e)
            {
                GenericArmGUI.getInstance().showErrorMessage("Ошибка утилиты установки сертификата", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the generator for every request in state "Создан", then offers an exchange. It does
        /// not check the generator's results.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            startUtil();
            if (GenericArmGUI.getInstance().showConfirmDlg("Произвести обмен с сервером УЦ?"))
                exhangeButton_Click(sender, e);
        }



        /// <summary>
        /// Rebuilds the list from the store. Each row's columns follow the designer order: name,
        /// date, state, organization, guid. Handlers therefore read the status from SubItems[2] and
        /// the guid from SubItems[4], and each row's Tag holds its store node.
        /// </summary>
        private void fillViewList()
        {
            XmlDocument xml = CertRequestStore.getCertRequestsXML();
            try
            {
                listView1.Items.Clear();
                foreach (XmlNode cnode in xml.DocumentElement.ChildNodes)
                {
                    // Nodes that CertRequestStore.showThisCert rejects stay in the store but get
                    // no row.
                    if (!CertRequestStore.showThisCert(cnode))
                    {
                        continue;
                    }


                    string fio = XmlUtil.getAttrValue(cnode, "fio");
                    string date = XmlUtil.getAttrValue(cnode, "date");
                    string thumbprint = XmlUtil.getAttrValue(cnode, "thumbprint");
                    string state = XmlUtil.getAttrValue(cnode, "state");
                    string guid = XmlUtil.getAttrValue(cnode, "guid");

                    string[] str = new string[] { fio, date, state, XmlUtil.getAttrValue(cnode, "orgname"), guid };
                    var itm = new ListViewItem(str);
                    itm.Tag = cnode;
                    itm.ToolTipText = "Отпечаток: " + thumbprint;
                    listView1.Items.Add(itm);
                }
            }
            catch
            { }

            // The exchange button is enabled only while at least one row is shown. This includes
            // rows in states for which the exchange does nothing.
            if (!(listView1.Items.Count < 1))
            {
                exhangeButton.Enabled = true;
            }
            else
                exhangeButton.Enabled = false;
        }

        /// <summary>
        /// Path.GetFileName drops the directory, so the lookup is relative to the process's current
        /// directory, not to the given path.
        /// </summary>
        private bool IsFileExists(string path)
        {
            if (File.Exists(Path.GetFileName(path))) return true;
            return false;
        }

        /// <summary>
        /// Installation can be repeated for "Получен" and for "Установлен", so a binding that
        /// failed can be retried from the list. The status is compared without trimming.
        /// </summary>
        private void cerToConfButton_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
                return;
            ListViewItem itm = listView1.SelectedItems[0];
            var status = itm.SubItems[2].Text;

            if (status != "Получен" && status != "Установлен")
            {
                CourierGUI.Instance.showWarningMessage("Это действие доступно только после получения ответа.");
                return;
            }
            appendNewCert(CertRequestStore.getThumbprint(itm.Tag as System.Xml.XmlNode));


            fillViewList();
        }

        /// <summary>
        /// targetCer is the old certificate's thumbprint. The steps run in order and each can stop
        /// the chain: read the answer file, install and bind it with the utility, find the old
        /// certificate in the current account, add the new one there, and finally update other
        /// local accounts that hold the old certificate.
        /// </summary>
        private void appendNewCert(string targetCer)
        {
            var uiRouter = CourierGUI.Instance;
            X509Certificate2 newCert = null;

            // прочитать сертификат для контроля возможной ошибки чтения файла
            try
            {
                // Parsed first so that an unreadable answer file stops the method before the
                // utility is run.
                newCert = new X509Certificate2(CertRequestDir + "/answer_" + targetCer + ".cer");
            }
            catch (Exception ex)
            {
                Engine.getGUI().showErrorMessage("Не удалось прочитать сертификат", ex);
                return;
            }

            // установить полученный сертификат УЦ в хранилище и привязать к ключевому носителю
            try
            {
                var newCertBytes = File.ReadAllBytes(CertRequestDir + "/answer_" + targetCer + ".cer");
                var instXmlPath = generateInstXml(newCertBytes, targetCer);
                var instCertResult = startCerInstUtil(instXmlPath, "instCertResult_" + targetCer + ".xml");
                // startCerInstUtil has already shown its own error when it returns false. This
                // second message tells the user how to retry.
                if (!instCertResult) throw new Exception("Привязка не произведена, Вы можете произвести повторную попытку через контекстное меню, выбрав сертификат в списке!");
            }
            catch (Exception ex)
            {
                uiRouter.showErrorMessage("Ошибка установки/привязки сертификата", ex);
                return;
            }

            // найти старый сертификат в учётной записи для копирования его настроек шифрования и полномочий подписи
            var srcCertThumb = Convert.ToString(targetCer.Split('_').Last().Split('.').First());
            var srcCert = Engine.LocalOrganization.getCertificateByThumbprint(srcCertThumb);

            // контроль нахождения сертификата в другой учётной записи
            if (srcCert == null)
            {
                uiRouter.showWarningMessage("Сертификат " + srcCertThumb + " не обнаружен в текущей учетной записи - видимо, он относится к другой организации, поэтому перевыпущенный сертификат добавлен не будет (при этом, привязка к ключевому носителю уже произведена).\r\nДля его корректной установки, зайдите под нужной учетной записью.");
                return;
            }

            // This local oldCert is not the form field; it is non-null when the new thumbprint is
            // already in the account. In that case only a warning is shown, and revokeOldRights
            // stays false.
            var oldCert = Engine.LocalOrganization.getCertificateByThumbprint(newCert.Thumbprint);
            var revokeOldRights = false;

            // контроль того, что сертификат уже установлен
            if (oldCert != null)
            {
                uiRouter.showWarningMessage("Похоже, что новый сертификат уже добавлен в учетную запись - проверьте это, открыв настройки!");
            }
            // добавление в текущую учётную запись
            else
            {
                EditAbonentForm ear = new EditAbonentForm();
                ear.Abonent = Engine.LocalOrganization;
                ear.Engine = CourierEngine.Instance;
                using (ear)
                {
                    // The new certificate takes over the old certificate's encryption flag and
                    // signing rights, so the account keeps the same authority.
                    ear.addCertificate(newCert, srcCert.IsForEncryption, srcCert.SignRights, false);
                }
                if (uiRouter.showConfirmDlg("Снять полномочия подписи со старого сертификата " + srcCert.OwnerFIO + "?"))
                {
                    revokeOldRights = true;
                    // Revoking means setting the old certificate's rights to 0 and stamping a
                    // revoke date on every CERTIFICATES row whose CERT_SIGN_STAMP contains its
                    // thumbprint.
                    srcCert.SignRights = 0;
                    srcCert.updateColumnValue("CERT_SIGN_RIGHTS", srcCert.SignRights);
                    DBHelper.execute("UPDATE CERTIFICATES SET CERT_REVOKE_DATE=getDate() WHERE CERT_SIGN_STAMP LIKE @param1", "%" + srcCert.Thumbprint + "%");
                }
                uiRouter.showMessage("Сертификат добавлен - просьба проверить полномочия!");
            }

            Engine.editLocalOrganization();

            // отображение предупреждений о необходимости назначения полномочий подписи

            Engine.warnAboutAbnCertRights(CourierAbonent.getRequiredSignRights(Engine.LocalOrganization));

            // получить список всех учётных записей
            var allAbonents = Engine.getLocalAbonents();


            // получить список учётных записей с тем же старым сертификатом
            var abnJustForInfo = new List<CourierAbonent>();
            // Collects the other local accounts that still hold the old thumbprint; the current
            // account is skipped because it was handled above.
            foreach (var abnt in allAbonents)
            {
                if (abnt.Id == Engine.LocalOrganization.Id) continue;

                var tarCert = abnt.getCertificateByThumbprint(srcCertThumb);
                if (tarCert == null) continue;

                abnJustForInfo.Add(abnt);
            }

            // автоматическое обновление такого же сертификата в других учётных записях
            if (abnJustForInfo.Count > 0)
            {
                // A single confirmation covers all the accounts found. Declining leaves them
                // unchanged, but the current account has already been updated.
                if (!uiRouter.showConfirmDlg("В программе имеется более одной учётной записи, использующей ПРЕДЫДУЩИЙ сертификат. Обновить его на новый?"))
                    return;
                foreach (var testAbn in allAbonents)
                {
                    if (testAbn.Id == Engine.LocalOrganization.Id) continue;

                    var tarCert = testAbn.getCertificateByThumbprint(srcCertThumb);
                    if (tarCert == null) continue;
                    {
                        var newCrtCheck = testAbn.getCertificateByThumbprint(newCert.Thumbprint);
                        if (newCrtCheck != null)
                        {
                            uiRouter.showWarningMessage("Похоже, что новый сертификат уже добавлен в учетную запись [" + testAbn.code + " " + testAbn.type + " " + testAbn.Name + "] - проверьте это, открыв настройки!");
                            continue;
                        }
                        EditAbonentForm ear2 = new EditAbonentForm();
                        ear2.Abonent = testAbn;
                        ear2.Engine = CourierEngine.Instance;
                        using (ear2)
                        {
                            // Each account keeps its own encryption flag and rights for the new
                            // certificate. Its old certificate is revoked only if the user chose
                            // revocation for the current account above.
                            ear2.addCertificate(newCert, tarCert.IsForEncryption, tarCert.SignRights, true);
                        }
                        if (revokeOldRights)
                        {
                            tarCert.SignRights = 0;
                            tarCert.updateColumnValue("CERT_SIGN_RIGHTS", tarCert.SignRights);
                            DBHelper.execute("UPDATE CERTIFICATES SET CERT_REVOKE_DATE=getDate() WHERE CERT_SIGN_STAMP LIKE @param1", "%" + tarCert.Thumbprint + "%");
                        }
                    }
                }
                // The count is the number of accounts found, including any skipped because they
                // already had the new certificate.
                uiRouter.showMessage("Сертификат добавлен во все учетные записи [" + abnJustForInfo.Count.ToString() + "]");
            }
        }

        /// <summary>
        /// Regenerating a request is allowed only for "Создан" or a trimmed "Ошибка". Any other
        /// status gets a warning and no utility run.
        /// </summary>
        private void startUtilButton_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
                return;
            ListViewItem itm = listView1.SelectedItems[0];
            var status = itm.SubItems[2].Text;

            if (status != "Создан" && status.Trim() != "Ошибка")
            {
                CourierGUI.Instance.showWarningMessage("Это действие доступно только вновь созданных или ошибочно обработанных элементов.");
                return;
            }

            startUtil(CertRequestStore.getThumbprint(itm.Tag as System.Xml.XmlNode));
            fillViewList();
        }

        /// <summary>
        /// Scans every store node, not just the visible rows, and ignores each run's result.
        /// </summary>
        private void startUtil()
        {
            XmlDocument xml = CertRequestStore.getCertRequestsXML();
            foreach (XmlNode cnode in xml.DocumentElement.ChildNodes)
            {
                if (XmlUtil.getAttrValue(cnode, "state") == "Создан")
                {
                    string thumb = XmlUtil.getAttrValue(cnode, "thumbprint");
                    startCerGenUtil("cer_" + thumb + ".xml", "request_" + thumb + ".xml");
                }
            }
        }

        private bool startUtil(string thumbprint)
        {
            return startCerGenUtil("cer_" + thumbprint + ".xml", "request_" + thumbprint + ".xml");
        }

        /// <summary>
        /// The text before the first "." is taken first, then its last "_" segment. For example,
        /// "instCertResult_AB12.xml" becomes "instCertResult_AB12" and then "AB12".
        /// </summary>
        private static string takeThumbprintFromFileName(string s)
        {
            s = s.Split('.').First();
            s = s.Split('_').Last();
            return s;
        }

        /// <summary>
        /// All three items are disabled first, so the previous row's state cannot carry over, and
        /// are then re-enabled by the trimmed status. "Создан" and "Подготовлен" allow generate and
        /// delete, "Получен" allows install and delete, "Установлен" allows install only, and a
        /// declined status allows delete only. The menu still opens when nothing is enabled.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            generateUCRequestItem.Enabled = false;
            InstallCertItem.Enabled = false;
            deleteCertItem.Enabled = false;

            if (listView1.SelectedItems.Count == 0)
                return;


            var status = listView1.SelectedItems[0].SubItems[2].Text.Trim();

            if (status == "Создан" || status == "Подготовлен")
            {
                generateUCRequestItem.Enabled = true;
                deleteCertItem.Enabled = true;
            }
            else if (status == "Получен")
            {
                InstallCertItem.Enabled = true;
                deleteCertItem.Enabled = true;
            }
            else if (status == "Установлен")
            {
                InstallCertItem.Enabled = true;
            }
            else if (CertRequestStore.isDeclined(status))
            {
                deleteCertItem.Enabled = true;
            }

            // The reset item is shown only for "Ошибка" and only in devMode.
            resetErrorFlagItem.Visible = status == "Ошибка" && GenericArmEngine.devMode;
        }

        /// <summary>
        /// Every status except "Получен" first needs an extra confirmation. After that, only
        /// declined, "Создан", "Подготовлен" and "Получен" may be deleted. For example, "Отправлен"
        /// passes the first dialog and is then refused.
        /// </summary>
        private void удалитьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0) return;
            var itm = listView1.SelectedItems[0];
            var status = itm.SubItems[2].Text.Trim();

            if (status != "Получен")
            {
                if (!CourierGUI.Instance.showWarningDlg("Внимание! Используйте данный пункт только в случае крайней необходимости, когда полученный сертификат УЦ по тем или иным причинам не удалось привязать, и есть необходимость повторить перевыпуск, и только после консультации с Техподдержкой." +
                    "\r\nПродолжить?"))
                    return;
            }

            if (!CertRequestStore.isDeclined(status) && status != "Создан" && status != "Подготовлен" && status != "Получен")
            {
                CourierGUI.Instance.showWarningMessage("Вы можете удалять только свежесозданные запросы или обработанные с ошибкой!");
                return;
            }

            if (!CourierGUI.Instance.showWarningDlg("Удалить выбранный запрос?"))
                return;

            CertRequestStore.removeCer(itm.Tag as System.Xml.XmlNode);
            fillViewList();
        }

        /// <summary>
        /// Checks run in this order: the agreement box, a duplicate thumbprint in the store,
        /// non-blank contacts, the contact email pattern, then the optional email pattern. Each
        /// failure shows a message and keeps the selection.
        /// </summary>
        private void addCer_Click(object sender, EventArgs e)
        {
            if (!AgreementCheckBox.Checked)
            {
                GenericArmGUI.getInstance().showWarningMessage("Вы должны установить флажок, подтверждающий корректность введенных данных!");
                return;
            }
            // IsContains is called with the old certificate's thumbprint, so it reports when a
            // request for this certificate already exists in the store.
            if (CertRequestStore.IsContains(oldCert.Thumbprint, true))
            {
                GenericArmGUI.getInstance().showWarningMessage("Такой сертификат уже импортировался!");
                return;
            }
            if (String.IsNullOrWhiteSpace(CdFioField.textBox.Text) || String.IsNullOrWhiteSpace(CdPhone.textBox.Text) || String.IsNullOrWhiteSpace(CdEmail.textBox.Text))
            {
                GenericArmGUI.getInstance().showMessage("Необходимо заполнить контактные данные!");
                return;
            }

            string errmsg = "";
            if (!CdEmail.check(out errmsg))
            {
                GenericArmGUI.getInstance().showMessage("Ошибка формата Email адреса!");
                return;
            }
            if (!EmailInCertEdit.check(out errmsg))
            {
                GenericArmGUI.getInstance().showMessage("Ошибка формата Email адреса (в блоке уточнения данных)!");
                return;
            }

            // A generateXml exception keeps oldCert, so the user can fix the input and click
            // again.
            try
            {
                generateXml();
            }
            catch (Exception ex)
            {
                GenericArmGUI.getInstance().showErrorMessage("Ошибка генерации запроса\r\n" + ex.Message.ToString());
                return;
            }

            // Reached also when generateXml returned because the INN warning was declined, so the
            // selection is cleared in that case too.
            oldCert = null;
            certLabel.Text = "[Сертификат не выбран]";
            certLabel.Text = string.Empty;
            addCer.Enabled = false;
        }

        /// <summary>
        /// One instance is shared by the list's automatic sorting and by listView1_ColumnClick,
        /// which changes its column and direction.
        /// </summary>
        private ListViewItemComparer sorter = new ListViewItemComparer();
        /// <summary>
        /// The date column (index 1) is compared as dd.MM.yyyy dates and every other column as
        /// strings. Descending order flips the sign. If either value fails to parse, the pair is
        /// reported equal.
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            public int sortColNum = 0;
            public bool sortAsc = true;
            public int Compare(object x, object y)
            {
                var idxAscDesc = sortAsc ? 1 : -1;

                try
                {
                    if (sortColNum == 1)
                    {
                        DateTime datex = DateTime.ParseExact(((ListViewItem)x).SubItems[sortColNum].Text, "dd.MM.yyyy", provider);
                        DateTime datey = DateTime.ParseExact(((ListViewItem)y).SubItems[sortColNum].Text, "dd.MM.yyyy", provider);
                        return idxAscDesc * (datex.CompareTo(datey));
                    }
                    else
                        return idxAscDesc * (String.Compare(((ListViewItem)x).SubItems[sortColNum].Text, ((ListViewItem)y).SubItems[sortColNum].Text));
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A fixed culture, so that ParseExact of the dotted date format gives the same result on
        /// any machine.
        /// </summary>
        private static System.Globalization.CultureInfo provider = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Deletes the cer_ and request_ files for the thumbprint, skipping any that do not exist.
        /// </summary>
        private void removeCerFile(string thumbprint)
        {
            if (File.Exists(CertRequestDir + "\\cer_" + thumbprint + ".xml"))
            {
                File.Delete(CertRequestDir + "\\cer_" + thumbprint + ".xml");
            }
            if (File.Exists(CertRequestDir + "\\request_" + thumbprint + ".xml"))
            {
                File.Delete(CertRequestDir + "\\request_" + thumbprint + ".xml");
            }
        }

        private void legalAddr_TextChanged(object sender, EventArgs e)
        {
            addCer.Enabled = canAddCer();
        }

        /// <summary>
        /// The only condition is that a certificate is selected; contact fields and email formats
        /// are checked in addCer_Click.
        /// </summary>
        private bool canAddCer()
        {
            return oldCert != null;
        }

        /// <summary>
        /// Builds InstCer_&lt;thumbprint&gt;.xml for the install utility. It returns only the file
        /// name, because startCerInstUtil adds CertRequestDir in front of it.
        /// </summary>
        private string generateInstXml(byte[] arr, string thumbprint)
        {
            string base64string = System.Text.Encoding.ASCII.GetString(arr);

            // Text that holds a PEM marker, or starts with "MII", is passed on as is, markers
            // included. Any other content is treated as DER and base64-encoded.
            if (!base64string.Contains("--BEGIN CERTIFICATE--") && !base64string.StartsWith("MII"))
                base64string = Convert.ToBase64String(arr);

            var reqDocument = new XmlDocument();
            reqDocument.Load(CertRequestDir + "\\request_" + thumbprint + ".xml");

            // The container name and extName come from the request_ file written by the generator.
            // If that file is missing, or lacks either tag, this throws to appendNewCert's catch.
            var name = reqDocument.GetElementsByTagName("name")[0].InnerText;
            var extName = reqDocument.GetElementsByTagName("extName")[0].InnerText;

            var doc = new XmlDocument();
            var rootTag = XmlUtil.AppendNode(doc, "installReissuedCertificate");
            XmlUtil.setAttrValue(rootTag, "version", "1.0");

            var containerTag = XmlUtil.AppendNode(rootTag, "container");

            XmlUtil.AppendNode(containerTag, "name").InnerText = name;
            XmlUtil.AppendNode(containerTag, "extName").InnerText = extName;

            XmlUtil.AppendNode(rootTag, "targetStore").InnerText = "MY";
            XmlUtil.AppendNode(rootTag, "certificate").InnerText = base64string;
            var filename = CertRequestDir + @"\InstCer_" + thumbprint + ".xml";

            doc.Save(filename);

            return Path.GetFileName(filename);
        }

        /// <summary>
        /// Builds "street type, д.house, к.corp, кв.apartment" from the organization's extended
        /// properties, adding a part only when it is not blank. For example, "Lenina", "ул", house
        /// "5" and apartment "12" give "Lenina ул, д.5, кв.12". Trim removes the lone space when
        /// both street values are empty.
        /// </summary>
        private string getArrdFromSettings()
        {
            var ss = CourierEngine.Instance.LocalOrganization.getExtProperty("ExtInfo/Address/Street") + " " + CourierEngine.Instance.LocalOrganization.getExtProperty("ExtInfo/Address/StreetType");
            var hh = CourierEngine.Instance.LocalOrganization.getExtProperty("ExtInfo/Address/House");
            if (!string.IsNullOrWhiteSpace(hh))
                hh = ", д." + hh;
            var kk = CourierEngine.Instance.LocalOrganization.getExtProperty("ExtInfo/Address/Corp");
            if (!string.IsNullOrWhiteSpace(kk))
                kk = ", к." + kk;
            var aa = CourierEngine.Instance.LocalOrganization.getExtProperty("ExtInfo/Address/Apartment");
            if (!string.IsNullOrWhiteSpace(aa))
                aa = ", кв." + aa;
            var newAddr = ss + hh + kk + aa;
            return newAddr.Trim();
        }


        /// <summary>
        /// The invoice button is enabled only for a selected row with status "Отправлен", because
        /// that row has a portal identifier.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            getInvoiceBtn.Enabled = listView1.SelectedItems.Count > 0 && listView1.SelectedItems[0].SubItems[2].Text.Equals("Отправлен");
        }

        private void getInvoiceBtn_Click(object sender, EventArgs e)
        {
            var source = createReissueClient();

            string guid = listView1.SelectedItems[0].SubItems[4].Text;

            byte[] archive = null;

            var resourceFiles = ZipUtils.unzipToMemory(new MemoryStream(archive));

            // Each unzipped file is offered for saving and then opened. Cancelling any save dialog
            // stops the loop.
            foreach (var dstFile in resourceFiles)
            {
                var destFilePath = GenericArmGUI.showSaveFileDlg("Сохранение счета", "Файлы rtf|*.rtf", dstFile.FileName);
                if (String.IsNullOrEmpty(destFilePath)) return;
                File.WriteAllBytes(destFilePath, dstFile.Content);
                GenericArmEngine.viewInShell(destFilePath);
            }
        }

        /// <summary>
        /// Clicking a new column sorts it ascending, and clicking the same column again reverses
        /// the direction.
        /// </summary>
        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (sorter.sortColNum != e.Column)
            {
                sorter.sortColNum = e.Column;
                sorter.sortAsc = true;
            }
            else
            {
                sorter.sortAsc = !sorter.sortAsc;
            }
            listView1.Sort();
        }

        /// <summary>
        /// Sets the node's state back to "Отправлен" and saves the whole store document, so the
        /// next exchange polls the portal again. The menu item is shown only for "Ошибка" in
        /// devMode.
        /// </summary>
        private void resetErrorFlagItem_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
                return;
            ListViewItem itm = listView1.SelectedItems[0];
            var node = itm.Tag as System.Xml.XmlNode;
            node.Attributes.GetNamedItem("state").Value = "Отправлен";
            (node.OwnerDocument as XmlDocument).Save(CertRequestStore.settingsFileName);
            fillViewList();
        }

        private void ChkChangeCertData_CheckedChanged(object sender, EventArgs e)
        {
            if (chkChangeCertData.Checked)
            {
                enableChangingFields();
            }
            else
            {
                disableChangingFields();
            }
        }

        /// <summary>
        /// Disabling greys the fields but keeps their text. generateXml and getAddrString ignore
        /// those values while the checkbox is off.
        /// </summary>
        private void disableChangingFields()
        {
            EmailInCertEdit.textBox.BackColor = StreetEdit.BackColor = HouseEdit.BackColor = BuildingEdit.BackColor = RoomEdit.BackColor
                = SystemColors.Window;
            labelHouse.Enabled =
            labelStreet.Enabled =
            labelBuilding.Enabled =
            labelRoom.Enabled =
            labelAdress.Enabled =
            RoomEdit.Enabled =
            BuildingEdit.Enabled =
            HouseEdit.Enabled =
            StreetEdit.Enabled =
            EmailInCertEdit.Enabled = false;
        }

        /// <summary>
        /// Enabling gives the fields the not-required background, matching that none of them is
        /// mandatory.
        /// </summary>
        private void enableChangingFields()
        {
            EmailInCertEdit.textBox.BackColor = StreetEdit.BackColor = HouseEdit.BackColor = BuildingEdit.BackColor = RoomEdit.BackColor
                = CourierTextBox.NOT_REQUIRED_BGCOLOR;
            labelHouse.Enabled =
            labelStreet.Enabled =
            labelBuilding.Enabled =
            labelRoom.Enabled =
            labelAdress.Enabled =
            RoomEdit.Enabled =
            BuildingEdit.Enabled =
            HouseEdit.Enabled =
            StreetEdit.Enabled =
            EmailInCertEdit.Enabled = true;
        }
    }
}
