/*
 * Maps one row of the DOC_TYPES table onto an object for the base record class. Constants name the
 * table and its columns, and the four public string fields hold the data columns. The overrides
 * give the base class the table name, the key name, the INSERT and UPDATE templates, the row
 * reader and the insert parameters. A new column has to be added to the constants, both column
 * lists, read and fillInsertParameters together.
 */
using MelveLin.util;
using System;
using System.Data.Common;

namespace Courier.NET.DB
{
    public class CourierDocumentType : ACourierDBRecord
    {
        #region Конструкторы, поля

        public const string TABLE_NAME = "DOC_TYPES";
        //  поля
        public const string PK = "DT_ID";
        public const string TYPE = "DT_TYPE";
        public const string DESCRIPTION = "DT_DESCRIPTION";
        public const string CODE = "DT_CODE";
        public const string VERSION = "DT_VERSION";

        public String DocType;
        public String Description;
        public String Code;
        public String Version;

        public CourierDocumentType(DbConnection conn)
        {
            // Only stores the connection in the inherited field; no column values are set.
            this.connection = conn;
        }

        #endregion

        #region Методы отображения в БД (IGenericArmDbRecord)

        /// <summary>Таблица БД</summary>
        public override string getTableName() { return TABLE_NAME; }
        /// <summary>ID записи</summary>
        public override string getPKName() { return PK; }
        /// <summary>Шаблон инструкции вставки записи</summary>
        public override string getInsertQuery()
        {
            // The key column is left out because it is kept in id; the four columns here must name
            // the same parameters that fillInsertParameters adds.
            return generateInsertStatement(TYPE + "," + DESCRIPTION + "," + CODE + "," + VERSION);
        }
        /// <summary>Шаблон инструкции обновления записи</summary>
        public override string getUpdateQuery()
        {
            // Uses the same four-column list as the insert template, so both have to change
            // together.
            return generateUpdateStatement(TYPE + "," + DESCRIPTION + "," + CODE + "," + VERSION);
        }
        /// <summary>Заполнение из ResultSet</summary>
        public override void read(DbDataReader reader)
        {
            // The key is cast directly to int, while the four data columns are read through
            // getNullableStrValue.
            id = (int)reader[PK];
            DocType = getNullableStrValue(reader, TYPE);
            Description = getNullableStrValue(reader, DESCRIPTION);
            Code = getNullableStrValue(reader, CODE);
            Version = getNullableStrValue(reader, VERSION);
        }
        /// <summary>Заполнение параметров вставки в БД</summary>
        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, TYPE, DocType);
            DBHelper.addWithValue(cmd, DESCRIPTION, Description);
            DBHelper.addWithValue(cmd, CODE, Code);
            DBHelper.addWithValue(cmd, VERSION, Version);
        }

        #endregion
    }
}
