/*
 * Renders a local HTML page for the current user. execute takes the page template from
 * getPageTemplate and fills its ###...### placeholders with organization, user and application
 * data. It then lets subclasses add more through addExtraInfo and writes the result in code page
 * 1251 to tmp/page.htm without opening it. Templates are read once and cached: the layout and the
 * chat window fragment in static fields, and page templates per instance, keyed by mode, page name
 * and organization type. The template loaders use the engine field that execute assigns first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using System.IO;
using MelveLin.util;

namespace CourierPluginStandard.standard_actions
{
    public abstract class ShowLocalPagePlugin : IActionPluginExt
    {
        protected Courier.NET.engine.CourierEngine engine;

        /// <summary>
        /// Per-instance cache of finished page templates, with the layout already wrapped around
        /// them; the key is built in getPageTemplate.
        /// </summary>
        private Dictionary<String, String> templates = new Dictionary<string, string>();

        /// <summary>
        /// Shared layout text: null until first loaded, and empty when layout.htm does not exist.
        /// </summary>
        static string layoutTemplate = null;

        /// <summary>
        /// Shared chat window fragment. It stays empty after a failed read, so the read is not
        /// retried.
        /// </summary>
        static string kranikHtml = null;

        protected abstract String getPageName();

        #region IPlugin Members
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return this.execute(engine as Courier.NET.engine.CourierEngine, parameter);
        }

        public virtual bool execute(Courier.NET.engine.CourierEngine engine, String parameter)
        {
            this.engine = engine;

            //---- Общий шаблон
            StringBuilder sb = new StringBuilder(getPageTemplate());

            String kranikUrl = engine.getSetting("GUI", "KranikUrl");

            if (!String.IsNullOrEmpty(kranikUrl)) {
                // Inserted before ###kranikurl### is replaced, so the URL placeholder inside
                // kranik.htm is filled as well.
                sb.Replace("###KranikChatWindow###", getKranikChatWindowHtml());
            } else {
                sb.Replace("###KranikChatWindow###", "");
            }

            sb.Replace("###kranikurl###", kranikUrl);

            sb.Replace("###orgname###", HTMLHelper.filterHTML(engine.User.getAbonent().Name, false, false));

            // getPageTemplate has already loaded layoutTemplate, so an empty value here means
            // there is no layout.htm. The page then uses the fixed inn and togs placeholders. With
            // a layout, the code label and an optional extra field come from the organization type
            // instead.
            if (String.IsNullOrEmpty(layoutTemplate)) {
                sb.Replace("###inn###", HTMLHelper.filterHTML(engine.User.getAbonent().code, false, false));
                sb.Replace("###togs###", HTMLHelper.filterHTML(engine.User.getAbonent().getExtProperty("РосстатКодОГС"), false, false));
            } else {
                CourierNETLib.Utils.AbnTypeReference abt = new CourierNETLib.Utils.AbnTypeReference(engine.LocalOrganization.type);

                sb.Replace("###codeField###", HTMLHelper.filterHTML(abt.codeFieldName, false, false));
                sb.Replace("###code###", HTMLHelper.filterHTML(engine.User.getAbonent().code, false, false));

                string extraField = "";
                if (!String.IsNullOrEmpty(abt.extraFieldName)) {
                    extraField = engine.User.getAbonent().getExtProperty(abt.extraFieldXPath);
                }

                // When the type has no extra field, or the abonent has no value for it, both
                // placeholders are cleared so that no label appears without a value.
                if (!String.IsNullOrEmpty(extraField)) {
                    sb.Replace("###extraFieldName###", HTMLHelper.filterHTML(abt.extraFieldName + ":", false, false));
                    sb.Replace("###extraField###", HTMLHelper.filterHTML(extraField, false, false));
                } else {
                    sb.Replace("###extraFieldName###", HTMLHelper.filterHTML("", false, false));
                    sb.Replace("###extraField###", HTMLHelper.filterHTML("", false, false));
                }

            }

            sb.Replace("###username###", HTMLHelper.filterHTML(engine.User.name, false, false));
            sb.Replace("###appname###", HTMLHelper.filterHTML(GenericArmEngine.ProductName, false, false));
            sb.Replace("###appversion###", HTMLHelper.filterHTML(GenericArmEngine.ProductVersion, false, false));

            // Runs after all standard placeholders are filled, so overrides see the substituted
            // text.
            addExtraInfo(sb);

            // Документ
            string text = sb.ToString();
            
            File.WriteAllBytes(getTmpPageFileName(), Encoding.GetEncoding(1251).GetBytes(text));

            return true;
        }
        #endregion

        private String loadLayoutTemplate() {

            lock (templates) {
                if (layoutTemplate != null)
                    return layoutTemplate;

                String f = this.engine.getAbnTypeRelatedFileName(Application.StartupPath + "/html/layout.htm");

                if (File.Exists(f)) {
                    using (StreamReader sr = new StreamReader(f, Encoding.GetEncoding(1251))) {
                        layoutTemplate = sr.ReadToEnd();
                    }
                } else {
                    layoutTemplate = "";
                }

                return layoutTemplate;

            } // lock

        }

        private String getPageTemplate() {
            String layout = loadLayoutTemplate();

            String pageName = this.getPageName();

            // For example, page index.htm in simple mode for type 3 gives the key
            // simple_index.htm_3, so each mode and organization type has its own entry.
            String pageTemplateKey = (((Courier.NET.engine.CourierEngine)Courier.NET.engine.CourierEngine.Instance).IsSimpleMode ? "simple_" : "") + pageName + "_" + engine.LocalOrganization.type;

            String resultTemplate;
            if (templates.TryGetValue(pageTemplateKey, out resultTemplate))
                return resultTemplate;
            
            String f = this.engine.getAbnTypeRelatedFileName(Application.StartupPath + "/html/" + pageName);
            // In simple mode the simple_ variant of the page is used when that file exists;
            // otherwise the ordinary page is read and cached under the simple_ key.
            if (((Courier.NET.engine.CourierEngine)Courier.NET.engine.CourierEngine.Instance).IsSimpleMode) {
                String sf = this.engine.getAbnTypeRelatedFileName(Application.StartupPath + "/html/simple_" + pageName);
                if (File.Exists(sf)) {
                    f = sf;
                }
            }
            using (StreamReader sr = new StreamReader(f, Encoding.GetEncoding(1251))) {
                resultTemplate = sr.ReadToEnd();
            }

            // With a layout, the page text replaces its ###PageBody### marker; without one, the
            // page stands alone.
            if (!String.IsNullOrEmpty(layout)) {
                resultTemplate = layout.Replace("###PageBody###", resultTemplate);
            }

            lock(templates) {
                templates[pageTemplateKey] = resultTemplate;
            }

            return resultTemplate;

        }

        protected String getTmpPageFileName() {
            // Same path that DailyInfoPlugin writes to, so each rendered page replaces the
            // previous one.
            return Application.StartupPath + "/tmp/page.htm";
        }

        private static String getKranikChatWindowHtml() {
            if (kranikHtml == null) {
                String tmp = Application.StartupPath + "/html/kranik.htm";
 
                try {
                    kranikHtml = File.ReadAllText(tmp);
                } catch (Exception ex) {
                    kranikHtml = "";
                    RennefenLogger.warn("Не смогли считать kranik.htm: " + ex.Message);
                }
            }

            return kranikHtml;
            
        }

        protected virtual void addExtraInfo(StringBuilder sb) {
            // можно перегружать в наследниках, чтобы подцепить что-нибудь еще из разметки
        }

        public virtual bool isAvailableInCurrentMode() {
            return true;
        }








    } // ShowLocalPagePlugin
} // namespace
