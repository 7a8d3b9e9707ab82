/*
 * Defines the action type used by the action list. It decides which action tags count as publicly
 * available. Around an action it takes and releases a lock for the local organization, keyed by
 * the action tag. Taking the lock tries once, then polls a few more times behind a progress form.
 * Finally it lets the user force another user's lock off and retake it. Releasing only reports a
 * failure; nothing is rolled back.
 */
namespace Courier.NET.engine
{
	using System;
    using System.Threading;
    using MelveLin.engine;
    using MelveLin.util;
    using Courier.NET.DB;
    using CourierNETLib.DB;
    using MelveLin.GUI;
    using Courier.NET.GUI;

	/**
	 * Все действия, которые можно совершать с программой, в одном файле. Свойства действия 
	 * [название тэга, название для пользователя (как будет выведено в списке), доступно ли (серое-не-серое),
     * фактический объект-обработчик, горячие клавиши, состояния ДСФ или папок, при которых доступно]
	 */
    public class CourierAction : GenericArmAction
    {
        /// <summary>
        /// Создание вручную (без текста, им будет тэг - для общих действий типа "показать WARNING-и и т.д.")
        /// </summary>
        public CourierAction()
        {            
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the result is true when the tag matches none
        /// of the eleven names or when it is RUN_UTIL. For example, HELP gives false and any
        /// unlisted tag gives true.
        /// </summary>
        protected override bool isActionPubliclyAvailableByDesign()
        {
            if (
                !actionTagName.Equals("HELP") &&
                !actionTagName.Equals("FIND") &&
                !actionTagName.Equals("RELOGIN") &&
                !actionTagName.Equals("COMMON_HISTORY") &&
                !actionTagName.Equals("USERS") &&
                !actionTagName.Equals("ABONENTS_INFO") &&
                !actionTagName.Equals("QUICK_REPORT") &&
                !actionTagName.Equals("SYSINFO") &&
                !actionTagName.Equals("APP_SETTINGS") &&
                !actionTagName.Equals("UTILS") &&
                !actionTagName.Equals("REPORTS")
                || actionTagName.Equals("RUN_UTIL")) 
                return true;
            return false;
        }

        public CourierAction(string actionTagName, string actionTitle, bool enabled, bool advertised)
            : base(actionTagName, actionTitle, enabled, advertised)
        {
        }

        /// <summary>
        /// Добавляет действие в определенный список действий. 
        /// </summary>
        public CourierAction(GenericArmActions actionList)
        {
            this.actionList = actionList;
        }

        protected override void removeAbnScopeLock()
        {
            // Passes false here, unlike the true passed in tryGetAbnScopeLock after the user
            // agrees to remove another user's lock. A failed release is only reported; the
            // finished action is not undone.
            if (!CourierEngine.Instance.LocalOrganization.unlockAction(actionTagName, false))
            {
                GenericArmGUI.getInstance().showWarningMessage("Не удалось снять блокировку, установленную перед осуществлением действия '" + actionTitle 
                    + "' [" + actionTagName + "]" + "." + "\r\n" +
                    "Обычно это означает, что другой пользователь насильно снял ее."); // без времени
                // Logs the current stack trace so the call path that hit the failed release can be
                // followed.
                RennefenLogger.infoDevMode(Environment.StackTrace.ToString());
            }
        }

        protected override bool tryGetAbnScopeLock()
        {
            CourierAbnScopeBlocking lockInfo = null;
            CourierAbonent org = CourierEngine.Instance.LocalOrganization;

            // The first attempt is immediate, so an uncontended lock is taken without ever showing
            // the progress form.
            if (org.tryLockAction(actionTagName, out lockInfo))
            {
                return true; // получили блокировку, работаем далее
            }

            // Makes five more attempts 500 ms apart, about 2.5 s in all. The progress value is
            // 100*i/5, so the form shows 20, 40, 60, 80 and 100.
            int i = 0;
            int repeatCount = 5;
            GenericArmGUI gui = (GenericArmGUI)GenericArmGUI.getInstance();
            while (i < repeatCount)
            {
                i++;
                GenericArmGUI.showProgressForm("Ожидание снятия блокировки...", 100 * i / repeatCount);
                Thread.Sleep(500);
                if (org.tryLockAction(actionTagName, out lockInfo))
                {
                    GenericArmGUI.hideProgressForm();
                    return true;
                }
            }
            GenericArmGUI.hideProgressForm();
            // lockInfo can stay null when no attempt filled it. The placeholder supplies operation
            // and user name for the dialog text, while login and time keep the object's defaults.
            if (lockInfo == null)
            {
                lockInfo = new CourierAbnScopeBlocking();
                lockInfo.operation = "Неизвестная операция";
                lockInfo.userName = "Неизвестный пользователь";
            }
            // showWarningDlg returning false means the user chose to keep waiting, so the action
            // does not run.
            if (!gui.showWarningDlg("В данной учетной записи в настоящий момент производится эта же операция другим пользователем ["
                + lockInfo.userLogin + "] " + lockInfo.userName +
                " " + lockInfo.time.ToString("dd.MM.yyyy в HH:mm:ss") + "\r\n" +
                 "Для проведения операции [" + lockInfo.operation + "]" + "\r\n" +
                 "Вы можете подождать снятия блокировки, либо снять ее принудительно (делайте это только в крайних случаях!)" + "\r\n" +
                 "Снять блокировку (не рекомендуется)?"))
            {
                return false;
            }

            // Both the forced release and the retake must succeed. Because of ||, a failed release
            // skips the retake.
            if (!org.unlockAction(actionTagName, true) || !org.tryLockAction(actionTagName, out lockInfo))
            {
                gui.showErrorMessage("Не удалось снять блокировку, попытайтесь повторить операцию чуть позже!");
                return false;
            }
            return true;
        }
    }
}
