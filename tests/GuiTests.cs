/*
 * Exercises the main window of a program run created by CourierRun. Each test opens the run in a
 * using block, seeds rows through DBHelper, then drives the folder tree, the document list with
 * its toolbar and popup items, and the warnings panel, checking what they show. Lists filled in
 * the background are polled with StartJobsTests.waitFor before any assertion. The last test checks
 * the DBLoginForm password masking helpers without starting the program.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.GUI;
using MelveLin.DB;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Главное окно программы (CourierRun): дерево папок, панель инструментов и меню, панель предупреждений</summary>
    [Collection("Program")] // меняет текущий каталог процесса
    public class GuiTests
    {
        /// <summary>
        /// Inserts one document row with recipient id 2 and type id 1 fixed; only the file name,
        /// state, creation date and sender organization vary, so counters can be checked per sender
        /// and per state.
        /// </summary>
        static void addDoc(string file, string state, DateTime created, int sender)
        {
            DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE) VALUES (@param1, @param2, @param3, 2, 1, @param4)",
                file, created, sender, state);
        }

        [Fact]
        public void FoldersTreeFollowsConfigWithCountersOfTheCurrentOrganization()
        {
            using (var run = new CourierRun())
            {
                // Adds a document type row; every document inserted below through addDoc refers to
                // DOC_TYPE_ID 1.
                DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')");
                int org = run.Engine.LocalOrganization.Id;
                addDoc("a.xml", "DRAFT", DateTime.Now, org);
                addDoc("b.xml", "CHECKED", DateTime.Now, org);
                addDoc("c.xml", "DRAFT", DateTime.Now, org + 100); // другой организации
                FoldersTreeView tree = CourierGUI.Instance.MainFoldersTree;
                // Only the top-level nodes are compared, by their Tag strings and in order.
                Assert.Equal(new[] { "INBOX", "DRAFTS", "SENT", "ARCHIVE", "DELETED", "SETTINGS", "UTILS", "ONLINESERVICE", "JOURNALS" },
                    run.Form.MainTreeView.Nodes.Cast<TreeNode>().Select(n => (string)n.Tag));
                // CRYPTED is not among the top-level tags, and findNodeByTag finds it only when
                // its last argument is true.
                Assert.NotNull(FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "CRYPTED", true));
                Assert.Null(FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "CRYPTED", false));
                // refreshHotCount is given a document state rather than a folder tag, and the
                // DRAFTS label is what changes.
                tree.refreshHotCount("DRAFT"); // псевдоним папки
                // Worked count: a.xml (DRAFT) and b.xml (CHECKED) belong to the local organization
                // and c.xml does not, so the label ends in (2), with both states counted in this
                // folder.
                Assert.Equal("Черновики (2)", FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "DRAFTS", false).Text);
                // INBOX, which was not refreshed and has no documents, shows its caption with no
                // count.
                Assert.Equal("Входящие", FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "INBOX", false).Text);
            }
        }

        [Fact]
        public void ToolbarAndMenuItemsAreJoinedToActionsAndFollowTheirState()
        {
            using (var run = new CourierRun("MultiUser=\"true\"")) // "Обновить" - только в сетевом режиме
            {
                DataLayerTests.newDoc("first.xml", "DRAFT", DateTime.Now);
                run.Form.Show();
                // Selecting the DRAFTS node is what loads the list, and the form is shown first
                // because the list is filled only for a shown window.
                run.Form.MainTreeView.SelectedNode = FoldersTreeView.findNodeByTag(run.Form.MainTreeView.Nodes, "DRAFTS", false);
                StartJobsTests.waitFor(() => run.Form.DocList.Items.Count == 1); // список показанного окна заполняется в фоне
                // The VIEW item is found by its Tag in the list popup menu; its Enabled flag is
                // the visible result of updateActionState.
                ToolStripItem view = run.Form.DoclistPopupMenu.Items.Cast<ToolStripItem>().First(i => "VIEW".Equals(i.Tag));
                run.Form.DocList.SelectedItems.Clear();
                // Action state is recomputed explicitly after each selection change before Enabled
                // is read, so the check does not depend on event timing.
                CourierGUI.Instance.GUIControls.updateActionState();
                Assert.False(view.Enabled); // без выбранного документа
                run.Form.DocList.Items[0].Selected = true;
                CourierGUI.Instance.GUIControls.updateActionState();
                Assert.True(view.Enabled);
                IGenericDocBlocking blk;
                // The current user's own lock on first.xml must succeed, and it must not make that
                // row look blocked by someone else.
                Assert.True(((CourierDocument)run.Form.DocList.Items[0].Tag).tryLockDocument("EDIT", out blk)); // свой документ
                DataLayerTests.newDoc("second.xml", "DRAFT", DateTime.Now);
                DBHelper.execute("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('ivanov', 'Иванов', '', '', '', 1, 1)");
                // MAX(DOC_ID) and MAX(USER_ID) over the cross join pick the last inserted document
                // and user, so second.xml gets an EDIT lock held by the added user.
                DBHelper.execute("INSERT INTO DOC_BLOCKINGS (BLK_DOC_ID, BLK_USER_ID, BLK_TIME, BLK_OPERATION) SELECT MAX(DOC_ID), MAX(USER_ID), getdate(), 'EDIT' FROM DOCS, USERS");
                // REFRESH reloads the list in the background, so the count is polled before it is
                // asserted.
                run.Form.MainToolBar.Items.Cast<ToolStripItem>().First(i => "REFRESH".Equals(i.Tag)).PerformClick();
                StartJobsTests.waitFor(() => run.Form.DocList.Items.Count == 2);
                Assert.Equal(2, run.Form.DocList.Items.Count);
                // Maroon text marks only the document locked by another user; first.xml, locked by
                // the current user, keeps its normal colour.
                Assert.Equal(new[] { "second.xml" }, run.Form.DocList.Items.Cast<ListViewItem>().Where(i => i.ForeColor == Color.Maroon).Select(i => ((CourierDocument)i.Tag).filename)); // заблокирован другим
            }
        }

        [Fact]
        public void WarningsPanelShowsWarningsWithTheirLinksUntilCleared()
        {
            using (var run = new CourierRun())
            {
                CourierGUI gui = CourierGUI.Instance;
                // Text of the form {caption|tag} becomes a link: the label shows only the caption,
                // and the link carries the tag as LinkData.
                gui.addGenericWarning("BACKUP", "Копии занимают 900MB. Рекомендуем запустить {Менеджер копий|BACKUP}");
                gui.addGenericWarning("OneWindowDisabled", "Режим одного окна деактивирован");
                LinkLabel label = run.Form.getWarningsLabel();
                Assert.True(run.Form.WarningsPanel.Visible);
                // Warnings are joined in the order they were added, separated by CRLF, with the
                // brace markup removed from the shown text.
                Assert.Equal("Копии занимают 900MB. Рекомендуем запустить Менеджер копий\r\nРежим одного окна деактивирован", label.Text);
                Assert.Equal("BACKUP", label.Links[0].LinkData);
                // The link span is located by Start and Length within the joined text, so it must
                // cover exactly the caption of the first warning.
                Assert.Equal("Менеджер копий", label.Text.Substring(label.Links[0].Start, label.Links[0].Length));
                // Unlike the label, this list keeps the raw markup, braces included.
                Assert.Contains("{Менеджер копий|BACKUP}", gui.NotEmptyFoldersWarnings); // предупреждения со ссылками - при выходе
                Assert.DoesNotContain("Режим", gui.NotEmptyFoldersWarnings);
                gui.clearGenericWarning("BACKUP");
                gui.clearGenericWarning("OneWindowDisabled");
                // With both keys cleared the panel is hidden again.
                Assert.False(run.Form.WarningsPanel.Visible);
            }
        }

        [Fact]
        public void StoredPasswordsAreScrambledAndRestored()
        {
            string stored = DBLoginForm.hidePassword("пароль-1");
            // Masked values start with a backquote and no longer contain the plain text.
            Assert.StartsWith("`", stored);
            Assert.DoesNotContain("пароль", stored);
            Assert.Equal("пароль-1", DBLoginForm.revealPassword(stored));
            // A value without the prefix, such as plain, is returned by revealPassword unchanged.
            Assert.Equal("plain", DBLoginForm.revealPassword("plain")); // сохраненный до маскировки
            // ProxyPasswordScrambling is its own inverse: applying it twice gives back the input.
            Assert.Equal("пароль-1", DBLoginForm.ProxyPasswordScrambling(DBLoginForm.ProxyPasswordScrambling("пароль-1")));
        }
    }
}
