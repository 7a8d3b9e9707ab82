/*
 * A list column that shows no text, only an icon for documents whose isArchived flag is set.
 */
using System;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_plugins
{
    [ColumnPlugin]
    public class ArchiveColumnFormatPlugin : AbstractColumnPlugin
    {
        public override string formatLine(Object val, IGenericArmDocument doc)
        {
            // The text is always empty, so the cell carries just the icon.
            return "";
        }
        
        public override bool isWithIcon()
        {
            return true;
        }

        public override string getIconName(Object val, IGenericArmDocument doc)
        {
            // The document is read as a CourierDocument. A non-archived document gets an empty
            // icon name.
            return (doc as CourierDocument).isArchived ? "my_documents.png" : "";
        }

        public override CourierDocListColumn.CourierDocListCell getCellData(object val, IGenericArmDocument doc)
        {
            CourierDocListColumn.CourierDocListCell res = new CourierDocListColumn.CourierDocListCell(formatLine(val, doc), getIconName(val, doc));
            // Keeps the raw column value in the cell next to its display text and icon.
            res.dbValue = val;
            return res;
        }
    }
}
