/*
 * Reads, from the ABN_TYPE reference entry for an account type, the name of the code field and an
 * ordered list of extra columns with their XPath expressions. Without a reference entry the
 * defaults remain: "Код" as the code field and no extra columns.
 */
using System;
using System.Collections.Generic;
using Courier.NET.engine;
using Courier.NET.DB;

namespace CourierNETLib.Utils
{
    public class AbnTypeReference
    {
        public class AbnExtraCol
        {
            public string colName { get; set; }
            public string colXPath { get; set; }
        }

        public String codeFieldName = "Код";
        public List<AbnExtraCol> extraColumns = new List<AbnExtraCol>();
        /// <summary>
        /// Both properties expose only the first extra column, or null when the list is empty.
        /// </summary>
        public string extraFieldName { get { return extraColumns.Count > 0 ? extraColumns[0].colName : null; } }
        public string extraFieldXPath { get { return extraColumns.Count > 0 ? extraColumns[0].colXPath : null; } }

        /// <summary>
        /// The first extra column is added whenever the entry exists, even if its values are empty.
        /// Numbered columns are read from 2 upward and stop at the first empty name, so with
        /// columns 2 and 4 set, column 4 is never read.
        /// </summary>
        public AbnTypeReference(string abnType)
        {
            var abnTypeInfo = CourierEngine.Instance.Reference.get(abnType, "ABN_TYPE");
            if (abnTypeInfo != null)
            {
                codeFieldName = abnTypeInfo.getColumnValue("Поле Кода");
                extraColumns.Add(new AbnExtraCol()
                {
                    colName = abnTypeInfo.getColumnValue("Доп. поле"),
                    colXPath = abnTypeInfo.getColumnValue("XPath доп. поля")
                });

                for (int i = 2; ; i++)
                {
                    String newName = abnTypeInfo.getColumnValue("Доп. поле" + i);
                    String newXPath = abnTypeInfo.getColumnValue("XPath доп. поля" + i);
                    if (String.IsNullOrEmpty(newName)) break;
                    extraColumns.Add(new AbnExtraCol()
                    {
                        colName = newName,
                        colXPath = newXPath
                    });
                }
            }
        }
    }
}
