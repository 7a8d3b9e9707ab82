using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Главная форма АРМ глазами GUI: меню, панель, дерево папок, список документов, просмотр, строка состояния.
    /// </summary>
    public interface IGenericArmMainForm
    {
        MenuStrip getMainMenu();
        ToolStrip getMainToolbar();
        TreeView getMainTreeView();
        GroupBox getDocFilterBox();
        WebBrowser getPreviewArea();
        ListView getDocList();
        ImageList getDocImageList();
        ImageList getDocImageList32();
        ImageList getDocImageList24();
        ImageList getStateImageList();
        ToolStripProgressBar getProgressBar();
        ToolStripLabel getStateLabel();
        LinkLabel getWarningsLabel();
        SplitContainer getRightSplitContainer();
        string getCurrentDocListDescription();
    }
}
