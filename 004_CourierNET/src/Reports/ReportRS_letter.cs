using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Courier.NET.DB;
using Courier.NET.GUI;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Courier.NET.Reports
{
    public partial class ReportRS_letter : ReportRS_STAT
    {
        
    }
}
