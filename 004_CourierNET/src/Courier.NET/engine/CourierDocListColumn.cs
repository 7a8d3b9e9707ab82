using System;

namespace Courier.NET.engine
{
    /// <summary>Столбец вида списка документов (Column в ListViews.xml): поле выборки, заголовок, ширина, плагин форматирования</summary>
    [Serializable]
    public class CourierDocListColumn
    {
        public string name, title, plugin;
        public int width = 100, displayIndex;
        [NonSerialized] public MelveLin.engine.IColumnPlugin formatter;

        /// <summary>Ячейка строки списка: текст, иконка, исходное значение из БД и ключ сортировки</summary>
        public class CourierDocListCell
        {
            public string text, iconName, sortTag;
            public object dbValue;

            public CourierDocListCell(string text, string iconName = null)
            {
                this.text = text;
                this.iconName = iconName;
            }
        }
    }
}
