/*
 * Collects the taxpayer (НП), signer, КПП and tax office for an outgoing document, whose body is
 * filled in `documentPanel`. Construction defaults every choice to the local organization; picking
 * another НП in `npComboBox` refreshes `payerAbn`, `IsSenderUL` and the КПП field together. XML is
 * produced by `docPlugin`, which is either a create or an edit plugin; it is then written to the
 * temp folder for preview or passed to the format-check plugin from `customCheck`. `docPlugin`
 * must be assigned before any check or preview, because its document supplies the temp file name.
 * The signer chosen on OK is stored in settings and reselected when a new form is initialized.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using System.IO;
using System.ComponentModel;
using Courier.NET.engine;
using MelveLin.mns;
using MelveLin.util;
using Courier.NET.GUI;
using MelveLin.engine;
using com.rennefen.mns.formatchecker.intf;
using System.Linq;
using System.Text;
using System.Drawing;
using MelveLin.GUI;

namespace Courier.NET.VisualComponents
{
	public partial class CourierExtDocForm : CourierDocumentBaseForm
	{
		#region интерфейсные поля
		/// <summary>
		/// Set by refreshNPRelatedFields: true when the selected НП code has 10 characters. It
		/// drives whether the КПП label and field are shown and filled.
		/// </summary>
		public bool IsSenderUL
		{
			get;
			set;
		}
		/// <summary>
		/// Префикс имени файла. Обычно заполняется плагином интерфейса. В наборе содержимого мог заполняться историч. обращениями к 
		/// private полям FILENAME_PREFIX_NP, FILENAME_PREFIX_UL, FILENAME_PREFIX_FL
		/// </summary>
		[Category("Курьер")]
		public string FileNamePrefix
		{
			get;
			 set;
		}
		[Category("Курьер")]
		public bool IsOnlyForFL { get; set; }
		[Category("Курьер")]
		public bool IsOnlyForUL { get; set; }
		#endregion
		#region публичные поля
		/// <summary>
		/// The НП abonent picked in npComboBox, kept by refreshNPRelatedFields; kppTextBox_DropDown
		/// reads its routes, and while it is null that list stays empty.
		/// </summary>
		public CourierAbonent payerAbn = null;
	    public IFormatXMLGenerator XmlGenerator;
        public GenericDocPlugin docPlugin;
		#endregion
        #region защищенные / приватные поля
        /// <summary>
        /// Text for signer item 0. It is reloaded after the local organization is edited, so the
        /// label follows the director's current name.
        /// </summary>
        protected string currentOrgDirectorFIO = "";
		#endregion
		public CourierExtDocForm()
		{
		    // While plugins are loading, the form returns before InitializeComponent, so no
		    // controls exist on an instance created at that point.
		    if (GenericPluginsManager.pluginsLoadingInProgress) return;
			InitializeComponent();
		    previewBtn.Visible = true;
		    MakeAsPrintBtn.Visible = GenericArmEngine.devMode;
			
			if (!DesignMode)
			{
			    // Any exception ends this default setup silently; the controls keep whatever
			    // values were set before the failing step.
			    try
			    {
			        EditNPButton.Image = (Image) GenericArmGUI.iconsCache.getIcon("edit.png", 16);
					
			     // по умолчанию под локальную орг-ю
					currentOrgDirectorFIO = CourierAbonentNP.getDirectorFIO(CourierEngine.Instance.LocalOrganization);
					// режим одного окна - заполняем НО списком всех НО
					if (CourierEngine.isOneWindowMode()) taxAgency.SelectCriteria = "";
					else
					{
						// анализ домена почтового ящика организации и выбор для фильтра НО только с таким же доменом
						string e_mail_dom = Engine.LocalOrganization.email;
						// Keeps the part of the address from '@' on. If there is no '@', the whole
						// address is used as the suffix in the LIKE filter below. Quotes are
						// doubled there so the value stays inside the SQL literal.
						if (e_mail_dom.IndexOf("@") > 0) e_mail_dom = e_mail_dom.Substring(e_mail_dom.IndexOf("@"));
						// заполнение НО только для адреса НП, иначе - либо увеличится размер, либо вводить домен вручную.
						taxAgency.SelectCriteria = "REF_KEY IN (SELECT ABN_CODE FROM ABONENTS WHERE ABN_TYPE='НО' AND ABN_DELETED=0 AND ABN_BLOCKED=0" +
                            (DefaultCreateDocPlugin.isCheckRcptByDomainNeeded() ?
                            " AND ABN_EMAIL LIKE '%" + e_mail_dom.Replace("'", "''") + "'" : "") + ")";
					}
					// если от имени не представителя - нет выбора НП
					if (!CourierAbonentNP.isAccRepresantative(Engine.LocalOrganization))
					    npComboBox.SQLQuery = "SELECT * FROM ABONENTS WHERE ABN_TYPE='...'";

					// первоначально выбирается локальный
					npComboBox.SelectedIndex = 0;
					// Item 0 becomes a TextAndValueItem carrying the local organization Id. Index
					// 0 is still treated as "local organization" by getNPAbonent and
					// refreshNPRelatedFields without reading this value.
					npComboBox.Items[0] = new TextAndValueItem(Engine.LocalOrganization.Name + " (текущая организация)", Engine.LocalOrganization.Id.ToString());
					// и директор (подписант) по умолчанию тоже
					signerComboBox.Items[0] = currentOrgDirectorFIO + " (руководитель текущей организации)";
					signerComboBox.SelectedIndex = 0;
					// Matches the four-digit CheckPattern of taxAgency.
					taxAgency.textBox.MaxLength = 4;
			    }
			    catch
			    {
			        
			    }
			}
		}

		/// <summary>
		/// Reads the value stored by onOKPressed; an empty or missing setting leaves the default
		/// signer in place.
		/// </summary>
		protected void autoSelectRecentSigner() {
		    String lastSigner = CourierNETLib.Properties.Settings.Default.RecentSigner;
		    if (!string.IsNullOrEmpty(lastSigner))
		    {
                signerComboBox.selectItemByValue(lastSigner);
            }
		}


		/// <summary>
		/// Index 0 means the local organization. Any other index parses the item value as ABN_ID
		/// and loads that abonent, so the value must be numeric.
		/// </summary>
		protected virtual CourierAbonent getNPAbonent()
		{
			CourierAbonent npAbn = CourierEngine.Instance.LocalOrganization;
			// выбран не основной НП
			if (npComboBox.SelectedIndex > 0)
			{
				int npt_id = int.Parse((npComboBox.SelectedItem as TextAndValueItem).value);
				npAbn =
					CourierAbonent.
						get<CourierAbonent>("ABN_ID=@param1", npt_id);
			}
			return npAbn;
		}

		public virtual IFormatXMLGenerator createGenerator()
		{
			return new BasicFormatXMLGenerator();
		}
		
		/// <summary>
		/// A code length of 12 marks an individual and 10 an organization, as with ИНН. The format
		/// check runs only after both restrictions pass.
		/// </summary>
		override protected  bool customCheck()
		{
			// доступна для фл, но выбран не фл
			if (IsOnlyForFL && getNPAbonent().code.Length != 12)
			{
				GenericArmGUI.getInstance().showErrorMessage("Данная форма отчетности доступна только для ФЛ (выбранный НП является юрлицом)");
				return false;
			}
			if (IsOnlyForUL && getNPAbonent().code.Length != 10)
			{
				GenericArmGUI.getInstance().showErrorMessage("Данная форма отчетности доступна только для ЮЛ (выбранный НП является физлицом)");
				return false;
			}

			bool isCheckOK = checkByPlugin();
			return isCheckOK;
		}

		protected bool checkByPlugin() {
			CourierDocument fake = new CourierDocument(){docType = DocType, Code = DocCode, version = DocVersion };
			fake.filename = Document.filename;
			if (String.IsNullOrEmpty(fake.filename)) fake.filename = FileNamePrefix+"_tmp.xml";
			ICheckDocPlugin checkPlg = CourierEngine.Instance.PluginsManager.getCheckDocPlugin(fake);

			byte[] docContent = generateXMLForTransport(true);
			
			string tmpFile = GenericArmEngine.TempPath + "/" + docPlugin.getDocument().filename;
			File.WriteAllBytes(tmpFile, docContent);
			// change filename to DocId!
			XmlDocument xmlDocContent = new XmlDocument();
			xmlDocContent.Load(new MemoryStream(docContent));
			string docId = XmlUtil.getAttrValue(xmlDocContent.DocumentElement, "ИдФайл");
			if(!String.IsNullOrEmpty(docId))
				fake.filename = docId + ".xml";
			bool isCheckOK = checkPlg.check(docContent);
			if(!isCheckOK)
			{
				String errMsg = "";
				// Builds one line per error in the form "Стр.<line>, поз.<col>: <description>".
				foreach (IMNSFormatError error in checkPlg.getErrorList())
				{
					errMsg += "Стр."+error.getErrorLine()+", поз."+error.getErrorCol()+": "+error.getErrorDesc() + "\r\n";
				}
				CourierGUI.Instance.showWarningMessage("Обнаружены следующие ошибки форматного контроля в сгенерированном XML (обычно вызваны неявными ошибками заполнения):\r\n" + errMsg +
					 "\r\nЕсли у Вас возникли сложности с определением причины ошибки," +
					 " можете использовать кнопку XML для отображения сгенерированного файла." +
					" Если это не помогает, обратитесь в Центр поддержки клиентов!");
			}
			return isCheckOK;
		}
		
		/// <summary>
		/// Only success is reported here; on failure checkByPlugin has already shown the error
		/// list.
		/// </summary>
		override protected void checkByXSD()
		{
			if (checkByPlugin()) GenericArmGUI.getInstance().showMessage("Проверка по схеме ошибок не выявила!");
		}

		/// <summary>
		/// Writes the indented XML to the temp folder under the plugin document's file name. The
		/// XML preview below writes to the same path, so each call overwrites the last.
		/// </summary>
		override protected void showDocPreview()
		{
			byte[] docContent = generateXMLForTransport(true);

			string tmpFile = GenericArmEngine.TempPath + "/" + docPlugin.getDocument().filename;
			File.WriteAllBytes(tmpFile, docContent);
			MNSFileViewerUtil.viewXMLMNSFile(tmpFile, docContent);
		}

		/// <summary>
		/// Same temp file as showDocPreview, but opened with the shell's default handler instead of
		/// the MNS viewer.
		/// </summary>
		override protected void showDocPreviewXML()
		{
			byte[] docContent = generateXMLForTransport(true);

			string tmpFile = GenericArmEngine.TempPath + "/" + docPlugin.getDocument().filename;
			File.WriteAllBytes(tmpFile, docContent);
			GenericArmEngine.viewInShell(tmpFile);
		}

		public virtual XmlNode generateXMLForTransport(XmlNode docNode)
		{
			return documentPanel.writeToExternalXML(docNode);
		}
		/// <summary>
		/// Dispatches to whichever plugin type is set and returns null for any other type. The
		/// bytes are encoded in Windows-1251 and are indented only on request.
		/// </summary>
		public virtual byte[] generateXMLForTransport(bool makeIndents = false)
		{
			XmlDocument xmlDoc;
			// в случаях формирования и редактирования заявления есть генератор документа
			if (docPlugin is DefaultCreateDocPlugin)
			{
				xmlDoc = (docPlugin as DefaultCreateDocPlugin).generateXMLForTransport(this);
			}
			else if (docPlugin is DefaultEditDocPlugin)
			{
				xmlDoc = (docPlugin as DefaultEditDocPlugin).generateXMLForTransport(this);
			}
			else return null;
			byte[] content = xmlDoc.getXmlByteArray(Encoding.GetEncoding(1251), makeIndents);
			return content;
		}

		#region события
        private void npComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            CourierDBListComboBox cb = sender as CourierDBListComboBox;
            if (cb == null) return;
            
            refreshNPRelatedFields(cb);
		}
		

		/// <summary>
		/// For index 0 the local organization is used. Otherwise the first word of the item text is
		/// taken as the code, because the item format starts with ${ABN_CODE}. For example,
		/// "1234567890 Name" gives a 10-character first token, so the sender is a legal entity and
		/// its КПП property fills the field. A 12-digit code hides the field and clears it.
		/// </summary>
		private void refreshNPRelatedFields(CourierDBListComboBox npCombo)
		{
			if (npCombo.SelectedIndex == 0)
			{
				payerAbn = CourierEngine.Instance.LocalOrganization;
				IsSenderUL = payerAbn.code.Length == 10;
				
			}
			else
			{
				TextAndValueItem tv = npCombo.SelectedItem as TextAndValueItem;
				string[] row = tv.text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

				payerAbn = CourierAbonent.get<CourierAbonent>("ABN_ID=@param1", tv.value);
				IsSenderUL = row[0].Length == 10;
			}
			label3.Visible = kppTextBox.Visible = IsSenderUL;
			kppTextBox.Enabled = IsSenderUL;
			kppTextBox.Text = (IsSenderUL ? payerAbn.getExtProperty("КПП") : "");
		}

		public virtual String generateDescription()
		{
            return this.Text;
		}

		/// <summary>
		/// Index 0 edits the local organization through the engine. Any other НП opens its plugin
		/// edit form and then reloads the abonent from the database. After a successful edit the
		/// item text, КПП and signer label are all rebuilt.
		/// </summary>
		private void EditNPButton_Click(object sender, EventArgs e)
		{
			bool isOK = false;
			CourierAbonent abn = Engine.LocalOrganization;
			//local
			if (npComboBox.SelectedIndex == 0)
			{
				isOK = Engine.editLocalOrganization();
			}
				// выбран не основной НП (редактируется его организация)
			else
			{
				abn = getNPAbonent();	
				ICourierAbnBaseForm abnForm = CourierEngine.Instance.PluginsManager.getAbonentEditFormPlugin(abn);
				abnForm.init(CourierEngine.Instance);
				isOK = abnForm.edit(abn);
				// refresh
				abn.refresh();
			}
			if (isOK)
			{
				String itemText = abn.code + " " + abn.Name;
				if (npComboBox.SelectedIndex == 0)
				{
					itemText += " (текущая организация)";
					npComboBox.Items[0] = itemText;
				}
				else
				{ // выпадающее меню показывает только код и имя, но значение TXT хранит полностью
					(npComboBox.Items[npComboBox.SelectedIndex] as TextAndValueItem).text = itemText;
				}
				CourierGUI.Instance.showWarningMessage("При смене выбранного НП автоматически корректируются " +
					"значения полей Подписант и КПП." +
					"\r\nПожалуйста, проконтролируйте их значения!");
				// после смены НП автоматически корректируются "сложные поля" - КПП и Подписант
				refreshNPRelatedFields(npComboBox);
				// смена в лок. организации может обновить директора, чтобы не было рассинхронизации
				currentOrgDirectorFIO = CourierAbonentNP.getDirectorFIO(CourierEngine.Instance.LocalOrganization);
				signerComboBox.Items[0] = currentOrgDirectorFIO + " (руководитель текущей организации)";
			}
		}
		#endregion

		private void MakeAsPrintBtn_Click(object sender, EventArgs e)
		{
			makeWhite(documentPanel);
		}
		/// <summary>
		/// Recurses through every descendant. ButtonFace backgrounds become white, group boxes go
		/// flat and white, tab pages and panels get a single border and a white background, and
		/// text boxes get a single border. TabPage is tested before Panel, so tab pages take only
		/// their own branch.
		/// </summary>
		public static void makeWhite(Control rootControl)
		{
			foreach (Control c in rootControl.Controls)
			{
				if (c.BackColor == System.Drawing.SystemColors.ButtonFace)
					c.BackColor = Color.White;
				if (c is GroupBox)
				{
					(c as GroupBox).FlatStyle = FlatStyle.Flat;
					c.BackColor = Color.White;
				}
				if (c is TabPage)
				{
					(c as TabPage).BorderStyle = BorderStyle.FixedSingle;
					c.BackColor = Color.White;
				}
				else if (c is Panel)
				{
					(c as Panel).BorderStyle = BorderStyle.FixedSingle;
					c.BackColor = Color.White;
				}
				else if (c is TextBoxBase)
				{
					(c as TextBoxBase).BorderStyle = BorderStyle.FixedSingle;
				}

				makeWhite(c);
			}
		}

		/// <summary>
		/// The list is rebuilt on each open from the payer's routes under
		/// /extInfo/МаршрутыПредставления/Row. The text of each row's second child is used, and
		/// rows where it is empty are skipped.
		/// </summary>
		private void kppTextBox_DropDown(object sender, EventArgs e)
		{
			kppTextBox.Items.Clear();
			if (payerAbn == null || payerAbn.getExtInfoXml() == null) return;
			XmlDocument abnExtInfoXml = payerAbn.getExtInfoXml();
			// organization NO list
			XmlNodeList rows = abnExtInfoXml.SelectNodes("/extInfo/МаршрутыПредставления/Row");
			foreach (XmlNode xo in rows)
			{
				string tax_agency_no = ((xo.ChildNodes[1].InnerText) ?? "").ToString();
				if (String.IsNullOrEmpty(tax_agency_no))
				{
					continue;
				}
				try
				{
					kppTextBox.Items.Add(tax_agency_no);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// When no attachment with that id exists, an error naming the id is shown and nothing is
		/// opened.
		/// </summary>
		public static void showAttFile(int attId)
		{
			CourierAttachment attLink = CourierAttachment.get<CourierAttachment>("ATT_ID=@param1", attId);
			if (attLink == null)
			{
				CourierGUI.Instance.showErrorMessage("Ошибка при загрузке вложения attId=" + attId.ToString()+"\r\n" +
					"[Не найдено в базе]");
				return;
			}
			showFile(attLink.FileName, attLink.getFile());
		}
		/// <summary>
		/// The extension test ignores case, so ".XML" also goes to the MNS viewer. Only the file
		/// name part of the path is passed on.
		/// </summary>
		public static void showFile(string filename, byte[] content)
		{
			if (filename.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
				MNSFileViewerUtil.viewXMLMNSFile(Path.GetFileName(filename), content);
			else
				GenericArmEngine.viewInShell(Path.GetFileName(filename), content);
		}

		/// <summary>
		/// The tax office comes from the ИдОтпр header, else from the parsed XML header, else from
		/// the fifth underscore-separated part of the file name. For example, "A_B_C_D_E_F.xml"
		/// gives "E". The НП is matched by ИНН and КПП, then by ИНН with КПП 000000000. On any
		/// exception a warning is shown and the message is logged; the steps finished before the
		/// failure stay applied.
		/// </summary>
		public static void setNPNOByIncomingFile(CourierDocument incomingDoc, CourierExtDocForm form)
		{
			try
			{
				if (incomingDoc == null) return;
				MNSXmlFileHeaderInfo xinfo = new MNSXmlFileHeaderInfo("XDesc");
                xinfo.parse(incomingDoc.filename, incomingDoc.getDocContent());

				// ИдОтпр - организация-отправитель (в случае ответа, она будет стоять в шапке адресом НП)
				string taxagency = incomingDoc.getHeader("ИдОтпр");
				// xml header extraction failed
				if (String.IsNullOrEmpty(taxagency))
				{
				    taxagency = xinfo.TaxCode;
				}

				// and in the worst case use filename
				if (String.IsNullOrEmpty(taxagency))
				{
					string[] fileparts = incomingDoc.filename.Split("_".ToArray());
					taxagency = fileparts[4];
				}
				form.taxAgency.setValue(taxagency);

				// show user only his own recepients
				bool isSelected = selectNP(form, xinfo.INN, xinfo.KPP);
				// ответы по рассылке приходят на КПП=000000000 даже для ФЛ
				// попытка выбрать вторй вариант - КПП независимо от кода!!
				if (!isSelected)
				{
					// Mailing replies use КПП 000000000. When that variant matches, the real КПП
					// from the file is still written to the field.
					isSelected = selectNP(form, xinfo.INN, "000000000");
					// если получилось - заполняем КПП (*[ББ] по типу в форме - 000000000)
					if (isSelected)
						form.kppTextBox.setValue(xinfo.KPP);
				}
			}catch(Exception e)
			{
				CourierGUI.Instance.showWarningMessage("Не удалось заполнить часть информации об НО и НП из исходного файла - заполните ее вручную!");
				RennefenLogger.info("Причина: "+e.Message);
			}
		}
		/// <summary>
		/// Loads each item's abonent by id, one database read per item, and selects the first whose
		/// code and КПП property both match.
		/// </summary>
		static bool selectNP(CourierExtDocForm form, string inn, string kpp)
		{
			bool isSelected = false;
			foreach (object o in form.npComboBox.Items)
			{
				CourierAbonent abn = CourierAbonent.getById<CourierAbonent>(int.Parse((o as TextAndValueItem).value));
				if (abn.code == inn && abn.getExtProperty("КПП") == kpp)
				{
					form.npComboBox.SelectedItem = o;
					isSelected = true;
					break;
				}
			}
			return isSelected;
		}

		/// <summary>
		/// The recent signer is reselected only for a new form, so edited or regenerated documents
		/// keep their saved signer.
		/// </summary>
		public override void init(CourierEngine engine)
		{
			base.init(engine);
			
			// только при создании новой формы - а не редактирования или переформирования
			if (EditMode == FormEditMode.ADD)
			{
				autoSelectRecentSigner();
			}

		}

	    /// <summary>
	    /// Stores the value of the selected signer; when the selected item is not a
	    /// TextAndValueItem, null is stored.
	    /// </summary>
	    protected override void onOKPressed()
	    {
            base.onOKPressed();
            string recentSigner = (signerComboBox.SelectedItem as TextAndValueItem)?.value;
            CourierNETLib.Properties.Settings.Default.RecentSigner = recentSigner;
		}
	}
}
