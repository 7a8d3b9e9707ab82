/*
 * Polls the shared database on a Windows Forms timer for document-history records written by other
 * users, and also marks the document-list rows that other users have locked. setTimerOn replaces
 * any running timer, and each tick calls checkChanges on the UI thread. checkChanges compares
 * MAX(DH_ID) with the static lastHistoryId under lockObj, then refreshes the folder counters and
 * posts a warning. lastHistoryId starts at 0, so unless a caller seeds it (for example from
 * getMaxHistoryId), any existing history counts as new on the first tick. updateBlockedState is
 * separate and has no link to the timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelveLin.util;

namespace MelveLin.GUI
{
    /// <summary>
    /// Многопользовательская работа с общей БД: по таймеру замечает новые записи журнала документов, сделанные
    /// другими пользователями (счетчики папок обновляются, над списком - предупреждение), и отмечает в списке
    /// документы, заблокированные другими пользователями.
    /// </summary>
    public static class MultiUserGUIUpdater
    {
        public static readonly object lockObj = new object();
        public static int lastHistoryId;
        private static Timer timer;

        public static int getMaxHistoryId()
        {
            // On an empty table MAX yields NULL; the data-layer tests expect executeScalar<int> to
            // return 0 for that.
            return DBHelper.executeScalar<int>("SELECT MAX(DH_ID) FROM DOC_HISTORY");
        }

        /// <summary>Проверка каждые interval секунд.</summary>
        public static void setTimerOn(int interval)
        {
            // Drops any previous timer first, so calling this twice never leaves two timers
            // raising warnings.
            setTimerOff();
            // The interval is in seconds and clamped to at least one: 0 or -5 both give 1000 ms.
            timer = new Timer { Interval = Math.Max(1, interval) * 1000 };
            timer.Tick += (s, e) => checkChanges();
            timer.Start();
        }

        public static void setTimerOff()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }

        private static void checkChanges()
        {
            GenericArmGUI gui = GenericArmGUI.getInstance();
            // Skips the tick while the document list is being filled, so the counters are not
            // refreshed in the middle of a fill.
            if (gui == null || gui.docListUnderFilling) return;
            try
            {
                lock (lockObj)
                {
                    int max = getMaxHistoryId();
                    // Reacts only to a strictly larger id. With lastHistoryId 120 and max 123 it
                    // warns and stores 123; the next tick also sees 123 and returns.
                    if (max <= lastHistoryId) return;
                    lastHistoryId = max;
                }
                if (gui.MainFoldersTree != null) gui.MainFoldersTree.refreshHotCount();
                gui.addGenericWarning("MULTIUSER_GUI_UPDATE", "Документы изменены другими пользователями. {Обновить список|REFRESH}");
            }
            catch (Exception ex)
            {
                // Errors are only logged, so one failed query does not stop later ticks.
                RennefenLogger.warn("Ошибка проверки изменений других пользователей: " + ex.Message);
            }
        }

        /// <summary>Строки документов, заблокированных другими пользователями, - бордовым, с подсказкой "кем".</summary>
        public static void updateBlockedState()
        {
            if (GenericArmGUI.DocList == null || GenericArmGUI.getInstance() == null) return;
            var blocked = new System.Collections.Generic.Dictionary<int, string>();
            // Maps document id to "user (operation)", excluding the current user's own locks. If a
            // document has several lock rows, the last one read wins.
            foreach (var row in DBHelper.executeQuery("SELECT B.BLK_DOC_ID, U.USER_NAME, B.BLK_OPERATION FROM DOC_BLOCKINGS B JOIN USERS U ON U.USER_ID=B.BLK_USER_ID WHERE B.BLK_USER_ID<>@param1", Courier.NET.engine.CourierEngine.Instance.User.Id))
                blocked[Convert.ToInt32(row["BLK_DOC_ID"])] = row["USER_NAME"] + " (" + row["BLK_OPERATION"] + ")";
            foreach (ListViewItem item in GenericArmGUI.DocList.Items)
            {
                MelveLin.engine.IGenericArmDocument doc = item.Tag as MelveLin.engine.IGenericArmDocument;
                string who;
                // Rows whose Tag is not a document, or whose document is not locked, are left as
                // they are.
                if (doc == null || !blocked.TryGetValue(doc.Id, out who)) continue;
                item.ForeColor = Color.Maroon;
                item.ToolTipText = "Документ заблокирован пользователем " + who;
            }
        }
    }
}
