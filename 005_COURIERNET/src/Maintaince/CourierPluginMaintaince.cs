/*
 * Provides menu actions for a courier client that run against the shared CourierEngine and GUI
 * singletons. WelcomeNewUserPlugin fills placeholders in an HTML template and opens the result.
 * ERKImportPlugin reads a registration card XML file and checks it against a schema through
 * ERKCheckPlugin, unless checking is turned off. It then parses the file, matches or creates an
 * organization for each card and replaces that organization's certificates with those from the
 * card. AutoSetAccessGroupsAction walks the local organization's first-in-chain documents and
 * gives each chain an access group.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Linq;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.GUI;
using Courier.NET.GUI;
using MelveLin.db;
using System.Timers;
using System.Xml;
using MelveLin;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Xml.Serialization;
using System.Security.Cryptography;
using CourierPluginMaintaince.standart_plugins;

namespace CourierPluginMaintaince
{
	[Plugin]
	public class WelcomeNewUserPlugin : IActionPlugin
	{
		/// <summary>
		/// Template name, resolved under the html folder beside the executable before the
		/// abonent-type lookup.
		/// </summary>
		protected string pagename = "welcome.htm";

		public bool execute(GenericArmEngine engine, string parameter)
		{
			return execute(engine as CourierEngine, parameter);
		}

		/// <summary>
		/// Reads the template as Windows-1251 text, replaces three placeholders with HTML-filtered
		/// values, writes the page to tmp/page.htm and opens it; always returns true.
		/// </summary>
		public bool execute(CourierEngine engine, string parameter)
		{
			string fileName = engine.getAbnTypeRelatedFileName(Application.StartupPath + @"/html/" + pagename); //welcome.htm

			StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(1251));
			StringBuilder str = new StringBuilder(sr.ReadToEnd());
			// An empty local organization code selects the text for a freshly created account; any
			// other code selects the text for adding another account.
			str.Replace("###new_user###", HTMLHelper.filterHTML(String.IsNullOrEmpty(engine.LocalOrganization.code) ? "Программа определила, что Вы зашли под вновь созданной учетной записью. Нижеперечисленные пункты помогут настроить ее." : "Вы находитесь под уже созданной учетной записью. Нижеперечисленные пункты помогут Вам создать и сконфигурировать новую учетную запись в дополнение к уже существующим.", false, false));
			str.Replace("###appname###", HTMLHelper.filterHTML(GenericArmEngine.ProductName, false, false));
			str.Replace("###appversion###", HTMLHelper.filterHTML(GenericArmEngine.ProductVersion, false, false));

			string strfile = str.ToString();

			sr.Close();

			// The append flag is false, so each run overwrites the previous page.
			StreamWriter sw = new StreamWriter(Application.StartupPath + @"/tmp/page.htm", false, Encoding.GetEncoding(1251));

			sw.Write(strfile);
			sw.Close();

			GenericArmGUI.getInstance().openUrl(Application.StartupPath + @"/tmp/page.htm");

			return true;
		}
	}
}

namespace CourierPluginMaintaince.standard_plugins
{
	/// <summary>
	/// Checks a document's bytes against the regcard.xsd schema; the file name is stored but not
	/// used in the check itself.
	/// </summary>
	public class ERKCheckPlugin
	{
		private string filename;
		private byte[] docContent;
		private string xsdName = "regcard.xsd";
		public bool isSilentMode = false;

		public ERKCheckPlugin(string fname, byte[] data)
		{
			filename = fname;
			docContent = data;
		}

		/// <summary>
		/// Because xsdName is set to a non-empty value, this runs the schema check; the message
		/// branch applies only when the name is empty.
		/// </summary>
		public bool check()
		{
			bool result = true;
			if (!String.IsNullOrEmpty(xsdName))
			{
				result = checkXsd(filename, docContent);
			}
			else
			{
				if (!isSilentMode)
					((GenericArmGUI)CourierGUI.Instance).showMessage("Для данного документа отсутствует схема для проверки, "
						+ "поэтому он считается прошедшим ФЛК по умолчанию.");
			}
			return result;
		}

		/// <summary>
		/// The schema is loaded from the XDesc folder; a null or empty error list both count as a
		/// pass.
		/// </summary>
		protected bool checkXsd(string filename, byte[] content)
		{
			List<string> errors = XmlUtil.xsdCheck(new MemoryStream(content), "XDesc/" + xsdName);

			bool forward = errors == null || errors.Count == 0;
			if (!forward)
			{
				// In silent mode a failed check only returns false, with no warning shown.
				if (!isSilentMode)
				{
					StringBuilder b = new StringBuilder();
					foreach (string err in errors)
						b.AppendLine(err);
					((GenericArmGUI)CourierGUI.Instance).showWarningMessage("Документ не прошел проверку по схеме:\r\n" + b.ToString());
				}
			}
			return forward;
		}
	}
}

namespace CourierPluginMaintaince.standard_plugins
{
	/// <summary>
	/// Imports a registration card file into the database and the CurrentUser My certificate store,
	/// with flags that control prompts, schema checking and whether organizations are touched.
	/// </summary>
	[Plugin]
	public class ERKImportPlugin : IActionPlugin
	{
		/// <summary>
		/// When true, suppresses dialogs and most thrown errors; failures are then collected in
		/// outerError.
		/// </summary>
		public bool isSilentMode = false;
		public bool noCheck = false;
		/// <summary>
		/// When true, only organizations already in the database get certificates; no organization
		/// is created or edited.
		/// </summary>
		public bool importCertsOnly = false;
		public string outerError;

		/// <summary>
		/// Returns false when the dialog is cancelled or import throws; the exception message is
		/// appended to outerError after it has been reset.
		/// </summary>
		public bool execute(GenericArmEngine engine, string parameter)
		{
			try
			{
				outerError = "";
				string fileName = GenericArmGUI.showOpenFileDlg("Выберите файл единой регистрационной карты", "Единая регистрационная карта|KO_*.xml");
				if (!String.IsNullOrEmpty(fileName))
					import(fileName);
				else
					return false;
			}
			catch (Exception ex)
			{
				((GenericArmGUI)CourierGUI.Instance).showErrorMessage("Ошибка импорта регистрационной карты", ex);
				outerError += ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Steps run in order: check, parse, pick cards, then per card find or create the
		/// organization, revoke its active certificates and install the card's certificates, and
		/// finally block the default organization and store the dealer.
		/// </summary>
		public void import(string filename)
		{
            XmlDocument regCardDoc = new XmlDocument();
            byte[] cardData = System.IO.File.ReadAllBytes(filename);
            if (!noCheck)
            {
				ERKCheckPlugin chk = new ERKCheckPlugin(Path.GetFileName(filename), cardData);
				chk.isSilentMode = isSilentMode;
				if (!chk.check())
				{
					outerError = "Ошибка при разборе файла";
					// In silent mode a failed check sets outerError and the import still continues
					// with the same bytes.
					if (!isSilentMode)
						throw new Exception(outerError);
				}
			}
            //Предлагать пользователю выбор организации из карт
            regCardDoc.Load(new MemoryStream(cardData));
            var cardParser = new ERKParser(regCardDoc);
            var cards = cardParser.cards;
			// The selection dialog is shown only in interactive, full-import mode; cancelling it
			// returns before any database change.
			if (!isSilentMode && !importCertsOnly)
			{
				using (ERKSelectUZForm form = new ERKSelectUZForm())
				{
					form.Text = cardParser.abnName + "[" + cardParser.cardId + "]";
					form.fill(cards.Keys.ToList());
					if (form.ShowDialog() == DialogResult.OK)
						cards = cards.Where(c => form.selectedCards.Contains((c.Key.subjectIdentifier as string))).ToDictionary(k => k.Key, k => k.Value);
					else
						return;
				}
			}
			//В цикле по организациям:
			//	1) находим организацию в БД и обновляем ее идентичификационные данные, делаем organization записью из выбранной карты
			//	2) у организации в БД ставим все сертификата revoke = true
			//	3) для каждого сертификата из карты:
			//		а) проверяем наличие у организации пользователя из карты
			//			если пользователя нет - сертификат заносится обычным образом default-пользователю
			//			если пользователь есть, то проверяем наличие сертификата (по thumbprint):
			//				если его нет, то добавляем 
			//				если есть, то revoke=false, обновляем остальные данные
			//		b) инсталлируем сертификат
			List<CourierAbonent> addedOrganizations = new List<CourierAbonent>();
			List<CourierAbonent> updatedOrganizations = new List<CourierAbonent>();
			int processedCardsCount = 0;
			bool currentOrgChanged = false;
			foreach (KeyValuePair<CourierAbonent, ERKParser.CertData[]> card in cards)
			{
				CourierUser defUser;
				CourierAbonent existingAbn = null;

				// ищем по SUBJECT_IDENTIFIER
				if (!String.IsNullOrEmpty(card.Key.subjectIdentifier))
				{
					if (card.Key.type == "НП") //ищем по SUBJECT_IDENTIFIER и email
					{
						existingAbn = AGenericDBRecord.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_IDENTIFIER=@param2 AND ABN_EMAIL=@param3 AND ABN_BLOCKED=0 AND ABN_DELETED=0",
							card.Key.code, card.Key.subjectIdentifier, card.Key.email);
					}
					if (existingAbn == null) //ищем по SUBJECT_IDENTIFIER и CODE
					{
						// Both placeholders are bound to the subject identifier, so this matches
						// records whose code and identifier both equal it.
						existingAbn = AGenericDBRecord.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_IDENTIFIER=@param1 AND ABN_BLOCKED=0 AND ABN_DELETED=0",
							card.Key.subjectIdentifier);
					}
					if (existingAbn == null) //ищем только по SUBJECT_IDENTIFIER
					{
						existingAbn = AGenericDBRecord.get<CourierAbonent>("ABN_IDENTIFIER=@param1 AND ABN_BLOCKED=0 AND ABN_DELETED=0", card.Key.subjectIdentifier);
					}
				}
				else //ищем по CODE и TYPE
				{
					existingAbn = AGenericDBRecord.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_BLOCKED=0 AND ABN_DELETED=0", card.Key.code, card.Key.type);
				}
				// For an НП card with no match, the record with empty code and type НП is taken
				// over and filled from the card.
				if (existingAbn == null && card.Key.type == "НП") //ищем не совпадающий по тэгам КО (CODE абонента импортируем из SUBJECT_ID) абонент ТОЛЬКО для НП
				{
					existingAbn = AGenericDBRecord.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_BLOCKED=0 AND ABN_DELETED=0", "", card.Key.type);
				}

				if (existingAbn == null)
				{
					if (importCertsOnly)
						continue; // пропускаем обработку абонента, если задан режим "только сертификаты"
					// Cards whose type is neither Страхователь nor КлиентФСС are skipped when any
					// record already has the same email; the skip is only logged.
					if (card.Key.type != "Страхователь" && card.Key.type != "КлиентФСС" && AGenericDBRecord.get<CourierAbonent>("ABN_EMAIL=@param1", card.Key.email) != null)
					{
						RennefenLogger.warn("Следующие значения уже присутствует в БД:" + "\r\n"
											   + "EMAIL: " + card.Key.email);
						continue;
					}
					card.Key.insert(); // все хорошо, запишем новую организацию в базу
					existingAbn = card.Key; //... и будем использовать только что записанную организацию дальше

					addedOrganizations.Add(card.Key); //список новых организаций для вывода в сообщении

					// A new organization gets an sa administrator user with role 1, who later
					// receives certificates not matched to a named user.
					defUser = new CourierUser();
					defUser.login = "sa";
					defUser.name = "Администратор";
					defUser.position = "Сисадмин";
					defUser.userRoleId = 1;
					defUser.isDeleted = false;
					// default-пользователю присвоим все сертификаты организации
					defUser.abnId = existingAbn.Id;
					defUser.insert();
				}
				else //если организация уже есть в БД, то берем содержимое выбранной карты и вставляем в найденую в БД организацию 
				{
					// The logged-in user's login is tried first, then the organization's default
					// user.
					defUser = existingAbn.getUserByLogin(CourierEngine.Instance.User.login, true); //попробовать вытащить текущего пользователя
					if (defUser == null)
						defUser = existingAbn.getDefaultUser();
                    
					// Counts only cards matched to existing organizations; in certs-only mode this
					// is the figure reported as updated.
					processedCardsCount++;
					if (!importCertsOnly)
					{
						existingAbn.code = card.Key.code;
						existingAbn.email = card.Key.email;
						existingAbn.subjectIdentifier = card.Key.subjectIdentifier;
						existingAbn.Name = card.Key.Name;
						existingAbn.extendedInfo = card.Key.extendedInfo;
						existingAbn.update();
						// Remembers whether the currently open organization was edited, so the GUI
						// is refreshed once after the loop.
						currentOrgChanged |= (existingAbn.Id == CourierEngine.Instance.LocalOrganization.Id);
						updatedOrganizations.Add(existingAbn); //список обновленных организаций для вывода в сообщении
					}
				}

				//отзываем все активные сертификаты
				foreach (CourierCert certFromDB in existingAbn.getActiveCertificates())
				{
					certFromDB.RevokeDate = DateTime.Now;
					certFromDB.update();
				}
				foreach (CourierCert cert in cardParser.certs.Values)
				{
					// Certificates in the file that this card does not list are skipped, so each
					// organization receives only its own.
					ERKParser.CertData certDataFromCard = card.Value.Where(cc => cc.cert.Thumbprint == cert.Thumbprint).FirstOrDefault();
					if (certDataFromCard.cert == null)
						continue;
					installCertForAbn(defUser, cert, certDataFromCard);
					X509Certificate2 certFromStore = CryptUtils.getCertFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
					// A store certificate without a private key is bound to key media; failure
					// only warns and the import goes on.
					if (!certFromStore.HasPrivateKey) //привязываем сертификат к носителю
					{
						bool bounded = CryptUtils.bindCertToKeyMedia(certFromStore, true);
						if (!bounded)
							((GenericArmGUI)CourierEngine.Instance.getGUI()).showWarningMessage("Привязка сертификата " + cert.Thumbprint + " к носителю не произведена!");
					}
				}

				//если организацию надо выбирать вручную (isSilentMode==false), то подставим ФИО руководителя в поле фио в редакторе организации
				if (!isSilentMode && existingAbn.type == "НП")
				{
					string selectedSignerFIO;
					if (card.Value.Count() == 1)
					{
						selectedSignerFIO = card.Value[0].cert.OwnerFIO;
					}
					else
					{
						((GenericArmGUI)CourierGUI.Instance).showMessage("Выберите ФИО руководителя для заполнения полей в дополнительных сведениях об организации "
							+ "(сертификат с выбранным ФИО будет привязан к ключевому носителю)");
						using (SelectListItemForm selForm = new SelectListItemForm())
						{
							selForm.fillColumns("Имя");
							foreach (CourierCert signerCert in card.Value.Select(c => c.cert).ToList())
							{
								selForm.list.Items.Add(new ListViewItem() { Text = signerCert.OwnerFIO, Tag = signerCert.OwnerFIO });
							}
							selectedSignerFIO = selForm.selectItem().ToString();
						}
					}
					// Splits on spaces: "Ivanov Ivan Petrovich" gives last Ivanov, first Ivan,
					// middle Petrovich; any words after the second are joined into the middle
					// name.
					string[] fioToSet = selectedSignerFIO.Split(' ');
					string lastNameToSet = fioToSet[0];
					string firstNameToSet = fioToSet[1];
					string middleNameToSet = String.Join(" ", fioToSet.Skip(2));
					existingAbn.setExtInfoProperty("ExtInfo/LastName1", lastNameToSet, true);
					existingAbn.setExtInfoProperty("ExtInfo/FirstName1", firstNameToSet, true);
					existingAbn.setExtInfoProperty("ExtInfo/MiddleName1", middleNameToSet, true);
					existingAbn.update();
				}
			}

			if (currentOrgChanged)
				CourierEngine.Instance.refreshCurrentOrganizationInGUI();

			// Counts НП cards among the selected ones; with none, the placeholder НП record with
			// empty code is blocked.
			if (!importCertsOnly && cards.Count(c=>c.Key.type=="НП") == 0) //деактивировать организацию по умолчанию, если не была импортирована карта с типом организации НП
			{
				CourierAbonent defaultOrg = AGenericDBRecord.get<CourierAbonent>("ABN_CODE=@param1 AND ABN_TYPE=@param2 AND ABN_BLOCKED=0 AND ABN_DELETED=0", "", "НП");
				if (defaultOrg != null)
				{
					defaultOrg.isBlocked = true;
					defaultOrg.update();
				}
			}

			// The updated count is processedCardsCount in certs-only mode and updatedOrganizations
			// otherwise.
			if(!isSilentMode)
				((GenericArmGUI)CourierGUI.Instance).showMessage("Было обновлено: " + (importCertsOnly ? processedCardsCount : updatedOrganizations.Count).ToString()
				+ " карт, создано новых: " + addedOrganizations.Count.ToString());

			// сохраняем наименование партнера
			((GenericArmEngine)CourierEngine.Instance).setSetting("OnlineService", "ReissueCertPartner", cardParser.dealer);
		}

		/// <summary>
		/// A thumbprint already held by this organization updates every matching row; otherwise one
		/// new row goes to the user whose name equals the owner, or to defUser.
		/// </summary>
		private void installCertForAbn(CourierUser defUser, CourierCert certFromParser, ERKParser.CertData certData)
		{
			// если сертификата в таблице нет, то создаем новый, иначе обновляем
			//  данные из регистрационной карты
			RennefenLogger.info("Устанавливаем сертификат " + certFromParser.Thumbprint + " " + certFromParser.OwnerFIO);
			List<CourierCert> existingCertsInDb = defUser.getAbonent().getCertificatesByThumbprint(certFromParser.Thumbprint);
			if (existingCertsInDb == null || existingCertsInDb.Count == 0)
			{
				RennefenLogger.info("Ищем пользователя с ФИО " + certFromParser.OwnerFIO);
				CourierUser existingUser = defUser.getAbonent().getUserByName(certFromParser.OwnerFIO, true);
				if (existingUser == null)
				{
					RennefenLogger.info("Не нашли, ставим дефолтному...");
				}
				else
				{
					RennefenLogger.info("Нашли: " + existingUser.login + " USER_ID=" + existingUser.Id.ToString());
				}
				installCertForUser((existingUser == null) ? defUser : existingUser, certFromParser, certData, null);
			}
			else
			{
				foreach (CourierCert certToDB in existingCertsInDb)
				{
					RennefenLogger.info("Обновляем статус уже установленного сертиифката CERT_ID=" + certToDB.Id.ToString());
					installCertForUser(defUser, certFromParser, certData, certToDB);
				}
			}
		}

		/// <summary>
		/// A null certToDB creates a new row owned by defUser; an existing row keeps its owner and
		/// is overwritten with card data and un-revoked.
		/// </summary>
		private void installCertForUser(CourierUser defUser, CourierCert certFromParser, ERKParser.CertData certData, CourierCert certToDB)
		{
			if (certToDB == null)
			{
				certToDB = new CourierCert();
				certToDB.UserId = defUser.Id;
			}
			certToDB.Thumbprint = certFromParser.Thumbprint;
			certToDB.StartDate = certFromParser.StartDate;
			certToDB.EndDate = certFromParser.EndDate;
			certToDB.CertFile = certFromParser.CertFile;
			certToDB.SignRights = certData.signRights;
			certToDB.IsForEncryption = certData.cryptFlag;
			certToDB.OwnerFIO = certData.cert.OwnerFIO;
			certToDB.OwnerEmail = certData.cert.OwnerEmail;
			certToDB.OwnerPosition = certData.cert.OwnerPosition;
			certToDB.OwnerCompany = certData.cert.OwnerCompany;
			certToDB.RevokeDate = null;

			// The certificate is added to the CurrentUser My store only when that thumbprint is
			// not already there.
			if (CryptUtils.getCertFromStore(certToDB.Thumbprint, StoreName.My, StoreLocation.CurrentUser) == null)
				CryptUtils.addCertToX509Store(new X509Certificate2(certToDB.CertFile), StoreName.My, StoreLocation.CurrentUser);

			// Id 0 marks a new row; insert returns the new id, and a failed update is mapped to
			// -1, so any value below 1 means the save failed.
			int certDBId = certToDB.Id;
			if (certDBId == 0)
				certDBId = certToDB.insert();
			else
				certDBId = certToDB.update() ? certToDB.Id : -1;
			if (certDBId < 1)
			{
				outerError += "Ошибка сохранения сертификата " + certFromParser.Thumbprint + " в БД! ";
				if (!isSilentMode)
					throw new Exception(outerError);
			}
		}
	}
}

namespace CourierPluginMaintaince.standart_plugins
{
	/// <summary>
	/// Плагин, проставляющий всем первичным документам корректную группу доступа. Документы цепочки,
	/// связанные с первичным документом, получают такую же группу доступа.
	/// </summary>
	[Plugin]
	public class AutoSetAccessGroupsAction : MelveLin.engine.IActionPluginExt
	{
		// действие доступно только если разрешен режим групп пользователей
		public bool isAvailableInCurrentMode()
		{
			// The action is offered only when user group mode is allowed.
			return CourierEngine.Instance.isUserGroupModeAllowed();
		}

		public bool execute(GenericArmEngine engine, string parameter)
		{
			int totalDocsProceeded = 0;
			int totalDocumentsModified = 0;
			int totalDocumentModifiedError = 0;
			try
			{
				GenericArmGUI.showProgressForm("Получение списка документов...", -1);

				// DOC_ID=DOC_ORIG_REL_DOC_ID selects first-in-chain documents of the local
				// organization that are not purged, ordered by DOC_ID.
				List<CourierDocument> docList = AGenericDBRecord.getAll<CourierDocument>("DOC_ID=DOC_ORIG_REL_DOC_ID AND DOC_PURGED=0 AND (DOC_SENDER_ABN_ID=@param1 OR DOC_RECIPIENT_ABN_ID=@param1) AND DOC_GROUP_ID=1" /*уже проставленные пропускаем*/,
					"DOC_ID", CourierEngine.Instance.LocalOrganization.Id);
				foreach (CourierDocument doc in docList)
				{
					// Percent done from documents handled so far: after 5 of 20 documents it shows
					// 25; with an empty list the loop never runs.
					GenericArmGUI.showProgressForm("Установка группы для " + doc.filename, 100 * totalDocsProceeded / docList.Count);

					CourierUserGroup group = doc.selectGroupForPrimaryDocument(false, true);
					if (group != null)
					{
						// The return value counts every document in the chain whose group changed,
						// so totalDocumentsModified can exceed totalDocsProceeded.
						int changedInDBDocsCount = doc.setDocGroupForAllChain(group);
						totalDocumentsModified += changedInDBDocsCount;
						RennefenLogger.infoDevMode("Изменили группу доступа для " + doc.filename + ", всего документов: " + changedInDBDocsCount);
					}
					else
					{
						RennefenLogger.warn("НЕ изменили группу доступа для " + doc.filename + ", не нашли подходящей группы!");
						// Documents with no suitable group are counted and reported in the final
						// message.
						totalDocumentModifiedError += 1;
					}
					totalDocsProceeded++;
				}
			}
			catch (Exception e)
			{
				((GenericArmGUI)CourierGUI.Instance).showErrorMessage("Ошибка автопростановки групп (после устранения проблем Вы сможете запустить данное действие снова и завершить операцию)", e);
			}
			finally
			{
				// The progress form is hidden even after an error, and the summary below still
				// reports the partial counts.
				GenericArmGUI.hideProgressForm();
			}
			string totalFail = totalDocumentModifiedError == 0 ? "" : "\r\nНе удалось подобрать группу документам в количестве " + totalDocumentModifiedError;
			((GenericArmGUI)CourierGUI.Instance).showMessage("Найден(ы) " + TextUtils.verboseDocNum(totalDocsProceeded) + ", являющихся первыми в цепочке, "
				+ "изменена группа доступа для " + TextUtils.verboseDocNum(totalDocumentsModified) + " (по всем цепочкам документооборота)." + totalFail);
			// Returns true even when an exception was caught above.
			return true;
		}

	}
}
