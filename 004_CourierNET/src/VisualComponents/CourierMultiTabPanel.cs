/*
 * Combines a page toolbar and a cloneable XML tab control in one panel, linking the toolbar to the
 * tab control so its buttons act on that tab control's pages.
 */
namespace Courier.NET.VisualComponents
{
    public class CourierMultiTabPanel : CourierPanel
    {
        CourierCloneTabControlXML TabCtrl = new CourierCloneTabControlXML();
        CourierMultitabControls MultiCtrls = new CourierMultitabControls();

        public CourierMultiTabPanel()
        {
            this.Controls.Add(MultiCtrls);
            // Both children dock to the top, so the order of the Add calls decides which strip
            // sits above the other.
            MultiCtrls.Dock = System.Windows.Forms.DockStyle.Top;
            this.Controls.Add(TabCtrl);
            TabCtrl.Dock = System.Windows.Forms.DockStyle.Top;


            MultiCtrls.ClonedTabControl = TabCtrl;
            // Keeps the current width and sets the client height to 5.
            TabCtrl.ClientSize = new System.Drawing.Size(TabCtrl.ClientSize.Width, 5);
        }



        public override void init(ICourierDocumentBaseForm form)
        {
            base.init(form);
            // The tab control is initialised after the panel's own children, with the same form.
            TabCtrl.init(form);
        }
        


    }
}
