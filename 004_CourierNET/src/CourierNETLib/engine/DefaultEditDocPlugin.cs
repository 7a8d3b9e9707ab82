/*
 * Handles editing, viewing and previewing of a stored document and its attachments, working
 * through the inherited `document` and `engine` fields. `edit()` finds a form through the plugins
 * manager and loads the document XML. The form edits the "Документ" node in place, then the new
 * state goes to the database and the whole XML is re-serialized in Windows-1251 and stored. The
 * view methods pick a display path by file extension, and the preview methods enrich the XML with
 * DB fields, sender/receiver ids and a mail journal before XSLT. Subclasses customise behaviour
 * through virtual hooks such as `beforeEdit`, `afterEdit`, `getContentInWin1251` and
 * `extraCheckAfterEdit`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography.Pkcs;
using MelveLin.GUI;
using MelveLin.util;
using MelveLin.engine;
using Courier.NET.GUI;
using Courier.NET.DB;
using Courier.NET.VisualComponents;
using CourierNETLib.GUI;

namespace Courier.NET.engine
{
	public class DefaultEditDocPlugin : GenericDocPlugin, IEditDocPlugin
	{
        public bool IsAddingSignaturesToViewNeeded { get;set; }
        /// <summary>
        /// Text of the confirmation dialog that `editDocument` shows before raw editing; if the
        /// user declines, `editDocument` returns false and nothing is read or written.
        /// </summary>
        protected string directEditWarningMsg = "Прямое редактирование документов формализованной отчетности КАТЕГОРИЧЕСКИ НЕ РЕКОМЕНДУЕТСЯ!\r\n" +
            "Помните, что ручное редактирование кода НО-получателя, КНД, Версии, периода отчетности и некоторых иных параметров НЕ ДОПУСКАЕТСЯ, так как приведет к практически гарантированному отказу в приеме документа в НО.";
        public DefaultEditDocPlugin() : base()
        {
            
        }

        /**
         * Редактирует документ
         */
        public virtual bool edit() {
            // найти форму редактирования
            CourierDocumentBaseForm form = (CourierDocumentBaseForm)engine.PluginsManager
				.getDocFormPlugin(document.docType, document.Code, document.version);
			
			// A null result means no edit form is registered for this type, code and version; the
			// document is left untouched and the caller gets false.
			if (form == null) {
				MessageBox.Show("Не удалось найти форму редактирования для документа "
				                +document.docType+" "+document.Code+" "+document.version);
				return false;
			}
			
			// настроить и показать форму проверки редактирования
			form.EditMode = CourierDocumentBaseForm.FormEditMode.EDIT;
			form.init(engine);
			
			form.Document = document;
			
            // The document XML is parsed once here; the form later edits `docnode` in place, and
            // because that node belongs to `doc`, its changes appear when `doc` is serialized
            // further down.
            XmlDocument doc = new XmlDocument();
            string xml = document.getDocContentXML();
            doc.LoadXml(xml);
            // The search covers every descendant of the root, not only direct children; if no
            // "Документ" element exists, the `XmlNodeList` indexer gives null and that null is
            // passed to the form.
            XmlNodeList tmpnodes = doc.DocumentElement.GetElementsByTagName("Документ");
            XmlNode docnode = tmpnodes[0];
			
			// Runs after the form has its document and engine but before editing starts, so
			// overrides can prefill the form.
			beforeEdit(form);
			
			// редактировать
			if (!form.edit(docnode)) return false;
			
			document.description = form.Description;
			document.lastEditedDate = DateTime.Now;
			// A form with errors puts the document back to DRAFT; otherwise the checked state
			// comes from the document plugin. The `as` cast requires that plugin to be a
			// `DefaultDocumentPlugin`, otherwise it yields null and the call throws.
			document.state = form.HasErrors ? "DRAFT" : (document.getDocPlugin() as DefaultDocumentPlugin)
                .getCheckedDocState();
			
			
			// Called after the state is set but before the database update and XML serialization,
			// so overrides can still change document fields or the edited node.
			afterEdit(form, docnode);
			
			// сохранить в БД
			document.update();
			
			// сохранить в файл
	        MemoryStream ms = new MemoryStream();
	        // Serializes into memory in Windows-1251 and then decodes with the same encoding, so
	        // the stored string matches the bytes written.
	        XmlWriter w = new XmlTextWriter(ms, Encoding.GetEncoding("Windows-1251"));
	        doc.WriteTo(w);
	        // Without the flush, bytes buffered in the writer would be missing from the stream.
	        w.Flush();
	        // Rewinds the stream so the reader starts at the beginning rather than at the end of
	        // the written data.
	        ms.Position = 0;
	        StreamReader sr = new StreamReader(ms, Encoding.GetEncoding("Windows-1251"));
	        xml = sr.ReadToEnd();
	        document.updateDocContentXML(xml);
			
			// напоминаю: если использовать updateDocStateWithDate("MODIFIED", "DOC_LAST_EDITED_DATE");
			// то в случае ошибки в checkDocument, mustFinishEditing будет бесконечно зацикливаться.
	        document.updateDocStateWithDate(document.state, "DOC_LAST_EDITED_DATE");
			
			// The history entry is added only after content and state have been saved.
			document.addDocHistoryItem("INFO", "EDIT", "Документ отредактирован");
			
			
			return true;
		}
		
		/**
		 * This method is to override in various plugins to pass some data
		 * from form to form
		 */
	    protected virtual void beforeEdit(CourierDocumentBaseForm form) { }
	    
	    /**
		 * Извлекает значения полей из формы и формирует xml-файл
		 * для последующей пересылки в НИФНС
		 * dont forget to call form.fillCommandParams(father)!
		 */
		public virtual XmlDocument generateXMLForTransport(CourierDocumentBaseForm form) {
			// The base implementation builds no transport XML and returns null; plugins that send
			// documents must override it.
			return null;
		}


        /**
		 * This method is to override in various plugins to pass some data
		 * from form to form
		 */
        protected virtual void afterEdit(CourierDocumentBaseForm form, XmlNode docnode) { }
	
		/**
		 * Показывает содержимое документа
		 */
		public virtual void view() {
			// Extensions are compared after lowercasing, so "A.TXT" takes the text branch. Text
			// files are wrapped as HTML, HTML files are shown directly and RTF opens in the shell.
			// Anything else is treated as XML: DB fields are appended to the document node's owner
			// before the GUI shows it.
			if (document.filename.ToLower().EndsWith(".txt")) {
				viewTextAsHtml();
			} 
			else if (document.filename.ToLower().EndsWith(".html") || document.filename.ToLower().EndsWith(".htm")) {
				engine.getGUI().showDocumentAsHtml(document, document.getDocContent());
			}
			else if (document.filename.ToLower().EndsWith(".rtf")) {
				CourierEngine.viewInShell(document);
			}
			else {
				addDBFieldsToDocXMLContent(document.getDocumentXmlNode().OwnerDocument);
				engine.getGUI().showDocument(document);
			}
		}
		
		public void viewTextAsHtml() {
			// Bytes pass through `getContentInWin1251`, are decoded as code page 1251, filtered by
			// `HTMLHelper` and wrapped in a page that declares windows-1251 and a relative
			// stylesheet. The result is re-encoded as 1251 so the bytes match the declared
			// charset.
			string text = Encoding.GetEncoding(1251).GetString(getContentInWin1251(document.getDocContent()));
			text = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\" />"
                    +"<link rel=\"Stylesheet\" type=\"text/css\" href=\"../html/style.css\"/></head><body>"
				+ HTMLHelper.filterHTML(text, false, false)+"</body></html>";
			engine.getGUI().showDocumentAsHtml(document, Encoding.GetEncoding(1251).GetBytes(text));
		}

        /**
         * Переводит документ в html формат, выводя в файл, имя которго передается в параметре
         */
        public virtual bool generateHtmlIfPossible(string outHtmlFileName) {
            // The default produces no HTML; a false result tells the caller that no file was
            // written.
            return false;
        }

        /**
         * Переводит документ-вложение в html формат, выводя в файл, имя которго передается в параметре
         */
        public virtual bool generateHtmlForAttachmentIfPossible(CourierAttachment att, string outHtmlFileName) {
            return false;
        }
	
		/**
		 * Сохраняет вложение в tmp и открывает с помощью shell
		 */
		public virtual void viewAttachment(CourierAttachment attachment
            , string parameter) {
			// The temp name keeps the base name but takes its extension from `getExtension`, so
			// "report.info" becomes "report.txt" while "scan.pdf" stays "scan.pdf".
			string file1 = Path.GetFileNameWithoutExtension(attachment.FileName);
			string extension = getExtension(attachment.FileName);
			file1 += extension;
			
			string file = Path.Combine(Path.GetTempPath(), file1);
			
			try {
	          	// Attachments below 64 MiB (67,108,864 bytes) are loaded into memory and written
	          	// here. If a file with that name already exists, a GUID prefix makes the name
	          	// unique. Larger attachments are written by `getFileToTmp` instead.
	          	if (attachment.Size < 64*1024*1024) {
			    	if (File.Exists(file)) file = Path.Combine(Path.GetTempPath(), TextUtils.getGUIDNoDashes() + "_" + file1);
			
					File.WriteAllBytes(file, attachment.getFile());
				} else {file = attachment.getFileToTmp();}
				
				GenericArmEngine.viewInShell(file);
			} catch(Exception e) {
				// Any failure during writing or launching is reported in a dialog, not rethrown.
				engine.getGUI().showErrorMessage("Ошибка просмотра вложения", e);
			}
		}
		
		/**
		 * Сохраняет документ в tmp как текст и открывает его
		 * во внешнем приложении
		 */
		public virtual void viewDocAsText() {
			byte[] content = document.getDocContent();
			// The content is converted by the overridable hook before being written as text.
			viewFileAsText(document.filename, getContentInWin1251(content));
		}
		
		public virtual void viewAttachmentAsText(CourierAttachment attachment) {
			
			byte[] content = attachment.getFile();
			viewFileAsText(attachment.FileName, getContentInWin1251(content));
		}
		
		
		/// <summary>
		/// Identity here; subclasses override it to convert content to Windows-1251. Every text
		/// path in this class (HTML view, text view, `openFile`, `getContentAsHtml`) passes through
		/// it.
		/// </summary>
		public virtual byte[] getContentInWin1251(byte[] content) {
			return content;
		}
		
		public virtual XmlDocument getViewContent() {
			return XmlUtil.loadFromBytes(document.getFile());
		}
		
		public virtual void viewFileAsText(string filename, byte[] content) {
			// Defaults to ".txt", so "a.xml" is saved as "a.txt" unless the user confirms
			// formatted XML, in which case it becomes "a.xml". For pdf, rtf and xls files,
			// declining the warning returns before anything is written.
			string newFilename = ".txt";
			string s = filename.ToLower();
			if (s.EndsWith(".xml")) {
                if (engine.getGUI().showConfirmDlg("Данный файл имеет тип XML.\r\nОткрыть его во внешней программе (обычно, по умолчанию - в Internet Explorer) в виде форматированного XML (для удобства просмотра)?"))
					newFilename = ".xml";
			}
			else
			if (s.EndsWith(".pdf") || s.EndsWith(".rtf") || s.EndsWith(".xls")) {
				if (!engine.getGUI().showWarningDlg("Данный файл имеет двоичный формат.\r\nОткрытие его в виде текста, скорее всего, не даст желаемого результата. Продолжить?"))
					return;
			}
			// The file goes to the engine temp folder under the original base name;
			// `File.WriteAllBytes` overwrites an existing file of the same name.
			string file = GenericArmEngine.TempPath+Path.DirectorySeparatorChar
				+Path.GetFileNameWithoutExtension(filename)+newFilename;
			File.WriteAllBytes(file, content);
			GenericArmEngine.viewInShell(file);
		}
	
		/**
		 * Готовит разметку xml
		 */
		protected virtual XmlDocument getPreviewDocXMLContent() {
			// If the document has no XML content, an empty `XmlDocument` with no root is returned.
			XmlDocument doc = new XmlDocument();
			string xml = document.getDocContentXML();
			if (xml != null) {
				doc.LoadXml(xml);
				// A failure while adding DB or extra fields is only logged, and the document is
				// returned with whatever was appended before the exception.
				try {
					addDBFieldsToDocXMLContent(doc);
					addExtraFieldsToPreviewXml(doc);
				} catch(Exception e) {
					RennefenLogger.warn("Ошибка добавления id отправителя/получателя в xml-предпросмотр: "+e.Message);
				}
			}
			return doc;
		}
		
		
		protected virtual void addExtraFieldsToPreviewXml(XmlDocument doc) {
			// appendix
			XmlUtil.setAttrValue(doc.GetElementsByTagName("Отправитель")[0], "Id", document.senderAbnId.ToString());
			XmlUtil.setAttrValue(doc.GetElementsByTagName("Получатель")[0], "Id", document.receiverAbnId.ToString());

			addJournalToPreviewXml(doc);
		}
		
		protected virtual void addJournalToPreviewXml(XmlDocument doc) {
			// The journal is appended under the root. Only history records of type MAIL become
			// entries; each carries the date as dd.MM.yyyy HH:mm:ss, the comment, a related doc id
			// when set, and a CSS colour for the XSLT.
			XmlNode journalNode = doc.CreateElement("Журнал");
			doc.DocumentElement.AppendChild(journalNode);
			
			List<CourierDocHistory> history = document.getDocHistory();
			foreach(CourierDocHistory rec in history) {
				if (rec.type != "MAIL") continue;
				XmlElement recordNode = XmlUtil.AppendNode(journalNode, "Запись", null);
				XmlUtil.setAttrValue(recordNode, "Дата", rec.date.ToString("dd.MM.yyyy HH:mm:ss"));
				XmlUtil.setAttrValue(recordNode, "Комментарий", rec.comment);
				if (rec.relDocId != null && !rec.relDocId.Equals(0))
					XmlUtil.setAttrValue(recordNode, "Связанный", ""+rec.relDocId);
					
                string color = "color:blue";
				// ERROR records are red and WARN records are brown; every other alert level stays
				// blue.
				if (rec.alertLevel == "ERROR") color = "color:red";
				else if (rec.alertLevel == "WARN") color = "color:brown";
				
				XmlUtil.setAttrValue(recordNode, "Стиль", color);
			}
		}
		 /**
         * Вставляет в XML-содержимое документа узел с реквизитами для запроса,
         * формируемый на основе полей таблицы, в которой хранится сам документ
         */
        protected virtual void addDBFieldsToDocXMLContent(XmlDocument doc) { 
			// Each non-null, non-`DBNull` database field becomes a child element named after its
			// key. DateTime values are formatted as dd.MM.yyyy HH:mm:ss and other values use
			// string concatenation.
			XmlNode node = doc.CreateElement("БД");
			doc.DocumentElement.AppendChild(node);
			foreach(string key in document.dbFields.Keys) {
				object o = document.dbFields[key];
				if (o == null || o is DBNull) continue;
				if (o is DateTime)
					o = ((DateTime)o).ToString("dd.MM.yyyy HH:mm:ss");
				XmlUtil.AppendNode(node, key, ""+o);
			}
			
			// The direct cast throws `InvalidCastException` if the document plugin is not a
			// `GenericDocPlugin`.
			string state = ((GenericDocPlugin)document.getDocPlugin()).verboseDocState();
			XmlUtil.AppendNode(node, "Статус", state);
		}
		
		/**
		 * Конвертирует xml-документ в html и показывает его
		 */
		public virtual void previewDocument() {
			// Builds the enriched preview XML and hands it to the XSLT transformer together with
			// the document.
			XsltDocTransformer.transformDocument(getPreviewDocXMLContent().OuterXml
                                                 , document, true);
		}
		
		public virtual string previewDocumentToStr() {
			string xml = getPreviewDocXMLContent().OuterXml;
			return XsltDocTransformer.transformDocumentToString(xml, document, true);
		}
		
        public virtual bool nativePreview(out string filename) {
            // The default has no native preview, so it returns false with an empty file name.
            filename = "";
            return false;
        }

#region Private helpers
        
        /**
		 * получить расширение из имени файла - для просмотра ИВ и сообщений кол-центра:
		 * desc и info приводим к txt, т.к. они текстовые,
		 * остальные расширения оставляем как есть
		 */
		protected virtual string getExtension(string filename) {
			// Returns the lowercased extension with its dot, or an empty string if there is none.
			// Extensions ending in "desc" or ".info" map to ".txt", so "msg.INFO" gives ".txt".
			string ext = Path.GetExtension(filename).ToLower();
			if (ext.EndsWith("desc") || ext.EndsWith(".info")) ext = ".txt";
			return ext;
		}
		
		/**
		 * Получить расширение для принудительно заменяемых
		 * xml-макетом расширений - вначале только txt
		 */
		protected virtual String getExtension() {
			return ".txt";
		}
		
		/**
		 * Открывает файл, сохраненный в хранилище, предварительно переписав оный в папку ./tmp
		 */
		protected virtual void openFile(string extension) {
			// Reads the stored file and treats a null read as an error. Content is converted
			// through `getContentInWin1251`, and any failure is shown in a dialog before returning
			// without opening anything.
			ICourierFilestore store = CourierEngine.Instance.getFileStore();
			byte[] bytes = null;
			try {
				bytes = store.readFile(document.Id, document.filename);
                if (bytes == null)
                    throw new Exception("Не удалось прочесть файл из хранилища (возможно, он отсутствует или поврежден)! Подробности приведены в логе.");
                bytes = getContentInWin1251(bytes);
			} catch (Exception e) {
                engine.getGUI().showErrorMessage("Ошибка открытия файла", e);
				return;
			}
			// The extension is appended to the full file name, so "doc.xml" with ".txt" becomes
			// "doc.xml.txt"; the path is kept in `tmpname` for subclasses.
			tmpname = GenericArmEngine.TempPath+Path.DirectorySeparatorChar
				+Path.GetFileName(document.filename)+extension;
			File.WriteAllBytes(tmpname, bytes);
			
			Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo { UseShellExecute = true, FileName = tmpname };
	       	proc.Start();
			try {
				// Blocks until the launched program exits, pumping UI messages every 200 ms so the
				// window keeps repainting. Any exception while polling, for example when the shell
				// start yields no process handle, ends the wait silently.
				while (!proc.HasExited) {
					Application.DoEvents();
					Thread.Sleep(200);
				}
			} catch(Exception) {}
		}
		protected string tmpname;

        /// <summary>
        /// The lists are matched exactly against the lowercased extension including its dot.
        /// Executables are refused in the default mode of `isAttachmentViewable`, and only the text
        /// list is accepted in TEXT mode.
        /// </summary>
        protected static List<string> exeExtensions = new List<string>() { ".exe", ".com", ".dll", ".bat" };
        protected static List<string> textExtensions = new List<string>() { ".txt", ".htm", ".xml", ".xsd", "xsl", ".log", ".csv", ".eml", ".msg" };

        public virtual string getContentAsHtml(byte[] content)
        {
            byte[] bytes = getContentInWin1251(content);
            // For .html/.htm files the raw content is decoded directly. Any other type is wrapped:
            // the converted bytes are filtered and placed in a page with the relative stylesheet.
            string html = Encoding.GetEncoding(1251).GetString(content);
            string s = document.filename.ToLower();
            if (!s.EndsWith(".html") && !s.EndsWith(".htm"))
                html = "<html><head><link rel=\"Stylesheet\" type=\"text/css\" href=\"../html/style.css\"/>"
                                        + "</head><body>" + HTMLHelper.filterHTML(Encoding.GetEncoding(1251).GetString(bytes))
                                        + "</body></html>";
            return html;
        }

        /*
         * Можно ли в принципе найти для аттача представление в виде xml-документа?
         * Важно - не гарантирует найдет.
         * Служит для определения - выводить ли в info-панели пункт меню "Показать содержимое файла, как XML"
         * 
         * parameter - тут: если "TEXT" - только видимое как текст - чтобы не выводить банарники в текст
         */
        public virtual bool isAttachmentViewable(CourierAttachment attachment, String parameter)
        {
            // A null attachment or file name is never viewable. With no parameter, every extension
            // except the executable list is allowed. "TEXT" (any case) allows only the text list.
            // Any other parameter, or an exception while reading the extension, gives false.
            if (attachment == null || attachment.FileName == null) return false;
 
            try
            {

                String sExtension = Path.GetExtension(attachment.FileName).ToLower();

                if (String.IsNullOrEmpty(parameter))
                {
                    if (exeExtensions.Contains(sExtension)) return false; //никогда не пускаем в тектовом режиме - так как они грузятся в аккаунтах, уровень 3
                    return true; //можно в любом
                }

                if (parameter.Equals("TEXT", StringComparison.OrdinalIgnoreCase))
                {
                    return textExtensions.Contains(sExtension);
                }

            }
            catch {}

            return false;
        }

        /**
         * Определяет, возможно ли визуализировать информацию об имеющихся подписях ЭП.
         * Для РНУ-1с эта информация попадает в XML в виде атрибутов и выводится в XSLT.
         */
        public virtual bool isAddingSignaturesInfoToXmlAvailable() { return isAddingSignaturesInfoToXmlAvailable(document.filename); }
        public virtual bool isAddingSignaturesInfoToXmlAvailable(string attName)
        {
            // Signature information is not added by default; plugins whose XSLT shows signatures
            // override this.
            return false;
        }

        protected virtual byte[] addSignaturesInfo(byte[] content, List<CourierSignature> signatures)
        {
            try
            {
                // `content` is reassigned only after `saveIn1251` succeeds, so on a parse or
                // signature error the warning is shown and the original bytes are returned. In dev
                // mode a copy is also written to tmp/docwithsigninfo.xml relative to the working
                // directory.
                XmlDocument doc = new XmlDocument();
                doc.Load(new MemoryStream(content));
                addSignaturesInfoToXml(doc, signatures);
                content = XmlUtil.saveIn1251(doc);
                if (GenericArmEngine.devMode) File.WriteAllBytes("tmp/docwithsigninfo.xml", content);

            }
            catch (Exception e)
            {
                CourierGUI.Instance.showWarningMessage("Произошла ошибка при добавлении информации об ЭП: " + e.Message);
            }
            return content;
        }

        protected virtual void addSignaturesInfoToXml(XmlDocument xml, List<CourierSignature> signatures)
        {
            XmlElement tmpRoot = xml.DocumentElement;
            // Adds a Signatures_KO container under the root.
            XmlElement handlerNODE = XmlUtil.AppendNode(tmpRoot, "Signatures_KO", null);

            foreach (CourierSignature sign in signatures)
            {
                // Only signatures of this document itself are listed, meaning DocId matches and
                // RelatedDocId is null.
                if (sign.DocId != document.Id || sign.RelatedDocId != null) continue;                
                XmlElement tmpXml = XmlUtil.AppendNode(handlerNODE, "Signature_KO", null);

                SignedCms signature = new SignedCms();
                signature.Decode(sign.File);
                // The first certificate of the decoded CMS set is used. If the set is empty, the
                // indexer throws, and `addSignaturesInfo` catches that as a warning.
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = signature.Certificates[0];
                // The subject is parsed into components for the signer's name and organisation,
                // and the issuer is parsed the same way for its organisation.
                Dictionary<string,string> components = ASN1Parser.parse(cert.Subject);
                XmlUtil.setAttrValue(tmpXml, "FIO", ASN1Parser.getName(components));
                XmlUtil.setAttrValue(tmpXml, "Organization", ASN1Parser.getCompany(components));
                XmlUtil.setAttrValue(tmpXml, "StartDate", cert.NotBefore.ToString("dd.MM.yyyy"));
                XmlUtil.setAttrValue(tmpXml, "EndDate", cert.NotAfter.ToString("dd.MM.yyyy"));
                XmlUtil.setAttrValue(tmpXml, "Serial", cert.SerialNumber);
                components = ASN1Parser.parse(cert.Issuer);
                XmlUtil.setAttrValue(tmpXml, "Issuer", ASN1Parser.getCompany(components));
            }
            return;
        }

		
		/**
		 * Открыть файл на редактирование
		 */
		protected bool editDocument(Encoding enc) {
			// Only DRAFT or CHECKED documents may be edited; any other state throws rather than
			// returning false, so callers must handle the exception.
			bool editable = document.state.Equals("DRAFT")
                    || document.state.Equals("CHECKED");
            if (!editable) throw new Exception("Данный документ имеет статус, запрещающий его редактирование!");
            
            if (!GenericArmGUI.getInstance().showWarningDlg(directEditWarningMsg)) return false;
            
            EditNalogDocForm form = new EditNalogDocForm();
            
			byte[] content = null;
			ICourierFilestore store = CourierEngine.Instance.getFileStore();
			try {
				// A null read is turned into an exception so that both failure kinds end in the
				// same error dialog and a false result.
				content = store.readFile(document.Id, document.filename);
                if (content == null)
                    throw new Exception("Не удалось прочесть файл из хранилища (возможно, он отсутствует или поврежден)! Подробности приведены в логе.");
			} catch (Exception e) {
                engine.getGUI().showErrorMessage("Ошибка открытия файла", e);
				return false;
			}
            // Files over 10 MiB (10,485,760 bytes) need a second confirmation before the editor
            // opens.
            if (content != null && content.Length > 10 * 1024 * 1024)
            {
                if (!GenericArmGUI.getInstance().showWarningDlg("Размер файла отчетности составляет "+content.Length+" - ручное редактирование документов таких размеров требует наличия достаточного объема свободной оперативной памяти, и в целом не рекомендуется.\r\nОткрыть документ на редактирование?")) return false;
            }
			form.Text = "Редактирование файла "+document.filename;
			// The form edits the byte array by reference; on success `content` holds the edited
			// bytes.
			bool editSuccess = form.editDocument(getDocument(), ref content, enc);
			if (!editSuccess) return false;
			
			// Errors remain only if the form check fails and `extraCheckAfterEdit` also returns
			// true; the default returns true, so the form check alone decides. For example, a
			// failed form check with the default hook marks the document DRAFT.
			bool docStillHasErrors = !form.checkDocument(content) &&
                extraCheckAfterEdit(content);
			
			if (docStillHasErrors) 
			    if (!GenericArmGUI.getInstance().showWarningDlg("В документе выявлены ошибки!\r\nСохранить изменения (Вы можете в любой момент повторно отредактировать документ)?"))
			    	return false;
			    
            // Content is written first and then the state is set. A second update repeats the same
            // state so that it also stamps DOC_LAST_EDITED_DATE.
            engine.Filestore.writeFile(document.Id, document.filename, content);
            document.updateDocState(docStillHasErrors ? 
				"DRAFT" : (document.getDocPlugin() as DefaultDocumentPlugin).getCheckedDocState());
            
            // напоминаю: если использовать updateDocStateWithDate("MODIFIED", "DOC_LAST_EDITED_DATE");
            // то в случае ошибки в checkDocument, mustFinishEditing будет бесконечно зацикливаться.
            document.updateDocStateWithDate(document.state, "DOC_LAST_EDITED_DATE");
                        
			document.addDocHistoryItem("INFO", "EDIT", "Документ отредактирован");
			return editSuccess;
		}
		/// <summary>
		/// Hook combined with the form check; returning false makes the document count as
		/// error-free even when the form check fails.
		/// </summary>
		protected virtual bool extraCheckAfterEdit(byte[] content) {
			return true;
		}
#endregion		
	}
}
