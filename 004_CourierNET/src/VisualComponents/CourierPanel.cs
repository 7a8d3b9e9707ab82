/*
 * A panel that holds other courier controls. init stores the form and initialises the children,
 * and in developer mode it warns when a panel with its own external tag sits inside a
 * CourierUserControl. External XML output first goes to the GenerateExternalXml event. If there is
 * no handler, or the handler returns null, the children are written either under a new tag named
 * by ExternalXMLField or directly into the parent. A disabled panel writes nothing and returns the
 * parent unchanged.
 */
using System;

using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Xml;
using MelveLin.util;
using Courier.NET.GUI;
using MelveLin.engine;

namespace Courier.NET.VisualComponents
{
    [ToolboxBitmap(typeof(Panel))]
    public class CourierPanel : Panel, ICourierControlsContainer
    {
        protected ICourierDocumentBaseForm form;

        public virtual void init(ICourierDocumentBaseForm form) 
        {
            this.form = form;
            VisualComponentUtils.initChildControls(form, this);

            if (GenericArmEngine.devMode && !string.IsNullOrEmpty(ExternalXMLField) && Parent is CourierUserControl)
            {
                RennefenLogger.warn("Возможная несовместимость: именованная панель " + ExternalXMLField + " внутри CourierUserControl " + Parent.GetType().Name);
            }
        }


        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public string Description { get; set; }

        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]        
        public string ToolTipText { get; set; }
        #region Внешняя сериализация



        [Category("Курьер")]
        [Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }

        /// <summary>
        /// Заполнение внешнего XML-ого тэга значением
        /// </summary>
        /// <param name="parent">Родительский узел для создаваемого тэга</param>
        public XmlNode writeToExternalXML1(XmlNode parent)
        {
            if (!Enabled) return parent;        // Если контрол уже отключен, то его не сохраняем
            
            // For example, with ExternalXMLField "Address" the children are written under a new
            // Address element, which is returned; with a blank name they are written straight into
            // the parent, which is returned.
            XmlNode me = String.IsNullOrWhiteSpace(ExternalXMLField) ? parent : parent.AppendNode(ExternalXMLField, (string)null);

            VisualComponentUtils.writeXMLForTransport(this, me);

            return me;
        }

        public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);

        public event GenerateXMLEventHandler GenerateExternalXml;

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            // With several handlers, only the return value of the last one invoked is checked for
            // null.
            if (GenerateExternalXml != null)
            {
                XmlNode node = GenerateExternalXml(this, parent);
                if (node != null) return node;
            }
            
            return writeToExternalXML1(parent);
        }

        #endregion

    }
}
