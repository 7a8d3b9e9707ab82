/*
 * Handles update commands by parameter. "INSTALL" warns the user and, on confirmation, runs the
 * updater. "IMPORT" copies chosen update archives into the application's update folder. It checks
 * each name against the "update_<codename>" prefix and .7z extension, replaces existing copies on
 * request, clears read-only flags and then offers to install. Any other parameter opens the online
 * update dialog. After it closes, the first open form is closed if a restart for update was
 * started. Every path returns true except a declined install, a cancelled file choice, or a
 * declined INSTALL warning, which return false.
 */
using System;
using System.IO;
using System.Windows.Forms;

using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.GUI;



namespace Courier.NET.standard_actions
{
    [Plugin]
    public class UpdateAction : IActionPlugin
    {

        public bool execute(GenericArmEngine engine, string parameter){
			return execute(engine as CourierEngine, parameter);
		}
		
        public bool execute(CourierEngine engine, String parameter) {
            CourierGUI frm = CourierGUI.Instance;
            if (parameter == "INSTALL") {
                if (!frm.showWarningDlg("Перед установкой имеющихся обновлений, рекомендуем вначале получить их полный свежий список с сайта Службы Поддержки (кнопка \"Обновления\").\r\nЕсли же Вы уверены, что все необходимые обновления уже получены (в том числе, путем импорта или по почте), и хотите их установить, то нажмите \"ОК\".")) return false;
                CourierEngine.Instance.runUpdater();
				return true;
            }

            if (parameter == "IMPORT") {
                String codename = CourierEngine.Instance.getSetting("ProductInfo", "codename", "Courier.NET");
                // Example: with the default codename "Courier.NET" the prefix is
                // "update_Courier.NET", and the dialog filter is update_Courier.NET_*_*_*.7z.
                String UPDATE_FN = "update_" + codename;
                String[] fns = CourierGUI.showMultiselectOpenFileDlg("Выберите файлы обновлений (можно несколько)", "Файлы обновлений Courier.NET|" + UPDATE_FN + "_*_*_*.7z");
                // A null result means the dialog was cancelled.
                if (fns == null) return false;
                int succ = 0;
                String importPath = Path.Combine(Application.StartupPath, "update");
                if (!Directory.Exists(importPath)) Directory.CreateDirectory(importPath);
                foreach (String fn in fns) {
                    String fname = Path.GetFileName(fn);
                    // Each chosen name is re-checked, ignoring case, for the prefix and the .7z
                    // extension. Non-matching files are skipped with a warning.
                    if ((!fname.ToLower().EndsWith(".7z")) || (!fname.ToLower().StartsWith(UPDATE_FN.ToLower())))
                    {
                        frm.showWarningMessage("Файл " + fname + ", скорее всего, не является обновлением Courier.NET и будет пропущен!");
                        continue;
                    }
                    String impTo = Path.Combine(importPath, fname);

                    if (File.Exists(impTo))
                    {
                        // Declining the replacement skips this file and keeps the existing copy.
                        if (!frm.showWarningDlg("Файл обновления " + fname + " уже имеется в каталоге update. Заменить его новым?")) continue;
                        //references:
                        //http://www.dotnetcurry.com/showarticle.aspx?ID=50
                        //http://msdn.microsoft.com/en-us/library/system.io.fileinfo.isreadonly.aspx
                        //http://msdn.microsoft.com/en-us/library/system.io.fileattributes.aspx
                        FileAttributes impToAttrs = File.GetAttributes(impTo);
                        // XOR clears ReadOnly only because the test above proves the bit is set.
                        // The file cannot be deleted while read-only.
                        if ((impToAttrs & FileAttributes.ReadOnly) != 0) File.SetAttributes(impTo, impToAttrs ^ FileAttributes.ReadOnly);
                        File.Delete(impTo);
                    }
                    File.Copy(fn, impTo, true);
                    FileAttributes impToAttrs1 = File.GetAttributes(impTo);
                    // The copy's ReadOnly flag is cleared as well, so a later import can replace
                    // or delete it.
                    if ((impToAttrs1 & FileAttributes.ReadOnly) != 0) File.SetAttributes(impTo, impToAttrs1 ^ FileAttributes.ReadOnly);
                    succ++;
                }

                // succ counts only copied files. If every file was skipped, no install is offered,
                // yet the action still returns true.
                if (succ > 0)
                {
                    if (frm.showConfirmDlg("Обновления успешно импортированы! Установить их прямо сейчас?"))
                    {
                        CourierEngine.Instance.runUpdater();
                    }
                    else {
                        frm.showWarningMessage("Не забудьте установить импортированные/закачанные обновления!");
                    }
                }
                return true;
            }


            using (OnlineUpdateForm dlg = new OnlineUpdateForm()) {
                dlg.ShowDialog();
            }
            if (CourierGUI.isRestartingForUpdateApp && Application.OpenForms.Count > 0) Application.OpenForms[0].Close(); // Mono: главное окно не закрывается, пока открыто окно обновлений
            
            return true;
        }
    }
}
