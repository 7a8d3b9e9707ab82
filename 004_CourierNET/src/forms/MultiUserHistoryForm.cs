/*
 * Shows the latest document history entries of all users in the local organization and refreshes
 * them while the form is open. Load fills the list once and starts the timer. Each tick reads the
 * highest DOC_HISTORY id and reloads the list only when that id has changed. The id seen before
 * the change is kept, so newer rows made by other users are highlighted and announced.
 * Double-clicking a row selects the document's folder in the main GUI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Courier.NET.GUI;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.VisualComponents;
using MelveLin.engine;

namespace Courier.NET
{
    public partial class MultiUserHistoryForm : Form
    {
        private const int MaxHistoryRow = 20;
        /// <summary>
        /// Maps a document state to its folder name. CHECKED, EDITING and SIGNING all map to DRAFT.
        /// It is filled once in the constructor, where a repeated key would throw.
        /// </summary>
        private Dictionary<string, string> CatalogList;

        private int orgID = 0;

        /// <summary>
        /// Row limit for the TOP clause. When left at 0, Load sets it to MaxHistoryRow (20).
        /// </summary>
        public int MaxHistoryLength { get; set; }

        public CourierGUI gui = null;

        public MultiUserHistoryForm()
        {
            InitializeComponent();
            CatalogList = new Dictionary<string, string>();
            InistCatalogs();
        }

        private void InistCatalogs()
        {
            CatalogList.Add("OUTCOMING", "OUTCOMING");
            CatalogList.Add("DRAFT", "DRAFT");
            CatalogList.Add("CHECKED", "DRAFT");
            CatalogList.Add("EDITING", "DRAFT");
            CatalogList.Add("SIGNING", "DRAFT");
            CatalogList.Add("SIGNED", "SIGNED");
            CatalogList.Add("CRYPTED", "CRYPTED");
            CatalogList.Add("SENT", "SENT");
            CatalogList.Add("DELETED", "DELETED");
        }

        private void MultiUserHistoryForm_Load(object sender, EventArgs e)
        {
            GenericArmGUI.setListViewColors(historyList);
            if (MaxHistoryLength == 0)
                MaxHistoryLength = MaxHistoryRow;
            orgID = CourierEngine.Instance.LocalOrganization.Id;
            // Failure to get the icon lists is ignored, so the history list is still filled.
            try
            {
                historyList.SmallImageList = GenericArmGUI.getInstance().getSmallIconImageList();
                historyList.StateImageList = GenericArmGUI.getInstance().getStateIconImageList();
            }
            catch (Exception)
            {
                
            }
            fillHistoryList();
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer is turned off while the database is polled and turned back on after the
            // catch. The next interval therefore starts only after this work ends, even when it
            // throws.
            timer1.Enabled = false;
            try
            {
                if (IsHistoryChange())
                {
                    fillHistoryList();
                }
            }
            catch (Exception ex)
            {
                RennefenLogger.warn("Ошибка обновления мульти-юзерской истории: " + ex.Message);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Highest history id seen before the latest change; it starts at -1. If the last id was
        /// 105 and is now 108, rows 106 to 108 from other users turn yellow.
        /// </summary>
        int prevdDhID = -1;
        private void fillHistoryList()
        {
            //доставать из истории только документы с тем же ABN_ID
            string SQL = "SELECT TOP (" + MaxHistoryLength + ") h.*, u.*, DOC_FILENAME FROM DOC_HISTORY h JOIN USERS u on h.DH_USER_ID = u.USER_ID JOIN DOCS d on h.DH_DOC_ID = d.DOC_ID WHERE USER_ABN_ID = @param1 ORDER BY DH_DATE DESC;";
            // The organization id is bound to @param1 and matched against the author's
            // USER_ABN_ID; rows arrive newest first.
            var list = CourierDocHistory.select<CourierDocHistory>(SQL, CourierEngine.Instance.LocalOrganization.Id);
            historyList.BeginUpdate();
            historyList.Items.Clear();

            bool changed = false;
            int curUserId = CourierEngine.Instance.User.Id;

            foreach (var hi in list)
            {
                ListViewItem item = new ListViewItem(hi.date.ToString("dd.MM.yyyy HH:mm:ss"));
                item.SubItems.Add((string)hi.dbFields["USER_NAME"]);
                item.SubItems.Add(hi.comment);
                item.SubItems.Add((string)hi.dbFields["DOC_FILENAME"]);
                item.Tag = hi;
                historyList.Items.Add(item);

                ((GenericArmGUI.getInstance() as CourierGUI)).highlightDocHistoryItem(hi, item);

                // Lets the yellow BackColor set below cover the whole row, not just the first
                // cell.
                item.UseItemStyleForSubItems = true;


                // Rows by the current user are never highlighted. At Load prevdDhID is still -1,
                // so every row by another user counts as new.
                if (hi.userId != curUserId && hi.Id > prevdDhID)
                {
                    changed = true;
                    item.BackColor = Color.Yellow;
                }
            }

            historyList.EndUpdate();


            // The sound and the hot-count refresh run once per fill, however many rows are new.
            if (changed)
            {
                System.Media.SystemSounds.Exclamation.Play();
                GenericArmGUI.getInstance().MainFoldersTree.refreshHotCount();
            }
        }

        private bool IsHistoryChange()
        {
            int dhID = getLastHistoryID();
            // Any difference counts as a change, not only an increase. The old value moves to
            // prevdDhID before the new one is stored.
            if (dhID != this.dhID)
            {
                this.prevdDhID = this.dhID;
                this.dhID = dhID;
                return true;
            }
            return false;
        }

        private int dhID = -1;
        private int getLastHistoryID()
        {
            // The maximum is taken over the whole table, so activity in any organization triggers
            // a reload. NOLOCK reads without waiting on locks.
            string SQL = "SELECT MAX(DH_ID) FROM DOC_HISTORY WITH (NOLOCK)";
            int dh = -1;
            try
            {
                dh = DBHelper.executeScalar<int>(SQL);

            }
            catch { }
            // Stays -1 when the query fails.
            return dh;
        }

        private void MultiUserHistoryForm_Activated(object sender, EventArgs e)
        {
            this.Opacity = 1.0d;
        }

        private void MultiUserHistoryForm_Deactivate(object sender, EventArgs e)
        {
            try
            {
                // The form is dimmed to 70% while inactive; Activated restores it. The dispose
                // check skips forms being torn down.
                if (!this.Disposing && !this.IsDisposed)
                    this.Opacity = 0.7d;

            }
            catch { }
        }

        private void historyList_DoubleClick(object sender, EventArgs e)
        {
            // The Tag holds the CourierDocHistory record stored by fillHistoryList.
            ListViewItem item = ((RennefenListView)sender).SelectedItems[0];
            CourierDocHistory hr = (CourierDocHistory)item.Tag;
            var list = CourierDocument.select<CourierDocument>("SELECT * FROM DOCS WHERE DOC_ID=@param1", hr.docId);
            if (list == null || list.Count == 0)
                return;
            var doc = list[0];
            string catalog = "";
            // The archive flag wins over the service-message flag; only after both does the state
            // lookup run. An unknown state leaves catalog null.
            if (doc.isArchived)
            {
                catalog = doc.isIncoming ? "ARCHIVE_IN" : "ARCHIVE_OUT";
            }
            else if (doc.isServiceMessage)
            {
                catalog = doc.isIncoming ? "SERVICE_MESSAGES_IN" : "SERVICE_MESSAGES_OUT";
            }
            else 
                CatalogList.TryGetValue(list[0].state, out catalog);

            // With no folder found, a warning is shown and the document is opened directly
            // instead.
            if (!string.IsNullOrEmpty(catalog))
                ((GenericArmGUI.getInstance() as CourierGUI)).selectGUIFolder(catalog, hr.docId);
            else
            {
                GenericArmGUI.getInstance().showWarningMessage("Не удалось определить каталог, в котором расположен выбранный документ!");
                GenericArmGUI.getInstance().showDocument(doc);
            }
        }
    }
}
