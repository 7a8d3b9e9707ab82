/*
 * Shows abonents in a WinForms tree and reads the user's choice back from it. fillTree rebuilds
 * the tree as one "[Все]" root node with one child per abonent, and stores each CourierAbonent in
 * its node's Tag. The getters and selectAbonent then work only from Tree and those tags. The GUI
 * reference is taken from the engine singleton when the object is built, and fillTree uses it for
 * icon indices.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.engine;
using Courier.NET.DB;

namespace Courier.NET.GUI
{
    public class AbonentTreeView
    {
        public TreeView Tree;

        protected CourierEngine engine;
        protected CourierGUI gui;

        public AbonentTreeView(TreeView tree)
        {
            Tree = tree;

            engine = CourierEngine.Instance;
            gui = engine.getGUI();
        }

        public void fillTree(List<CourierAbonent> abonents)
        {
            Tree.Nodes.Clear();
            // Suspends redrawing until EndUpdate, so the tree is not repainted once for each added
            // node.
            Tree.BeginUpdate();

            var root = Tree.Nodes.Add("[Все]");
            root.ImageIndex = gui.getSmallIconIndex("folder_open.png");
            root.SelectedImageIndex = root.ImageIndex;

            var abnIcon = gui.getSmallIconIndex("edit_user.png");
            foreach (var abn in abonents)
            {
                // The node text is the code and the name joined by a space, which
                // getSelectedAbonentName returns as is.
                var node = root.Nodes.Add(abn.code + " " + abn.Name);
                node.Tag = abn;
                node.ImageIndex = abnIcon;
                node.SelectedImageIndex = node.ImageIndex;
            }

            Tree.EndUpdate();
            Tree.ExpandAll();
        } 

        public int? getSelectedAbnId()
        {
            if (Tree.SelectedNode == null)
                return null;

            // The root node has no Tag, so selecting "[Все]" gives null here, just as having no
            // selection does.
            return Tree.SelectedNode.Tag == null ? (int?)null : (Tree.SelectedNode.Tag as CourierAbonent).Id;
        }

        public CourierAbonent getSelectedAbonent()
        {
            if (Tree.SelectedNode == null)
                return null;

            return Tree.SelectedNode.Tag as CourierAbonent;
        }

        public string getSelectedAbonentName()
        {
            if (Tree.SelectedNode == null)
                return null;

            return Tree.SelectedNode.Text;
        }

        public void selectAbonent(int id)
        {
            // Only the children of the root are searched, and Nodes[0] requires fillTree to have
            // run first; if no node matches the id, the selection is left unchanged.
            foreach (TreeNode node in Tree.Nodes[0].Nodes)
            {
                if ((node.Tag as CourierAbonent).Id == id)
                {
                    Tree.SelectedNode = node;
                    return;
                }
            }
        }
    }
}
