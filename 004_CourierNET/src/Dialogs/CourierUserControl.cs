/*
 * A base for composite components built on a user control whose children are form fields. init
 * stores the form and raises BeforeInitChildCtrls, then passes the control to
 * VisualComponentUtils.initChildControls, so handlers can adjust or add children before they are
 * set up. writeToExternalXML can first move to a node given by ExternalXMLField, then writes all
 * children there through VisualComponentUtils.writeXMLForTransport.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.GUI;
using System.ComponentModel;
using MelveLin.util;

namespace Courier.NET.VisualComponents {
	/// <summary>
    /// Базовый класс для визуальных компонентов использующих UserControl.
    /// </summary>
    public class CourierUserControl : UserControl, Courier.NET.GUI.ICourierControlsContainer {
        protected ICourierDocumentBaseForm form;
        public event EventHandler BeforeInitChildCtrls;

        #region ICourierVisualComponent

        public virtual void init(ICourierDocumentBaseForm form) {
            this.form = form;
            // The event args are null, so handlers must not rely on the second argument.
            if (BeforeInitChildCtrls != null) BeforeInitChildCtrls(this, null);
            VisualComponentUtils.initChildControls(form, this);
        }
        #endregion

        #region Интерфейс ICourierTransport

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

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName {
            get;
            set;
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField {
            get;
            set;
        }

        public XmlNode writeToExternalXML(XmlNode parent) {
            if (!string.IsNullOrEmpty(ExternalXMLField)) {
                // The parent is replaced by what XmlUtil.forceXPath returns for ExternalXMLField.
                // The children's output and the return value then both use that node, not the
                // original parent.
                parent = XmlUtil.forceXPath(parent, ExternalXMLField );
            }
            VisualComponentUtils.writeXMLForTransport(this, parent);
            return parent;
        }
        #endregion

    }
}
