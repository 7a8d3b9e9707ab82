/*
 * A DataGridView that works as a multi-row form field. It saves its rows as internal XML of Row
 * and Cell elements, with an optional TagXml copy of a per-row XML document, and it rebuilds rows
 * from that XML by cloning each column's cell template. For external output it writes one element
 * per row, filled either by a row sub-form or with attributes named in ExternalColumnAttrs. init
 * must be called with the owning form first: it sets up the tooltip and hooks focus loss, which
 * pushes the row count into TotalNumField, and dirty-cell changes, which commit edits at once. All
 * reads of a cell go through getCellValue, including the validation in check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.GUI;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Courier.NET.VisualComponents {
    /**
     * Грид на форме (таблица), поддерживающий сериализацию/десериализацию
     * а также генерацию по внешнему формату
     */
    [ToolboxBitmap(typeof(DataGridView))]
    public class CourierGridView : DataGridView, ICourierVisualComponent {

        /// <summary>
        /// Created by init when still null, otherwise refreshed there; Required refreshes it once
        /// it exists, and Dispose releases it through the form.
        /// </summary>
        public ToolTip TooltipBaloon = null; //< Баллон с описанием для этого поля формы

        /// <summary>
        /// Set by init and later passed to the tooltip disposal in Dispose.
        /// </summary>
        public ICourierDocumentBaseForm form { get; set; }
        /// <summary>
        /// When set, writeToExternalXML1 asks it for a sub-edit form and writes every row through
        /// that form instead of through ExternalColumnAttrs.
        /// </summary>
        public CourierGridControls GridControls { get; set; }

        protected string xmlTagName;

        #region ICourierVisualComponent Members

        /// <summary>
        /// Must run before the grid is used, because the tooltip and both event handlers are
        /// attached only here.
        /// </summary>
        public void init(ICourierDocumentBaseForm form) {
            this.form = form;
            if (TooltipBaloon == null)
                TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
            else
                VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);

            // Focus loss keeps TotalNumField current. Committing on every dirty change puts an
            // edited value, such as a ticked checkbox, into the cell's Value without waiting for
            // the user to leave the cell.
            this.LostFocus += GridLostFocus;
            this.CurrentCellDirtyStateChanged += GridCurrentCellDirtyStateChanged;
        }

        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName {
            get {
                // Falls back to Name + "_" + ExternalXMLField. For example, Name "gridGoods" with
                // ExternalXMLField "Item" gives "gridGoods_Item", and a null ExternalXMLField
                // gives "gridGoods_".
                return String.IsNullOrWhiteSpace(xmlTagName) ? this.Name + "_" + ExternalXMLField : xmlTagName;
            }
            set {
                this.xmlTagName = value;
            }
        }

        /// <summary>
        /// check splits this on CR and LF and drops empty lines, so the n-th non-empty line is the
        /// mask for column n. A blank line therefore does not reserve a column.
        /// </summary>
        [Category("Курьер")]
        [Description("Паттерн RegExp для проверки значения, каждая строка - маска для столбца, звездочка как отсутствие маски")]
        public string CheckPattern { get; set; }

        [Category("Курьер")]
        [Browsable(false)]
        public bool DontCheckEmpty { get; set; }

        [Category("Курьер")]
        [Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]
        public bool IsDocHeader { get; set; }
        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public string Description { get; set; }
        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }
        [Category("Курьер")]
        public string RefCategory { get; set; }
        [Category("Курьер")]
        public string RefColumns { get; set; }

        /// <summary>
        /// The node comes from createComponentXmlNode, and the rows are added under it by
        /// serializeComponentData.
        /// </summary>
        public XmlNode writeToXML(XmlNode parent) {
            XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);
            serializeComponentData(node);
            return node;
        }

        [Category("Курьер")]
        [Description("Убирать хвостовые и лидирующие пробелы в КАЖДОЙ ячейке")]
        public bool TrimTextValue { get; set; }

        

        /// <summary>
        /// Replaces all current rows. Cell elements are matched to columns by position only, so the
        /// saved cell order must still fit the current column order.
        /// </summary>
        public void readFromXML(XmlNode node) {
            this.Rows.Clear();
            var rowNodes = node.SelectNodes("Row");
            foreach (XmlNode rowNode in rowNodes) {
                var row = new DataGridViewRow();
                int j = 0;
                foreach (XmlNode cellNode in rowNode.SelectNodes("Cell")) {
                    var cell = (DataGridViewCell)this.Columns[j].CellTemplate.Clone();
                    // Only text and checkbox cells take a value. For a checkbox, empty text means
                    // false, and any other text goes through Boolean.Parse, which accepts the
                    // "True"/"False" strings that getCellValue produces for such cells.
                    if (cell is DataGridViewTextBoxCell)
                        cell.Value = cellNode.InnerText;
                    if (cell is DataGridViewCheckBoxCell)
                        cell.Value = cellNode.InnerText != "" && Boolean.Parse(cellNode.InnerText);
                    row.Cells.Add(cell);
                    j++;
                }

                // A row document is restored only when TagXml holds exactly one child, matching
                // what serializeComponentData writes. It is copied into a new XmlDocument, with
                // the name Документ passed to CopyNode, and kept in row.Tag for the sub-form path
                // of writeToExternalXML1.
                var tagNode = XmlUtil.getFirstSubnodeByTag(rowNode, "TagXml");
                if ((tagNode != null) && (tagNode.ChildNodes.Count == 1)) {
                    XmlDocument xmlItemRow = new XmlDocument();
                    XmlUtil.CopyNode(tagNode.ChildNodes[0], "Документ", xmlItemRow);
                    row.Tag = xmlItemRow;
                }
                this.Rows.Add(row);
            }
        }

        /// <summary>
        /// The grid has no single string value: its data moves through writeToXML and readFromXML,
        /// so getValue returns null and setValue ignores its input.
        /// </summary>
        public string getValue() { return null; }
        public void setValue(string value) { }

        bool ICourierVisualComponent.Enabled {
            get { return Enabled; }
            set { Enabled = value; }
        }

        /// <summary>
        /// The setter refreshes an already created tooltip after the change; check uses this flag
        /// to require at least one data row.
        /// </summary>
        [Category("Курьер")]
        [Description("Обязано ли поле иметь непустое значение")]
        public bool Required {
            get { return this.required; }
            set {
                this.required = value;
                if (this.TooltipBaloon != null)
                    VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
            }
        }
        [Category("Курьер")]
        [Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }
        /// <summary>
        /// Split on ';', ',' and space, with empty entries dropped; entry j names the attribute for
        /// column j. An entry like "Sum@value" writes attribute "value" on the node that forceXPath
        /// gives for path "Sum" under the row element.
        /// </summary>
        [Category("Курьер")]
        [Description("Имена атрибутов для вывода значений столбцов, через запятую или точку с запятой")]
        public string ExternalColumnAttrs { get; set; }
        [Category("Курьер")]
        [Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool ExternalXMLWriteEmpty { get; set; }
        /// <summary>
        /// Receives the number of data rows, with the new-row placeholder left out.
        /// </summary>
        [Category("Курьер")]
        [Description("Поле, в которое будет писаться количество строк таблицы, для вывода по формату")]
        public ICourierVisualComponent TotalNumField { get; set; }
        #endregion

        public delegate XmlNode GenerateXMLEventHandler(object sender, System.Xml.XmlNode parent);
        /// <summary>
        /// A handler that returns a node replaces the default output; a null return falls back to
        /// writeToExternalXML1.
        /// </summary>
        public event GenerateXMLEventHandler GenerateExternalXml;

        public XmlNode writeToExternalXML(XmlNode parent) {
            if (GenerateExternalXml != null) {
                XmlNode node = GenerateExternalXml(this, parent);
                if (node != null)
                    return node;
            }
            return writeToExternalXML1(parent);
        }

        /// <summary>
        /// Appends one ExternalXMLField element per data row to parent and returns parent itself,
        /// not the row elements.
        /// </summary>
        public virtual XmlNode writeToExternalXML1(XmlNode parent) {
            String[] attrs = (ExternalColumnAttrs ?? "").Split(";, ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            GridRowSubForm subForm = null;
            if (GridControls != null) {
                subForm = (GridRowSubForm)GridControls.getSubEditForm(CourierDocumentBaseForm.FormEditMode.OTHER);
            }
            foreach (DataGridViewRow row in Rows) {
                if (row.IsNewRow)
                    continue;

                // Created in the parent's namespace so rows sit in the same namespace as the
                // surrounding format.
                XmlElement rowNode = parent.OwnerDocument.CreateElement(ExternalXMLField, parent.NamespaceURI);
                if (subForm != null) {
                    // The same subForm instance is reused for every row, reloaded each time from
                    // the row's Tag document. A row without one gets a document holding only a
                    // Документ element.
                    XmlDocument xmlItemRow = row.Tag as XmlDocument;
                    if (xmlItemRow == null) {
                        xmlItemRow = new XmlDocument();
                        xmlItemRow.AppendNode("Документ");
                    }

                    subForm.loadFromXMLNoGUI(xmlItemRow.DocumentElement);
                    subForm.generateXmlForTransport(rowNode);
                } else {
                    int j = 0;
                    foreach (DataGridViewCell cell in row.Cells) {
                        // Columns beyond the number of attribute names are not written.
                        if (j >= attrs.Length)
                            break;
                        var attrWithPath = attrs[j];
                        String attr = attrWithPath;
                        XmlNode node = rowNode;
                        int ix = attrWithPath.IndexOf("@");
                        if (ix > 0) {
                            attrWithPath = attrWithPath.Substring(0, ix);
                            attr = attr.Substring(ix + 1);
                            node = XmlUtil.forceXPath(rowNode, attrWithPath);
                        }
                        XmlUtil.setAttrValueIfNull(node, attr, getCellValue(cell));
                        j++;
                    }
                }
                parent.AppendChild(rowNode);
            }
            return parent;
        }

        /// <summary>
        /// Writes one Row per data row, skipping the new-row placeholder, with one Cell per cell in
        /// row.Cells order. Values are formatted text from getCellValue, which readFromXML parses
        /// back.
        /// </summary>
        protected void serializeComponentData(XmlNode node) {
            foreach (DataGridViewRow row in Rows) {
                if (row.IsNewRow)
                    continue;

                XmlElement rowNode = node.OwnerDocument.CreateElement("Row");
                foreach (DataGridViewCell cell in row.Cells) {
                    XmlElement cellNode = node.OwnerDocument.CreateElement("Cell");
                    cellNode.InnerText = getCellValue(cell);
                    rowNode.AppendChild(cellNode);
                }

                // A TagXml child is added only when Tag is an XmlDocument; other Tag objects are
                // not saved.
                if ((row.Tag != null) && (row.Tag is XmlDocument)) {
                    XmlElement tagNode = XmlUtil.AppendNode(rowNode, "TagXml");
                    var xmlItemRow = (XmlDocument)row.Tag;
                    XmlElement docItem = xmlItemRow.DocumentElement;
                    XmlUtil.CopyNode(docItem, tagNode);
                }

                node.AppendChild(rowNode);
            }
        }

        public String getCellValue(DataGridViewCell cell) {
            // Uses the displayed (formatted) value, not the raw Value; a null value becomes "".
            var val = Convert.ToString(cell.FormattedValue) ?? "";
            if (TrimTextValue)
                val = val.Trim();
            return val;
        }
        protected void refreshTotalNumField() {
            if (TotalNumField != null)
                TotalNumField.setValue((NewRowIndex >= 0 ? Rows.Count - 1 : Rows.Count).ToString() ?? "");
        }

        public bool check(out string errorMessage) {
            errorMessage = "";
            // A disabled grid always passes, with an empty message.
            if (!Enabled)
                return true;

            if (!String.IsNullOrWhiteSpace(CheckPattern)) {
                String[] masks = CheckPattern.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var maskRegexes = new List<Regex>();
                foreach (var mask in masks) {
                    // Named tokens get a null slot and are checked by name below. {ref:...} and
                    // {ref?:...} only reserve their column, because no branch below handles them,
                    // so those cells accept any value.
                    if (mask.Equals("*") || mask.Equals("{date}") || mask.Equals("{inn}") || mask.StartsWith("{ref:") ||
                        mask.Equals("{date?}") || mask.Equals("{inn?}") || mask.StartsWith("{ref?:") ||
                        mask.Equals("{kpp}") || mask.Equals("{kpp?}") || mask.Equals("{ogrn}") || mask.Equals("{ogrn?}") || mask.Equals("{currency}")
                        || mask.Equals("{currency?}") || mask.Equals("{currency-}") || mask.Equals("{currency-?}")
                        ) {
                        maskRegexes.Add(null);
                    } else {
                        // Any other line is compiled as a regular expression; IsMatch succeeds on
                        // a match anywhere in the value unless the pattern itself uses ^ and $.
                        maskRegexes.Add(new Regex(mask, RegexOptions.Compiled));
                    }
                }
                bool firstError = false;
                foreach (DataGridViewRow row in Rows) {
                    if (row.IsNewRow)
                        continue;

                    foreach (DataGridViewCell cell in row.Cells) {
                        // Columns with no mask line are not checked.
                        if (cell.ColumnIndex > maskRegexes.Count - 1)
                            continue;

                        var mask = maskRegexes[cell.ColumnIndex];
                        var maskStr = masks[cell.ColumnIndex];
                        var value = getCellValue(cell);
                        if (mask == null) {
                            // The "?" variants accept an empty cell and check only non-empty
                            // values.
                            if ((value == "") && (maskStr == "{date?}" || maskStr == "{inn?}" || maskStr == "{kpp?}" || maskStr == "{ogrn?}"
                                || maskStr.Equals("{currency?}") || maskStr.Equals("{currency-?}")))
                                continue;

                            // "*" only demands a non-empty value.
                            if (value == "" && maskStr == "*") {
                                errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение '" + value + "' не должно быть пустым!\r\n";
                            } else if (maskStr == "{date}" || maskStr == "{date?}") {
                                DateTime date;
                                // Requires exactly two-digit day, two-digit month and four-digit
                                // year separated by dots, so a single-digit day fails.
                                if (!DateTime.TryParseExact(value, "dd.MM.yyyy", TextUtils.provider, System.Globalization.DateTimeStyles.None, out date))
                                    errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение '" + value + "' не является датой!\r\n";
                            } else if (maskStr == "{inn}" || maskStr == "{inn?}") {
                                String error = TaxHelper.checkINN(value);
                                if (!String.IsNullOrEmpty(error))
                                    errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение ИНН '" + value + "' некорректно: " + error + "\r\n";
                            } else if (maskStr == "{kpp}" || maskStr == "{kpp?}") {
                                String error = TaxHelper.checkKPP(value, false);
                                if (!String.IsNullOrEmpty(error))
                                    errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение КПП '" + value + "' некорректно: " + error + "\r\n";
                            } else if (maskStr == "{ogrn}" || maskStr == "{ogrn?}") {
                                String error = TaxHelper.checkOGRN(value);
                                if (!String.IsNullOrEmpty(error))
                                    errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение ОГРН '" + value + "' некорректно: " + error + "\r\n";
                            } else if (maskStr.Equals("{currency}") || maskStr.Equals("{currency?}")) {
                                // false is passed here; the signed variant below passes true, and
                                // its message allows a minus sign.
                                if (!RegExHelper.IsValidCurrency(value, 19, false))
                                    errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение '" + value + "' не соответствует формату указания суммы (например, 123.45 или 678)\r\n";
                            } else if (maskStr.Equals("{currency-}") || maskStr.Equals("{currency-?}")) {
                                // In this branch maskStr always contains "-", so true is passed.
                                if (!RegExHelper.IsValidCurrency(value, 19, maskStr.Contains("-")))
                                    errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение '" + value + "' не соответствует формату указания суммы со знаком или без знака (например, 123.45 или -456.78)\r\n";
                            }

                        } else if (!mask.IsMatch(value)) {
                            // Only a regex mismatch marks the grid in ControlsWithErrors and moves
                            // the view. The first such row is selected and scrolled into view, and
                            // later mismatches only add messages.
                            errorMessage += "Строка " + (row.Index + 1) + "[" + cell.OwningColumn.HeaderText + "]: значение '" + value + "' не соответствует форматной маске!\r\n";

                            VisualComponentUtils.ControlsWithErrors.Add(this);
                            if (!firstError) {
                                row.Selected = true;
                                this.FirstDisplayedScrollingRowIndex = row.Index;
                            }
                            firstError = true;
                        }
                    }
                }
            }

            // The loop stops at the first data row, so cntRows ends as 0 or 1, which is all the
            // emptiness test needs.
            int cntRows = 0;
            foreach (DataGridViewRow row in this.Rows) {
                if (!row.IsNewRow) {
                    cntRows++;
                    break;
                }
            }

            // An empty required grid replaces any cell messages with this single message and
            // returns before CustomCheck runs.
            if (Required && (cntRows == 0)) {
                errorMessage = "Данный множественный элемент должен содержать хотя бы одну строку!";
                VisualComponentUtils.ControlsWithErrors.Add(this);
                return false;
            }

            // The handler's return value is ignored; only its message counts, appended to the cell
            // messages.
            if (CustomCheck != null) {
                string customError;
                CustomCheck(this, out customError);
                errorMessage += customError;
            }

            // The grid passes only when no message at all was collected.
            return String.IsNullOrEmpty(errorMessage);
        }
        public event CheckFieldEventHandler CustomCheck;

        protected virtual void GridLostFocus(object sender, EventArgs args) {
            refreshTotalNumField();
        }

        private void GridCurrentCellDirtyStateChanged(object sender, EventArgs e) {
            if (this.IsCurrentCellDirty) {
                this.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Errors from disposing the tooltip are swallowed so that base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (TooltipBaloon != null)
                    VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
            } catch { }
            base.Dispose(disposing);

        }
        /// <summary>
        /// Backing field of Required.
        /// </summary>
        protected bool required = false;

    }
}
