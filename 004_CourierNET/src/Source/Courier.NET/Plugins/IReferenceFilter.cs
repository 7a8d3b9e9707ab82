using System.Collections.Generic;
using Courier.NET.DB;

namespace Courier.NET.engine
{
    /// <summary>Интерфейс фильтра записей справочника</summary>
    public interface IReferenceFilter
    {
        /// <summary>Отфильтровать записи (метод будет завызван сразу после прочтения записей)</summary>
        List<CourierRefEntry> filterItems(List<CourierRefEntry> items);

        /// <summary>Инициализация</summary>
        void init(ReferenceForm form);
    }
}
