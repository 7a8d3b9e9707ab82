/*
 * File-list filter for guarantee files: parse extracts number, sum, issue and expiry dates into
 * headers shown as extra columns, and getItemFont strikes out files already imported.
 */
using System;
using System.IO;
using Courier.NET.engine;
using CourierPluginBank.util;
using MelveLin.util;
using System.Drawing;

namespace CourierPluginBank.plugins
{
    public class FTSBGFParsingFilterPlugin : DefaultFileParsingFilter
    {
        /// <summary>
        /// Every file is accepted; parse does the actual reading.
        /// </summary>
        public override bool isContentSuitable()
        {
            return true;
        }

        public override Boolean parse(String fullpath)
        {
            fullPath = fullpath;
            BankGarantFileParser p = new BankGarantFileParser();
            p.parse(fullpath, null);
            // Headers are added with the same names and in the same order that getExtraColumnNames
            // returns, dates formatted as dd.MM.yyyy.
            headers.Add("Номер гар.", p.GarantNumber);
            headers.Add("Сумма", p.Sum);
            headers.Add("Выдана", p.GarantIssueDate.ToString("dd.MM.yyyy"));
            headers.Add("Ср.действ.", p.GarantExpireDate.ToString("dd.MM.yyyy"));
            return true;
        }

        public override Font getItemFont()
        {
            if (!strikeoutAlreadyImported)
                return null;
            if (fullPath == null)
                return null;
            String fn = Path.GetFileName(fullPath).ToLower();
            try
            {
                // The lower-cased file name is matched against non-purged documents sent by the
                // local organization; a count above zero gives the strike-out font, zero gives
                // null.
                return DBHelper.executeScalar<int>("select count(*) from DOCS where DOC_FILENAME=@param1 and DOC_PURGED=CAST(0 as bit) AND DOC_SENDER_ABN_ID=@param2", new Object[] { fn, CourierEngine.Instance.LocalOrganization.Id }) == 0 ? null : strikeoutFont;
            }
            catch (Exception)
            {
                // A failed lookup gives an italic variant of the strike-out font, distinct from
                // both other results.
                return new Font(strikeoutFont, FontStyle.Italic);
            }
        }

        public override String[] getExtraColumnNames()
        {
            return new String[] { "Номер гар.", "Сумма", "Выдана", "Ср.действ." };
        }

    }
}
