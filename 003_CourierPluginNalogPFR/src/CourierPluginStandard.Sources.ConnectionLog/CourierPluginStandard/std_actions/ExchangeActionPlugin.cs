/*
 * Runs data exchange and mail-check configuration actions for the local organization.
 * ExchangeActionPlugin picks one exchange plugin from the PluginsManager by plugin name, based on
 * the organization's type and HttpPortal settings. It runs that plugin while the shared static
 * StandardExchangeAction.IsExchangeActive flag is set, so a second request made during that run is
 * turned away. FindActionPlugin selects the current folder again.
 * GenerateMailCheckConfigActionPlugin builds config/AutoMailCheck.xml: a first plugin run comes
 * before the file is loaded, then the document is handed through up to three plugins in a fixed
 * order and saved back to the same path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Timers;
using MelveLin.GUI;
using Courier.NET.GUI;
using MelveLin.engine;
using Courier.NET.engine;
using System.Xml;
using MelveLin.util;
using Courier.NET.standard_actions;
using CourierPluginNalogPFR.standard_actions;
using ApplicationServices;
using Courier.NET;

namespace CourierPluginNalogPFR.standard_actions
{
    [Plugin]
    public class ExchangeActionPlugin : IActionPluginExt
    {


        #region IActionPlugin Members

        /// <summary>
        /// Forwards to the typed overload; the `as` cast turns any engine that is not a
        /// CourierEngine into null.
        /// </summary>
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {
            IActionPlugin a = null;

            // While the flag is set, no new exchange starts and the method still returns true, so
            // the caller sees success although nothing ran.
            if (StandardExchangeAction.IsExchangeActive)
            {
                // Mail-check parameters return quietly with no warning; any other parameter, null
                // included, shows the warning first.
                if (parameter!=null && ( parameter.Equals("CHECKMAIL") || parameter.Equals("CHECKMAILBOX")  ) ) return true; 
                
                CourierGUI.Instance.showWarningMessage("В настоящий момент уже производится обмен с сервером (например, автопроверка почтового ящика в фоновом режиме).\r\nПожалуйста, дождитесь его окончания!");
                return true;
            }

            // The abonent check is tested before any type comparison, so it wins even if the type
            // also matches a branch below; only one plugin name is chosen per call.
            if ( engine.LocalOrganization.isPFRAbonent() )
            {
                RennefenLogger.info("HttpPortal=" + engine.getSetting("PFRParams", "HttpPortal"));
                // A missing setting reads as false, which selects the non-HTTP plugin.
                bool http = engine.getBoolSetting("PFRParams", "HttpPortal", false);

                if (http)
                {
                    a = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.PFRHttpExchangeAction");
                }
                else
                {
                    a = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.PfrCscpExchangeAction");
                }
                
            }
            else if (engine.LocalOrganization.type == "НП")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.FNSEGRNExchangeAction");
                
            }
            else if (engine.LocalOrganization.type == "СверкаКлиент")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginSverka.actions.SverkaHttpExchangeAction");
            }
            else if (engine.LocalOrganization.type == "КлиентЦЗН")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginCZN.actions.CZNHttpPortalExchangeAction");
            }
            else if (engine.LocalOrganization.type == "ЦЗН")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginCZN.actions.CZNFileExchangeAction");

            }
            else if (engine.LocalOrganization.type == "АлкоКлиент")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginEGAIS.actions.EGAISExchangeAction");
            }
            else if (engine.LocalOrganization.type == "Респондент")
            {
                // The raw setting string is logged before it is parsed, so the log shows the
                // stored text even when it does not parse as true.
                RennefenLogger.info("HttpPortal=" + engine.getSetting("RSParams", "HttpPortal"));
                bool http = engine.getBoolSetting("RSParams", "HttpPortal", false);

                if (http)
                {
                    a = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.RosstatHttpPortalExchangeAction");
                }
                else
                {
                    a = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.RosstatCscpExchangeAction");
                }
            }
            else if (engine.LocalOrganization.type == "КлиентСФ")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginSF.standard_plugins.sf.SFWebExchangeAction");
            }
            else if (engine.LocalOrganization.type == "КлиентФСС")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.FSSExchangeAction");
            }
            else if (engine.LocalOrganization.type == "ФТСКлиент")
            {
                a = engine.PluginsManager.getActionPlugin("CourierPluginBank.actions.FTSArjExchangeAction");
            }
            else if (engine.LocalOrganization.type == "Нотариат")
            {
                // Returns success without running any plugin and without touching the flag;
                // isAvailableInCurrentMode also hides this action for the same type.
                return true;
            }
            else
            {
                // Any type not matched above, null included (string == is null-safe), falls
                // through to this plugin.
                a = engine.PluginsManager.getActionPlugin("CourierPluginSoedReport.SoedAdminMailAction");
            }

            // An unknown plugin name gives false, and the flag stays unset.
            if (a == null) return false;

            // The flag is set only once a plugin is found, and the finally block clears it even if
            // execute throws, so a failed exchange does not block later ones.
            StandardExchangeAction.IsExchangeActive = true;
            try
            {
                RennefenLogger.info("Выбранный плагин обмена: " + a.GetType().FullName);

                return a.execute(engine, parameter);
            }
            finally
            {
                StandardExchangeAction.IsExchangeActive = false;
            }
        }

        #endregion

        #region IActionPluginExt Members

        public bool isAvailableInCurrentMode()
        {
            // Reads the singleton engine, as this method receives no engine.
            CourierEngine engine = CourierEngine.Instance;

            return engine.LocalOrganization.type != "Нотариат";
        }

        #endregion
    }


    [Plugin]
    public class FindActionPlugin : IActionPluginExt
    {


        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {
            // Selects by name the folder that is already current.
            CourierGUI.Instance.selectFolder(CourierGUI.Instance.currentFolder.name);

            
            return true;
        }

        #endregion

        #region IActionPluginExt Members

        public bool isAvailableInCurrentMode()
        {
            // The action is offered only while the first panel of splitContainer2 on the main form
            // is expanded.
            return !((GenericArmGUI.mainForm as CourierNETMainForm).splitContainer2.Panel1Collapsed);
        }

        #endregion
    }

    
    [Plugin]
    public class GenerateMailCheckConfigActionPlugin : IActionPluginExt
    {


        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {

                // Runs before the file is loaded, so Load below reads whatever this run leaves at
                // that path; its return value is ignored.
                IActionPlugin pfrPlugin = engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.FNSEGRNExchangeAction");
                pfrPlugin.execute(engine, "GENERATEAUTOCHECKXML");

                XmlDocument mailConfigXml = new XmlDocument();

                               

                // A relative path, resolved against the process's current directory.
                mailConfigXml.Load("config/AutoMailCheck.xml");

                // Each later plugin gets the current document through checkMailConfigXml and may
                // replace it, and the result is read back, so changes build up in call order.
                StandardExchangeAction a = (StandardExchangeAction)engine.PluginsManager.getActionPlugin("CourierPluginSverka.actions.SverkaHttpExchangeAction");
                // Only this lookup is null-checked; the two below run whenever their HttpPortal
                // setting is true.
                if (a != null)
                {
                    a.checkMailConfigXml = mailConfigXml;
                    a.execute(engine, "GENERATEAUTOCHECKXML");
                    mailConfigXml = a.checkMailConfigXml;
                }

                // Both HttpPortal settings default to false, so with neither set only the
                // null-checked plugin above edits the document.
                bool http = engine.getBoolSetting("RSParams", "HttpPortal", false);

                if (http)
                {
                    a = (StandardExchangeAction)engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.RosstatHttpPortalExchangeAction");
                    a.checkMailConfigXml = mailConfigXml;
                    a.execute(engine, "GENERATEAUTOCHECKXML");
                    mailConfigXml = a.checkMailConfigXml;
                }

                http = engine.getBoolSetting("PFRParams", "HttpPortal", false);

                if (http)
                {
                    a = (StandardExchangeAction)engine.PluginsManager.getActionPlugin("CourierPluginNalogPFR.standard_actions.PFRHttpExchangeAction");
                    a.checkMailConfigXml = mailConfigXml;
                    a.execute(engine, "GENERATEAUTOCHECKXML");
                    mailConfigXml = a.checkMailConfigXml;
                }

                // Overwrites the file loaded above with the bytes returned by XmlUtil.saveIn1251
                // for the final document.
                File.WriteAllBytes("config/AutoMailCheck.xml", XmlUtil.saveIn1251(mailConfigXml));


            return true;

            
        }

        #endregion

        #region IActionPluginExt Members

        public bool isAvailableInCurrentMode()
        {
            // Always offered, whatever the organization type or UI state.
            return true;

            
        }

        #endregion
    }

}
