/*
 * A group box that acts as a container field. init passes the form on to all child controls, and
 * in dev mode it logs a warning when a panel with an external name sits directly inside a
 * CourierUserControl. External output tries the GenerateExternalXml handler first. Otherwise the
 * children are written, when the box is enabled, either straight into the parent or into a new
 * element named ExternalXMLField.
 */
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.GUI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Courier.NET.VisualComponents {
    /**
     * Панель с именем (по формату), поддерживающий сериализацию
     */
    [ToolboxBitmap(typeof(GroupBox))]
    public class CourierGroupBox : GroupBox, ICourierControlsContainer {
        /// <summary>
        /// Kept from init; the same form is handed to every child through initChildControls.
        /// </summary>
        protected ICourierDocumentBaseForm form;
        public void init(ICourierDocumentBaseForm form) {
            this.form = form;
            VisualComponentUtils.initChildControls(form, this);
            if (GenericArmEngine.devMode
                && !String.IsNullOrEmpty(ExternalXMLField)
                && Parent is CourierUserControl) {
                    RennefenLogger.warn("Возможная несовместимость: именованная панель " + ExternalXMLField 
                        + " внутри CourierUserControl " + Parent.GetType().Name);
            }
        }

        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public string Description { get; set; }
        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }

        [Category("Курьер")]
        [Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }

        public delegate XmlNode GenerateXMLEventHandler(object sender, System.Xml.XmlNode parent);
        public event GenerateXMLEventHandler GenerateExternalXml;

        /// <summary>
        /// A handler that returns a node replaces the default output; null falls back to
        /// writeToExternalXML1.
        /// </summary>
        public XmlNode writeToExternalXML(XmlNode parent) {
            if (GenerateExternalXml != null) {
                XmlNode node = GenerateExternalXml(this, parent);
                if (node != null)
                    return node;
            }
            return writeToExternalXML1(parent);
        }

        public System.Xml.XmlNode writeToExternalXML1(System.Xml.XmlNode parent) {
            // A disabled panel writes nothing for itself or its children and returns parent
            // unchanged.
            if (!Enabled)
                return parent;
            // With no external name, the children's output goes straight into parent; otherwise it
            // goes under a new element, which is then returned.
            var res = String.IsNullOrWhiteSpace(ExternalXMLField) ? parent : parent.AppendNode(ExternalXMLField);
            VisualComponentUtils.writeXMLForTransport(this, res);
            return res;
        }

    }
}
