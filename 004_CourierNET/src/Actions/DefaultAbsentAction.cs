/*
 * Stands in as the action for documents that no loaded plugin handles. It is hidden from public
 * listings and from the current mode, and running it only shows a warning.
 */
using Courier.NET.GUI;

namespace Courier.NET.engine
{
    /// <summary>
    ///   Действие-заглушка, которое обрабатывает документ(ы), для которых не найдены плагины.
    /// </summary>
    public class DefaultAbsentAction : CourierAction
    {
        protected override bool isActionPubliclyAvailableByDesign()
        {
            return false;
        }

        public override bool isAvailableInCurrentMode()
        {
            return false;
        }

        /// <summary>
        /// Shows the warning whatever the document, parameter or count, and returns false so the
        /// document counts as not processed.
        /// </summary>
        protected override bool executeDocAction(MelveLin.engine.IGenericArmDocument doc, string parameter, int totalCnt)
        {
            CourierGUI.Instance.showWarningMessage("Данное действие не может быть выполнено по причине отсутствия в имеющихся плагинах!", null);
            return false;
        }

    }
}
