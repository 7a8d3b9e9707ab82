/*
 * Creates a new draft document through an editing form and stores it in the database together with
 * its XML content. Every createDoc overload funnels into the four-argument version, which loads
 * the edit form, builds a document addressed from and to the local organization, and generates its
 * XML. The form then either fills the body automatically, when setAutoCreateMode was called
 * beforehand, or lets the user edit it, and a cancel returns null. The form, the document and the
 * auto-fill flags are shared state for one call, and subclasses adjust the flow through the
 * virtual hooks and getRecipientId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Courier.NET.VisualComponents;
using System.IO;
using MelveLin.util;
using System.Xml;
using Courier.NET.DB;
using System.Windows.Forms;
using MelveLin;

namespace Courier.NET.engine
{
    [CourierDocPluginAttribute]
    public class DefaultCreateDocPlugin : GenericDocPlugin, ICreateDocPlugin
    {

        public CourierDocument originalDocument { get; set; }

        /// <summary>
        /// Passed to document.init as the initial description, then replaced by form.Description
        /// just before the insert.
        /// </summary>
        protected string docDescription = "Текстовый файл";

        protected CourierDocumentBaseForm form;

        /// <summary>
        /// These three are set together by setAutoCreateMode and never reset here, so every later
        /// createDoc on the same instance also auto-fills.
        /// </summary>
        protected bool isAutoFillMode = false;
        protected bool isAutoFillManualOK = false;
        protected Action<CourierDocumentBaseForm> autoCreateAction = null;

        /// <summary>
        /// Uses the plugin's own docType, code and version, with no document to clone.
        /// </summary>
        public virtual int? createDoc()
        {
            return createDoc(docType, code, version);
        }

        public virtual int? createDoc(string doctype, string code, string version)
        {
            return createDoc(doctype, code, version, null);
        }

        /// <summary>
        /// Must be called before createDoc. With autoFillManualOK true the filled form is shown
        /// modally for confirmation; otherwise OK is pressed in code.
        /// </summary>
        public void setAutoCreateMode(Action<CourierDocumentBaseForm> autoCreateAction, bool autoFillManualOK)
        {
            this.autoCreateAction = autoCreateAction;
            this.isAutoFillManualOK = autoFillManualOK;
            this.isAutoFillMode = true;
        }

        public static bool isCheckRcptByDomainNeeded()
        {
            return CourierEngine.Instance.getBoolSetting("MailServer", "FilterRcptByDomain", true);
        }

        public virtual int? createDoc(string doctype, string code, string version, CourierDocument docToClone,
                Dictionary<string, object> parameters)
        {
            // Stored before delegating, so that setExtraParams in the next overload can read them.
            extraParams = parameters;
            return createDoc(doctype, code, version, docToClone);
        }

        public virtual int? createDoc(string doctype, string code, string version, CourierDocument docToClone)
        {
            setExtraParams();

            // When no form is registered for the type, a message is shown and null is returned
            // before any document exists.
            form = loadDocEditForm(doctype, code, version);
            if (form == null)
            {
                MessageBox.Show("Не удалось найти форму редактирования для документа " + doctype + " " + code + " " + version);
                return null;
            }
            form.init(engine);

            document = new CourierDocument(engine.getDBConnection(), engine);
            // The file name is a dash-free GUID plus ".txt", for example "3f2a…e1.txt"; the sender
            // and the receiver are both the local organization.
            document.init(doctype, code, version, TextUtils         .getGUIDNoDashes() + ".txt", docDescription,
                engine.LocalOrganization.Id, //отправитель
                engine.LocalOrganization.Id, //получатель
                "DRAFT");


            selectGroupForPrimaryDocument(false, isDocGroupAutoSelectable());


            // The body node comes from this xml, so everything the form saves into body ends up in
            // the content written below.
            XmlDocument xml = document.generateXmlHeaders();


            XmlNode body = document.getDocumentXmlNode(xml); //текущий документ как составная часть комплекса (отправляемого документа)
            XmlUtil.setAttrValue(body, "Источник", "CREATED"); //признак документа созданного из интерфейса

            if (docToClone != null)
            { //для квитанции ошибок клонируем тело из ошибочного документа
                copyDocNodeFromClone(docToClone, body);
            }




            form.Document = document;
            // Runs after form.Document is set and before any filling or editing.
            beforeDocumentEdit(form);

            ///разница начинается тут от создания без редактирования и с интерактивным редактированием
            if (isAutoFillMode)
            {

                form.autoCreate(body, autoCreateAction);

                if (isAutoFillManualOK)
                {
                    form.ShowDialog();
                }
                else
                {
                    // Shown non-modally so that OK can be triggered in code; if that check fails,
                    // the form becomes a dialog for the user to correct.
                    form.Show();
                    form.Activate();
                    if (!form.onOKBtnClick())
                    {
                        form.hideAndShowAsDialog();
                    }
                    else
                    {
                        // Set by hand so that the DialogResult check below treats the automatic OK
                        // like a real one.
                        form.IsOKCancelPressed = true;
                        form.DialogResult = DialogResult.OK;
                    }
                }

                // Only an OK result copies the form into body; otherwise nothing is inserted and
                // null is returned.
                if (form.DialogResult == DialogResult.OK)
                {
                    form.saveToXML(body);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // A false result from edit also returns null with nothing stored.
                if (!form.edit(body))
                {
                    return null;
                }
            }

            document.receiverAbnId = getRecipientId(form);

            beforeDocumentInserted(form);
            document.description = form.Description;
            //добавляем в базу
            document.state = form.HasErrors ? "DRAFT" : "CHECKED";
            document.insert();

            //вставляем содержимое xml в базу
            var xstr = new MemoryStream();
            // The XML is written into memory in Windows-1251 and read back with the same encoding.
            var xtw = new XmlTextWriter(xstr, Encoding.GetEncoding(
                               "Windows-1251"));
            xml.WriteTo(xtw);
            xtw.Flush();
            // Rewinding is required; without it ReadToEnd starts at the end and returns an empty
            // string.
            xstr.Position = 0;
            var sr = new StreamReader(xstr, Encoding.GetEncoding(
                "Windows-1251"));
            string str = sr.ReadToEnd();
            document.insertDocContentXML(str);

            afterDocumentInserted(form);

            if (isAutoFillMode)
            {
                // Closes a form still left open in auto mode, and any exception from Close is
                // ignored.
                if (form.Visible)
                {
                    try
                    {
                        form.Close();
                    }
                    catch
                    {
                    }
                }
            }

            return document.Id;

        }

        /**
         * можно переопределить метод и использовать параметры в методе
         */
        protected virtual void setExtraParams()
        {
        }

        /**
         * только если нужно отправлять
         */
        public virtual void addExchangeIdAttribute(CourierDocument doc, XmlDocument xml)
        {
            // The attribute is placed on the node located through this plugin's document, while
            // its value is doc.GUID.
            XmlUtil.setAttrValue(document.getDocumentXmlNode(xml), "идентификаторДокументооборота", doc.GUID);
        }

        protected virtual void beforeDocumentEdit(CourierDocumentBaseForm form)
        {

        }

        /// <summary>
        /// By default the recipient is the local organization itself, the same as the sender.
        /// </summary>
        protected virtual int getRecipientId(CourierDocumentBaseForm form)
        {
            return engine.LocalOrganization.Id;
        }

        protected virtual void afterDocumentInserted(CourierDocumentBaseForm form)
        {

        }

        protected virtual void beforeDocumentInserted(CourierDocumentBaseForm form)
        {

        }

        public virtual XmlDocument generateXMLForTransport(CourierDocumentBaseForm form)
        {
            //no complex transport for one document
            return null;
        }


        protected virtual CourierDocumentBaseForm loadDocEditForm(string doctype, string code, string version)
        {
            // The plugin found for the type is cast to a form and switched to ADD mode.
            CourierDocumentBaseForm frm = (CourierDocumentBaseForm)engine.PluginsManager.getDocFormPlugin(doctype, code, version);
            if (frm == null)
            {
                return null;
            }
            frm.EditMode = CourierDocumentBaseForm.FormEditMode.ADD;
            return frm;
        }

        protected virtual void chooseDefaultRecipient(List<CourierAbonent> rcpts, ComboBox RcptBox)
        {
            // Selects the first abonent whose code equals the local organization's КодНО; if none
            // matches, the selection is left unchanged.
            var ourCode = engine.LocalOrganization.getExtProperty("КодНО");
            for (var i = 0; i < rcpts.Count; i++)
            {
                var abn = rcpts[i];
                if (abn.code == ourCode)
                {
                    RcptBox.SelectedIndex = i;
                    return;
                }

            }
        }

        public virtual bool isAvailableForAbonent(CourierAbonent abn)
        {
            // Only abonents of type "НП" or "КлиентСФ" qualify.
            return abn.type.Equals("НП") || abn.type.Equals("КлиентСФ");
        }
    }
}
