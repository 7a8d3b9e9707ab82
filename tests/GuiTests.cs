using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Главное окно для GUI АРМ: список документов, дерево, списки значков, строка состояния.</summary>
    class ArmWindow : Form, IGenericArmMainForm
    {
        public RennefenListView Docs = new RennefenListView { View = View.Details };
        public TreeView Tree = new TreeView();
        ImageList small = new ImageList(), size24 = new ImageList { ImageSize = new Size(24, 24) }, states = new ImageList();
        ToolStripStatusLabel state = new ToolStripStatusLabel();
        ToolStripProgressBar progress = new ToolStripProgressBar();
        LinkLabel warnings = new LinkLabel();
        public MenuStrip getMainMenu() { return null; }
        public ToolStrip getMainToolbar() { return null; }
        public TreeView getMainTreeView() { return Tree; }
        public GroupBox getDocFilterBox() { return null; }
        public WebBrowser getPreviewArea() { return null; }
        public ListView getDocList() { return Docs; }
        public ImageList getDocImageList() { return small; }
        public ImageList getDocImageList32() { return null; }
        public ImageList getDocImageList24() { return size24; }
        public ImageList getStateImageList() { return states; }
        public ToolStripProgressBar getProgressBar() { return progress; }
        public ToolStripLabel getStateLabel() { return state; }
        public LinkLabel getWarningsLabel() { return warnings; }
        public SplitContainer getRightSplitContainer() { return null; }
        public string getCurrentDocListDescription() { return ""; }
        public Panel WarningsPanel = new Panel();
        public ArmWindow() { Controls.Add(Docs); WarningsPanel.Controls.Add(warnings); Docs.Handle.ToString(); } // выделение в списке Mono ведет при созданном окне
    }

    [Collection("MNSXMLChecker")] // меняет текущий каталог процесса
    public class GuiTests : IDisposable
    {
        readonly ArmWorkDir work = new ArmWorkDir();
        public void Dispose() { work.Dispose(); }

        static void addDoc(string file, string state, DateTime created, int sender)
        {
            DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE) VALUES (@param1, @param2, @param3, 2, 1, @param4)",
                file, created, sender, state);
        }

        [Fact]
        public void FoldersTreeFollowsConfigWithCountersOfTheCurrentOrganization()
        {
            TestEngine e = new TestEngine();
            DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')");
            addDoc("a.xml", "DRAFT", DateTime.Now, 1);
            addDoc("b.xml", "CHECKED", DateTime.Now, 1);
            addDoc("c.xml", "DRAFT", DateTime.Now, 7);
            FoldersTreeView tree = new FoldersTreeView(new TreeView(), e, new TestGui());
            tree.loadFoldersTree("./config/FoldersTree.xml");
            Assert.Equal(new[] { "INBOX", "DRAFTS", "SENT", "ARCHIVE", "DELETED", "SETTINGS", "UTILS", "ONLINESERVICE", "JOURNALS" },
                tree.FoldersTree.Nodes.Cast<TreeNode>().Select(n => (string)n.Tag));
            TreeNode drafts = FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "DRAFTS", false);
            Assert.Equal("Черновики (3)", drafts.Text);
            Assert.NotNull(FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "CRYPTED", true));
            Assert.Null(FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "CRYPTED", false));
            tree.hotCounterCurrAbnFilter = "(DOC_SENDER_ABN_ID=7 OR DOC_RECIPIENT_ABN_ID=7)";
            tree.refreshHotCount("DRAFT"); // псевдоним папки
            Assert.Equal("Черновики (1)", drafts.Text);
            Assert.Equal("Входящие", FoldersTreeView.findNodeByTag(tree.FoldersTree.Nodes, "INBOX", false).Text);
        }

        [Fact]
        public void DocListIsFilledAndSortedByCellValuesNotTexts()
        {
            new TestEngine();
            DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')");
            addDoc("new.xml", "DRAFT", new DateTime(2024, 3, 5), 1);
            addDoc("old.xml", "DRAFT", new DateTime(2023, 10, 1), 1);
            addDoc("mid.xml", "DRAFT", new DateTime(2023, 12, 31), 1);
            ArmWindow window = new ArmWindow();
            TestGui gui = new TestGui();
            gui.init(window);
            GenericArmFolder folder = GenericArmEngine.Folders.getFolder("DRAFTS");
            GenericArmDocListView view = GenericArmEngine.ListViews.getListView(folder.listViewType);
            gui.currentListView = view;
            gui.updateListViewColumns(view.Columns, window.Docs);
            var rows = FolderDocs.read(folder.sqlQuery).Select(d => new CourierListRow(d, view.getRowData(d))).ToList();
            gui.abortCurrentListFilling = false;
            gui.lastSelectedDocId = 3;
            gui.fillDocList(rows);
            Func<string> order = () => String.Join(",", window.Docs.Items.Cast<ListViewItem>().Select(i => ((IGenericArmDocument)i.Tag).Id));
            Assert.Equal(3, gui.totalDocsCount);
            Assert.Equal("1,3,2", order()); // сортировка вида списка: по дате создания, по убыванию
            Assert.Equal(3, gui.getSelectedDocument().Id);
            int created = view.Columns.FindIndex(c => c.name == "DOC_CREATE_DATE");
            gui.onDocListColumnClick(created);
            Assert.Equal("2,3,1", order());
            Assert.True(view.SortOrderAsc);
            gui.onDocListColumnClick(created);
            Assert.Equal("1,3,2", order());
            gui.clientSortingMode = false;
            gui.onDocListColumnClick(created);
            Assert.Equal("DOC_CREATE_DATE ASC", gui.currentOrderBy);
        }

        [Fact]
        public void WindowAndListStateAreRestoredAsSaved()
        {
            TestGui gui = new TestGui();
            Form f = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(30, 40, 700, 500) };
            SplitContainer s1 = new SplitContainer { Width = 600 }, s2 = new SplitContainer { Width = 600 };
            s1.SplitterDistance = 150; s2.SplitterDistance = 220;
            string state = gui.saveFormState(f, s1, s2);
            Form g = new Form();
            SplitContainer t1 = new SplitContainer { Width = 600 }, t2 = new SplitContainer { Width = 600 };
            gui.setFormState(state, g, t1, t2);
            Assert.Equal(new Rectangle(30, 40, 700, 500), g.Bounds);
            Assert.Equal(150, t1.SplitterDistance);
            Assert.Equal(220, t2.SplitterDistance);
            gui.setFormState("broken", g, t1, t2); // испорченное состояние не мешает запуску
            ListView a = new ListView(), b = new ListView();
            a.Columns.Add("x", 80); a.Columns.Add("y", 140);
            b.Columns.Add("x", 10); b.Columns.Add("y", 10);
            gui.setListViewState(b, gui.getListViewState(a));
            Assert.Equal(new[] { 80, 140 }, b.Columns.Cast<ColumnHeader>().Select(c => c.Width));
        }

        [Fact]
        public void ToolbarAndMenuItemsAreJoinedToActionsAndFollowTheirState()
        {
            TestEngine e = new TestEngine();
            TestGui gui = new TestGui();
            ArmWindow window = new ArmWindow();
            gui.init(window);
            ToolStrip toolbar = new ToolStrip();
            window.Docs.ContextMenuStrip = new ContextMenuStrip();
            GenericGUIControls.fillToolBar(toolbar, "./config/MainToolbar.xml", GenericArmEngine.ActionList);
            GenericGUIControls.fillContextMenu(window.Docs.ContextMenuStrip.Items, "./config/DocListContextMenu.xml", GenericArmEngine.ActionList);
            var controls = new GenericGUIControls(e) { MainToolBar = toolbar };
            List<string> clicked = new List<string>();
            controls.joinGUIControlsToActions(window, (s, a) => clicked.Add((string)((ToolStripItem)s).Tag), toolbar);
            Assert.NotNull(controls.findSplitBtnInToolBar("REFERENCE"));
            ToolStripItem create = toolbar.Items.Cast<ToolStripItem>().First(i => "CREATEDOC".Equals(i.Tag));
            create.PerformClick();
            window.Docs.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => "VIEW".Equals(i.Tag)).PerformClick();
            Assert.Equal(new[] { "CREATEDOC", "VIEW" }, clicked);
            e.grant("HELP"); // MAIL теперь решает сам по учетной записи CourierEngine (ExchangeActionPlugin)
            controls.updateActionState();
            Assert.False(create.Enabled);
            Assert.True(toolbar.Items.Cast<ToolStripItem>().First(i => "HELP".Equals(i.Tag)).Enabled);
        }

        [Fact]
        public void WarningsPanelShowsWarningsWithTheirLinksUntilCleared()
        {
            ArmWindow window = new ArmWindow();
            TestGui gui = new TestGui();
            gui.init(window);
            gui.addGenericWarning("BACKUP", "Копии занимают 900MB. Рекомендуем запустить {Менеджер копий|BACKUP}");
            gui.addGenericWarning("OneWindowDisabled", "Режим одного окна деактивирован");
            LinkLabel label = window.getWarningsLabel();
            Assert.True(window.WarningsPanel.Visible);
            Assert.Equal("Копии занимают 900MB. Рекомендуем запустить Менеджер копий\r\nРежим одного окна деактивирован", label.Text);
            Assert.Equal("BACKUP", label.Links[0].LinkData);
            Assert.Equal("Менеджер копий", label.Text.Substring(label.Links[0].Start, label.Links[0].Length));
            Assert.Contains("{Менеджер копий|BACKUP}", gui.NotEmptyFoldersWarnings); // предупреждения со ссылками - при выходе
            Assert.DoesNotContain("Режим", gui.NotEmptyFoldersWarnings);
            gui.clearGenericWarning("BACKUP");
            gui.clearGenericWarning("OneWindowDisabled");
            Assert.False(window.WarningsPanel.Visible);
        }

        [Fact]
        public void StoredPasswordsAreScrambledAndRestored()
        {
            string stored = DBLoginForm.func1("пароль-1");
            Assert.StartsWith("`", stored);
            Assert.DoesNotContain("пароль", stored);
            Assert.Equal("пароль-1", DBLoginForm.func2(stored));
            Assert.Equal("plain", DBLoginForm.func2("plain")); // сохраненный до маскировки
            Assert.Equal("пароль-1", DBLoginForm.ProxyPasswordScrambling(DBLoginForm.ProxyPasswordScrambling("пароль-1")));
        }
    }
}
