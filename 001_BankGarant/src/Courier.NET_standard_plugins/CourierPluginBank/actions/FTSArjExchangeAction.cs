/*
 * Exchanges files with the FTS abonent through the external Arj32 archiver. initExchangeEngine
 * must run first: it checks the archiver path and finds the FTS abonent that the receiving and
 * sending code rely on. On receive, FTCBG*.ARJ archives in the exchange directory's In folder are
 * unpacked into UnArj. Each unpacked XML, zipped with its optional .sign file, is stored as an
 * incoming document, and the files are then moved to Processed or Error. On send, up to
 * MAX_OUT_NUM documents and their signatures are written into a dated, numbered subfolder of Out
 * and marked SENT with an ArjName header. That subfolder is then packed into an
 * ARHBG_<subject>_<date>_<nnn>.arj archive whose counter comes from the database and from the
 * files on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Courier.NET;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using System.IO;
using System.Diagnostics;
using MelveLin.util;
using MelveLin.engine;
using System.Xml;
using MelveLin.db;
using CourierPluginBank.util;
using MelveLin;
using MelveLin.GUI;

namespace CourierPluginBank.actions
{
	public class FTSArjExchangeAction : Courier.NET.standard_actions.StandardExchangeAction
	{
		/// <summary>
		/// Set in initExchangeEngine. It is the sender of incoming documents and the recipient of
		/// unpack-error answers, so it must not be null by the time mail is received.
		/// </summary>
		private CourierAbonent FTSAbonent;

		/// <summary>
		/// Full path from the FTS/ArjExePath setting. Unpacking and packing both start this
		/// executable as a separate process.
		/// </summary>
		private string arjExePath;

		/// <summary>
		/// Cap on documents per outgoing archive. Documents over the cap keep their state, so a
		/// later session picks them up.
		/// </summary>
		const int MAX_OUT_NUM = 2000;

		/// <summary>
		/// Throws when the archiver setting is empty or the file is missing. Returns false, which
		/// stops the exchange, when no unblocked, undeleted abonent of type ФТС exists.
		/// </summary>
		protected override bool initExchangeEngine() {
			ExchangeServerName = "Файловый обмен с ФТС (ЦБ)";

			// Для этого алгоритма обмена настройка компонента с демонстрацией результатов обработки
			// для резидентного модуля не имеет смысла т.к. диалог с резидентным модулем не формируется
			ShowMsgBoxForResult = false;
			sendConfirmationsInTheSameSession = false; //квитанции для ФТС формируются отдельно

			arjExePath = ((GenericArmEngine)engine).getSetting("FTS", "ArjExePath");
			if (arjExePath == "")
				throw new RegularExceptionWithMessage("Для корректной работы обмена Вы должны добавить настройку <FTS ArjExePath=\"...\"/> с полным путём к архиватору Arj32.exe (стороннее ПО)", "WARN");
			if (!File.Exists(arjExePath)) {
				throw new RegularExceptionWithMessage("Не обнаружен архиватор Arj32.exe по указанному пути " + arjExePath, "WARN");
			}

			// The abonent is looked up by type rather than by id, so any active record with
			// ABN_TYPE='ФТС' qualifies.
			FTSAbonent = AGenericDBRecord.get<CourierAbonent>("ABN_TYPE='ФТС' AND ABN_BLOCKED=0 and ABN_DELETED=0", new object[0]);

			if (FTSAbonent == null) {
				CourierGUI.Instance.showErrorMessage("Не удалось обнаружить абонента-отправителя (ФТС)");
				return false;
			}

			return true;
		}

		protected override bool receiveMail() {
			CourierGUI gui = CourierGUI.Instance;
			ICourierFilestore store = CourierEngine.Instance.getFileStore();

			// localCatPath - в этом каталоге обрабатываем полученный от ФТС архив
			string exchangeDir = engine.LocalOrganization.getExtProperty("FTSExchangeDir");
			// An empty FTSExchangeDir property leaves the path empty, and the warning below stops
			// the receive.
			string localCatPath = string.IsNullOrEmpty(exchangeDir) ? "" : Path.Combine(exchangeDir, "In");

			if (string.IsNullOrEmpty(localCatPath)) {
				gui.showWarningMessage("Вы не указали в настройках каталог обмена!", null);
				return false;
			}

			// In and its UnArj, Processed and Error subfolders are created on demand, so the first
			// run works on an empty directory.
			if(!Directory.Exists(localCatPath)) 
				Directory.CreateDirectory(localCatPath);

			string unarjInCat = Path.Combine(localCatPath, "UnArj");
			if (!Directory.Exists(unarjInCat))
				Directory.CreateDirectory(unarjInCat);

			string processedCat = Path.Combine(localCatPath, "Processed");
			if (!Directory.Exists(processedCat))
				Directory.CreateDirectory(processedCat);

			string errorCat = Path.Combine(localCatPath, "Error");
			if (!Directory.Exists(errorCat))
				Directory.CreateDirectory(errorCat);

			DirectoryInfo dir = new DirectoryInfo(unarjInCat);
			// Files left in UnArj, for example after a cancelled run, are processed together with
			// new ones only if the user agrees.
			if (dir.GetFiles().Length > 0)
				if (!gui.showWarningDlg("Каталог распакованных входящих файлов не пуст. Это может быть, например, следствием аварийно завершенной обработки в прошлый раз.\r\nПродолжить обработку, включая файлы из этого каталога?", null))
					return false;

			// распаковываем обнаруженные архивы с результатами обработки от ФТС
			int i = 0;
			// If the archiver has vanished since init, unpacking is skipped but whatever already
			// sits in UnArj is still processed.
			if (File.Exists(arjExePath)) {
				dir = new DirectoryInfo(localCatPath);
				GenericArmGUI.showProgressForm("Распаковка архивов....", -1);
				// The name match ignores case because both the FTCBG prefix and the .ARJ extension
				// are compared after ToUpper.
				FileInfo[] rars = dir.GetFiles().Where(f => f.Name.ToUpper().StartsWith("FTCBG") && f.Name.ToUpper().EndsWith(".ARJ")).ToArray();
				foreach (FileInfo rar in rars) {
					i++;
					try {
						gui.showMessage("Обнаружен и будет распакован для обработки входящий архив " + rar.Name, null);
						// Percent of archives handled, for example the 3rd of 4 gives 100*3/4 =
						// 75.
						GenericArmGUI.showProgressForm("Распаковка " + rar.Name, 100 * i / rars.Length);

						int unarjExitCode = unarj(rar.FullName, unarjInCat);
						// On exit code 0 the archive is deleted. On a non-zero code and a 'No'
						// answer, the archive stays in In and is tried again next session.
						if (unarjExitCode == 0) {
							File.Delete(rar.FullName); // delete after unzip from the local cat
							RennefenLogger.infoDevMode("Удален файл входящего архива " + rar.FullName);
						}
						else {
							if (CourierGUI.Instance.showErrorDlgYesNo("Произошла ошибка при распаковке входящего архива " + rar.Name +
								"\r\nЭто может быть связано как с некорректностью самого архива, так и с другими проблемами. Сформировать сообщение об ошибке в адрес ФТС?\r\nПри положительном ответе, будет сформировано сообщение об ошибке, а некорректный архив удален из входящих. При ответе 'Нет' - архив будет сохранен для повторных попыток обработки")) {

								// Before the bad archive is moved to Error, an error receipt is
								// recorded with the archive's name, size and exit code.
								createErrorAnswer(rar.Name, (int)rar.Length, unarjExitCode);
								File.Move(rar.FullName, Path.Combine(errorCat, rar.Name)); // out of the local cat, kept in Error
								RennefenLogger.infoDevMode("Удален файл входящего архива " + rar.FullName);
							}
						}
					}
					catch (Exception e) {
						// Any exception while unpacking also moves the archive to Error, so it is
						// not unpacked again automatically.
						gui.showErrorMessage("Ошибка при обработке входящего архива " + rar.Name + ".\r\n" + e.Message + "\r\nАрхив будет перенесен в каталог ошибочных для повторной обработки после устранения причин ошибки.");
						File.Move(rar.FullName, Path.Combine(errorCat, rar.Name));
					}
				}
			}

			dir = new DirectoryInfo(unarjInCat);
			// запись распакованных файлов в исходящие
			FileInfo[] docs = dir.GetFiles("*.xml");
			i = 0;
			foreach (FileInfo doc in docs) {
				i++;

				GenericArmGUI.showProgressForm("Прием файла " + doc.Name, 100 * i / docs.Length);

				string signName = Path.Combine(unarjInCat, Path.GetFileNameWithoutExtension(doc.FullName) + ".sign");
				try {
					// Cancelling stops the loop. Unprocessed files stay in UnArj and bring up the
					// non-empty prompt next time.
					if (MailExchangeForm.isCancelPressed) {
						break;
					}

					// An empty signName marks a file without a signature for processIncomingFile
					// and for the move steps below.
					if (!File.Exists(signName))
						signName = "";

					// Основная обработка.
					processIncomingFile(doc.FullName, signName);

					// A file already in Processed under the same name is replaced.
					string movedFile = Path.Combine(processedCat, doc.Name);
					if (File.Exists(movedFile))
						File.Delete(movedFile);
					File.Move(doc.FullName, movedFile);

					// With an empty signName this path is the Processed folder itself. File.Exists
					// returns false for a directory, so nothing is deleted, and the move below is
					// skipped.
					movedFile = Path.Combine(processedCat, Path.GetFileName(signName));
					if (File.Exists(movedFile))
						File.Delete(movedFile);
					if (!string.IsNullOrEmpty(signName))
						File.Move(signName, movedFile);
				}
				catch (Exception ex) {
					gui.showErrorMessage("Ошибка при обработке входящего документа " + doc.Name + ".\r\nФайл будет перенесен в каталог ошибочных для повторной обработки после устранения причин ошибки.", ex);
					// The XML and its signature go to Error. The .error text is written at the
					// file's old path, so it stays in UnArj.
					File.Move(doc.FullName, Path.Combine(errorCat, doc.Name));
					if (File.Exists(signName))
						File.Move(signName, Path.Combine(errorCat, Path.GetFileName(signName)));
					File.WriteAllText(doc.FullName + ".error", ex.Message);
				}
			}

			// Returns true even when some files ended in Error. Failures are only reported through
			// messages.
			GenericArmGUI.hideProgressForm();
			return true;
		}

		/// <summary>
		/// создать ответ об ошибке распаковки и зарегистрировать его как входящее сообщение
		/// </summary>
		/// <param name="fname"></param>
		/// <param name="size"></param>
		/// <param name="exitCode"></param>
		private void createErrorAnswer(string fname, int size, int exitCode) {
			// Builds an ARH receipt for the failed archive and stores it as an outgoing service
			// document from the local organization to FTSAbonent, in state CRYPTED. insert must
			// come before writeFile because the file store is keyed by the id it returns.
			XmlDocument xmlDoc = FTSKvitGenerator.generateKvit("ARH", fname, size, "06", "Ошибка распаковки (код выхода: " + exitCode.ToString() + ")");
			byte[] data = XmlUtil.getXmlByteArray(xmlDoc, Encoding.UTF8, false);

			CourierDocument doc = new CourierDocument(((GenericArmEngine)engine).getDBConnection(), engine);
			doc.init("ФТСБГ", "ОшибкаАрхива", "", "ERR" + Path.GetFileNameWithoutExtension(fname) + ".xml", 
				"Ошибка обработки архива", engine.LocalOrganization.Id, FTSAbonent.Id, "CRYPTED");
			XmlNode docNode = doc.getDocumentXmlNode();
			doc.addXmlDocHeader(docNode, "Результат", "1", true);
			doc.addXmlDocHeader(docNode, "Ошибка", "Ошибка распаковки (код выхода: " + exitCode.ToString() + ")", false);
			doc.isIncoming = false;
			doc.isServiceMessage = true;
			doc.transferDate = DateTime.Now;
			int id = doc.insert();
			doc.updateDocContentXML(docNode.OwnerDocument);
			engine.Filestore.writeFile(id, doc.filename, data);
		}

		/** 
		 * Загрузка файла с результатами обработки в БД, формирование инфорМАЦИИ О ДОКУМЕНТЕ
		 * @param filename - имя файла с ответом
		 */
		protected void processIncomingFile(string filename, string signName) {
			// Duplicates are found by recipient, incoming flag and file name. If the user declines
			// to reload, nothing is stored, yet receiveMail still moves the file to Processed.
			string file = Path.GetFileName(filename);
			CourierDocument oldDoc = AGenericDBRecord.get<CourierDocument>("DOC_RECIPIENT_ABN_ID=@param1 AND DOC_INCOMING=1 AND DOC_FILENAME=@param2", 
				new object[] { engine.LocalOrganization.Id, file });
			if (oldDoc != null) {
				if (!CourierGUI.Instance.showWarningDlg("В БД уже имеется входящий файл с именем " + file +
					".\r\nВы действительно хотите загрузить его повторно (может быть необходимо в крайне редких случаях)?", null))
					return;
			}

			// The XML, plus its signature when present, is packed at compression level 9 and
			// stored under the document's file name with .zip appended.
			List<MemoryFile> filesToAttach = new List<MemoryFile>();
			filesToAttach.Add(new MemoryFile(file, File.ReadAllBytes(filename)));
			if (!string.IsNullOrEmpty(signName))
				filesToAttach.Add(new MemoryFile(Path.GetFileName(signName), File.ReadAllBytes(signName)));
			byte[] containerBytes = ZipUtils.zipToMemory(filesToAttach, 9);

			// initIncomingDocument throws for an unknown file prefix, which sends the file to
			// Error through receiveMail's catch.
			CourierDocument doc = initIncomingDocument(FTSAbonent, file);
			doc.insert();
			ICourierFilestore store = CourierEngine.Instance.getFileStore();
			store.writeFile(doc.Id, doc.filename + ".zip", containerBytes);
			writeToLog("Загружено сообщение " + doc.filename);
		}

		/**
		 * Определяет подходящий плагин по типу документа
		 */
		protected override void processIncomingMessage(CourierDocument doc, byte[] containerBytes) {
			// The handler plugin is chosen from the document. A false result from it is only
			// logged, so the caller goes on as if it succeeded.
			IExchangeDocPlugin plugin = engine.PluginsManager.getExchangeDocPlugin(doc);
			RennefenLogger.info("Плагин-обработчик: " + plugin.GetType().Name);

			bool res = true;
			res = plugin.processIncoming(containerBytes);

			if (!res) {
				writeToLog("Ошибка обработки сообщения " + doc.filename + ": " + plugin.getErrorMessageForIncoming(), "no");
			}
		}

		/// <summary>
		/// Derives the document code and subject from the file name prefix. For example, "KV..."
		/// gives КвитБГ and "EDBG..." gives Решение. The four prefixes cannot overlap, so their
		/// order does not matter. The recipient is currentAccount. Every type except Решение is
		/// marked as a service message, and the transfer date is set to the creation date.
		/// </summary>
		protected override CourierDocument initIncomingDocument(CourierAbonent sender, string filename) {
			CourierDocument doc = new CourierDocument(((GenericArmEngine)engine).getDBConnection(), engine);
			string prefix = filename;
			string code, subject;
			if (prefix.StartsWith("RR")) {
				code = "КвитАрхивБГ";
				subject = "Квитанция о принятии или непринятии ЦИТТУ ФТС России архивного файла кредитной организации";
			}
			else if (prefix.StartsWith("UV")) {
				code = "Уведомление";
				subject = "Уведомление о принятии (непринятии) территориальным учреждением Банка России архивного файла кредитной организации";
			}
			else if (prefix.StartsWith("KV")) {
				code = "КвитБГ";
				subject = "Квитанция о принятии (непринятии) ЦИТТУ ФТС России электронного сообщения о выданных банковских гарантиях";
			}
			else if (prefix.StartsWith("EDBG")) {
				code = "Решение";
				subject = "Решение об отказе в принятии/освобождении от обязательств по банковской гарантии";
			}
			else
				throw new Exception("Неизвестный префикс файла");

			doc.init("ФТСБГ", code, "", filename, subject, sender.Id, currentAccount.Id, "RECEIVED");

			doc.isIncoming = true;
			doc.isServiceMessage = doc.Code != "Решение";
			doc.transferDate = doc.createDate;
			return doc;
		}

		/// <summary>
		/// Запускать архиватор Arj32
		/// </summary>
		/// <param name="arjname"></param>
		/// <param name="dir"></param>
		private int unarj(string arjname, string dir) {
			// Archive and target paths are quoted so that folders with spaces still work. The
			// extracted files land in UnArj.
			string argument = "x -y \"" + arjname + "\" \"" + dir + "\" *.*";
			ProcessStartInfo pInfo = new ProcessStartInfo(arjExePath, argument);
			RennefenLogger.info(arjExePath + " " + argument);
			Process p = new Process();
			p.StartInfo = pInfo;
			p.StartInfo.UseShellExecute = true;
			// UseShellExecute starts Arj32 in its own window. WaitForExit blocks until it ends, so
			// unpacked files are complete before processing starts.
			p.Start();
			p.WaitForExit();
			// On failure the user sees this message and then the yes/no dialog in receiveMail.
			if (p.ExitCode != 0)
				showErrorMessage("Arj32 отработал с ошибкой (код ошибки " + p.ExitCode.ToString() + "). Произведите распаковку вручную!");
			return p.ExitCode;
		}

		/// <summary>
		/// Метод определения наибольшего значения счётчика по формату yyyyMMdd_ххх
		/// только по архивам, выгруженным в текущей сессии обмена (за текущий день), отправленных за последние 3 дня
		/// </summary>
		/// <param name="arjPrefix">Обычно это "ARHBG[_]" + currentAccount.subjectIdentifier + "[_]" + date + "[_]"</param>
		/// <returns>Имя архива или пустая строка, если не найдено</returns>
		private string getLastArjName(string arjPrefix) {
			// [_] escapes the underscore, which is otherwise a single-character wildcard in a LIKE
			// pattern. TOP 1 with ORDER BY DESC returns the highest counter only because counters
			// are zero-padded to three digits, so _010 sorts after _009. Only outgoing SENT
			// documents transferred within the last three days are searched.
			string query = GenericArmFolders.resolveVariables("SELECT TOP 1 HEADER_VALUE FROM DOC_HEADERS WHERE HEADER_NAME='ArjName' AND HEADER_VALUE LIKE @param1 " +
				"AND HEADER_DOC_ID IN (SELECT DOC_ID FROM ${V_OUT_DOCS} WHERE DOC_INCOMING=0 AND DOC_STATE='SENT' AND DOC_TRANSFER_DATE>=getDate()-3) " +
				"ORDER BY HEADER_VALUE DESC");
			return DBHelper.executeScalar<string>(query, new object[] { arjPrefix + "%" });
		}

		// ЭКСПОРТ файлов
		protected override bool transferOutcomingDocuments(List<CourierDocument> docsToSend) {
			// An empty list returns true without creating any folder or archive.
			if (docsToSend.Count == 0)
				return true;

			CourierGUI gui = CourierGUI.Instance;
			ICourierFilestore store = CourierEngine.Instance.getFileStore();

			string exchangeDir = engine.LocalOrganization.getExtProperty("FTSExchangeDir");
			string cat = string.IsNullOrEmpty(exchangeDir) ? "" : Path.Combine(exchangeDir, "Out");
			if (string.IsNullOrEmpty(cat)) {
				gui.showWarningMessage("Вы не указали в настройках каталог обмена!", null);
				return false;
			}
			if (!Directory.Exists(cat))
				Directory.CreateDirectory(cat);

			// Today's date in yyyyMMdd forms part of both the subfolder name and the archive name.
			string date = DateTime.Now.ToString("yyyyMMdd");
			// Подыскиваем свободное значение...
			string lastArjName = getLastArjName("ARHBG[_]" + currentAccount.subjectIdentifier + "[_]" + date + "[_]");
			RennefenLogger.infoDevMode("Имя последнего созданного за сегодня архива: " + lastArjName);
			// The counter follows the last one found. For example, ..._<date>_007.arj loses its
			// extension, splits on '_' to give "007", parses as 7 and yields 8. A non-numeric tail
			// leaves 1.
			int newValue = 1;
			if (!string.IsNullOrEmpty(lastArjName)) {
				try {
					lastArjName = Path.GetFileNameWithoutExtension(lastArjName);
					string sCount = lastArjName.Split('_').Last();
					int iCount;
					if (int.TryParse(sCount, out iCount))
						newValue += iCount;
				}
				catch (Exception e) {
					RennefenLogger.warn("Не удалось определить последнее значение счетчика из результатов запроса к БД: " + e.Message);
				}
			}

			// Но при этом следим, что архив и каталог подлежащих архивации файлов - не существуют с таким именем
			// (если существуют - с увеличением на 1 ищем свободное имя). Это необходимо, чтобы не учитывать тех архивов, принадлежащих 
			// текущему дню, что были отправлены ранее запросом getLastArjName (если такого вообще нет - заепить :)
			string subcat = Path.Combine(cat, date + "_" + TextUtils.addLeadingZeros(newValue, 3)); // '..._id', если существуют
			string currentArjName = "ARHBG_" + currentAccount.subjectIdentifier + "_" + date + "_" + TextUtils.addLeadingZeros(newValue, 3) + ".arj"; // '...id.arj', если существует

			// Numbers whose subfolder or archive already exists on disk are skipped, so earlier
			// output from today is never overwritten. The three-digit format limits the counter to
			// 999.
			while (Directory.Exists(subcat) || File.Exists(Path.Combine(cat, currentArjName))) {
				newValue++;
				if (newValue > 999)
					throw new Exception("Счетчик превысил 999!");

				subcat = Path.Combine(cat, date + "_" + TextUtils.addLeadingZeros(newValue, 3));
				currentArjName = "ARHBG_" + currentAccount.subjectIdentifier + "_" + date + "_" + TextUtils.addLeadingZeros(newValue, 3) + ".arj";
			}
			//------------------------------------

			Directory.CreateDirectory(subcat);

			int i = 0;
			// This only warns. The loop below enforces the cap by stopping at MAX_OUT_NUM.
			if (docsToSend.Count > MAX_OUT_NUM) {
				gui.showWarningMessage("Количество документов для формирования исходящего архива (" + docsToSend.Count + ") превышает лимит в " + MAX_OUT_NUM +
					" файлов, установленный Требованиями Формата.\r\nСейчас будет сформирован архив из максимально допустимого числа файлов, остальные будут выгружены в следующих сессиях обмена.\r\nВы можете инициировать следующий сеанс обмена как сразу после завершения этого, так и по достижении достаточного количества новых исходящих документов.", null);
			}

			foreach (CourierDocument doc in docsToSend) {
				i++;
				if (i > MAX_OUT_NUM) {
					break;
				}
				// Progress is computed against the full count, so with more than MAX_OUT_NUM
				// documents it stops short of 100.
				GenericArmGUI.showProgressForm("Экспорт файла " + doc.filename, 100 * i / docsToSend.Count());
				byte[] content = store.readFile(doc.Id, doc.filename, true);

				File.WriteAllBytes(Path.Combine(subcat, doc.filename), content);				
				List<CourierSignature> signatures = doc.getSignatures(false, false);
				// For a Гарантия that needs a signature, exactly one signature is expected, and a
				// different count only warns. If no signature is needed, all signatures are
				// dropped so that no .sign file is written.
				if (doc.Code == "Гарантия") {
					bool signNeeded = isSignNeeded(content);
					if (signNeeded) {
						if (signatures.Count != 1) {
							gui.showWarningMessage("Файл " + doc.filename + " имеет неверное число подписей (" + signatures.Count + ")." +
								"\r\nОн будет выгружен, но его корректная обработка приемным комплексом не гарантирована.", null);
						}
					}
					else {
						signatures.Clear(); // in case there are some redundant signatures
					}
				}
				// Only the first signature is written, as <base name>.sign next to the document.
				if (signatures.Count > 0)
					File.WriteAllBytes(subcat + "/" + Path.GetFileNameWithoutExtension(doc.filename) + ".sign", signatures[0].File);

				// The document is marked SENT and given the ArjName header before packing. If the
				// archiver then fails, getLastArjName already sees this name, which is why the
				// message asks for manual packing under exactly that name.
				doc.updateDocState("SENT");
				XmlNode docNode = doc.getDocumentXmlNode();
				doc.addXmlDocHeader(docNode, "ArjName", currentArjName, true);
				doc.updateDocContentXML(docNode.OwnerDocument);
				doc.transferDate = DateTime.Now;
				doc.update();
				doc.addDocHistoryItem("INFO", "MAIL", "Файл экспортирован для отправки в ФТС");
			}

			GenericArmGUI.showProgressForm("Архивация в файл " + currentArjName + "...", -1);
			// Packs everything in the numbered subfolder into the archive in Out. The subfolder is
			// left in place afterwards, so that counter stays taken on disk.
			string argument = "a -e \"" + Path.Combine(cat, currentArjName) + "\" \"" + Path.Combine(subcat, "*.*") + "\"";
			ProcessStartInfo pInfo = new ProcessStartInfo(arjExePath, argument);
			RennefenLogger.info(arjExePath + " " + argument);
			Process p = new Process();
			p.StartInfo = pInfo;
			p.StartInfo.UseShellExecute = true;
			p.Start();
			p.WaitForExit();
			GenericArmGUI.hideProgressForm();
			if (p.ExitCode == 0)
				gui.showMessage("Архив сформирован!", null);
			else
				showErrorMessage("Архиватор отработал с ошибкой (код ошибки " + p.ExitCode.ToString() + "). Произведите архивацию вручную, он ОБЯЗАТЕЛЬНО должен иметь наименование " + Path.GetFileName(currentArjName) + "!");
			// Returns true whatever the archiver's exit code was.
			return true;
		}

		/// <summary>
		/// Определить, нужно ли обрабатывать подпись, иначе в этом случае ФТС будет возвращать ошибку неверной подписи. 
		/// Обрабатывать подпись необходимо только для гарантий, вид которых отличен от 0
		/// </summary>
		/// <param name="content"></param>
		/// <returns></returns>
		private bool isSignNeeded(byte[] content) {
			// No signature is needed when the local organization does not use a signing
			// certificate. Otherwise, one is needed when the root's ВидГарант attribute differs
			// from "0".
			if (!engine.LocalOrganization.isSignCertUsed())
				return false;
			XmlDocument getDoc = new XmlDocument();
			// A null XmlResolver stops the parser from fetching external DTDs or entities
			// referenced by the document.
			getDoc.XmlResolver = null;
			using (MemoryStream ms = new MemoryStream(content)) {
				getDoc.Load(ms);
			}
			string vidGarant = XmlUtil.getAttrValue(getDoc.DocumentElement, "ВидГарант");
			return vidGarant != "0";
		}
	}
}
