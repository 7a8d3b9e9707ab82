/*
 * Switches the session to another login and organization, then shows the active user and
 * organization. A loop shows a login chooser until engine.switchUserAccount succeeds. The first
 * login and organization id chosen are kept, so retries after a failed switch reuse them without
 * asking again. Cancelling the chooser returns false with the session unchanged. If a switch fails
 * and there is no current user, or the user declines to retry, a fatal entry is logged, the
 * fatal-shutdown flag is set and the application exits.
 */
using System;
using System.Windows.Forms;

using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.Utils;

namespace CourierPluginNalogPFR.standard_actions
{
    [Plugin]
    public class SwitchUserPlugin : IActionPlugin
    {
        public bool execute(GenericArmEngine engine, string parameter)
        {
			return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, String parameter)
        {
            CourierGUI localGUI = CourierGUI.getInstance() as CourierGUI;
            bool loggedIn = false;
            string login = "";
            int chosenAbnId = 0;
            while (!loggedIn)
            {
                using (ChooseOrgLoginForm frm = new ChooseOrgLoginForm())
                {
                    // The chooser appears only while no login has been picked. Later passes reuse
                    // the stored login.
                    string chosenLogin = string.IsNullOrEmpty(login) ? frm.chooseLogin() : login;
                    if (string.IsNullOrEmpty(chosenLogin)) return false; //отказались
                    login = chosenLogin;
                    // The organization id is taken from the form only while still 0, so the first
                    // choice sticks across retries.
                    if (chosenAbnId == 0) chosenAbnId = frm.choosenAbnId;
                    // chosenLogin goes by ref and may be rewritten by the engine. login keeps the
                    // value chosen before the call.
                    loggedIn = engine.switchUserAccount(ref chosenLogin, chosenAbnId);
                    if (!loggedIn)
                    {
                        // Retrying is offered only while a user is still logged in. With
                        // engine.User null the warning dialog is skipped and the program exits.
                        if (engine.User == null || !localGUI.showWarningDlg("Вам не удалось авторизоваться под другой учетной записью.\r\nПопробовать еще раз (отказ приведет к выходу из программы)?"))
                        {
                            RennefenLogger.fatal("Аварийный выход!");
                            CourierGUI.isFatalErrorShutDown = true;
                            Application.Exit();
                            return false;
                        }
                    }
                }
            }


            // Reached only after a successful switch, so engine.User and LocalOrganization are
            // expected to be set here.
            engine.getGUI().showMessage("Активный пользователь: [" + engine.User.login + "] " + engine.User.name + "\r\n" + "Активная организация: " + engine.LocalOrganization.code + " " + engine.LocalOrganization.Name);
            return true;
        }


    }
}
