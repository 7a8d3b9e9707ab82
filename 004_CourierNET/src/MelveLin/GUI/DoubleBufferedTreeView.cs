using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Дерево папок главной формы с двойной буферизацией (без мерцания при перерисовке узлов).
    /// </summary>
    public class DoubleBufferedTreeView : TreeView
    {
        public DoubleBufferedTreeView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
