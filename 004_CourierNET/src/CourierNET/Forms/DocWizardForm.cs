/*
 * Shows a borderless progress panel for a multi-step operation: setState writes a status line and
 * a description, loads the named icon from the shared icon cache, then handles pending window
 * messages so the change paints while long work runs.
 */
using System.Windows.Forms;
using System.Drawing;
using MelveLin.util;
using MelveLin.GUI;

namespace Courier.NET
{
    public partial class DocWizardForm : Form
    {
        public DocWizardForm()
        {
            InitializeComponent();
            if (!DesignMode)
                BackgroundImage = (Image)GenericArmGUI.iconsCache.getIcon("wizard_bg.png");
        }

        public void setState(string state, string desc, string iconName)
        {
            setState(state, desc, iconName, 32);
        }
        public void setState(string state, string desc, string iconName, int size)
        {
            stateLabel.Text = state;
            descLabel.Text = desc;
            iconBox.Image = (Image)GenericArmGUI.iconsCache.getIcon(iconName, size);
            // Without this, a caller busy on the UI thread would not see the new text and icon
            // until its work finished.
            Application.DoEvents();
        }
    }
}
