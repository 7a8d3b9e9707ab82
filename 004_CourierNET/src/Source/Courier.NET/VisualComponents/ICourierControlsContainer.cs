/*
 * Contract for a control group bound to a document form, with description, tooltip and
 * external-XML output.
 */
using System.Xml;
using System.Windows.Forms;

namespace Courier.NET.GUI
{
    public interface ICourierControlsContainer
    {

        void init(VisualComponents.ICourierDocumentBaseForm form);

        string Description { get; set; }

        string ToolTipText { get; set; }

        XmlNode writeToExternalXML(XmlNode parent);
    }
}
