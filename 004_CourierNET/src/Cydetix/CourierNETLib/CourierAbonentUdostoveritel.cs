/*
 * CourierAbonentNP variant whose only own behaviour is its display text: name, code and, if set,
 * the КПП extended property.
 */
using System;
using Courier.NET.DB;
using System.Data.Common;

namespace CourierNETLib.DB
{
    public class CourierAbonentUdostoveritel : CourierAbonentNP
    {
        public CourierAbonentUdostoveritel() : base()
        {
        }

        public CourierAbonentUdostoveritel(DbConnection connection) :
            base(connection)
        {
        }

        public override String ToString()
        {
            String kpp = getExtProperty("КПП");
            // With no КПП the suffix vanishes, so name "B" and code "9" give "B (ИНН 9)", and КПП
            // "3" gives "B (ИНН 9 КПП 3)".
            if (!String.IsNullOrEmpty(kpp))
                kpp = " КПП " + kpp;

            return Name + " (ИНН " + code + kpp + ")";
        }
    }
}
