/*
 * Loads the database part of a CourierComboBox from an SQL query instead of a reference category.
 * Each result row becomes one item keyed by the KeyField column. Its text comes from
 * ItemTextFormat, whose placeholders are named after the columns. Everything else, including init,
 * serialization and validation, is inherited.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Windows.Forms;

using Courier.NET.GUI;
using MelveLin.util;
using MelveLin.GUI;

using Courier.NET.engine;


namespace Courier.NET.VisualComponents
{
    public class CourierDBListComboBox : CourierComboBox
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// SQL-запрос для выборки значений из БД.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("SQL-запрос для выборки списка значений")]
        public string SQLQuery { get; set; }

        /// <summary>
        /// Ключевое поле (будет значением).
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Ключевое поле (будет выбираться как значение)")]
        public string KeyField { get; set; }

        protected override void fillDBItems()
        {
            try
            {
                CourierEngine engine = CourierEngine.Instance;
                // Without an engine instance no query runs and no database items are added.
                if (engine == null)
                    return;

                // Any failure is reported in an error message naming the control; rows added
                // before the failure stay in the list.
                var rowsData = MelveLin.util.DBHelper.executeQuery(SQLQuery);
                foreach (Dictionary<string, object> rowData in rowsData)
                {
                    TextAndValueItem item = createItem(rowData);
                    dbItems.Add(item);
                    Items.Add(item);
                }
            }
            catch (System.Exception ex)
            {
                GenericArmGUI.getInstance().showErrorMessage("Ошибка заполнения выпадающего списка " + Name + " (" + Description + ")", ex);
            }
        }

        /// <summary>
        /// Создает элемент выпадающего списка.
        /// </summary>
        /// <param name="map">Строка выборки.</param>
        /// <returns>Элемент для вставки в комбо-бокс.</returns>
        protected virtual TextAndValueItem createItem(Dictionary<string, object> map)
        {
            // KeyField must be a column of every row. A missing column or a null key throws, and
            // the exception is caught and reported in fillDBItems.
            string keyValue = map[KeyField].ToString();
            if (string.IsNullOrEmpty(ItemTextFormat))
            {
                return new TextAndValueItem(keyValue, keyValue);
            }
            else
            {
                string text = ItemTextFormat;
                // Each column name becomes a placeholder, matched case-sensitively, and a null
                // column becomes "". For example, "${NAME} (${CODE})" with NAME=Moscow, CODE=77
                // and KeyField CODE gives "Moscow (77)" with key "77".
                foreach (var pair in map)
                {
                    var val = pair.Value == null ? "" : pair.Value.ToString();
                    text = text.Replace("${"+pair.Key+"}" , val);
                }
                return new TextAndValueItem(text, keyValue);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
