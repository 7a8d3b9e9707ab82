/*
 * Creates documents, or shows the create-document menu page when no parameter is given. A
 * non-empty parameter is parsed as "type code version" and passed to createDocument.
 * createDocument checks the license and resolves the create-doc plugin. It then checks that the
 * plugin is available for the local organization and runs plugin.createDoc, deleting any partially
 * created document if that throws. On success it either starts the document wizard or switches the
 * GUI to a folder. The static checkLicenseIfNeeded is shared by createDocument and
 * isAvailableInCurrentMode.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using MelveLin.util;
using Courier.NET.engine;
using MelveLin.engine;
using Courier.NET.DB;
using System.IO;
using System.Xml.Schema;
using Courier.NET.GUI;
using MelveLin.db;
using CourierPluginNalogPFR.standard_actions;

using CourierNETLib;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using MelveLin.GUI;
namespace Courier.NET.standard_actions
{
    /**
     * Создание документа
     * */
    [Plugin()]
    public class StandardCreateDocAction : IActionPluginExt
    {
        /** Executes action
         * @param engine - GenericArmEngine
         * @param parameter - plugin's parameter
         * */
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        /** Executes action
        * @param engine - CourierEngine
        * @param parameter - plugin's parameter
        * */
        public bool execute(CourierEngine engine, string parameter)
        {
            if (String.IsNullOrEmpty(parameter))
            {
                string templatePath = engine.getAbnTypeRelatedFileName(Application.StartupPath + "/html/createdocument.htm");
                string data = File.ReadAllText(templatePath, Encoding.GetEncoding(1251));
                // The setting GUI/FixJQueryBugs defaults to false, which gives "none"; true gives
                // "show". The result replaces ###collapse### in the template.
                string collapse = engine.getBoolSetting("GUI", "FixJQueryBugs", false) ? "show" : "none";

                data = data.Replace("###collapse###", collapse);
                // Зальем в tmp/page.htm
                templatePath = Application.StartupPath + "/tmp/page.htm";                
                // Overwrites the same tmp/page.htm used by the other HTML pages.
                File.WriteAllText(templatePath, data, Encoding.GetEncoding(1251));
                engine.getGUI().openUrl(templatePath);
                // Only the menu page is shown and no document is created, so the result is false.
                return false;
            }
            
            // Splits on single spaces: "A B 2" gives type A, code B and version 2, while "A"
            // leaves code and version empty. Repeated spaces produce empty tokens.
            string[] pars = parameter.Split(' ');
            string type = "";
            string code = "";
            string version = "";
            try
            { 
                type = pars[0];
                if (pars.Length > 1)
                    code = pars[1];
                if (pars.Length > 2)
                    version = pars[2];
            }
            catch (Exception) { }

            return  createDocument(engine, type, code, version, docToClone: null, originalDocument: null);

            
        }

        /// <summary>
        /// Создает документ заданного типа, возвращает true в случае успеха
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="doctype"></param>
        /// <param name="code"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        /// 
        public bool createDocument(CourierEngine engine, string doctype, string code, string version,
                CourierDocument docToClone, CourierDocument originalDocument = null)
        {

            // Resolves the plugin here; the overload below would also resolve it if given null.
            return createDocument(engine, doctype, code, version, engine.PluginsManager.getCreateDocPlugin(doctype, code, version), 
                docToClone, originalDocument, null);
        }

        /// <summary>
        /// Создает документ заданного типа, возвращает true в случае успеха
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="doctype"></param>
        /// <param name="code"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool createDocument(CourierEngine engine, string doctype, string code, string version, 
                ICreateDocPlugin plugin, CourierDocument docToClone, CourierDocument originalDocument = null, Dictionary<string, object> extraParams = null)
        {

            // The license check runs before anything else, so an unlicensed user never reaches
            // plugin lookup.
            if (!checkLicenseIfNeeded())
            {
                CourierGUI.Instance.showWarningMessage("Данное действие недоступно по причине отсутствия или просроченности лицензии.");
                return false;
            }

            // получим плагин создания документа, если не был задан
            if (plugin == null)
                plugin = engine.PluginsManager.getCreateDocPlugin(doctype, code, version);

            // если переплагинивают выбор задач - то нужно знать исходный документ
            if (originalDocument != null && plugin is DefaultCreateDocPlugin)
            {
                (plugin as DefaultCreateDocPlugin).originalDocument = originalDocument;
            }

            CourierAbonent org = engine.LocalOrganization;


            // получим набор задач с проверкой для организации отправителя
            if (!plugin.isAvailableForAbonent(org))
            {
                // The warning names the requested type, code and version together with the sender
                // organization's type, code and name.
                engine.getGUI().showWarningMessage("Создание данного типа (" + doctype + " " + code + " " + version + ") документов недоступно для выбранной организации-отправителя " + org.type + " " + org.code + " " + org.Name);
                return false;
            }


            // создаем документ            
            CourierDocument doc;

            int? ret;
            try
            {
                // A null result ends with false and no cleanup or message.
                ret = plugin.createDoc(doctype, code, version, docToClone, extraParams);
                if (ret == null)
                    return false;
            }
            catch (Exception ex)
            {
                // After an exception, any document the plugin already made is deleted with its
                // dependencies before the error is shown, so no half-built document stays behind.
                doc = plugin.getDocument() as CourierDocument;
                if (doc != null)
                    doc.deleteWithDependencies();


                CourierGUI.Instance.showErrorMessage("Ошибка создания документа", ex);
                return false;
            }

            // Success needs both a non-null createDoc result and a document from the plugin.
            doc = plugin.getDocument() as CourierDocument;
            if (doc == null)
                return false;

            //Приехали!
            IGenericArmDocumentPlugin docPlugin = engine.PluginsManager.getDocPlugin(doc);

            //Запустим помощника только если документ создается с возможностью отправки
            //(т.е. изначально это не черновик).
            if (
                    docPlugin.isActionEnabled("SIGN") //документ можно отправить
                    && engine.getSetting("GUI", "WizardMode", "true").Equals("true", StringComparison.OrdinalIgnoreCase) //помощник разрешен
                    && plugin.getDocument() != null // и документ создался успешно
                )
            {
                // Only the exact state "CHECKED" starts the wizard; any other state only shows a
                // warning.
                string state = plugin.getDocument().state;
                if (state != "CHECKED") //помощник не должен запускаться при проблемах ФЛК? Поскольку оттуда можно сделать новый документ (и бесконечный цикл возникнет).
                {
                    CourierGUI.Instance.showWarningMessage("Поскольку документ не прошел проверку ФЛК, Помощник не будет запущен.\r\nОткройте документ на редактирование и устраните ошибки, а затем запустите Помощника вручную!");
                }
                else
                {
                    CourierDocWizard w = new CourierDocWizard(plugin.getDocument() as CourierDocument);
                    w.Run();
                }
            }
            else
            {
                CourierGUI gui = engine.getGUI();
                // Documents without a SIGN action, or runs with WizardMode off, go to a folder
                // chosen from the document state; this base class always returns DRAFT.
                string goga = getDefaultGoToFolder(doc.state);
                gui.selectGUIFolder(goga);
            }

            // Returns true even when the wizard was skipped with a warning.
            return true;
        }

        /// <summary>
        /// Subclasses can override this to choose the folder from the state.
        /// </summary>
        protected virtual string getDefaultGoToFolder(string state)
        {
            return "DRAFT";
        }



        public bool isAvailableInCurrentMode()
        {
            return checkLicenseIfNeeded();
        }


        /// <summary>
        /// Static and based on the engine singleton. Returns false if the license check fails, and
        /// otherwise false only when the local organization type is "АлкоКлиент". An exception
        /// while reading the organization type falls through to true.
        /// </summary>
        public static bool checkLicenseIfNeeded()
        {
            CourierEngine engine = CourierEngine.Instance;
            bool lic = engine.checkCurrentLicense();
            if (!lic) return false;

            //АлкоКлиент документы не создает
            try
            {
                return engine.LocalOrganization.type != "АлкоКлиент";
            }
            catch { }

            return true;
        }
    }
}
#pragma warning restore 1591
