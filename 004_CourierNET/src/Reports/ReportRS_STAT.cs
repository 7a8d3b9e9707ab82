/*
 * Fills a report template string by replacing marker comments with the sorting, WHERE conditions,
 * period, organization header and filter summary. initFilters builds the WHERE part from the
 * free-text conditions, then getFilteredSegment, then a mandatory match on the local
 * organization's id. getFilteredSegment and getSenderIdField are virtual hooks that subclasses
 * override to change the filters and the id column. filterList is shared state: getFilteredSegment
 * appends readable descriptions to it, and initFilters later joins them into the filter line, so
 * that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Courier.NET.DB;
using Courier.NET.GUI;

namespace Courier.NET.Reports
{
    public partial class ReportRS_STAT : GenericFileReport
    {
        /// <summary>
        /// Column compared with the local organization's id; subclasses may return a different
        /// column.
        /// </summary>
        protected virtual string getSenderIdField()
        {
            return "DOC_SENDER_ABN_ID";
        }

        #region filters
        protected override void initFilters(ref string rdl)
        {
            // Фиксируем сортировку
            var sortingField = "DOC_ID";
            // Index 0 sorts by creation date and 1 by file name; any other index, including -1 for
            // no selection, keeps DOC_ID.
            switch (SortingBox.SelectedIndex)
            {
                case 0:
                    sortingField = "DOC_CREATE_DATE";
                    break;
                case 1:
                    sortingField = "DOC_FILENAME";
                    break;
            }
            rdl = rdl.Replace("/*ORDERBY*/", "ORDER BY " + sortingField + (SortAscBox.Checked ? " ASC" : " DESC"));
            var sortingDescription = "";
            // With nothing selected the marker is replaced by an empty string.
            if (SortingBox.SelectedItem != null)
                sortingDescription += String.Format("Сортировка: {0}", SortingBox.SelectedItem);
            rdl = rdl.Replace("/*EXT_INFO*/", sortingDescription);

            // Фиксируем вспомогательные условия
            var whereExtra = extraConditions.Text;
            // The free text is inserted verbatim, with " AND " added only when it is non-empty.
            if (!String.IsNullOrEmpty(whereExtra))
                whereExtra = " AND " + whereExtra;

            // Each segment condition already starts with " AND", so it can be appended directly.
            whereExtra += getFilteredSegment();

            var currAbn = (engine as CourierEngine).LocalOrganization;
            var currAbnId = currAbn.Id;
            var idField = getSenderIdField();
            // This condition is always added: with DOC_SENDER_ABN_ID and Id 5 it appends " AND
            // DOC_SENDER_ABN_ID=5".
            whereExtra += String.Format(" AND {0}={1}", idField, currAbnId);
            rdl = rdl.Replace("/*WHERE_EXTRA*/", whereExtra);

            // Инфа о датах и получателе
            rdl = rdl.Replace("/*HEADER_TEXT2*/", "За период с " +
                fromDate.Value.ToString("dd.MM.yyyy") +
                " по " +
                toDate.Value.ToString("dd.MM.yyyy"));

            var okpo = findOKPO(currAbn);
            var name = currAbn.Name;

            rdl = rdl.Replace("/*HEADER_ABN*/", string.Format("ОКПО: {0} Наименование: {1}", okpo, name));

            // фиксируем фильтр
            var filterInfo = "нет";
            // Shows "нет" when no filter added a description.
            if (filterList.Count > 0)
            {
                filterInfo = string.Join(", ", filterList.ToArray());
            }
            rdl = rdl.Replace("/*FILTER_INFO*/", "Фильтрация: " + filterInfo);
        }

        private string findOKPO(CourierAbonent abonent)
        {
            return abonent.code;
        }

        protected virtual string getFilteredSegment()
        {
            string ret = "";
 
            // Index 0 is "Все типы" and adds no condition; other items come from the fixed list
            // set in the constructor.
            if (cbPeriodType.SelectedIndex > 0)
            {
                ret += string.Format(" AND [ТипПериода]='{0}' ", cbPeriodType.SelectedItem);
                filterList.Add(lblPeriodType.Text + " " + cbPeriodType.SelectedItem);
            }

            if (!string.IsNullOrWhiteSpace(tbOKUD.Text))
            {
                ret += string.Format(" AND DT_CODE = '{0}'", tbOKUD.Text.Trim().Replace("'", "''"));
                filterList.Add(lblOKUD.Text + " " + tbOKUD.Text.Trim());
            }

            return ret;
        }
        #endregion


        #region vars
        protected Label lblPeriodType;
        protected ComboBox cbPeriodType;
        protected Label lblOKUD;
        protected TextBox tbOKUD;
        /// <summary>
        /// Readable filter descriptions such as "ОКУД: 123", each formed from a label text and its
        /// value.
        /// </summary>
        protected List<string> filterList = new List<string>();
        #endregion
    }
}
