/*
 * A toolbar for a cloneable tab control that adds, deletes, moves, clones and jumps to pages, and
 * finds the next page marked with an error icon. Every action goes through ClonedTabControl, and
 * most handlers do nothing while it is null. Assigning ClonedTabControl also stores this toolbar
 * on that tab control. Adding, cloning and deleting pages refresh the optional EmptyLabel and
 * raise the TabAdded, TabCloned and TabRemoved events. TabRemoving runs before a delete and can
 * cancel it. The drop-down list is rebuilt from the pages each time it opens, so its item indexes
 * match the page indexes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MelveLin.GUI;
using System.Drawing;
using System.Linq;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    public partial class CourierMultitabControls : UserControl
    {       
        /// <summary>
        /// The setter also gives the tab control a reference back to this toolbar; assigning null
        /// only clears the field here.
        /// </summary>
        public CourierCloneTabControl ClonedTabControl { get { return clonedTabControl; } 
            set { 
                clonedTabControl = value;
                if (clonedTabControl != null)
                    clonedTabControl.MultiTabControls = this; 
            } }

        protected CourierCloneTabControl clonedTabControl = null;
       
        /// <summary>
        /// Контрол, который отображается на случай, если нет страниц
        /// </summary>
        public Label EmptyLabel { get; set; }
        /// <summary>
        /// Какой контрол на странице должен использоваться для создания "заголовка" на списке
        /// </summary>
        public string TabTitleCtrlName { get; set; }

        /// <summary>
        /// Backing field; the setter also enables or disables CopyBtn, and CopyBtn_Click checks the
        /// flag again before cloning.
        /// </summary>
        private bool isCopyBtnEnabled = true;
        /// <summary>
        /// Разрешено ли клонирование страниц
        /// </summary>
        [Category("Курьер")]
        [Description("Разрешено ли клонирование страниц")]
        [DefaultValue(true)]
        public bool IsCopyBtnEnabled
        {
            get { return isCopyBtnEnabled; }
            set { isCopyBtnEnabled = value; CopyBtn.Enabled = value; }
        }


        public CourierMultitabControls()
        {
            InitializeComponent();

            // Icons are loaded only outside the designer; if loading fails, the empty catch leaves
            // the buttons without images.
            if( !DesignMode )
            {
                try
                {
                    AddBtn.Image = GenericArmGUI.iconsCache.getIcon("edit_add.png", 16);
                    DeleteBtn.Image = GenericArmGUI.iconsCache.getIcon("edit_remove.png", 16);
                    UpBtn.Image = GenericArmGUI.iconsCache.getIcon("up.png", 16);
                    DownBtn.Image = GenericArmGUI.iconsCache.getIcon("down.png", 16);
                    CopyBtn.Image = GenericArmGUI.iconsCache.getIcon("editcopy.png", 16);
                    NextErrorBtn.Image = GenericArmGUI.iconsCache.getIcon("redled.png", 16);
                }
                catch { }
            }
        }
        #region TabControl Events
        private void AddBtn_Click(object sender, EventArgs e)
        {
            if( ClonedTabControl == null ) return;

            // The whole toolbar is disabled while the page is added, so clicks cannot start a
            // second add at the same time.
            Enabled = false;            
            addNewTab(sender, e);
            Enabled = true;
        }
        /// <summary>
        /// Lets code add a page as if the button were pressed: TabAdded is raised with this control
        /// as sender, and the new page's first child is returned.
        /// </summary>
        public UserControl addNewTab()
        {
            return addNewTab(this, new EventArgs());
        }

        private UserControl addNewTab(object sender, EventArgs e)
        {
            // addClonedPage returns the new page's index, which is used to fetch that page's first
            // child; the "as" cast yields null if that child is not a UserControl. TabAdded fires
            // before the empty label is updated.
            int page = ClonedTabControl.addClonedPage();            
            if( TabAdded != null )
                TabAdded(sender, e);

            updateEmptyLabel();
            return ClonedTabControl.TabPages[page].Controls[0] as UserControl;
        }

        private void DeleteBtn_Click(object sender, EventArgs e)
        {
            if( ClonedTabControl == null ) return;
            int index = ClonedTabControl.SelectedIndex;
            // A negative index means no page is selected, so there is nothing to delete.
            if( index < 0 ) return;

            // The confirmation shows the page's tab text; a negative answer ends the delete before
            // any event is raised.
            if( !GenericArmGUI.getInstance().showWarningDlg("Удалить страницу '" + ClonedTabControl.TabPages[index].Text + "'?",null) )
                return;

            // Every TabRemoving handler writes the same out variable, so with several handlers the
            // value set by the last one decides whether the delete is cancelled.
            bool cancel = false;
            if( TabRemoving != null )
                TabRemoving(sender, out cancel);
            if( cancel ) return;

            Enabled = false;
            ClonedTabControl.deleteClonedPage(index);            
            updateEmptyLabel();
            Enabled = true;

            // TabRemoved is raised only after the page is gone and the empty label is updated,
            // with the original click arguments.
            if( TabRemoved != null )
                TabRemoved(sender, e);
        }
        private void GoToPageBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                // The combo item index equals the page index because GoToPageBox_DropDown adds the
                // items in TabPages order; any exception from the assignment is ignored.
                ClonedTabControl.SelectedIndex = GoToPageBox.SelectedIndex;
            }
            catch { }
        }
        private void GoToPageBox_DropDown(object sender, EventArgs e)
        {
            if (ClonedTabControl == null) return;

            // The items are rebuilt on each opening, so titles and order follow pages that were
            // added, moved or edited since the last time.
            GoToPageBox.Items.Clear();
            foreach (TabPage tp in ClonedTabControl.TabPages)
            {
                string tabVal = getFullTabTitle(tp);
                GoToPageBox.Items.Add(tabVal);
            }
        }
        /// <summary>
        /// Builds the list title from the tab text. For example, with text "Page 2",
        /// TabTitleCtrlName "NameBox" and "Smith" in that box, the result is "Page 2: Smith". If
        /// the first child is a MockUserControlXML, its PageTitle replaces the whole title. If
        /// TabTitleCtrlName is blank, or no control of that name is found, the plain tab text is
        /// returned.
        /// </summary>
        public string getFullTabTitle(TabPage tab)
        {
            string result = tab.Text;

            if (!string.IsNullOrWhiteSpace(TabTitleCtrlName))
            {
                if (tab.Controls.Count > 0 && tab.Controls[0] is MockUserControlXML)
                    return (tab.Controls[0] as MockUserControlXML).PageTitle;

                // Если есть заданное имя контрола для заголовка, то добавляем его
                Control[] tt = tab.Controls.Find(TabTitleCtrlName.Trim(), true);
                // Find searches nested controls as well; only the first match is used.
                if ( tt.Count() > 0 )
                {
                    Control c = tt[0];
                    // For a ReferencePicker the shown text is read from its inner textBox, not
                    // from the picker's own Text.
                    if( c is ReferencePicker ) // ref_picker - особый случай
                        result += ": " + (c as ReferencePicker).textBox.Text;
                    else result += ": " + c.Text;
                }
            }

            return result;
        }
        /// <summary>
        /// Кнопка "вверх"
        /// </summary>
        private void UpBtn_Click(object sender, EventArgs e)
        {
            // A SelectedIndex below 1 covers both the first page (0) and no selection (-1).
            if( ClonedTabControl == null || ClonedTabControl.SelectedIndex < 1 ) return;

            int curIndex = ClonedTabControl.SelectedIndex;
            TabPage curTab = ClonedTabControl.TabPages[curIndex];
            // The page is removed and inserted one position earlier; for example, the page at
            // index 3 moves to 2 and index 2 is then selected. refreshTabNames runs after the
            // reorder and before the selection is restored.
            ClonedTabControl.TabPages.Remove(curTab);
            ClonedTabControl.TabPages.Insert(curIndex - 1, curTab);

            ClonedTabControl.refreshTabNames();

            ClonedTabControl.SelectedIndex = curIndex - 1;
        }
        /// <summary>
        /// Кнопка "вниз"
        /// </summary>
        private void DownBtn_Click(object sender, EventArgs e)
        {
            // Does nothing when the selected page is already the last one.
            if( ClonedTabControl == null || ClonedTabControl.SelectedIndex >= (ClonedTabControl.TabPages.Count - 1) ) return;

            int curIndex = ClonedTabControl.SelectedIndex;
            TabPage curTab = ClonedTabControl.TabPages[curIndex];
            ClonedTabControl.TabPages.Remove(curTab);
            // For example, with four pages and index 1 selected, the page is reinserted at 2 and 2
            // becomes selected.
            ClonedTabControl.TabPages.Insert(curIndex + 1, curTab);

            ClonedTabControl.refreshTabNames();

            ClonedTabControl.SelectedIndex = curIndex + 1;
        }

        private void CopyBtn_Click(object sender, EventArgs e)
        {
            if( ClonedTabControl == null ) return;
            // The flag is checked here as well as through the button's Enabled state, and a
            // warning is shown instead of cloning.
            if( !IsCopyBtnEnabled )
            {
                Courier.NET.GUI.CourierGUI.Instance.showWarningMessage("Для данной страницы клонирование не предусмотрено!");
                return;
            }

            TabPage source = ClonedTabControl.SelectedTab;
            if( source == null ) return;

            Enabled = false;

            // The new empty page is created first, and then the source tab is activated again
            // before its state is copied.
            int index = ClonedTabControl.addClonedPage();

            TabPage destination = ClonedTabControl.TabPages[index];            

            ClonedTabControl.activateTab(source);
            // Copies by child position: the control at index i on the source page goes to index i
            // on the new page, so both pages must have the same child layout.
            for( int i = 0; i < source.Controls.Count; i++ )
            {
                // Each child gets its own fresh XML document, so the saved state of one control
                // does not mix with the next.
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                // Создаем узел "Документ"
                System.Xml.XmlElement documentNode = XmlUtil.AppendNode(document, "Документ", (string)null);
                    
                CourierUserControl cuc = source.Controls[i] as CourierUserControl;
                // Контрол может быть не CourierUserControl, а какой-то другой "обычный" контрол со страницы
                if( cuc == null )
                    continue;
                CourierUserControl dest_cuc = destination.Controls[i] as CourierUserControl;
                // The source state is written into the "Документ" node and then read back into the
                // matching control on the new page.
                VisualComponentUtils.saveControlsState(cuc, documentNode);

                VisualComponentUtils.restoreControlsState(dest_cuc, documentNode);
            }

            updateEmptyLabel();

            if( TabCloned != null )
                TabCloned(sender, e);

            Enabled = true;
        }
        /// <summary>
        /// The label is shown only when there are no pages; if either the tab control or the label
        /// is null, nothing happens.
        /// </summary>
        public void updateEmptyLabel()
        {
            if (clonedTabControl != null && EmptyLabel != null)
                EmptyLabel.Visible = clonedTabControl.TabCount == 0;
        }
        #endregion

        
        private void GoToPageBox_FontChanged(object sender, EventArgs e)
        {
            // Stretches the combo to 3 pixels from the right edge; with the designer sizes, 522 -
            // 177 - 3 = 342, which is its designed width.
            GoToPageBox.Width = Width - GoToPageBox.Left - 3;
        }

        public event EventHandler TabAdded;
        public event EventHandler TabCloned;
        public event EventHandler TabRemoved;

        /// <summary>
        /// The out parameter carries the cancel decision; the bool return value is not read by
        /// DeleteBtn_Click.
        /// </summary>
        public delegate bool BeforeTabRemovedEventHandler(object sender, out bool cancel);

        public event BeforeTabRemovedEventHandler TabRemoving;

        /// <summary>
        /// Searches forward from the page after the current one, without wrapping, and selects the
        /// first page whose image is the red LED. When no page is selected (-1), the search starts
        /// at page 0. Seeing a green LED shows that a check has already been run. If neither icon
        /// is found, the user is asked to run the check first. If only green icons are found, the
        /// user is told there are no more error pages.
        /// </summary>
        private void NextErrorBtn_Click(object sender, EventArgs e)
        {
            int redLedIcon = Courier.NET.GUI.CourierGUI.Instance.getSmallIconIndex("redled.png");
            int greenLedIcon = Courier.NET.GUI.CourierGUI.Instance.getSmallIconIndex("greenled.png");

            bool greenLedFound = false;
            bool redLedFound = false;
            
            for( int i = ClonedTabControl.SelectedIndex + 1; i < ClonedTabControl.TabPages.Count; ++i )
            {
                try
                {
                    
                    if( ClonedTabControl.TabPages[i].ImageIndex == redLedIcon )
                    {
                        ClonedTabControl.SelectedIndex = i;
                        redLedFound = true;
                        break;
                    }
                    else 
                        if( ClonedTabControl.TabPages[i].ImageIndex == greenLedIcon )
                            greenLedFound = true;
                }
                catch { }
            }

            if( !redLedFound && !greenLedFound )
                Courier.NET.GUI.CourierGUI.Instance.showMessage("Чтобы искать страницы с ошибками, вначале нажмите кнопку \"Проверить\"!");
            else if( !redLedFound )
                Courier.NET.GUI.CourierGUI.Instance.showMessage("Больше страниц с ошибками не обнаружено!");
        }

        /// <summary>
        /// Owner-draw handler that draws an item in red when its page carries the red LED icon,
        /// except when the tab control uses DynamicTabs. Any failure while checking leaves the
        /// brush black. An index of -1 draws an empty string.
        /// </summary>
        private void GoToPageBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            Brush myBrush = Brushes.Black;

            try
            {
                if (Courier.NET.GUI.CourierGUI.Instance != null)
                {
                    int redLedIcon = Courier.NET.GUI.CourierGUI.Instance.getSmallIconIndex("redled.png");
                    if (e.Index >= 0 && !ClonedTabControl.DynamicTabs && ClonedTabControl.TabPages[e.Index].ImageIndex == redLedIcon)
                    {
                        myBrush = Brushes.Red;
                    }
                }
            }
            catch { }
            
            e.Graphics.DrawString(e.Index >= 0 ? GoToPageBox.Items[e.Index].ToString() : "", GoToPageBox.Font, myBrush, e.Bounds.X, e.Bounds.Y);
        }
    }
}
