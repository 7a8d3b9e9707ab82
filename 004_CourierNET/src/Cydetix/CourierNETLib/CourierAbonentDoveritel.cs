/*
 * CourierAbonentNP variant that only overrides ToString, labelling the abonent by name, code and
 * an optional КПП extended property.
 */
using System;
using Courier.NET.DB;
using System.Data.Common;
using Courier.NET;

namespace CourierNETLib.DB
{
    public class CourierAbonentDoveritel : CourierAbonentNP
    {
        public CourierAbonentDoveritel() : base()
        {
        }

        public CourierAbonentDoveritel(DbConnection connection) :
            base(connection)
        {
        }

        public override String ToString()
        {
            String kpp = getExtProperty("КПП");
            // An empty КПП adds nothing: name "A" and code "1" give "A (ИНН 1)", and adding КПП
            // "2" gives "A (ИНН 1 КПП 2)".
            if (!String.IsNullOrEmpty(kpp))
                kpp = " КПП " + kpp;

            return Name + " (ИНН " + code + kpp + ")";
        }
    }
}
