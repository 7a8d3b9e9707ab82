/*
 * Abonent variant for type 'ФТС'. Its contragents are non-deleted, unblocked abonents of that
 * type, and a license check needs both identifiers. A signing certificate can be switched off by
 * an extended property, and an encryption certificate is never used.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Courier.NET.DB;

namespace CourierNETLib.DB
{
    public class CourierAbonentFTS : CourierAbonent
    {
        public CourierAbonentFTS(DbConnection connection) : base(connection) { }

        public override List<CourierAbonent> getAvailableContragents()
        {
            return AGenericDBRecord.getAll<CourierAbonent>("(ABN_TYPE IN ('ФТС')) AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE);
        }

        public override bool isLicenseCheckNeeded()
        {
            if (String.IsNullOrEmpty(subjectIdentifier) || String.IsNullOrEmpty(code))
                return false;

            return true;
        }

        public override bool isSignCertUsed()
        {
            // Returns false when NoSignCertFTS is "true" in any letter case or exactly "1"; any
            // other value keeps signing on.
            return !getExtProperty("NoSignCertFTS").Equals("true", StringComparison.OrdinalIgnoreCase) && getExtProperty("NoSignCertFTS") != "1"; // флажок карточки пишет 1
        }

        public override bool isCryptoCertUsed()
        {
            return false;
        }
    }
}
