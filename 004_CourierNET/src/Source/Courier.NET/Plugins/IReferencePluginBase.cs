using System;
using System.Collections.Generic;
using CourierNETLib;
using Courier.NET.DB;
using System.Windows.Forms;
using CourierNETLib.engine;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагинов для справочников
    /// </summary>
    public interface IReferencePlugin
    {
        /// <summary>
        /// Задает форму справочника
        /// </summary>
        /// <param name="form"></param>
        void init(ReferenceForm form);

        /// <summary>
        /// осуществляет доп. фильтрацию - нужна ли указанная запись из справочника (значимая для кодов активов, например)
        /// </summary>
        /// <returns></returns>
        bool isItemNeeded(ListViewItem item, CourierRefEntry entry);

        /// <summary>
        /// подсветка записи при отображении
        /// </summary>
        /// <param name="item"></param>
        /// <param name="entry"></param>
        void highlightItem(ListViewItem item, CourierRefEntry entry);

        /// <summary>
        /// Extra validation of a reference entry; on false, errorMessage carries the text for the
        /// user.
        /// </summary>
        bool customCheckEntry(CourierRefEntry entry, out string errorMessage);

        /// <summary>
        /// выдает доп. форму просмотра (если собственной формы редактирования не задано)
        /// </summary>
        /// <returns></returns>
        ReferenceEntryForm createReferenceEntryForm();

        /// <summary>
        /// Additional toolbar buttons the plugin places on the reference form.
        /// </summary>
        List<ReferenceToolbarButton> CustomButtons { get; set; }

        Action SelectionChanged { get; set; }
    }
}
