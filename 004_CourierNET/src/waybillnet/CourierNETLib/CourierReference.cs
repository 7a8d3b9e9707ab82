/*
 * Reads and writes key/value lookup entries stored in the REFERENCE table, grouped by category,
 * through the engine's database connection. Every row becomes a CourierRefEntry through read,
 * which turns null value columns into empty strings. get finds one entry by category and key, and
 * getAllEntries lists a category with an optional extra SQL condition and ordering. importFromFile
 * and exportToFile move one category to and from semicolon-separated Windows-1251 text in the
 * order key, value, val2, val3, val4. Both show progress through the shared GUI and report any
 * failure there rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Courier.NET.engine;
using System.Data.Common;
using MelveLin.util;
using Courier.NET.DB;
using System.IO;
using MelveLin.GUI;

namespace Courier.NET
{
    public class CourierReference
    {
        /// <summary>
        /// Supplies the database connection for every query here; each entry this class creates is
        /// given this reference object as its owner.
        /// </summary>
        protected CourierEngine engine;
        public const string TABLE_NAME = "REFERENCE";
        public const string PK = "REF_ID";
        public const string REF_CATEGORY = "REF_CATEGORY";
        public const string REF_KEY = "REF_KEY";
        public const string REF_VALUE = "REF_VALUE";
        public const string REF_VAL2 = "REF_VAL2";
        public const string REF_VAL3 = "REF_VAL3";
        public const string REF_VAL4 = "REF_VAL4";

        public const string ABN_TYPE_CATEGORY_NAME = "ABN_TYPE";

        public CourierReference(CourierEngine engine)
        {
            this.engine = engine;
        }
        public CourierEngine getEngine()
        {
            return engine;
        }
        /// <summary>
        /// Returns each distinct category name once, sorted; an empty table gives an empty list.
        /// </summary>
        public List<string> getCategories()
        {
            //получаем список категорий
            string sql = "SELECT DISTINCT REF_CATEGORY FROM REFERENCE ORDER BY REF_CATEGORY";
            DbConnection c = engine.getDBConnection();
            DbCommand cmd = DBHelper.createCommand(sql, c);
            List<string> res = new List<string>();
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The direct cast assumes REF_CATEGORY is never NULL; a NULL value would throw
                    // InvalidCastException.
                    res.Add((string)reader[REF_CATEGORY]);
                }
                reader.Close();
            }
            return res;
        }
        /// <summary>
        /// Lists the whole category sorted by key, with no extra condition.
        /// </summary>
        public List<CourierRefEntry> getAllEntries(string category)
        {
            return getAllEntries(category, "", REF_KEY);
        }

        public List<CourierRefEntry> getAllEntries(string category, string filter)
        {
            return getAllEntries(category, filter, REF_KEY);
        }

        public List<CourierRefEntry> getAllEntries(string category, string filter, string orderBy)
        {
            // A null filter and an empty filter both mean no extra condition.
            if (filter == null)
                filter = "";
            if (filter.Length > 0)
                filter = " AND ("+filter+")";
            string sql = "SELECT * FROM REFERENCE WHERE (REF_CATEGORY=@category)"+filter+" ORDER BY "+orderBy;

            DbConnection c = engine.getDBConnection();
            List<CourierRefEntry> res = new List<CourierRefEntry>();
            using (DbCommand cmd = DBHelper.createCommand(sql, c))
            {
                DBHelper.addWithValue(cmd, "category", category);
                DbDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    CourierRefEntry e = read(reader);
                    res.Add(e);
                }
                reader.Close();
            }
            return res;
        }

        /// <summary>
        /// Both null and DBNull come back as an empty string, so entries built by read never hold
        /// null in Value through Val4; subclasses may override this.
        /// </summary>
        public virtual string getNullableStrValue(DbDataReader reader, string fieldName)
        {
            object o = reader[fieldName];
            if ((o == null) || (o is DBNull))
                return "";
            else
                return (string)o;
        }

        /// <summary>
        /// Category and key are cast directly, so a NULL in either column throws; only the four
        /// value columns go through getNullableStrValue.
        /// </summary>
        private CourierRefEntry read(DbDataReader reader)
        {
            CourierRefEntry e = new CourierRefEntry(this);
            e.category = (string)reader[REF_CATEGORY];
            e.Key = (string)reader[REF_KEY];
            e.Value = getNullableStrValue(reader, REF_VALUE);
            e.Val2 = getNullableStrValue(reader, REF_VAL2);
            e.Val3 = getNullableStrValue(reader, REF_VAL3);
            e.Val4 = getNullableStrValue(reader, REF_VAL4);
            return e;
        }

        /// <summary>
        /// Получаем запись справочника по ключу и категории
        /// </summary>
        public virtual CourierRefEntry get(string key, string category)
        {
            // The parameter names equal the column constants, so the same strings serve both. Only
            // the first matching row is read, and no match returns null.
            DbConnection c = engine.getDBConnection();
            DbCommand cmd = DBHelper.createCommand("SELECT * FROM REFERENCE WHERE REF_CATEGORY=@REF_CATEGORY AND REF_KEY=@REF_KEY", c);
            DBHelper.addWithValue(cmd, REF_CATEGORY, category);
            DBHelper.addWithValue(cmd, REF_KEY, key);
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                    return read(reader);
                return null;
            }
        }

        /// <summary>
        /// Argument order differs from get: category comes first here, key second. A missing entry
        /// gives null.
        /// </summary>
        public virtual string getColValueByCode(string category, string key, string colName)
        {
            CourierRefEntry e = get(key, category);
            if (e == null)
                return null;
            return e.getColumnValue(colName);
        }

        /// <summary>
        /// The first field of each line is the key, looked up in the category to choose between
        /// update and insert, so importing the same file twice updates existing entries instead of
        /// adding duplicates.
        /// </summary>
        public void importFromFile(string filename, string category)
        {
            // The whole file is read at once as Windows-1251 text before any database work starts.
            string[] lines = File.ReadAllLines(filename, Encoding.GetEncoding(1251));
            int c = 0;
            GenericArmGUI.showProgressForm("Загрузка справочника", 0);
            try
            {
                foreach (string line in lines)
                {
                    string[] strFields = line.Split(";".ToCharArray());
                    string key = strFields[0];
                    CourierRefEntry e = get(key, category);
                    bool isNew = false;
                    if (e == null)
                    {
                        e = new CourierRefEntry(this);
                        e.Key = key;
                        e.category = category;
                        isNew = true;
                    }
                    // A line with no semicolon has only one field, so strFields[1] throws and the
                    // exception is swallowed here; the entry is still saved, keeping whatever
                    // values it already had. Fields past the fifth are ignored, and on update a
                    // missing later field keeps its stored value.
                    try
                    {
                        e.Value = strFields[1];
                        if (strFields.Length > 2) e.Val2 = strFields[2];
                        if (strFields.Length > 3) e.Val3 = strFields[3];
                        if (strFields.Length > 4) e.Val4 = strFields[4];
                    }
                    catch (Exception)
                    { 
                    }
                    if (isNew)
                        e.insert();
                    else
                        e.update();
                    c++;
                    if ((c % 10) == 0)
                        GenericArmGUI.showProgressForm("Загрузка справочника: " + c.ToString() + " строк", 100 * c / lines.Length);
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the import at that line; rows saved before it stay in the
                // table, and the error is shown instead of rethrown.
                GenericArmGUI.getInstance().showErrorMessage("Ошибка загрузки справочника", ex);
            }
            // Reached after success and after a caught error alike, so the progress form is closed
            // in both cases.
            GenericArmGUI.hideProgressForm();
        }

        /// <summary>
        /// Builds the whole text in memory from the category's entries in key order, then writes it
        /// in one step, replacing the file's contents.
        /// </summary>
        public void exportToFile(string filename, string category)
        {
            int c = 0;
            GenericArmGUI.showProgressForm("Выгрузка справочника", 0);
            try
            {
                StringBuilder sb = new StringBuilder();
                List<CourierRefEntry> res = getAllEntries(category);
                foreach (CourierRefEntry e in res)
                {
                    sb.AppendLine(e.Key+";"+e.Value+";"+e.Val2+";"+e.Val3+";"+e.Val4);
                    c++;
                    // The division only runs once ten entries have been counted, so an empty
                    // category never divides by zero.
                    if ((c % 10) == 0)
                        GenericArmGUI.showProgressForm("Загрузка справочника: " + c.ToString() + " строк", 100 * c / res.Count);
                }
                File.WriteAllText(filename, sb.ToString(), Encoding.GetEncoding(1251));
            }
            catch (Exception ex)
            {
                GenericArmGUI.getInstance().showErrorMessage("Ошибка выгрузки справочника", ex);
            }
            GenericArmGUI.hideProgressForm();
        }
    }
}
