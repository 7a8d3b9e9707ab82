/*
 * Holds one entry of the REFERENCE table, found by its category and key, with up to four value
 * columns. The entry writes itself back with parameterized INSERT, UPDATE and DELETE commands on
 * the connection taken from the CourierReference given to the constructor. getColumnValue matches
 * a column title against the category definition in CourierEngine.Instance.ReferenceCategories and
 * returns the value at that column's position. insertOrUpdate first looks up the key through
 * CourierEngine.Instance.Reference and then picks insert or update. Errors inside getColumnValue
 * are logged and turn into an empty string.
 */
using System;
using MelveLin.util;
using System.Data.Common;
using System.Data.SqlClient;
using Courier.NET.engine;

namespace Courier.NET.DB
{
    /// <summary>
    /// Запись справочника Courier.NET
    /// </summary>
    public class CourierRefEntry
    {
        /// <summary>
        /// Категория справочника
        /// </summary>
        public string category;

        /// <summary>
        /// Ключ записи
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Значение записи (1-я колонка)
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Значение записи 2 (2-я колонка)
        /// </summary>
        private string val2;
        /// <summary>
        /// Backed by the explicit val2 field, which getColumnValue reads directly, so the property
        /// and the field always hold the same value.
        /// </summary>
        public string Val2
        {
            get { return val2; }
            set { val2 = value; }
        }

        /// <summary>
        /// Значение записи 3 (3-я колонка)
        /// </summary>
        public string Val3 { get; set; }

        /// <summary>
        /// Значение записи 4 - внутренее (4-я колонка)
        /// </summary>
        public string Val4 { get; set; }

        /// <summary>
        /// Получает значение колонки по ее имени, находя ее в категории
        /// </summary>
        /// <param name="colName">имя колонки</param>
        /// <returns></returns>
        public string getColumnValue(string colName)
        {
            try
            {
                // Returns an empty string when no categories are loaded, before getCategory is
                // called.
                if (CourierEngine.Instance.ReferenceCategories == null) return ""; // NRE защита
                // If the category lookup gives null, cat.Key throws on the next line and the catch
                // below returns "".
                CourierReferenceCategory cat = CourierEngine.Instance.ReferenceCategories.getCategory(category);
                // The key column's title is compared case-sensitively, while value column titles
                // below are compared ignoring case.
                if (colName.Equals(cat.Key.Title))
                    return Key;
                // защищаемся
                string concat = Value + "\t" + val2 + "\t" + Val3 + "\t" + Val4;
                // Joining on tabs and splitting again lines the values up with category column
                // positions 0 to 3; a null value becomes an empty chunk, e.g. Value "A", Val2
                // null, Val3 "C", Val4 "D" gives ["A","","C","D"], so column index 1 yields "".
                string[] chunks = concat.Split("\t".ToCharArray());
                for (int i = 0; i < cat.Columns.Count; i++)
                {
                    CourierReferenceCategory.ReferenceColumn col = cat.Columns[i];
                    if (col.Title.Equals(colName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Positions past the chunks give "", for example a fifth category column
                        // when no value contains a tab.
                        return i < chunks.Length ? chunks[i] : "";
                    }
                }
                // No column of the category has this title.
                return "";
            }
            catch (Exception e)
            {
                // Any failure is logged with the column and category names, and "" is returned
                // instead of the exception.
                RennefenLogger.error("Ошибка получения значения из справочника имя столбца " +
                    colName + ", категория " + category + ":", e);
                return "";
            }
        }

        /// <summary>
        /// Вставка записи в справочник
        /// </summary>
        /// <returns></returns>
        public bool insert()
        {
            // The parameter names added below match these placeholders one to one.
            const string queryStr = "INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE, REF_VAL2, REF_VAL3, REF_VAL4) " +
                "VALUES (@REF_CATEGORY, " +
                "@REF_KEY, " +
                "@REF_VALUE, " +
                "@REF_VAL2, " +
                "@REF_VAL3, " +
                "@REF_VAL4)";
            // The connection comes from the reference passed to the constructor, not from
            // CourierEngine.Instance as in getColumnValue.
            DbConnection conn = reference.getEngine().getDBConnection();
            DbCommand cmd = DBHelper.createCommand(queryStr, conn);
            DBHelper.addWithValue(cmd, "REF_CATEGORY", category);
            DBHelper.addWithValue(cmd, "REF_KEY", Key);
            DBHelper.addWithValue(cmd, "REF_VALUE", Value);
            DBHelper.addWithValue(cmd, "REF_VAL2", Val2);
            DBHelper.addWithValue(cmd, "REF_VAL3", Val3);
            DBHelper.addWithValue(cmd, "REF_VAL4", Val4);
            // Returns true only if at least one row was inserted.
            int count = cmd.ExecuteNonQuery();
            return count > 0;
        }

        /// <summary>
        /// Обновление записи в справочнике
        /// </summary>
        /// <returns></returns>
        public bool update()
        {
            // Only the four value columns change; category and key pick the row, so changing a key
            // this way is impossible, and no matching row gives false.
            const string queryStr = "UPDATE REFERENCE SET REF_VALUE=@REF_VALUE, REF_VAL2=@REF_VAL2, " +
                "REF_VAL3=@REF_VAL3, REF_VAL4=@REF_VAL4 WHERE " +
                "REF_CATEGORY=@REF_CATEGORY AND " +
                "REF_KEY=@REF_KEY";
            DbConnection conn = reference.getEngine().getDBConnection();
            DbCommand cmd = DBHelper.createCommand(queryStr, conn);
            DBHelper.addWithValue(cmd, "REF_VALUE", Value);
            DBHelper.addWithValue(cmd, "REF_VAL2", Val2);
            DBHelper.addWithValue(cmd, "REF_VAL3", Val3);
            DBHelper.addWithValue(cmd, "REF_VAL4", Val4);
            DBHelper.addWithValue(cmd, "REF_CATEGORY", category);
            DBHelper.addWithValue(cmd, "REF_KEY", Key);
            int count = cmd.ExecuteNonQuery();
            return count > 0;
        }

        /// <summary>
        /// Вставляет или обновляет запись, ЕСЛИ ОНА УЖЕ ЕСТЬ!
        /// </summary>
        /// <returns></returns>
        public bool insertOrUpdate()
        {
            // Existence is checked through the engine's global Reference by this entry's key and
            // category; a null result means insert.
            CourierRefEntry isExisting = CourierEngine.Instance.Reference.get(Key, category);
            if (isExisting == null)
                return insert();
            else
                return update();
        }

        /// <summary>
        /// Удаление записи из справочника
        /// </summary>
        /// <returns></returns>
        public bool delete()
        {
            // Removes every row with this category and key; returns true if any were removed.
            const string queryStr = "DELETE FROM REFERENCE WHERE " +
                "REF_CATEGORY=@REF_CATEGORY AND " +
                "REF_KEY=@REF_KEY";
            DbConnection conn = reference.getEngine().getDBConnection();
            DbCommand cmd = DBHelper.createCommand(queryStr, conn);
            DBHelper.addWithValue(cmd, "REF_CATEGORY", category);
            DBHelper.addWithValue(cmd, "REF_KEY", Key);
            int count = cmd.ExecuteNonQuery();
            return count > 0;
        }

        /// <summary>
        /// Set only by the constructor; insert, update and delete get the engine and connection
        /// from it.
        /// </summary>
        protected CourierReference reference;

        public CourierRefEntry(CourierReference reference)
        {
            this.reference = reference;
        }
    }
}
