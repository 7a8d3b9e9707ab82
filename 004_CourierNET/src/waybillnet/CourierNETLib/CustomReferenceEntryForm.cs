/*
 * A reference entry form that also meets ICourierDocumentBaseForm without any document behaviour:
 * init, loadFromXML and saveToXML do nothing, edit always reports success, and check always
 * returns an empty error list. The document properties are plain auto-properties that hold
 * whatever callers assign. ToolTips is the one exception: the constructor sets it to a new empty
 * dictionary after InitializeComponent. The designer container holds toolTip1 and is exposed
 * through Components; Dispose releases it before the base form cleans up.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using System.Xml;
using Courier.NET.VisualComponents;
using Courier.NET.engine;

namespace Courier.NET
{
    public class CustomReferenceEntryForm : ReferenceEntryForm, ICourierDocumentBaseForm
    {
        private System.Windows.Forms.ToolTip toolTip1;

        public IContainer Components {
            get { return components;}
        }

        private System.ComponentModel.IContainer components = null;

        public CustomReferenceEntryForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Set after InitializeComponent so that callers reading ToolTips get an empty
            // dictionary, not null.
            ToolTips = new Dictionary<string, ToolTip>();
        }

        #region ICourierDocumentBaseForm Members

        public void init(CourierEngine engine)
        {                
        }

        public void loadFromXML(System.Xml.XmlNode docNode)
        {
        }

        public void saveToXML(System.Xml.XmlNode docNode)
        {
        }

        /// <summary>
        /// Returning true unconditionally means callers treat every edit as accepted.
        /// </summary>
        public bool edit(System.Xml.XmlNode node)
        {
            return true;
        }

        /// <summary>
        /// An empty list signals that there are no validation errors.
        /// </summary>
        public List<VisualComponentUtils.ComponentWithError> check()
        {
            return new List<Courier.NET.VisualComponents.VisualComponentUtils.ComponentWithError>();
        }

        public string DocType
        {
            get;
            set;
        }

        public string DocCode
        {
            get;
            set;
        }

        public string DocVersion
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public CourierDocument Document
        {
            get;
            set;
        }

        public bool IsFormLoading
        {
            get;
            set;
        }

        public Dictionary<string, ToolTip> ToolTips
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Disposing the container also releases toolTip1, which was created inside it; the base
        /// form then releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // CustomReferenceEntryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 207);
            this.Name = "CustomReferenceEntryForm";
            this.Text = "CustomReferenceEntryForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
