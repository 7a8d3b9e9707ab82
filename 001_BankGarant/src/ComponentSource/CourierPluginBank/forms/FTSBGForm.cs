/*
 * Drives the bank guarantee notice form (document type "ФТСБГ"). User edits fire handlers that
 * enable, disable or re-pattern dependent fields: principal type and resident flag steer the
 * principal details, the obligation code steers the goods grid and stamp tabs, and the guarantee
 * kind steers the signatory box. Field-level CustomCheck handlers wired in the designer enforce
 * cross-field rules. Before saving, customCheck builds the transport XML through
 * BankGarantXmlGenerator and validates it with the parser from createParser. Preview and the
 * schema-check command reuse that same XML generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.util;
using System.Xml;
using Courier.NET.GUI;
using MelveLin.GUI;
using Courier.NET.VisualComponents;
using CourierPluginBank.util;
using MNSXMLChecker;
using System.Drawing;
using CourierPluginBank.uc;
using System.IO;
using CourierPluginBank.plugins;

namespace CourierPluginBank.forms
{
	[CourierDocForm]
    public partial class FTSBGForm: CourierDocumentBaseForm
    {
		/// <summary>
		/// Obligation codes for which the goods grid is disabled; updateTovarGridAvailability tests
		/// the current VidObyazPicker value against this list.
		/// </summary>
		private readonly List<string> OBYAZ_FOR_TOVAR = new List<string>() { "060100", "060200", "060300", "060400", "060500", "060600", "060700", "070100", "070200", "070300", "080100", "080200" };

		public FTSBGForm():base()
		{
            DocType = "ФТСБГ";
            DocCode = "Гарантия";
            DocVersion = "";
            Description = "Банковская гарантия";
            // While plugins are being loaded, the constructor returns before InitializeComponent.
            // Such an instance carries only the document identity set above and has no controls.
            if (GenericPluginsManager.pluginsLoadingInProgress)
                return;
            
            InitializeComponent();
			setFormsStateDir();
			if( !DesignMode ){
				previewBtn.Visible = true;
			}

			AllowSavingIncorrectForm = true;
            // Chained assignment upper-cases the inner text boxes of settlement, document series
            // and document number as the user types.
            NasPunktEdit.textBox.CharacterCasing =
            SerialDocEdit.textBox.CharacterCasing =
            NumDocEdit.textBox.CharacterCasing = CharacterCasing.Upper;
            // Replaces the grid pattern set in the designer, so each goods description must hold 1
            // to 150 characters.
            TovarGrid.CheckPattern = @"^.{1,150}$";
        }




        protected override void showDocPreviewXML()
        {
            byte[] byteDoc = generateXMLForTransport();
            // The tmp folder under the startup directory must already exist, because
            // File.WriteAllBytes does not create directories.
            string path = System.Windows.Forms.Application.StartupPath + "/tmp/" + this.Document.filename;
            File.WriteAllBytes(path, byteDoc);
            GenericArmEngine.viewInShell(path);
        }

       

        /// <summary>
        /// Single XML builder shared by preview, XML preview and the schema checks in check1.
        /// Output is serialized as UTF-8 bytes.
        /// </summary>
        protected virtual byte[] generateXMLForTransport()
        {
            BankGarantXmlGenerator generator = new BankGarantXmlGenerator(this, this.Document);

            XmlDocument xmlDoc = generator.generateXMLForTransport();
            return MelveLin.util.XmlUtil.getXmlByteArray(xmlDoc, Encoding.UTF8, false);
        }

		
		
		protected override void showDocPreview(){
            byte[] xmlBytes = generateXMLForTransport();
            EditFTSBGDocPlugin.showBG(Document, xmlBytes);
			return;
		}
        protected override void loadFormFromTemplate(string fileName)
        {
            base.loadFormFromTemplate(fileName);
            // Every template load stamps a fresh GUID into the hidden label that is written out as
            // the ИдДокум attribute. A document built from a template therefore never reuses the
            // template's id.
            IdDocumLabel.Text = TextUtils.getGUIDWithDases(System.Guid.NewGuid().ToString());
        }

        #region Методы для внешних плагинов
        /// <summary>
        /// Entry point for external plugins: writes the whole document panel into the caller's root
        /// element instead of producing a standalone document.
        /// </summary>
        public virtual void generateXMLForTransport(XmlElement root)
        {
            documentPanel.writeToExternalXML(root);
        }
        #endregion

        private void PrinceResidentBox_CheckedChanged(object sender, EventArgs e)
        {
            updatePrincipalAvailability();
        }

        /// <summary>
        /// Declaration order matches the four items of cbPrincipalType, and getPrinType relies on
        /// that index correspondence.
        /// </summary>
        private enum PrinType
        {
            rusUL,
            rusIP,
            rusFL,
            inostr
        }


        /// <summary>
        /// Maps the combo index to a principal type. Any other index, including -1 when nothing is
        /// selected, falls through to inostr.
        /// </summary>
        private PrinType getPrinType()
        {
            int index = this.cbPrincipalType.SelectedIndex;
            if (index == 0) return PrinType.rusUL;
            else if (index == 1) return PrinType.rusIP;
            else if (index == 2) return PrinType.rusFL;

            return PrinType.inostr;
        }

        /// <summary>
        /// Recomputes every principal field from two inputs, the principal type and the resident
        /// flag. It is called from the resident checkbox, the type combo and INN text changes.
        /// Example for a resident individual entrepreneur: INN must have 12 digits, KPP is
        /// disabled, OKPO is enabled with 10 digits, OGRN is enabled with 15 digits, and the
        /// document box is enabled.
        /// </summary>
        private void updatePrincipalAvailability()
        {          
            PrinType prinType = getPrinType();

            bool rez = PrinceResidentBox.Checked;
            bool rusUl = prinType == PrinType.rusUL;

            // The resident flag changes the XML element name the details box is written under, not
            // just its caption.
            PrincSvedBox.ExternalXMLField = rez ? "ПринципалРез" : "ПринципалНерез";
            PrincSvedBox.Text = rez ? "Дополнительные сведения" : "Дополнительные сведения (НЕРЕЗИДЕНТ)";
            this.PrincipalINNEdit.Required = rez;
            
            // Only a Russian legal entity gets the 10-digit INN pattern. Every other type, foreign
            // included, gets 12 digits.
            if (rusUl)
            {
                PrincipalINNEdit.CheckPattern = @"^\d{10}$";
            }
            else
                PrincipalINNEdit.CheckPattern = @"^\d{12}$";

            this.PrincipalKPPEdit.Enabled = rusUl;
            // Identity document details apply only to Russian individual entrepreneurs and private
            // persons.
            PrincDocBox.Enabled = prinType == PrinType.rusIP || prinType == PrinType.rusFL;

           
            this.PrincipalKPPEdit.Enabled = rusUl;
            this.PrincipalKPPEdit.Required = rez & rusUl;

            // OKPO is reset to disabled first and enabled only for resident legal entities or
            // entrepreneurs. Its pattern is set only while it is enabled.
            this.OKPOPrincEdit.Enabled = false;
            
            if (rez)
            {
                if (prinType == PrinType.rusUL || prinType == PrinType.rusIP)
                {
                    this.OKPOPrincEdit.Enabled = true;
                }
            }

            if (OKPOPrincEdit.Enabled)
            {
                if (rusUl)
                    this.OKPOPrincEdit.CheckPattern = @"^\d{8}$";
                else
                    this.OKPOPrincEdit.CheckPattern = @"^\d{10}$";
            }

            // OGRN follows the same rule as OKPO: 13 digits for a legal entity and 15 for an
            // entrepreneur. When it is disabled, the last pattern set stays in place.
            this.OGRNPrincEdit.Enabled = rez && (prinType == PrinType.rusUL || prinType == PrinType.rusIP);
            
            if (OGRNPrincEdit.Enabled)
            {
                if (prinType == PrinType.rusUL)
                {
                    this.OGRNPrincEdit.CheckPattern = @"^\d{13}$";
                }
                else if (prinType == PrinType.rusIP)
                {
                    this.OGRNPrincEdit.CheckPattern = @"^\d{15}$";
                }                 
            }

            
            // Residents get a strict 6-digit postal index. Non-residents get up to 9 characters
            // with no pattern.
            this.PrincIndex.MaxTextLength = rez ? 6 : 9;
            this.PrincIndex.CheckPattern = rez ? @"^\d{6}$" : "";
            
            // Defaults are filled only into empty pickers, so values the user already chose are
            // never overwritten.
            if (rez && PrinceCountryRefPicker.getValue()=="")
                this.PrinceCountryRefPicker.setValue("643"); //Россия
            if (rez && LangRefPicker.getValue()=="")
                LangRefPicker.setValue("RU");

            this.PrincIndex.Required = rez;


        }

        private void PrincipalINNEdit_TextChanged(object sender, EventArgs e)
        {

            updatePrincipalAvailability();
        }

        /// <summary>
        /// Generates the transport XML and runs it through the parser. It returns the error lines
        /// joined by newlines, or an empty string when the parser returns null or an empty list.
        /// </summary>
        protected string check1()
        {
            byte[] xmlBytes = generateXMLForTransport();
            BankGarantFileParser parser = createParser();
            List<string> errs = parser.checkFile("", xmlBytes);
            bool success = (errs == null) || (errs.Count == 0);

            if (!success)
            {
                StringBuilder b = new StringBuilder();
                foreach (string er in errs)
                    b.AppendLine(er);

                return b.ToString();
            }
            return "";
        }

        /// <summary>
        /// Overridable factory, so a derived form can validate with a different parser.
        /// </summary>
        virtual protected BankGarantFileParser createParser()
        {
            return new BankGarantFileParser();
        }

        protected override void checkByXSD()
        {
            string msgErr = check1();

            if (!String.IsNullOrEmpty(msgErr))
            {
                CourierGUI.Instance.showWarningMessage("Документ не прошел проверку по схеме:\r\n" + msgErr);
                return;
            }
            CourierGUI.Instance.showMessage("Проверка по схеме ошибок не обнаружила!");
        }

		
		/// <summary>
		/// A schema failure stops the save check before the base form's checks run. It also shows
		/// the parser errors to the user.
		/// </summary>
		protected override bool customCheck(){
            
            string msgErr = check1();

            if (!String.IsNullOrEmpty(msgErr))
            {
                CourierGUI.Instance.showWarningMessage("Сгенерированный документ не прошел проверку по схеме:\r\n" + msgErr);
                return false;
            }
            return base.customCheck();
		}

        /// <summary>
        /// Maps the XML attribute names КодДок and НаимДок to columns of the selected reference
        /// row, writing them onto the parent node.
        /// </summary>
        private XmlNode PrincDocRefPicker_GenerateExternalXml(object sender, XmlNode parent)
        {
            Dictionary<string, string> attrMapping = new Dictionary<string, string>();
            attrMapping.Add("КодДок", "Код документа");
            attrMapping.Add("НаимДок", "Название");

            PrincDocRefPicker.fillExternalXmlNodeAttributes(parent, attrMapping);
            return parent;
        }

        private XmlNode PrinceCountryRefPicker_GenerateExternalXml(object sender, XmlNode parent)
        {
            Dictionary<string, string> attrMapping = new Dictionary<string, string>();
            attrMapping.Add("КодСтраны", "Буквенный код альфа-2");
            attrMapping.Add("НаимСтраны", "Наименование");

            PrinceCountryRefPicker.fillExternalXmlNodeAttributes(parent, attrMapping);

            // The country name is cut to its first 40 characters. For example, a 45-character name
            // loses its last 5 characters.
            XmlAttribute атрНаимСтр = parent.Attributes["НаимСтраны"];
            if (атрНаимСтр != null)
                if (атрНаимСтр.Value.Length > 40)
                    атрНаимСтр.Value = атрНаимСтр.Value.Substring(0, 40);

            return parent;
        }

        private XmlNode TovarGrid_GenerateExternalXml(object sender, XmlNode parent)
        {
            return TovarGrid.writeToExternalXML1(parent);
        }

        /// <summary>
        /// Wired to VidObyazPicker.TextChanged. Codes 080100 and 080200 enable the stamp tabs, and
        /// then both the stamp obligation text and the goods grid are refreshed.
        /// </summary>
        private void GarantTypePicker_TextChanged(object sender, EventArgs e)
        {
            string vidObyaz = VidObyazPicker.getValue();
            bool isMarki = vidObyaz == "080100" || vidObyaz == "080200";

            MarkaMultitab.Enabled = isMarki;
            MarkaMultiTabCtrl.Enabled = isMarki;
            
            updateObyazNameEdits(isMarki);
            updateTovarGridAvailability();
        }

        /// <summary>
        /// Writes the obligation wording into the first control of every stamp tab. Outside the two
        /// stamp codes, the wording is cleared to an empty string.
        /// </summary>
        void updateObyazNameEdits(bool isMarki)
        {
            string obyazText = "";
            if (isMarki)
            {
                string vidObyaz = VidObyazPicker.getValue();
                if (vidObyaz == "080100")
                    obyazText = "обязательства импортера об использовании приобретенных акцизных марок в соответствии с их назначением";
                else if (vidObyaz == "080200")
                    obyazText = "обязательства организации об использовании акцизных марок в соответствии с их назначением";
                else
                    obyazText = "";
            }

            foreach (TabPage p in MarkaMultitab.TabPages)
            {
                try
                {
                    // Only the first child control of each tab is inspected. Tabs whose first
                    // control is not a ucBankGarantMarka are skipped.
                    ucBankGarantMarka uc = p.Controls[0] as ucBankGarantMarka;
                    if (uc != null)
                        uc.ObyazNameEdit.Text = obyazText;
                }
                catch { } // Если контрол на вкладке недоступен
            }
        }

        /// <summary>
        /// Shared by five checkboxes in the designer: ObyazCheckBox, SoglTipCheck, SoglFaktCheck,
        /// SoglSumCheck and OtzyvCheck. Each of them must stay checked.
        /// </summary>
        private bool SoglTipCheck_CustomCheck(object sender, out string errorMessage)
        {
            CheckBox cb = sender as CheckBox;
            return checkAlwaysCheckedBox(cb, out errorMessage);
        }

        /// <summary>
        /// A null sender passes. An unchecked box fails with a message saying the flag must always
        /// be set.
        /// </summary>
        public bool checkAlwaysCheckedBox(CheckBox cb, out string errorMessage){
            errorMessage = "";
            if (cb == null)
                return true;

            if ( !cb.Checked ){
                errorMessage = "Данный флажок должен быть установлен ВСЕГДА.";
                return false;
            }
            return true;
        }

        private void PereoformCheck_CheckedChanged(object sender, EventArgs e)
        {
            // The previous guarantee number is editable only while the reissue flag is set. The
            // designer starts that field disabled.
            PrevGarantNumEdit.Enabled = PereoformCheck.Checked;  
        }

        private void MarkaMultiTabCtrl_TabAdded(object sender, EventArgs e)
        {
            // A newly cloned stamp tab receives the wording for the current obligation code.
            // Passing true still yields empty text unless the code is 080100 or 080200.
            updateObyazNameEdits(true);
        }

        private bool PrincipalINNEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            // The INN checksum runs only for residents with a non-empty INN. Length and digit
            // rules come from the pattern set in updatePrincipalAvailability.
            if (PrinceResidentBox.Checked && !String.IsNullOrEmpty(PrincipalINNEdit.Text))
            {
                errorMessage = TaxHelper.checkINN(PrincipalINNEdit.Text);
            }
            return string.IsNullOrEmpty(errorMessage);
        }

        private bool PrincipalKPPEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = TaxHelper.checkKPP(PrincipalKPPEdit.Text, true);
            return string.IsNullOrEmpty(errorMessage);
        }

        private bool OKPOPrincEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            string value = OKPOPrincEdit.getValue();
            // An empty OKPO passes here. Whether the field must be filled is decided by its
            // Required flag and pattern, not by this handler.
            if (String.IsNullOrEmpty(value))
                return true;

            errorMessage = TaxHelper.checkOKPO(value);
            return string.IsNullOrEmpty(errorMessage);
        }


        private bool OGRNPrincEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            string value = OGRNPrincEdit.getValue();
            if (String.IsNullOrEmpty(value))
                return true;

            errorMessage = TaxHelper.checkOGRN(value);
            return string.IsNullOrEmpty(errorMessage);
        }


        /// <summary>
        /// Shared TextChanged handler for the BIK, correspondent account and settlement account
        /// fields. It only recolors mismatching accounts red and does nothing while the BIK is
        /// empty; blocking happens in the CustomCheck handlers.
        /// </summary>
        private void PrincipalBIKEdit_TextChanged(object sender, EventArgs e)
        {
            string bik = PrincipalBIKEdit.getValue();
            if (!String.IsNullOrEmpty(bik))
            {
                string msg = BankHelper.checkBankCorrAccountNum(CorrSchetNumEdit.getValue(), bik);
                CorrSchetNumEdit.ForeColor = String.IsNullOrEmpty(msg) ? CustomColorPalette.MainForeColor : Color.Red;

                msg = BankHelper.checkBankAccountNum(RaschSchetEdit.getValue(), bik);
                RaschSchetEdit.ForeColor = String.IsNullOrEmpty(msg) ? CustomColorPalette.MainForeColor : Color.Red;
            }
        }

        private bool CorrSchetNumEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            string bik = PrincipalBIKEdit.getValue();
            string num = CorrSchetNumEdit.getValue();
            if (String.IsNullOrEmpty(num))
                return true;

            // The account-to-BIK check runs only when the BIK has exactly 9 characters. With a
            // shorter BIK, any non-empty account passes here.
            if (bik.Length != 9 || num=="")
                return true;

            errorMessage = BankHelper.checkBankCorrAccountNum(num, bik);
            return String.IsNullOrEmpty(errorMessage);
        }

        private void GaranttypeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            updateTovarGridAvailability();
           
        }

        /// <summary>
        /// Normalizes the sum on focus loss. A comma becomes a dot, and an integer gains ".00", so
        /// "1500" becomes "1500.00". "1500,5" only becomes "1500.5", and the two-decimal pattern
        /// then judges that value.
        /// </summary>
        private void GarantSumEdit_Leave(object sender, EventArgs e)
        {
            string value = GarantSumEdit.getValue();
            string value2 = value.Replace(',', '.');

            long l;
            if (value2.IndexOf('.') < 0 && long.TryParse(value2, out l))
            {
                value2 += ".00";
            }

            if (value != value2)
                GarantSumEdit.setValue(value2);
        }

        private void VidGarantBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (VidGarantBox.SelectedItem == null)
                return;

            TextAndValueItem selectedItem = VidGarantBox.SelectedItem as TextAndValueItem;

            // The electronic guarantee kind, value "1", disables the whole signatory block.
            courierGroupBox3.Enabled = selectedItem.value!="1";

        }

        private bool RaschSchetEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            string bik = PrincipalBIKEdit.getValue();
            string num = RaschSchetEdit.getValue();
            if (String.IsNullOrEmpty(num))
                return true;

            if (bik.Length != 9 || num == "")
                return true;

            errorMessage = BankHelper.checkBankAccountNum(num, bik);
            return String.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// The value must parse as an integer between 0 and 10. A multi-digit value with a leading
        /// zero such as "05" is rejected, and "12" fails the upper bound. Non-numeric text returns
        /// false with an empty message.
        /// </summary>
        private bool срокОплаты_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            string value = tbSrokOplaty.Text;
            int val;
            if (int.TryParse(value, out val))
            {
                if (value.Length > 1)
                {
                    if (value.StartsWith("0"))
                    {
                        errorMessage = "Число должно быть от 0 до 10";
                        return false;
                    }
                }

                if (val > 10)
                {
                    errorMessage = "Срок оплаты не может превышать 10 дней";
                    return false;
                }

                return true;
            }

            return false;
        }

        private bool VidObyazPicker_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            TextAndValueItem garantType = GaranttypeBox.SelectedItem as TextAndValueItem;
            string vidObyaz = VidObyazPicker.getValue();
            string requiredVidObyaz = "200000";
            // A general guarantee, type value "1", forces obligation code 200000. Any other type
            // accepts any code.
            if (garantType != null && garantType.value == "1" && vidObyaz != requiredVidObyaz)
            {
                 errorMessage = "При типе банковской гарантии 'Генеральное обеспечение' код вида обязательства принимает значение <"+requiredVidObyaz+">.";
                 return false;
            }

            return true;
        }

        private XmlNode Benefiziar_GenerateExternalXml(object sender, XmlNode parent)
        {
            // Unlike the other reference generators, this one appends a new СведенияБенефициар
            // child and returns that child rather than the parent. The customs office name is then
            // cut to 50 characters.
            XmlElement nod = XmlUtil.AppendNode(parent, "СведенияБенефициар", null);

            Dictionary<string, string> attrMapping = new Dictionary<string, string>();
            attrMapping.Add("КодТО", "Код");
            attrMapping.Add("НаимТО", "Наименование");
            Benefiziar.fillExternalXmlNodeAttributes(nod, attrMapping);

            XmlAttribute атрНаимНасПункт = nod.Attributes["НаимТО"];
            if (атрНаимНасПункт != null)
                if (атрНаимНасПункт.Value.Length > 50)
                    атрНаимНасПункт.Value = атрНаимНасПункт.Value.Substring(0, 50);


            return nod;
        }


        /// <summary>
        /// Returns the selected item's value, or an empty string when nothing is selected.
        /// </summary>
        string getValOfCombo(CourierComboBox c)
        {
            if (c.SelectedItem == null)
                return "";

            var selectedItem = c.SelectedItem as TextAndValueItem;
            return selectedItem.value;
        }

        private bool Benefiziar_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";

            string garantType = getValOfCombo(GaranttypeBox);
            string vidGarant = getValOfCombo(VidGarantBox);
            string ТО = Benefiziar.SelectedKey;

            // Only the combination of a general guarantee in electronic form pins the customs
            // office key to 10000000.
            if (garantType == "1" && vidGarant == "1" && ТО != "10000000")
            {
                errorMessage = "При оформлении банковской гарантии в электронном виде в качестве генерального обеспечения код таможенного органа принимает значение «10000000»";
                return false;
            }

            return true;
        }

        private void updateTovarGridAvailability()
        {
            // The goods grid and its toolbar are enabled only for the first guarantee type and an
            // obligation code outside OBYAZ_FOR_TOVAR. For example, type index 0 with code 200000
            // enables them, while 060100 disables them.
            bool needEnable = GaranttypeBox.SelectedIndex == 0 && !OBYAZ_FOR_TOVAR.Contains(VidObyazPicker.getValue());
            TovarGrid.Enabled = TovarGridCtrl.Enabled = needEnable;
        }

        private void cbPrincipalType_SelectedIndexChanged(object sender, EventArgs e)
        {
            updatePrincipalAvailability();
  
        }

        private bool SerialDocEdit_CustomCheck(object sender, out string errorMessage)
        {
            return space(SerialDocEdit, "серии", out errorMessage);
        }

        /// <summary>
        /// Empty or whitespace-only text passes. Otherwise any space inside fails: "AB 12" has
        /// length 5 but 4 without spaces. fieldName fills in the message.
        /// </summary>
        private bool space(CourierLabeledEdit SerialDocEdit, string fieldName, out string errorMessage)
        {
            errorMessage = "";
            if (String.IsNullOrWhiteSpace(SerialDocEdit.Text))
                return true;

            string value = SerialDocEdit.Text.Replace(" ","");
            if (value.Length != SerialDocEdit.Text.Length)
            {
                errorMessage = "В "+fieldName+" документа не допускаются пробелы";
                return false;
            }
            return true;
        }

        private bool NumDocEdit_CustomCheck(object sender, out string errorMessage)
        {
            return space(NumDocEdit, "номере", out errorMessage);
        }

        private void OKPOPrincEdit_TextChanged(object sender, EventArgs e)
        {

        }

        private bool DataDocULPicker_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            // Compares date parts only, so a document dated today passes and one dated tomorrow
            // fails.
            if (DataDocULPicker.Value.Date > DateTime.Now)
            {
                errorMessage = "Дата выдачи документа не может быть больше текущей даты";
            }

            return String.IsNullOrEmpty(errorMessage);
        }

        private bool StartDate_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            // Start and issue dates are compared by day, so both may fall on the same date.
            if (StartDate.Value.Date < IssueDate.Value.Date)
            {
                errorMessage = "Дата начала действия гарантии не может быть меньше даты ее выдачи";
            }

            return String.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// The end date may equal the start date. Only an earlier day fails.
        /// </summary>
        private bool EndDate_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";
            if (EndDate.Value.Date < StartDate.Value.Date)
            {
                errorMessage = "Дата окончания действия гарантии не может быть меньше даты начала";
            }
            return String.IsNullOrEmpty(errorMessage);
        }

        private bool FIORukEdit_CustomCheck(object sender, out string errorMessage)
        {
            CourierLabeledEdit cle = sender as CourierLabeledEdit;
            CourierTextBox tb = cle.textBox;
            errorMessage = "";
            
            // Fails whenever Trim changes the length, which includes text with only a leading or
            // trailing space, such as " A".
            if (tb.Text.Length != tb.Text.Trim().Length)
            {
                errorMessage = "Значение не может состоять из одних пробелов";
            }
            return String.IsNullOrEmpty(errorMessage);
        }

       

        
    }
}
