/*
 * Provides two action plugins for viewing reference data. ReferencePlugin opens a ReferenceForm
 * dialog for the category named in the parameter, or for the engine's default category when the
 * parameter is empty. If neither gives a category name, it hands over to ReferencesPagePlugin.
 * ReferencesPagePlugin builds an HTML page listing every reference category, writes it to
 * tmp/page.htm and opens it in the GUI. The link for each category puts the category name after a
 * REFERENCE action marker in its href.
 */
#pragma warning disable 1591

using System;
using System.Text;
using System.IO;
using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.util;
using Courier.NET.GUI;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using MelveLin.GUI;

namespace Courier.NET.standard_actions
{
    /** Просмотр справочника
     * */
    [Plugin()]
    public class ReferencePlugin : IActionPlugin
    {
        /** Executes action
         * @param engine - GenericArmEngine
         * @param parameter - plugin's parameter
         * */
        public bool execute(GenericArmEngine engine, string parameter)
        {
            // The engine must be a CourierEngine: otherwise the as cast yields null and the
            // overload below uses it without a check.
            return execute(engine as CourierEngine, parameter);
        }

        CourierEngine engine = null;

        /** Executes action
        * @param engine - CourierEngine
        * @param parameter - plugin's parameter
        * */
        public bool execute(CourierEngine engine, string parameter)
        {
            this.engine = engine;
            // The form is disposed when the using block ends, even on the branch that never shows
            // it.
            using (ReferenceForm view = new ReferenceForm())
            {
                view.Engine = engine;

                    // An explicit parameter always wins over the configured default category.
                    if (String.IsNullOrEmpty(parameter))
                        parameter =  engine.ReferenceCategories.DefaultRefCategory;

                    // Still empty means no default category is configured, so the list page of all
                    // categories is shown instead of the dialog.
                    if (String.IsNullOrEmpty(parameter))
                    {
                        ReferencesPagePlugin pg = new ReferencesPagePlugin();
                        pg.execute(engine, parameter);
                    }
                    else
                    {
                        view.CategoryName = parameter;
                        view.showViewDialog();
                    }
               
                // Both branches report success.
                return true;
            }
        }



    }


    /**
     * Plugin for references page.
     * */
    [Plugin()]
    public class ReferencesPagePlugin : IActionPlugin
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
            showReferencesPage();
            return true;
        }


        CourierEngine engine = null;

        private void showReferencesPage()
        {
            // Uses the CourierEngine singleton rather than the engine passed to execute.
            this.engine = CourierEngine.Instance;

            // For organization type T, the path ".../html/references.htm" becomes
            // ".../html/references_T.htm"; that file replaces the general template only if it
            // exists.
            string templatePath = Application.StartupPath + "/html/references.htm";
            // Пользовательский файл с ссылками    
            if (File.Exists(templatePath.Replace(".htm", "_" + this.engine.LocalOrganization.type + ".htm")))
            {
                templatePath = templatePath.Replace(".htm", "_" + this.engine.LocalOrganization.type + ".htm");
            }
            
            // Code page 1251 is used both for reading the template and for writing the result, so
            // Cyrillic text keeps one encoding.
            StreamReader sr = new StreamReader(templatePath, Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder();
            StringBuilder input = new StringBuilder(sr.ReadToEnd());

            // Adds one link per category, in enumeration order, each followed by blank lines; with
            // no categories the placeholder is replaced by an empty string.
            foreach (CourierReferenceCategory category in engine.ReferenceCategories.Categories)
            {
                sb.AppendLine("<a href=\"#cc_action_REFERENCE " + category.Name + "\">" + category.Title + "</a>");
                sb.AppendLine("<br/><br/>");
            }

            input.Replace("###references###", sb.ToString());

            String data = input.ToString();

            sr.Close();

            // tmp/page.htm is the shared page file that the create-document and online-service
            // actions also overwrite.
            StreamWriter wr = new StreamWriter(Application.StartupPath + "/tmp/page.htm", false, Encoding.GetEncoding(1251));
            wr.Write(data);
            wr.Close();
            this.engine.getGUI().openUrl(Application.StartupPath + "/tmp/page.htm");

        }

    }



   
}

#pragma warning restore 1591
