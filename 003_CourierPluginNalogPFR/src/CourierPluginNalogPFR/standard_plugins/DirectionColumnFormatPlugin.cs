using MelveLin.engine;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierPluginNalogPFR.standard_plugins
{
    /// <summary>
    /// Специализированный плугин формата колонки для колонки типа сообщения
    /// Цепляется обычно автоматически по имени класса "DirectionColumnFormatPlugin" - поэтому никогда нельзя его переименовывать!
    /// </summary>
    [ColumnPlugin]
    public class DirectionColumnFormatPlugin : AbstractColumnPlugin
    {
        /// <summary>
        /// The column shows only the direction icon, so the text part is always empty.
        /// </summary>
        public override string formatLine(object val, IGenericArmDocument doc)
        {
            return "";
        }

        public override bool isWithIcon()
        {
            return true;
        }

        public override string getIconName(object val, IGenericArmDocument doc)
        {
            // doc must be a CourierDocument. Incoming documents get green_down.png and outgoing
            // ones get yellow_up.png.
            return (doc as CourierDocument).isIncoming ? "green_down.png" : "yellow_up.png";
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
