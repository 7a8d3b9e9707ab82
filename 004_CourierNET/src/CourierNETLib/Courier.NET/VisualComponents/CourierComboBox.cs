/*
 * Wraps a WinForms combo box whose items are text/key pairs, so the field stores and validates the
 * selected key rather than the shown text. init turns designer-entered items into pairs and, for
 * optional drop-down-list boxes, puts a placeholder empty item first. It then swaps the previously
 * loaded database items for fresh ones from fillDBItems and sets up tooltips. getValue reads the
 * selected key, and writeToXML, writeToExternalXML1 and the external XML path use it; readFromXML,
 * setValue and selectItemByValue go the other way and select an item by key. Changing Required
 * re-runs init whenever a form is attached, and dbItems tracks which items to drop on each rerun.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Xml;

using System.Drawing;
using Courier.NET.GUI;
using MelveLin.util;
using MelveLin.GUI;
using MelveLin.w7;
using Courier.NET.DB;
using Courier.NET.engine;
using System.ComponentModel;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Комбо-бокс курьера.
    /// </summary>
    public class CourierComboBox : ComboBox, ICourierVisualComponent 
    {
        /// <summary>
        /// Тултип, который выводится при ошибке поля.
        /// </summary>
        public ToolTip TooltipBaloon = null;

        /// <summary>
        /// Text of the placeholder item for optional fields. init discards any existing item with
        /// this text before inserting a new one, so repeated init calls leave at most one
        /// placeholder.
        /// </summary>
        private const string EMPTY = "[Пустое значение]";

        /// <summary>
        /// Задний цвет поля.
        /// </summary>
        protected Color OrigBackColor = Color.White;
        
        /// <summary>
        /// Обязательное ли это поле.
        /// </summary>
        protected bool required = false;

        /// <summary>
        /// Категория справочника.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Имя категории справочника, при заполнении по справочнику")]
        public string Reference { get; set; }

        /// <summary>
        /// Выводить ли подсказки справочника.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Нужен ли тултип для каждого элемента")]
        public bool ShowItemsToolTip { get; set; }


        /// <summary>
        /// Реализация инициализации компонента.
        /// </summary>
        /// <param name="form">Форма документа.</param>
        public virtual void init(ICourierDocumentBaseForm form)
        {
            // Kept for the Required setter, which re-runs init only once a form is known, and for
            // Dispose, which passes it when disposing the tooltip.
            this.form = form;

            // Rebuilds the list so that every item becomes a TextAndValueItem. Database items from
            // an earlier run are already of that type and survive this pass unchanged, so the
            // dbItems loop below can still remove them by reference.
            if (Items.Count > 0)
            {
                // Items are collected into a separate list and swapped in afterwards, because
                // Items cannot be changed while it is being enumerated.
                List<TextAndValueItem> newItems = new List<TextAndValueItem>();
                foreach (object o in Items)
                {
                    if (o is TextAndValueItem)
                    {
                        // Drops the old placeholder; it is inserted again below only if the field
                        // is still optional.
                        if ((o as TextAndValueItem).text != EMPTY)
                            newItems.Add(o as TextAndValueItem);
                    }
                    else
                    {
                        // A string item splits on '|' into text and key. "Moscow|77" gives text
                        // "Moscow" and key "77"; "Moscow" gives "Moscow" for both; "a|b|c" uses
                        // "a" and "b" and ignores the rest.
                        string[] vals = o.ToString().Split("|".ToCharArray());
                        if (vals.Length < 2)
                            newItems.Add(new TextAndValueItem(o.ToString(), o.ToString()));
                        else
                            newItems.Add(new TextAndValueItem(vals[0], vals[1]));
                    }
                }
                Items.Clear();
                Items.AddRange(newItems.ToArray());
                // After the rebuild the first item is selected; the Required setter saves and
                // restores the previous index around this.
                if (Items.Count > 0)
                    SelectedIndex = 0;
            }
            // Only optional drop-down-list boxes get the placeholder. Its key is "", so getValue
            // reports empty when it is chosen. In DropDown style the typed text serves as the
            // value instead.
            if (!Required && DropDownStyle == ComboBoxStyle.DropDownList)
            {
                TextAndValueItem emptyItem = new TextAndValueItem(EMPTY, "");
                if (Items.Count == 0)
                    Items.Add(emptyItem);
                else
                    Items.Insert(0, emptyItem);
            }

            // Removes the database items added by the previous init before reloading them, so
            // repeated calls do not duplicate them. Database items always end up after the static
            // items and the placeholder.
            foreach (TextAndValueItem old in dbItems)
                Items.Remove(old);
            dbItems.Clear();
            fillDBItems();

            // The error tooltip is created on the first init and only updated on later calls.
            if (TooltipBaloon == null)
                TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
            else
                VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);

            if (ShowItemsToolTip)
            {
                ToolTip toolTip1 = new ToolTip();
                // The owning container is the form's Components when the form has one, otherwise
                // the control's own Container; with neither, the tooltip has no owner.
                IContainer cont = Container;
                if (form != null && form.Components != null)
                    cont = form.Components;
                toolTip1 = (cont == null) ? new ToolTip() : new ToolTip(cont);
                toolTip1.ToolTipTitle = Description;
                toolTip1.ToolTipIcon = ToolTipIcon.Info;
                // Auto-pop delay in milliseconds: 5000 when W7Utils.isVista() is true, 32000
                // otherwise.
                toolTip1.AutoPopDelay = W7Utils.isVista() ? 5000 : 32000;
                toolTip1.InitialDelay = 100;
                toolTip1.ShowAlways = false;

                // Owner-draw mode is required for the DrawItem handler below to be raised at all.
                DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
                DrawItem += (s, e) =>
                {
                    // The index is -1 when there is no item to draw, for example with an empty
                    // list, so only the background is painted.
                    if (e.Index < 0 || e.Index >= Items.Count)
                    {
                        e.DrawBackground();
                        return;
                    }
                    string tooltipText = GetItemText(Items[e.Index]);
                    e.DrawBackground();
                    using (SolidBrush brush = new SolidBrush(e.ForeColor))
                    {
                        e.Graphics.DrawString(tooltipText, e.Font, brush, e.Bounds);
                    }
                    // While an item is highlighted in the open list, its full text is shown as a
                    // tooltip at the item's lower-right corner; drawing any item that is not
                    // highlighted hides it.
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        toolTip1.Show(tooltipText, this, e.Bounds.Right, e.Bounds.Bottom);
                    }
                    else
                    {
                        toolTip1.Hide(this);
                    }
                    e.DrawFocusRectangle();
                };

                // Hides the item tooltip when the mouse leaves or focus is lost, so it does not
                // stay on screen after the list closes.
                MouseLeave += (s, e) =>
                {
                    toolTip1.Hide(this);
                };
                LostFocus += (s, e) =>
                {
                    toolTip1.Hide(this);
                };
            }
        }

        /// <summary>
        /// Загрузка записей из БД.
        /// </summary>
        protected virtual void fillDBItems()
        {
            // Without a reference category no database items are loaded. Each entry's item is
            // added to both Items and dbItems, so the next init can find and remove it.
            if (!String.IsNullOrEmpty(Reference))
            {
                CourierReference reference = new CourierReference(CourierEngine.Instance);
                List<CourierRefEntry> entries = reference.getAllEntries(Reference);
                foreach (CourierRefEntry entry in entries)
                {
                    TextAndValueItem item = createItem(entry);
                    dbItems.Add(item);
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Items that came from the database, in the order fillDBItems added them. init clears this
        /// list and refills it on each run.
        /// </summary>
        protected List<TextAndValueItem> dbItems = new List<TextAndValueItem>();

        /// <summary>
        /// Ссылка на форму, где расположен компонент.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICourierDocumentBaseForm form { get; set; }

        /// <summary>
        /// Имя XML-тэга для ВНУТРЕННЕЙ сериализации.
        /// [Опциональное]
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName
        {
            get
            {
                // Falls back to Name + "_" + ExternalXMLField when no tag name is set. For
                // example, Name "cbCity" with field "city" gives "cbCity_city".
                return String.IsNullOrWhiteSpace(xmlTagName) ?
                    this.Name + "_" + ExternalXMLField : xmlTagName;
            }
            set
            {
                xmlTagName = value;
            }
        }
        protected string xmlTagName;

        /// <summary>
        /// Регулярное выражение для проверки значения.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Паттерн RegExp для проверки значения. Проверяется ключевое значение, а не читаемое!")]
        public string CheckPattern { get; set; }

        /// <summary>
        /// Игнорировать ли проверку на пустоту этого компонента.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Browsable(false)]
        public bool DontCheckEmpty { get; set; }

        /// <summary>
        /// Сохранять ли значение в таблицу DocHeaders (при создании).
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]
        public bool IsDocHeader { get; set; }
        /// <summary>
        /// Краткое описание поля - выводится как метка перед полем на форме.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Краткое описание поля")]
        public string Description { get; set; }

        /// <summary>
        /// Описание для подсказки по полю.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }

        /// <summary>
        /// Формат, в котором выводятся элементы. Можно использовать сложный формат с тэгами.
        /// Тот же формат применяется к элементам, полученным из справочника.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        public string ItemTextFormat { get; set; }

        /// <summary>
        /// Создает элемент выпадающего списка из категории справочника.
        /// </summary>
        /// <param name="entry">Запись в справочнике.</param>
        /// <returns>Элемент для вставки в комбо-бокс.</returns>
        protected virtual TextAndValueItem createItem(CourierRefEntry entry)
        {
            // Without a format, the entry key serves as both the displayed text and the value.
            if (string.IsNullOrEmpty(ItemTextFormat))
                return new TextAndValueItem(entry.Key, entry.Key);
            else
            {
                // Placeholders are plain string replacements, and ${Val1} maps to entry.Value. For
                // example, "${Key} - ${Val1}" with key "77" and value "Moscow" gives the text "77
                // - Moscow" with key "77". Unknown placeholders stay in the text literally.
                string text = ItemTextFormat.
                    Replace("${Key}", entry.Key).
                    Replace("${Val1}", entry.Value).
                    Replace("${Val2}", entry.Val2).
                    Replace("${Val3}", entry.Val3).
                    Replace("${Val4}", entry.Val4);
                return new TextAndValueItem(text, entry.Key);
            }
        }

        /// <summary>
        /// Записывает значение в XML-дерево внутри родительского тэга с возвращением созданного.
        /// Значение не кодируется, вызывающий код должен позаботиться об этом сам!
        /// </summary>
        /// <param name="parent">Родительский элемент</param>
        public virtual XmlNode writeToXML(XmlNode parent)
        {
            XmlNode me = VisualComponentUtils.createComponentXmlNode(this, parent);
            // The element's text is the key, not the displayed text. When the displayed text
            // differs from the key, SelectedText is passed to setAttrValueIfNull under the
            // attribute name "value".
            me.InnerText = getValue();
            if (Text != getValue())
                XmlUtil.setAttrValueIfNull(me, "value", SelectedText);
            if (IsDocHeader)
                XmlUtil.setAttrValue(me, "header", "true");
            return me;
        }

        /// <summary>
        /// Устанавливает значение на основе XML-тэга.
        /// </summary>
        /// <param name="node">Исходный элемент.</param>
        public virtual void readFromXML(XmlNode node)
        {
            string value = node.InnerText;
            // In DropDown style the text is set first, so a value with no matching item still
            // appears as typed text.
            if (DropDownStyle == ComboBoxStyle.DropDown)
            {
                Text = value;
            }
            // Selects the first item whose key (for TextAndValueItem) or string form (for other
            // items) equals the value, case-sensitively. If nothing matches in drop-down-list
            // style, the selection is left unchanged.
            foreach (object o in Items)
            {
                if (o is TextAndValueItem && (o as TextAndValueItem).value == value)
                {
                    SelectedItem = o;
                    break;
                }
                if (!(o is TextAndValueItem) && o.ToString() == value)
                {
                    SelectedItem = o;
                    break;
                }
            }
        }

        /// <summary>
        /// Вытаскивает значение из элемента.
        /// </summary>
        /// <returns>Строковое значение.</returns>
        public string getValue()
        {
            // With no selection, a drop-down-list box reports "" and an editable box reports its
            // typed text. A selected pair reports its key, and any other item reports Text.
            if (this.SelectedIndex < 0)
                return DropDownStyle == ComboBoxStyle.DropDownList ? "" : this.Text;
            else if (SelectedItem is TextAndValueItem)
                return (SelectedItem as TextAndValueItem).value;
            else
                return this.Text;
        }

        /// <summary>
        /// Проставляет значение в компонент.
        /// </summary>
        /// <param name="value">Значение.</param>
        public bool selectItemByValue(string value)
        {
            // Linear search; the first case-insensitive ordinal match wins, so "abc" selects an
            // item keyed "ABC". Every item is expected to be a TextAndValueItem, as init and
            // setValue make them.
            for (int i = 0; i < this.Items.Count; i++)
            {
                object o = Items[i];
                string itemValue = (o as TextAndValueItem).value;
                if (itemValue.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    this.SelectedIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Проставляет значение в компонент.
        /// </summary>
        /// <param name="value">Значение.</param>
        public void setValue(string value)
        {
            //Если все значения явно указан
            if (string.IsNullOrEmpty(value) && Required)
                return;

            // Null is treated as "", which selects the placeholder in an optional drop-down-list
            // box. For a required field, empty input returned earlier and left the selection as it
            // was.
            if (value == null)
                value = "";

            //Пробуем найти значение
            if (selectItemByValue(value))
                return;

            //Значения нету - добавляем
            string[] vals = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            int j = 0;

            // When the value is not found, an item marked as not in the reference is appended.
            // "Moscow|77" adds the text "Moscow (нет в справочнике!)" with key "77", in either
            // style. A single part such as "77" adds such an item only in drop-down-list style; an
            // editable box just shows "77". Because empty parts are removed, "|77" takes the
            // single-part path with the whole string as its key.
            if (vals.Length < 2) //Одни значения
            {
                if (DropDownStyle == ComboBoxStyle.DropDownList)
                {
                    j = Items.Add(new TextAndValueItem(value + " (нет в справочнике!)", value));
                    SelectedIndex = j;
                }
                else
                    Text = value; //В режиме ручного ввода
            }
            else //Настоящие два значения
            {
                j = Items.Add(new TextAndValueItem(vals[0] + " (нет в справочнике!)", vals[1]));
                SelectedIndex = j;
            }
        }

        /// <summary>
        /// Нужно ли задавать значение для этого комбо-бокса.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Обязано ли поле иметь непустое значение")]
        public bool Required
        {
            get { return required; }
            set
            {
                required = value;
                // Required fields keep the original background, and optional fields get
                // CourierTextBox.NOT_REQUIRED_BGCOLOR.
                BackColor = required ? OrigBackColor : CourierTextBox.NOT_REQUIRED_BGCOLOR;
                if (TooltipBaloon != null)
                    VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
                if (form != null)
                {
                    // init may add or remove the placeholder at index 0 and resets the selection
                    // to 0, so the old index is saved and shifted by one. Example: optional with
                    // the selection at 3; becoming required removes the placeholder, the count
                    // drops and index 2 reselects the same item. An earlier -1 becomes 0 after
                    // clamping.
                    int i = SelectedIndex;
                    int count = Items.Count;
                    init(form);
                    if (count > Items.Count)
                    {
                        i--;
                    }
                    else if (count < Items.Count)
                    {
                        i++;
                    }
                    if (i < 0)
                        i = 0;
                    if (Items.Count > 0 && i < Items.Count)
                        SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Является ли поле атрибутом, а не тэгом, при внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool IsExternalXMLAttr { get; set; }

        /// <summary>
        /// Имя поля при внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }

        /// <summary>
        /// Выводить ли поле, если значение не выставлено.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool ExternalXMLWriteEmpty { get; set; }

        /// <summary>
        /// Делегат обработчика события генерации XML.
        /// </summary>
        public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);

        /// <summary>
        /// Какое-то событие перед генерацией тэга во внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        public event GenerateXMLEventHandler GenerateExternalXml;
        
        /// <summary>
        /// Записывает значение в XLM-дерево для внешней сериализации.
        /// </summary>
        /// <param name="parent">Куда вставлять информацию.</param>
        /// <returns>То, во что записывать значения.</returns>
        public XmlNode writeToExternalXML(XmlNode parent)
        {
            // A handler can supply the node itself. A null result falls back to the default
            // writer, and with several handlers only the last handler's result counts.
            if (GenerateExternalXml != null)
            {
                XmlNode node = GenerateExternalXml(this, parent);
                if (node != null)
                    return node;
            }
            return writeToExternalXML1(parent);
        }

        public XmlNode writeToExternalXML1(XmlNode parent)
        {
            // Without an external field nothing is written, and parent is returned so that later
            // fields go into the same element.
            if (string.IsNullOrEmpty(ExternalXMLField))
                return parent;
            else
            {
                // An empty key is skipped unless ExternalXMLWriteEmpty is set. An attribute write
                // returns parent; an element write returns the new element.
                if (ExternalXMLWriteEmpty || getValue() != "")
                {
                    if (IsExternalXMLAttr)
                    {
                        XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                    }
                    else
                    {
                        XmlElement node = XmlUtil.AppendNode(parent, ExternalXMLField);
                        node.InnerText = getValue();
                        return node;
                    }
                }
                return parent;
            }
        }

        /// <summary>
        /// Кастомный обработчик события проверки.
        /// Применяется для доп. проверок в формах.
        /// </summary>
        public event CheckFieldEventHandler CustomCheck;
        
        /// <summary>
        /// Проверить правильность поля.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке, если что-то не так.</param>
        /// <returns>Корректность проверки.</returns>
        public bool check(out string errorMessage)
        {
            errorMessage = "";
            // Disabled fields always pass. CustomCheck runs only after the common field check
            // succeeds, and its result and message become the final ones.
            if (!Enabled)
                return true;
            if (!VisualComponentUtils.checkField(this, out errorMessage, true))
                return false;
            if (CustomCheck != null)
                return CustomCheck(this, out errorMessage);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Errors while disposing the tooltip are swallowed, so that base.Dispose is always
            // reached.
            try
            {
                if (TooltipBaloon != null)
                    VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
            }
            catch
            {
            }
            base.Dispose(disposing);
        }
    }
}
