/*
 * Date column plugin that builds each cell from the inherited date formatting and stores the raw
 * value and an inherited sort tag alongside the text.
 */
using Courier.NET.DB;
using MelveLin.engine;
using Courier.NET.engine;

namespace CourierPluginStandard.standard_plugins
{
    [ColumnPlugin]
    public class SortableDateColumnPlugin : DateColumnPlugin
    {
        public override CourierDocListColumn.CourierDocListCell getCellData(object val, IGenericArmDocument doc)
        {
            string formattedValue = formatLine(val, doc);
            CourierDocListColumn.CourierDocListCell ret = new CourierDocListColumn.CourierDocListCell(formattedValue);
            ret.dbValue = val;
            // The tag comes from the same value and document as the displayed text.
            ret.sortTag = getSortTagValue(val, doc);
            return ret;
        }
    }
}
