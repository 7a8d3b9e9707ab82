using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.GUI;

namespace Courier.NET
{
    /// <summary>
    /// One implementation per storage format. The single-select dialog returns one entry and the
    /// multi-select one a list; its selectedKeys argument is optional and defaults to null.
    /// </summary>
    internal interface IReferenceGUI
    {
        //собственно конкретное GUI для показа справочника (XML/DBF и т.д.)

        /// <summary>
        /// двигатель
        /// </summary>
        CourierEngine Engine { get; set; }

        /// <summary>
        /// наименование справочника... либо уже установленное
        /// </summary>
        string CategoryName { get; set; }

        /// <summary>
        /// выбранный ключ
        /// </summary>
        string SelectedKey { get; set; }

        /// <summary>
        /// просмотр
        /// </summary>
        void showViewDialog();

        /// <summary>
        /// выбор одного значения (модально)
        /// </summary>
        /// <returns></returns>
        CourierRefEntry showSelectSingleDialog();

        /// <summary>
        /// выбор нескольких значений (модально)
        /// </summary>
        /// <returns></returns>
        List<CourierRefEntry> showSelectMiltipleDialog(HashSet<string> selectedKeys=null);

    }
}
