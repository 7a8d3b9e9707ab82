/*
 * A TabControl whose pages each hold a copy of one template control, for a repeating block of a
 * document form. init records the type of the first page's first control as the template, drops
 * pages that have no controls, and initializes the children of the rest. addClonedPage creates new
 * instances of that type through its parameterless constructor. The page count is the component's
 * value: setValue adds or deletes pages at the end to reach it. readFromXML relies on that to get
 * one page per saved page node before restoring each page's controls by position. Captions are
 * renumbered after every add or delete unless ManuallyNamedTabs is set.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.GUI;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Вкладки-копии: повторяющийся блок документа (например, сведения о марках). Элемент первой вкладки
    /// (обычно CourierUserControl) служит образцом, каждая вкладка - его копия со своими значениями.
    /// Во внутреннем XML - по узлу page на вкладку, во внешнем - по узлу ExternalXMLField на вкладку.
    /// </summary>
    public class CourierCloneTabControl : TabControl, ICourierVisualComponent
    {
        /// <summary>
        /// Set once: a repeated init keeps the first type found. If the first page had no control
        /// at that point it stays null, and added pages are left empty.
        /// </summary>
        protected Type templateType;

        public ICourierDocumentBaseForm form { get; set; }
        public CourierMultitabControls MultiTabControls { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME)] public string XmlTagName { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME)] public string CheckPattern { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME)] public bool DontCheckEmpty { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME)] public bool IsDocHeader { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME)] public string Description { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME)] public string ToolTipText { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Должна ли быть хотя бы одна вкладка")] public bool Required { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME)] public string ExternalXMLField { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Вкладки добавляются пользователем (без проверки каждой)")] public bool DynamicTabs { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Названия вкладок задаются вручную")] public bool ManuallyNamedTabs { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Префикс названия вкладки перед ее номером")] public string TabNumPrefix { get; set; }
        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Атрибут внешнего XML с числом вкладок")] public string TotalNumField { get; set; }

        /// <summary>запоминает образец (элемент первой вкладки), убирает пустые вкладки-заготовки дизайнера</summary>
        public virtual void init(ICourierDocumentBaseForm form)
        {
            this.form = form;
            // Only the first page is inspected, and this happens before empty pages are removed.
            if (templateType == null && TabPages.Count > 0 && TabPages[0].Controls.Count > 0)
                templateType = TabPages[0].Controls[0].GetType();
            // Walking backwards keeps the remaining indexes valid while pages are removed.
            for (int i = TabPages.Count - 1; i >= 0; i--)
                if (TabPages[i].Controls.Count == 0) TabPages.RemoveAt(i);
            foreach (TabPage page in TabPages) VisualComponentUtils.initChildControls(form, page);
            refreshTabNames();
        }

        /// <summary>добавляет вкладку с новой копией образца, возвращает ее номер</summary>
        public int addClonedPage()
        {
            TabPage page = new TabPage();
            if (templateType != null)
            {
                Control c = (Control)Activator.CreateInstance(templateType);
                c.Dock = DockStyle.Fill;
                page.Controls.Add(c);
                VisualComponentUtils.initChildControls(form, page);
            }
            TabPages.Add(page);
            refreshTabNames();
            SelectedTab = page;
            // The new page is selected, and the returned zero-based index is always the last one.
            return TabPages.Count - 1;
        }

        public void deleteClonedPage(int index)
        {
            TabPage page = TabPages[index];
            TabPages.RemoveAt(index);
            // The removed page is disposed together with the controls on it.
            page.Dispose();
            refreshTabNames();
        }

        public void activateTab(TabPage page)
        {
            SelectedTab = page;
        }

        public void refreshTabNames()
        {
            if (ManuallyNamedTabs) return;
            // With prefix "Page " the captions become "Page 1", "Page 2", and so on. A null prefix
            // gives bare numbers.
            for (int i = 0; i < TabPages.Count; i++) TabPages[i].Text = (TabNumPrefix ?? "") + (i + 1);
        }

        /// <summary>значение - число вкладок</summary>
        public string getValue()
        {
            // Zero pages yield an empty string rather than "0", so no pages reads as an empty
            // value.
            return TabCount > 0 ? TabCount.ToString() : "";
        }

        /// <summary>пустое значение убирает все вкладки, число - доводит их количество до него</summary>
        public void setValue(string value)
        {
            int n;
            // Text that fails to parse, including empty text, gives 0 and removes every page. From
            // 3 pages, "1" deletes pages 3 and 2 in turn, while "5" appends two new copies.
            int.TryParse(value, out n);
            while (TabCount > n) deleteClonedPage(TabCount - 1);
            while (TabCount < n) addClonedPage();
        }

        public XmlNode writeToXML(XmlNode parent)
        {
            XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);
            foreach (TabPage page in TabPages)
                VisualComponentUtils.saveControlsState(page, XmlUtil.AppendNode(node, "page"));
            return node;
        }

        public void readFromXML(XmlNode node)
        {
            XmlNodeList pages = node.SelectNodes("page");
            // Resizing first guarantees that TabPages[i] exists for each saved node. Pages already
            // present are reused, not recreated.
            setValue(pages.Count.ToString());
            for (int i = 0; i < pages.Count; i++) VisualComponentUtils.restoreControlsState(TabPages[i], pages[i]);
        }

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            // The count attribute goes on the parent and is written even when there are no pages.
            if (!string.IsNullOrEmpty(TotalNumField)) XmlUtil.setAttrValue(parent, TotalNumField, TabCount.ToString());
            foreach (TabPage page in TabPages)
            {
                // Without ExternalXMLField every page writes straight into the parent, so the
                // fields of all pages land in the same node.
                XmlNode node = string.IsNullOrEmpty(ExternalXMLField) ? parent : XmlUtil.AppendNode(parent, ExternalXMLField);
                VisualComponentUtils.writeXMLForTransport(page, node);
            }
            // The parent is returned whichever way the pages were written.
            return parent;
        }

        /// <summary>обязательность (хотя бы одна вкладка) и проверка полей каждой вкладки</summary>
        public bool check(out string errorMessage)
        {
            errorMessage = "";
            if (!Enabled) return true;
            // The component's own field check runs before any page is examined.
            if (!VisualComponentUtils.checkField(this, out errorMessage, true)) return false;
            foreach (TabPage page in TabPages)
            {
                var errors = VisualComponentUtils.checkGroup(page);
                if (errors.Count > 0)
                {
                    // Only the first error of the first failing page is reported. It is prefixed
                    // by that tab's caption and the failing control's navigable name.
                    errorMessage = page.Text + ": " + VisualComponentUtils.getNavigatableName(errors[0].ctrl, page) + " - " + errors[0].errorMessage;
                    return false;
                }
            }
            // CustomCheck runs only after every page has passed.
            return CustomCheck == null || CustomCheck(this, out errorMessage);
        }

        public event CheckFieldEventHandler CustomCheck;
    }
}
