/*
 * Renders the link column as an icon only. getCellData pairs the empty text from formatLine with
 * the icon picked by getIconName and keeps the raw column value as dbValue.
 */
using MelveLin.engine;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierPluginNalogPFR.standard_plugins
{
    /// <summary>
    /// Специализированный плугин формата колонки для колонки связей
    /// Цепляется обычно автоматически по имени класса "LinkColumnFormatPlugin" - поэтому никогда нельзя его переименовывать!
    /// </summary>
    [ColumnPlugin]
    public class LinkColumnFormatPlugin : AbstractColumnPlugin
    {
        public override string formatLine(object val, IGenericArmDocument doc)
        {
            // The text is always empty, so the cell shows nothing but its icon.
            return "";
        }

        public override bool isWithIcon()
        {
            return true;
        }

        public override string getIconName(object val, IGenericArmDocument doc)
        {
            var arcdoc = doc as CourierDocument;
            // doc must be a CourierDocument. With no related document, or one pointing back to
            // itself (relatedDocId equal to Id), the icon name is empty; any other related id
            // gives "link.png".
            return arcdoc.relatedDocId == null || arcdoc.relatedDocId == arcdoc.Id ? "" : "link.png";
        }

        public override Courier.NET.engine.CourierDocListColumn.CourierDocListCell getCellData(object val, IGenericArmDocument doc)
        {
            return new Courier.NET.engine.CourierDocListColumn.CourierDocListCell(formatLine(val, doc), getIconName(val, doc))
            {
                dbValue = val
            };
        }
    }
}
