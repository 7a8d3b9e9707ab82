/*
 * A tab control whose pages can hold form components. init stores the owning form and passes the
 * control to VisualComponentUtils.initChildControls, so the components on its pages are set up
 * against that form. writeToExternalXML hands each tab page to
 * VisualComponentUtils.writeXMLForTransport, in TabPages order, so their fields are written into
 * the same parent node.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.engine;
using Courier.NET.VisualComponents;

namespace Courier.NET.VisualComponents {	
	/// <summary>
	/// Представляет TabControl , на который могут быть положены компоненты Курьера.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.TabControl))]
	public class CourierTabControl :TabControl, Courier.NET.GUI.ICourierControlsContainer {
        protected ICourierDocumentBaseForm form;

        /// <summary>
        /// Инициализация визуальных компонентов. Установка связей между визуальными компонентами формы.
        /// </summary>
        public void init(ICourierDocumentBaseForm form) {
            this.form = form;
            VisualComponentUtils.initChildControls(form, this);
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
        [Description("Краткое описание поля")]
        public string Description {
            get;
            set;
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
        [Description("Полное описание поля для подсказки")]
        public string ToolTipText {
            get;
            set;
        }


        public XmlNode writeToExternalXML(XmlNode parent) {
            // A disabled tab control writes none of its pages. The parent comes back unchanged, so
            // the caller keeps appending to the same node.
            if (!Enabled) return parent;
            foreach (TabPage page in TabPages) {
                VisualComponentUtils.writeXMLForTransport(page, parent);
            }
            return parent;
        }
    }
}
