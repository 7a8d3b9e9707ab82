/*
 * Handles user actions in the application's main window: theme and toolbar view settings, web and
 * in-list search, document preview buttons, folder navigation in the tree, owner-drawn tree nodes,
 * form closing, and diagnostic menu commands such as service checks, database and user info,
 * native-image install and a crypto round-trip test. Most handlers keep only widget state here and
 * pass the real work to the shared `gui` object or to `CourierEngine.Instance`. Two flag pairs
 * coordinate events. `ignoreDocSelectEvents` with `selectionEventsHappened` turns a burst of
 * per-item selection events into a single refresh. `selectedSomethingOther` lets only the last of
 * several quick folder switches start a list fill. The IGenericArmMainForm region hands the form's
 * controls to code outside the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Courier.NET.engine;
using System.IO;
using MelveLin.util;
using MelveLin.engine;
using Courier.NET.DB;
using MelveLin.GUI;
using System.Resources;
using CourierPluginMaintaince;
using System.Diagnostics;
using Courier.NET.GUI;
using System.Reflection;
using MNSXMLChecker;
using System.Threading;
using CourierNETLib.Properties;
using Courier.NET.Debug;
using library.soap.xml.ReplyAdv;
using System.Runtime.InteropServices;
using CourierPluginExchange.forms;
using MelveLin.util.crypto;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Windows;

namespace Courier.NET
{
    public partial class CourierNETMainForm : Form, IGenericArmMainForm
    {
        /// <summary>
        /// The sender comparisons let one handler serve any of the four theme items. The item that
        /// raised the event becomes the only checked one, and its toolbar background is applied. A
        /// sender that matches none of them leaves all four unchecked and sets no background.
        /// </summary>
        private void StandardThemeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StandardThemeToolStripMenuItem.Checked = (sender == StandardThemeToolStripMenuItem);
            AzureThemeToolStripMenuItem.Checked = (sender == AzureThemeToolStripMenuItem);
            MetallicThemeToolStripMenuItem.Checked = (sender == MetallicThemeToolStripMenuItem);
            OfficialThemeToolStripMenuItem.Checked = (sender == OfficialThemeToolStripMenuItem);
            // These background keys match the ones used in selectTheme. Keep the two lists in
            // step, or the startup theme and the chosen theme will look different.
            if (StandardThemeToolStripMenuItem.Checked) gui.setToolbarsBackground("");
            else if (AzureThemeToolStripMenuItem.Checked) gui.setToolbarsBackground("bluegradient");
            else if (MetallicThemeToolStripMenuItem.Checked) gui.setToolbarsBackground("graybluegradient");
            else if (OfficialThemeToolStripMenuItem.Checked) gui.setToolbarsBackground("bwgradient");
        }

        private void webSearchBtn_Click(object sender, EventArgs e)
        {
            // A query that is blank after trimming does nothing. An empty search-provider name
            // also does nothing, but that name is not trimmed.
            string query = webSearchBox.Text.Trim();
            if (query.Length == 0) return;
            string searcher = OnlineSearchBox.Text;
            if (searcher.Length == 0) return;
            gui.onlineSearch(query, searcher);
        }

        private void webSearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Return in the box acts like the search button. The event args are passed as
            // null because the click handler never reads them.
            if (e.KeyCode == Keys.Return) webSearchBtn_Click(sender, null);
        }

        private void fastSearchFwd_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The second argument sets the direction: 1 searches forward here, and -1 searches
            // backward in fastSearchBack.
            gui.fastSearch(fastSearchEdit.Text, 1);
        }

        private void fastSearchBack_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            gui.fastSearch(fastSearchEdit.Text, -1);
        }

        private void выходToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing with the user's reason, and Form1_FormClosing may cancel
            // it. Application.Exit runs anyway, and its closing event carries
            // CloseReason.ApplicationExitCall, which that handler treats as an urgent close
            // without asking.
            Close();
            Application.Exit();
        }

        private void SelectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Setting each item's Selected raises one selection event per item. While the flag is
            // set, RelatedDocList_ItemSelectionChanged only notes that an event happened. Without
            // the flag, selecting 500 documents would run the preview logic 500 times.
            ignoreDocSelectEvents = true;
            DocList.BeginUpdate();
            foreach (ListViewItem lvi in DocList.Items) lvi.Selected = true;
            DocList.Select();
            DocList.EndUpdate();
            ignoreDocSelectEvents = false;
            // One handler call replaces the suppressed burst, and only if some event was actually
            // recorded. Null args mean the handler gets no per-item details and must read the
            // list's current selection.
            if (selectionEventsHappened) DocList_ItemSelectionChanged(DocList,null);
        }

        private void loadViewSettings()
        {
            // Icon size and label visibility come from persisted user settings. Hiding inactive
            // buttons is always switched on here, whatever was saved.
            SmallIconsItem.Checked = CourierNETLib.Properties.Settings.Default.SmallIcons;
            ShowLabelsItem.Checked = CourierNETLib.Properties.Settings.Default.ButtonsText;
            hideInactiveButtonsItem.Checked = true;
            gui.updateIconsInToolBar(SmallIconsItem.Checked ? smallToolbarIconSize : largeToolbarIconSize);
            gui.updateToolbarLabelsVisibility(ShowLabelsItem.Checked);
            gui.updateInactiveButtonsVisibility(hideInactiveButtonsItem.Checked);
        }

        private void selectTheme()
        {
            // All four items are cleared first, so if the saved theme name matches no item's Name,
            // none stays checked and the toolbar background is left unchanged.
            StandardThemeToolStripMenuItem.Checked = false;
            AzureThemeToolStripMenuItem.Checked = false;
            MetallicThemeToolStripMenuItem.Checked = false;
            OfficialThemeToolStripMenuItem.Checked = false;

            // The Theme setting stores the menu item's Name. The first item whose name matches is
            // checked and applied, and the method returns.
            if (StandardThemeToolStripMenuItem.Name == CourierNETLib.Properties.Settings.Default.Theme)
            {
                StandardThemeToolStripMenuItem.Checked = true;
                gui.setToolbarsBackground("");
                return;
            }
            if (AzureThemeToolStripMenuItem.Name == CourierNETLib.Properties.Settings.Default.Theme)
            {
                AzureThemeToolStripMenuItem.Checked = true;
                gui.setToolbarsBackground("bluegradient");
                return;
            }
            if (MetallicThemeToolStripMenuItem.Name == CourierNETLib.Properties.Settings.Default.Theme)
            {
                gui.setToolbarsBackground("graybluegradient");
                MetallicThemeToolStripMenuItem.Checked = true;
                return;
            }
            if (OfficialThemeToolStripMenuItem.Name == CourierNETLib.Properties.Settings.Default.Theme)
            {
                gui.setToolbarsBackground("bwgradient");
                OfficialThemeToolStripMenuItem.Checked = true;
            }
        }

        private void AddCommentBtn_Click_1(object sender, EventArgs e)
        {
            // Only an empty box is ignored; whitespace-only text is still added as a comment.
            if (UserCommentBox.Text.Length == 0) return;
            gui.addComment(UserCommentBox.Text, WarningCommentBox.Checked);
            // The input is cleared and the history list is refilled after adding, so the new
            // comment shows in the list right away.
            UserCommentBox.Text = "";
            WarningCommentBox.Checked = false;
            gui.fillDocHistory();
        }

        private void PreviewDocBtn_Click(object sender, EventArgs e)
        {
            // The preview panel is disabled while the preview builds, so its buttons cannot start
            // a second preview at the same time. The same pattern is used in ExtDocInfoBtn_Click
            // and AdvActionsBtn_Click.
            previewHeadersPanel.Enabled = false;
            highlightPreviewBtn(PreviewDocBtn);
            gui.previewDocument(gui.getSelectedDocument());
            previewHeadersPanel.Enabled = true;
        }

        private void ExtDocInfoBtn_Click(object sender, EventArgs e)
        {
            previewHeadersPanel.Enabled = false;
            highlightPreviewBtn(ExtDocInfoBtn);
            gui.showExtendedDocInfo();
            previewHeadersPanel.Enabled = true;
        }

        private void AdvActionsBtn_Click(object sender, EventArgs e)
        {
            previewHeadersPanel.Enabled = false;
            highlightPreviewBtn(AdvActionsBtn);
            gui.advertiseActions();
            previewHeadersPanel.Enabled = true;
        }

        private void previewHeadersPanel_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        private void MainTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Marks that the user moved elsewhere in the tree. Any delayed folder switch started
            // by MainTreeView_Enter then sees the flag and does nothing.
            selectedSomethingOther = true;
            try
            {
                // Selection goes through only when gui.abortCurrentListFilling is already true.
                // Otherwise this selection is cancelled, the flag is set, and the UI thread waits
                // 500 ms. A repeat click then finds the flag true and is allowed. Exceptions are
                // swallowed, so Cancel keeps whatever value it had.
                e.Cancel = !gui.abortCurrentListFilling;
                if (e.Cancel)
                {
                    gui.abortCurrentListFilling = true;
                    Thread.Sleep(500);
                }
            }
            catch (Exception)
            {
            }
        }

        private void тестСтаройКриптографииToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The first certificate the user picks supplies the upper-cased thumbprint. It is used
            // as subject key, certificate name and encryption recipient. The temp directory is
            // created first because CryptUtilsLegacy is given that path.
            ChooseCertForm ccf = new ChooseCertForm();
            List<CourierCert> certList = ccf.chooseCertificates("Выбор сертификата", false);
            string cert = certList[0].Thumbprint.ToUpper();
            Directory.CreateDirectory(GenericArmEngine.TempPath);
            string subjKey = cert;
            string certName = cert;
            string pathName = GenericArmEngine.TempPath + Path.DirectorySeparatorChar;
            CryptUtilsLegacy cypher = new CryptUtilsLegacy(subjKey, certName, pathName);
            string orgSourceText = "test1234567890qwertyuiopasdfghjklzxcvbnm";
            // Code page 1251 turns the test text into bytes. Encryption goes to the chosen
            // certificate and to a second, fixed thumbprint. The result is then decrypted, and the
            // original is signed and verified. The success message appears once all calls return
            // without throwing.
            Byte[] originalContent = Encoding.GetEncoding(1251).GetBytes(orgSourceText);
            Byte[] crypted = cypher.cryptFile(originalContent, cert,"1A3079CF08C86804C8B7E04FDF6158689A71F725");
            Byte[] decrypted = cypher.decryptFile(crypted, "");
            Byte[] sig = cypher.signFile(originalContent, cert);
            cypher.verifySignature(originalContent, sig);
            gui.showMessage("тест пройден", null);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // After a fatal error or a failed engine start, closing is never blocked. Only the DB
            // connection is closed, if an engine exists.
            if ((!isEngineOK) || CourierGUI.isFatalErrorShutDown)
            {
                RennefenLogger.warn("Закрытие АРМ по причине фатальной ошибки (в т.ч. невозможность авторизации в БД)");
                if (engine != null) engine.closeDBConnection();
                return;
            }
            // Closes caused by Application.Exit, Task Manager or Windows shutdown also skip every
            // prompt and check. Only the DB connection is closed.
            if ((e.CloseReason == CloseReason.ApplicationExitCall) ||
                (e.CloseReason == CloseReason.TaskManagerClosing) ||
                (e.CloseReason == CloseReason.WindowsShutDown))
            {
                RennefenLogger.warn("Срочное закрытие АРМ по причине: " + e.CloseReason.ToString());
                if (engine != null)
                    engine.closeDBConnection();
                return;
            }
            try
            {
                // A normal user close is refused while shutdown is already running or while a
                // critical action is in progress. The user is told why and the window stays open.
                if (CourierGUI.isShuttingDown)
                {
                    CourierGUI.Instance.showMessage("Приложение уже закрывается, подождите немного!", null);
                    e.Cancel = true;
                    return;
                }
                if (CourierGUI.isCriticalActionInProgress)
                {
                    CourierGUI.Instance.showMessage("В настоящий момент производится действие, критичное для работы ПО, дождитесь его завершения!", null);
                    e.Cancel = true;
                    return;
                }
                // In every other case, gui.OnAppClosing decides: its return value is used directly
                // as Cancel.
                e.Cancel = gui.OnAppClosing();
            }
            catch (Exception wex)
            {
                RennefenLogger.warn("Ошибка при штатном закрытии АРМ: " + wex.Message);
                // If the normal closing logic throws, the error is logged and the close is
                // allowed, so the window can always be shut.
                e.Cancel = false;
            }
        }

        public void RelatedDocList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // During SelectAllToolStripMenuItem_Click this only records that an event happened.
            // The method then calls the list handler once when the loop ends.
            if (ignoreDocSelectEvents)
            {
                selectionEventsHappened = true;
                return;
            }
            selectionEventsHappened = false;
            // The preview buttons are enabled only while something is selected. The preview itself
            // refreshes only when tab index 1 is the active tab.
            previewHeadersPanel.Enabled = (RelatedDocList.SelectedItems.Count > 0);
            if (MainTabControl.SelectedIndex != 1) return;
            gui.GUIControls.updateActionState();
            highlightPreviewBtn(PreviewDocBtn);
            // Previews the first selected item's Tag if it is a CourierDocument. If nothing is
            // selected, or the Tag is another type, null is passed.
            gui.previewDocument(RelatedDocList.SelectedItems.Count>0 ? RelatedDocList.SelectedItems[0].Tag as CourierDocument : null);
        }

        private void DocList_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            // The first display column is pinned: it cannot be dragged away, and no other column
            // may be dropped in front of it.
            e.Cancel = (e.OldDisplayIndex == 0) || (e.NewDisplayIndex == 0);
        }

        private void установитьЗакачанныеОбновленияToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The updater runs only after the user confirms the warning; cancelling ends the
            // method.
            if (!gui.showWarningDlg("Перед установкой имеющихся обновлений, рекомендуем вначале получить их полный свежий список с сайта Службы Поддержки (кнопка \"Обновления\").\r\nЕсли же Вы уверены, что все необходимые обновления уже получены (в том числе, путем импорта или по почте), и хотите их установить, то нажмите \"ОК\".", null)) return;
            CourierEngine.Instance.runUpdater();
        }

        private void WarningsLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The action name comes from the clicked link's LinkData, set wherever the warnings
            // label is filled, and is passed as text to the engine.
            string subj = e.Link.LinkData.ToString();
            gui.engine.performWebAction(subj);
        }

        private void MainTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // A node with no font of its own falls back to the tree's font.
            Font nodeFont = e.Node.NodeFont;
            if (nodeFont == null) nodeFont = ((TreeView)sender).Font;
            // Hot-tracked nodes are drawn blue. A fully transparent color (alpha 0, such as an
            // unset ForeColor) is replaced with the palette's main text color.
            Color fore = (e.State & TreeNodeStates.Hot) != 0 ? Color.Blue : e.Node.ForeColor;
            if (fore.A == 0) fore = CustomColorPalette.MainForeColor;
            // The highlight area runs from the node's left edge to the tree's right edge. For
            // example, with tree width 200 and node X 40 the width is 160.
            Rectangle bnds = new Rectangle(e.Node.Bounds.X, e.Node.Bounds.Y, ((TreeView)sender).Width - e.Node.Bounds.X, e.Node.Bounds.Height);
            // Nodes whose bounds start at x 0 are not painted at all.
            if (bnds.Left == 0) return;
            Rectangle bnds_narrow = bnds;
            SizeF textSz = e.Graphics.MeasureString(e.Node.Text, nodeFont);
            // The narrow rectangle is sized to the measured text plus 1 pixel, and the text is
            // drawn inside it.
            bnds_narrow.Width = (int)textSz.Width + 1;
            if ((e.State & TreeNodeStates.Selected) != 0)
            {
                // In Zaltato mode the selection fill covers only the node's own bounds. Otherwise
                // it covers the full-row rectangle: palette color when the tree has focus, Silver
                // when it does not.
                if (CourierEngine.ZaltatoMode)
                {
                    using (Brush backBrush = new SolidBrush(CustomColorPalette.SelectedTreeNodeBackColor))
                    {
                        e.Graphics.FillRectangle(backBrush, e.Node.Bounds);
                    }
                }
                else
                {
                    // Text wider than the row, for example 180 px of text against the 160 px row
                    // above, widens the fill to 181 so the highlight still covers all the text.
                    if (bnds_narrow.Width > bnds.Width) bnds = bnds_narrow;
                    using (Brush backBrush = new SolidBrush((e.State & TreeNodeStates.Focused) == 0 ? Color.Silver : CustomColorPalette.SelectedTreeNodeBackColor))
                    {
                        e.Graphics.FillRectangle(backBrush, bnds);
                    }
                }
            }
            if (textSz.Height < bnds_narrow.Height)
            {
                // Centers the text vertically. The cast happens before the division, so a row 18
                // high with text 13 high gives (int)5 / 2 = 2 pixels.
                int hOffset = (int)(bnds_narrow.Height - textSz.Height) / 2;
                bnds_narrow.Offset(0, hOffset);
            }
            using (Brush foreBrush = new SolidBrush(fore))
            {
                e.Graphics.DrawString(e.Node.Text, nodeFont, foreBrush, bnds_narrow);
            }
        }

        private void DoubleBufferToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item's checked state is applied directly to the form's DoubleBuffered
            // property.
            DoubleBuffered = DoubleBufferItem.Checked;
        }

        private void FilterBtn_Click(object sender, EventArgs e)
        {
            // Keeps the filter toggle button and the search menu item in step.
            // поискToolStripMenuItem_Click does the reverse.
            FilterBox.Visible = FilterBtn.Checked;
            поискToolStripMenuItem.Checked = FilterBtn.Checked;
        }

        private void MainTreeView_Enter(object sender, EventArgs e)
        {
            try
            {
                // Only a selected node whose Tag holds a folder name that differs from the current
                // folder starts a switch. Nodes with no Tag are ignored, and exceptions are
                // swallowed.
                if (MainTreeView.SelectedNode == null) return;
                string folder = (string)MainTreeView.SelectedNode.Tag;
                if (folder == null) return;
                if (!folder.Equals(gui.currentFolder.name))
                {
                    selectedSomethingOther = false; //это для того, чтобы при множественном перескоке по папкам список пополнялся только последний раз
                    // The switch runs on a worker thread, so a quick run of folder changes can be
                    // collapsed in selectFolderDelayed instead of filling the list each time.
                    var t = new Thread(() => 
                    {
                        selectFolderDelayed(folder);
                    } );
                    t.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void selectFolderDelayed(string folder)
        {
            // Waits 100 ms. If MainTreeView_BeforeSelect set the flag meanwhile, for example at 50
            // ms, this request is dropped. Otherwise the folder is selected on the UI thread
            // through gui.Invoke, because controls must not be touched from this worker thread.
            Thread.Sleep(100);
            if (selectedSomethingOther) return;
            gui.Invoke(new MethodInvoker(() => 
            {
                gui.selectFolder(folder);
            } ));
        }

        private void renderingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ToolStripManager.RenderMode is global, so this switches every tool strip between the
            // Professional and System renderers at once.
            System.Windows.Forms.ToolStripManager.RenderMode = RenderingToolStripMenuItem.Checked ? System.Windows.Forms.ToolStripManagerRenderMode.Professional : System.Windows.Forms.ToolStripManagerRenderMode.System;
        }

        private void TextPreviewBtnClicked_Click(object sender, EventArgs e)
        {
            // A failed text preview is only logged; the user sees no error message.
            try
            {
                highlightPreviewBtn(TextPreviewBtn);
                gui.previewDocumentAsText(gui.getSelectedDocument() as CourierDocument);
            }
            catch (Exception wex)
            {
                RennefenLogger.warn("Не удалось показать документ в виде текста: " + wex.Message);
            }
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            RennefenLogger.info("===Form1.Show===");
            // The null-conditional keeps the log line working when the preview browser reports no
            // version.
            string webBrowserVers = PreviewArea.Version?.ToString();
            RennefenLogger.info("WebBrowser версия: " + webBrowserVers);
            // Certificate expiry and backup folder size are checked only once the window is shown,
            // so their warnings appear over a visible main form.
            engine.warnAboutCertsExpiration();
            engine.checkBackupFolderSize();
            trayIcon.Visible = false;
        }


        #region IGenericArmMainForm Members

        /// <summary>
        /// These accessors return the designer's controls directly, so callers share and change the
        /// same instances the form displays.
        /// </summary>
        public MenuStrip getMainMenu()
        {
            return MainMenu;
        }

        public ToolStrip getMainToolbar()
        {
            return MainToolBar;
        }

        public TreeView getMainTreeView()
        {
            return MainTreeView;
        }

        public GroupBox getDocFilterBox()
        {
            return FilterBox;
        }

        public WebBrowser getPreviewArea()
        {
            return PreviewArea;
        }

        public ListView getDocList()
        {
            return DocList;
        }

        public ImageList getDocImageList()
        {
            return DocImageList;
        }

        public ImageList getDocImageList32()
        {
            return DocImageList32;
        }

        public ImageList getDocImageList24()
        {
            return DocImageList24;
        }

        public ImageList getStateImageList()
        {
            return DocStateList;
        }

        public ToolStripProgressBar getProgressBar()
        {
            return ProgressBar;
        }

        public ToolStripLabel getStateLabel()
        {
            return StateLabel;
        }

        public LinkLabel getWarningsLabel()
        {
            return WarningsLabel;
        }

        /// <summary>
        /// The right-hand split container is the designer's splitContainer2.
        /// </summary>
        public SplitContainer getRightSplitContainer()
        {
            return splitContainer2;
        }

        public string getCurrentDocListDescription()
        {
            // The description is simply the filter box's caption text.
            return FilterBox.Text;
        }

        #endregion

        private void тестNGENToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GenericArmGUI.showProgressForm("NGEN install Courier.NET...", -1);
            // ngen.exe is taken from the runtime directory of the running CLR. UseShellExecute is
            // false, so FileName must be that full path.
            string dotnetDir = RuntimeEnvironment.GetRuntimeDirectory();
            string ngen = Path.Combine(dotnetDir, "ngen.exe");
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = ngen;
            proc.StartInfo.UseShellExecute = false;
            string ar = Application.ExecutablePath;
            proc.StartInfo.Arguments = "install \"" + ar + "\"";
            // The first run covers the application's own executable and is waited for. The same
            // Process object is then started again with the arguments for the plugin DLL under the
            // Plugins folder.
            proc.Start();
            proc.WaitForExit();
            proc.StartInfo.Arguments = "install \"" + ar + "\"";
            ar = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Plugins/" + "CourierPluginNalogPFR.dll");
            proc.StartInfo.Arguments = "install \"" + ar + "\"";
            GenericArmGUI.showProgressForm("NGEN install plugins...", -1);
            proc.Start();
            GenericArmGUI.hideProgressForm();
            proc.WaitForExit();

        }

        private void nGENUninstallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GenericArmGUI.showProgressForm("NGEN uninstall Courier.NET...", -1);
            // Mirrors the install handler with uninstall arguments: the executable first, then the
            // same plugin DLL.
            string dotnetDir = RuntimeEnvironment.GetRuntimeDirectory();
            string ngen = Path.Combine(dotnetDir, "ngen.exe");
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = ngen;
            proc.StartInfo.UseShellExecute = false;
            string ar = Application.ExecutablePath;
            proc.StartInfo.Arguments = "uninstall \"" + ar + "\"";
            proc.Start();
            proc.WaitForExit();
            proc.StartInfo.Arguments = "uninstall \"" + ar + "\"";
            ar = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Plugins/" + "CourierPluginNalogPFR.dll");
            proc.StartInfo.Arguments = "uninstall \"" + ar + "\"";
            GenericArmGUI.showProgressForm("NGEN uninstall plugins...", -1);
            proc.Start();
            GenericArmGUI.hideProgressForm();
            proc.WaitForExit();

        }

        private void сверкаВерсийФайловСЭталоннымСпискомofflineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CourierEngine.Instance.checkFileVersions(false);
        }

        private void DotNetVersLabel_Click(object sender, EventArgs e)
        {
            CourierEngine.Instance.performAction("SYSINFO");
        }

        private void repQueryGeneratorItem_Click(object sender, EventArgs e)
        {
            using (ReqQueryGeneratorForm rqgf = new ReqQueryGeneratorForm())
            {
                rqgf.ShowDialog();
            }
        }

        private void HistoryList_DoubleClick(object sender, EventArgs e)
        {
            if (HistoryList.SelectedItems.Count < 1) return;
            // An entry without a related document id is shown by displaying its tooltip text. The
            // same happens when its Tag is not a CourierDocHistory.
            CourierDocHistory chst = ((ListViewItem)HistoryList.SelectedItems[0]).Tag as CourierDocHistory;
            if ((chst == null) || (!chst.relDocId.HasValue))
            {
                gui.showMessage(HistoryList.SelectedItems[0].ToolTipText, null);
                return;
            }
            // The related document is loaded by DOC_ID. The plugin registered for it is then asked
            // to run its VIEW action with no extra arguments.
            CourierDocument relDoc = AGenericDBRecord.get<CourierDocument>("DOC_ID=@param1", new object[1] { chst.relDocId });
            IGenericArmDocumentPlugin plugin = CourierEngine.Instance.PluginsManager.getDocPlugin(relDoc);
            plugin.performAction("VIEW", "", new object[0]);
        }

        private void запуститьЭмуляциюCSCPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The exchange object is created once and reused across start and stop. Stopping
            // before any start does nothing.
            if (pfrExchange == null) pfrExchange = new PfrFileExchange();
            pfrExchange.Start();
        }

        private void остановитьЭмуляциюCSCPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (pfrExchange == null) return;
            pfrExchange.Stop();
        }

        private void поискToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Mirror of FilterBtn_Click: the menu item drives both the filter box and the toggle
            // button.
            FilterBox.Visible = поискToolStripMenuItem.Checked;
            FilterBtn.Checked = поискToolStripMenuItem.Checked;
        }

        private void CryptoProLabel_Click(object sender, EventArgs e)
        {
            SystemInfoPlugin.OpenCryptoProCPL();
        }

        private void RASLabel_Click(object sender, EventArgs e)
        {
            // Without a RASEntry setting, the system network connections applet NCPA.cpl is opened
            // through the shell. Otherwise RAS settings are opened using the label's text, not the
            // setting value.
            string entryName = CourierEngine.Instance.getSetting("Connection", "RASEntry");
            if (string.IsNullOrEmpty(entryName))
            {
                ProcessStartInfo psi = new ProcessStartInfo("NCPA.cpl");
                psi.UseShellExecute = true;
                Process.Start(psi);
            }
            else
            {
                RASUtils.OpenRASSettings(RASLabel.Text);
            }
        }

        private void консольMmcхранилищаСертификатовToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SystemInfoPlugin.RunMMC();
        }

        private void консольMmcслужбыToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SystemInfoPlugin.RunMMC(Environment.SystemDirectory + "\\services.msc");
        }

        private static void checkServices(string serviceNames)
        {
            bool isOK = true;
            string serviceStates = "Статусы сервисов, критичных для работы ключевого носителя:\r\n";
            // The names are comma-separated and each is trimmed, so "PlugPlay, SCardSvr" checks
            // two services and adds one report line for each.
            string[] sNames = serviceNames.Split(',');
            foreach (string sName in sNames)
            {
                // The non-short-circuit &= checks and reports every service, even after one has
                // already failed.
                isOK &= checkServiceState(sName.Trim(), ref serviceStates);
            }
            // If all services run, the report is shown as information. Otherwise the user is asked
            // whether to start them.
            if (isOK)
            {
                GenericArmGUI.getInstance().showMessage(serviceStates, null);
                return;
            }
            if (!GenericArmGUI.getInstance().showWarningDlg(serviceStates + "Попытаться запустить остановленные сервисы из перечисленных выше?", null))
            {
                return;
            }
            isOK = true;
            foreach (string sName in sNames)
            {
                // Start is attempted for every listed service, running ones included, and a single
                // failure marks the whole run as failed.
                isOK &= SystemInfoPlugin.startService(sName.Trim());
            }
            if (isOK)
            {
                GenericArmGUI.getInstance().showMessage("Сервисы успешно запущены!", null);
                return;
            }
            GenericArmGUI.getInstance().showErrorMessage("Не удалось запустить один или несколько сервисов!\r\n" +
                "Возможно, необходимо (пере)установить драйвера ключевого носителя и повторить проверку.\r\n" +
                "В случае неудачи обратитесь в Центр поддержки клиентов.");
        }

        private static bool checkServiceState(string serviceName, ref string msg)
        {
            string runname = serviceName;
            // queryServiceState returns the display name through runname. That name replaces the
            // service name in the report.
            string state = SystemInfoPlugin.queryServiceState(serviceName, out runname);
            // The state strings are matched exactly. A not-installed service and any state other
            // than running both count as failures, each with its own note in the message.
            if (state.Equals("Не установлен!"))
            {
                msg += runname + ": " + state + " - ПРЕДПОЛОЖИТЕЛЬНО, ТРЕБУЕТСЯ УСТАНОВКА\r\n";
                return false;
            }
            if (state.Equals("Работает"))
            {
                msg += runname + ": " + state + "\r\n";
                return true;
            }
            msg += runname + ": " + state + " - РЕКОМЕНДУЕТСЯ ЗАПУСТИТЬ\r\n";
            return false;
        }

        private void queryCryptoServicesMenuItem_Click(object sender, EventArgs e)
        {
            // Each of the three menu handlers reads a comma-separated service list from the
            // Cryptography settings section under its own key, with a literal list as the third
            // argument, and passes it to checkServices.
            string cryptoServiceList = CourierEngine.Instance.getSetting("Cryptography", "CheckServicesETokenRTE", "PlugPlay,SCardSvr,eTSrv");
            checkServices(cryptoServiceList);
        }

        private void сервисыКритичныеДялETokenновыйToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string cryptoServiceList = CourierEngine.Instance.getSetting("Cryptography", "CheckServicesETokenPKI", "PlugPlay,SCardSvr,ETOKSRV");
            checkServices(cryptoServiceList);
        }

        private void сервисыКритичныеДляRuTokenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string cryptoServiceList = CourierEngine.Instance.getSetting("Cryptography", "CheckServicesRuToken", "PlugPlay,SCardSvr");
            checkServices(cryptoServiceList);
        }

        private void какУзнатьТипВашегоКлючевогоНосителяToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GenericArmGUI.getInstance().selectFolder("HELP_TOKEN");
        }

        private void wizardBtn_Click(object sender, EventArgs e)
        {
            // The wizard panel is hidden before the wizard action starts.
            WizardPanel.Visible = false;
            CourierEngine.Instance.performAction("WIZARD");
        }

        private void fastSearchEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                gui.fastSearch(fastSearchEdit.Text, 1);
                // Handled stops the Return key from being processed further after the forward
                // search.
                e.Handled = true;
            }
        }


        private void текущийЛогПриложенияToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (LogMonitorForm lmf = new LogMonitorForm())
            {
                lmf.refresh();
                lmf.ShowDialog();
            }
        }

        private void DBInfoBtn_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The connection is cast to SqlConnection to read its packet size and statistics
                // flag. Any failure, including a null from the cast, ends in the error message.
                System.Data.SqlClient.SqlConnection dbc = CourierEngine.Instance.getDBConnection() as System.Data.SqlClient.SqlConnection;
                string dsInfo = DBHelper.executeScalar("SELECT @@VERSION")?.ToString();
                dsInfo += "\r\nРазмер пакета:" + dbc.PacketSize;
                dsInfo += "\r\nСтатистика:" + dbc.StatisticsEnabled;
                // The same text is copied to the clipboard and shown in the message.
                Clipboard.SetText(dsInfo);
                gui.showMessage("Сведения о сервере БД (скопированы в буфер обмена):\r\n" + dsInfo, null);
            }
            catch (Exception ex)
            {
                gui.showErrorMessage("Ошибка получения сведений о БД", ex);
            }
        }

        private void информацияОПользователеБДToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The DB user name is placed inside a quoted literal with single quotes doubled.
                // An empty result throws into the catch, which shows the message as an error.
                List<Dictionary<string, object>> sqlData = DBHelper.executeQuery("EXEC sp_helpuser '" + engine.getDBAdapter().getDBUserName()?.Replace("'", "''") + "'");
                if ((sqlData == null) || (sqlData.Count == 0)) throw new Exception("Не удалось получить данные о пользователе через sp_helpuser (допустимо, если Вы зашли как sa)!");
                string dsInfo = "";
                object rName = "[не удалось получить]";
                foreach (Dictionary<string,object> d0 in sqlData)
                {
                    // The role comes from the ROLENAME column, or from GROUPNAME if that column is
                    // missing. Default schema is shown only when DEFSCHEMANAME is present.
                    if (!d0.TryGetValue("ROLENAME", out rName))
                    {
                        d0.TryGetValue("GROUPNAME", out rName);
                    }
                    object schemaName = "[не удалось получить]";
                    bool hasSchemaName = d0.TryGetValue("DEFSCHEMANAME", out schemaName);
                    // Text from every row is added on, and rName keeps the value from the last
                    // row, so the follow-up permissions query uses that role.
                    dsInfo += "Пользователь:" + d0["USERNAME"]?.ToString() +
                              "\r\nЛогин:" + d0["LOGINNAME"]?.ToString() +
                              "\r\nРоль/группа:" + rName?.ToString() +
                              "\r\nБД по умолчанию:" + d0["DEFDBNAME"]?.ToString() +
                              (hasSchemaName ? "\r\nСхема по умолчанию:" + schemaName?.ToString() : "") +
                                "\r\n\r\nХотите получить полный список полномочий роли " + rName?.ToString() + " (будут скопированы в буфер обмена)?";
                }
                // The permissions query runs only when the user confirms. An empty result ends the
                // method with no message.
                if (!gui.showConfirmDlg(dsInfo, null)) return;
                dsInfo = "";
                sqlData = DBHelper.executeQuery("EXEC sp_helprotect NULL, '" + rName.ToString().Replace("'", "''") + "'");
                if ((sqlData == null) || (sqlData.Count == 0))
                {
                    return;
                }
                foreach (Dictionary<string, object> d0 in sqlData)
                {
                    // Each permission becomes one line of protect type, object, action and column.
                    dsInfo += d0["PROTECTTYPE"]?.ToString() + " " + d0["OBJECT"]?.ToString() + " " + d0["ACTION"]?.ToString() + " " + d0["COLUMN"]?.ToString() + "\r\n";
                }
                Clipboard.SetText(dsInfo);
                gui.showMessage("Полномочия роли CourierUser скопированы в буфер обмена!", null);
            }
            catch (Exception ex)
            {
                gui.showErrorMessage("Ошибка получения сведений о БД", ex);
            }
        }

        private void информацияОБазеДанныхToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The database name is quoted the same way. An empty result throws into the catch.
                List<Dictionary<string, object>> sqlData = DBHelper.executeQuery("sp_helpdb @dbname='" + GenericArmEngine.DBName?.Replace("'", "''") + "'");
                if ((sqlData == null) || (sqlData.Count == 0)) throw new Exception("Не удалось получить данные через sp_helpdb!");
                string dsInfo = "";
                foreach (Dictionary<string, object> d0 in sqlData)
                {
                    // Every returned row adds a block of name, size, owner, creation date, status
                    // and compatibility level, and the whole text is copied and shown.
                    dsInfo += "Наименование: " + d0["NAME"]?.ToString() +
                              "\r\nРазмер:" + d0["DB_SIZE"]?.ToString() +
                              "\r\nВладелец:" + d0["OWNER"]?.ToString() +
                              "\r\nСоздана:" + d0["CREATED"]?.ToString() +
                              "\r\nСтатус:" + d0["STATUS"]?.ToString() +
                              "\r\nВерсия:" + d0["COMPATIBILITY_LEVEL"]?.ToString() + "\r\n";
                }
                Clipboard.SetText(dsInfo);
                gui.showMessage("Сведения о БД (скопированы в буфер обмена):\r\n" + dsInfo, null);
            }
            catch (Exception ex)
            {
                gui.showErrorMessage("Ошибка получения сведений о БД", ex);
            }
        }

    }
}
