/*
 * Provides helpers that any document form uses to walk its WinForms control tree and act on each
 * kind of control. Most walkers recurse through plain controls but stop at an
 * ICourierVisualComponent and hand the work to it. They cover initialization, saving and restoring
 * the form's own XML state, writing the transport XML, resetting values, validation, error
 * highlighting, tooltips and readable names. Validation and highlighting share static state:
 * checkField appends failing components to ControlsWithErrors, and the highlight methods record
 * original colors in bgColors before blinking the controls yellow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MelveLin.util;
using System.Runtime.InteropServices;
using System.Xml;
using Courier.NET.GUI;
using System.Threading;
using MelveLin.engine;
using MelveLin.w7;
namespace Courier.NET.VisualComponents
{
    //Класс со вспомогательными функциями по работе с визуальными компонентами
    //Содержит функции безразличные к конкретной форме, их достаточно подключать к любой форме просто указав using Courier.NET.VisualComponents
    public static class VisualComponentUtils
    {
        public const String ROOT_ELEMENT_NAME = "document";
        /// <summary>
        /// Pairs a component with its validation message; checkGroup returns a list of these.
        /// </summary>
        public struct ComponentWithError
        {
            public ICourierVisualComponent ctrl;
            public String errorMessage;
        }
        /// <summary>
        /// Win32 GetFocus returns the handle of the window with keyboard focus in the calling
        /// thread, or zero; FindFocusedControl maps it back to a Control.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetFocus", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetFocus();
        //Создание XmlNode для существующего экземпляра документа
        public static XmlNode createComponentXmlNode(ICourierVisualComponent component, XmlNode parent)
        {
            // A tag name that is null, blank after trimming, or contains "//" or a space throws,
            // naming the component by its Description.
            if (component.XmlTagName == null) throw new Exception("Не указано свойство XmlTagName для компонента " + component.Description);
            String xmlNameDesc = component.XmlTagName.Trim();
            if (xmlNameDesc == "") throw new Exception("Свойство XmlTagName не должно быть пустым для компонента " + component.Description);
            if ((xmlNameDesc.Contains("//") || xmlNameDesc.Contains(" "))) throw new Exception("Свойство XmlTagName не должно содержать // или пробелов для компонента " + component.Description);

            // A slash path is resolved one segment at a time from parent, reusing the first child
            // that matches the segment as XPath or creating it, e.g. "a/b" finds or creates a,
            // then b inside a, and returns b.
            if (xmlNameDesc.Contains("/"))
            {
                string[] parts = xmlNameDesc.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                XmlNode cr = null;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i == 0) cr = parent;
                    XmlNode subNode = null;
                    XmlNodeList antds = cr.SelectNodes(parts[i]);
                    if (antds.Count == 0) subNode = parent.OwnerDocument.CreateElement(parts[i]);
                    else subNode = antds[0];
                    // Appending a node that is already in the tree moves it, so a reused node
                    // becomes the last child of its parent.
                    cr.AppendChild(subNode);
                    cr = subNode;
                }
                return cr;
            }

            // A plain name always creates a new element, even if a sibling with that name already
            // exists.
            XmlElement descField = parent.OwnerDocument.CreateElement(xmlNameDesc);
            parent.AppendChild(descField);
            return descField;


        }

        //Инициализации всех динамических визуальных компонент
        public static void initChildControls(ICourierDocumentBaseForm form, Control control)
        {
            // Components, containers and user controls initialize themselves, so recursion
            // continues only through other controls such as panels.
            foreach (Control ctrl in control.Controls)
            {
                //Если визуальный компонент
                if (ctrl as ICourierVisualComponent != null)
                {
                    (ctrl as ICourierVisualComponent).init(form);
                }
                //Если контейнер (группа и т.п.)
                else if (ctrl as ICourierControlsContainer != null)
                {
                    (ctrl as ICourierControlsContainer).init(form);
                }
                else if (ctrl is CourierUserControl)
                {
                    (ctrl as CourierUserControl).init(form);
                }
                else
                {
                    initChildControls(form, ctrl);
                }
            }
        }

        //Запись состояния формы в соответствии с XML-схемой
        public static void saveControlsState(Control parentControl, XmlNode node)
        {
            // A user control with an XmlTagName gets its own child node (trimmed name) and its
            // children are saved under it; without a tag its children write into the same node as
            // the caller.
            foreach (Control ctrl in parentControl.Controls)
            {
                //Если визуальный компонент
                if (ctrl as ICourierVisualComponent != null)
                {
                    (ctrl as ICourierVisualComponent)
                        .writeToXML(node);
                }
                else if (ctrl is CourierUserControl)
                {
                    var cuc = (ctrl as CourierUserControl);
                    String s = cuc.XmlTagName;
                    XmlNode childNode = node;
                    if (!string.IsNullOrEmpty(s))
                    {
                        s = s.Trim();
                        childNode = XmlUtil.AppendNode(node, s, null);
                    }
                    //выбираем правильный узел в соответствии с XmlTagName
                    saveControlsState(ctrl,childNode);
                }
                else
                    saveControlsState(ctrl, node);
            }
        }

        //Запись контроллов для передачи на сервер
        public static void writeXMLForTransport(Control parentControl, XmlNode node)
        {
            // Children are visited by position, top to bottom and then left to right, so the
            // transport XML follows the on-screen layout rather than the order in Controls.
            foreach (Control ctrl in parentControl.Controls.OfType<Control>().OrderBy(p => p.Top).ThenBy(p => p.Left))
            {
                // A disabled control is skipped together with everything inside it.
                if (!ctrl.Enabled) continue;
                //Если визуальный компонент
                if (ctrl as ICourierVisualComponent != null)
                {
                    ICourierVisualComponent component = (ctrl as ICourierVisualComponent);
                     component.writeToExternalXML(node);
                }
                else if (ctrl is ICourierControlsContainer)
                {
                    (ctrl as ICourierControlsContainer).writeToExternalXML(node);
                }
                else
                {
                    writeXMLForTransport(ctrl, node);
                }
            }
        }

        /// <summary>
        /// Appends an element named by the component's ExternalXMLField and marks it xsi:nil, so
        /// the field is present but explicitly empty.
        /// </summary>
        public static XmlNode generateXmlWithNil(ICourierVisualComponent cmp, XmlNode parent)
        {
            XmlElement nn = XmlUtil.AppendNode(parent, cmp.ExternalXMLField, null);
            setNilAttrValue(nn);
            return nn;
        }

        public static void setNilAttrValue(XmlElement node)
        {
            XmlAttribute attr = node.OwnerDocument.CreateAttribute("xsi", "nil", "http://www.w3.org/2001/XMLSchema-instance");
            attr.Value = "true";
            node.Attributes.Append(attr);
        }

        //Получить все контролы с данными переданного на вход контрола (обычно this)
        public static List<ICourierVisualComponent> getAllDatafieldControls(Control parentControl)
        {
            // Collects components depth-first in Controls order, including disabled ones, and does
            // not look inside a component.
            List<ICourierVisualComponent> result = new List<ICourierVisualComponent>();
            foreach (Control ctrl in parentControl.Controls)
            {
                //Если визуальный компонент
                if (ctrl as ICourierVisualComponent != null)
                {
                    result.Add(ctrl as ICourierVisualComponent);
                }
                else
                {
                    result.AddRange(getAllDatafieldControls(ctrl));
                }
            }
            return result;
        } 

        //Сброс значения
        public static void resetControlsValue(Control parentControl)
        {
            foreach (Control ctrl in parentControl.Controls)
            {
                //Если визуальный компонент
                if (ctrl as ICourierVisualComponent != null)
                {
                    ICourierVisualComponent cmp = (ctrl as ICourierVisualComponent);
                    try
                    {
                        // Each component is cleared with an empty string; an exception from one
                        // component is swallowed so the others are still reset.
                        cmp.setValue("");
                    }
                    catch
                    {

                    }
                }
                else resetControlsValue(ctrl);
            }
        }

        //Восстановление состояния формы в соответствии с XML-схемой
        public static void restoreControlsState(Control parentControl, XmlNode doc)
        {
            foreach (Control ctrl in parentControl.Controls)
            {
                //Если визуальный компонент
                if (ctrl as ICourierVisualComponent != null)
                {
                    ICourierVisualComponent cmp = (ctrl as ICourierVisualComponent);
                    try
                    {
                        // XmlTagName is evaluated as an XPath relative to the current node, so
                        // slash paths written by createComponentXmlNode are found again; a missing
                        // node leaves the component's value unchanged, and errors are ignored.
                        XmlNode xn = doc.SelectSingleNode(cmp.XmlTagName);
                        if (xn != null)
                            cmp.readFromXML(xn);
                    }
                    catch
                    {

                    }
                }
                else if (ctrl is CourierUserControl)
                {
                    CourierUserControl nc = (ctrl as CourierUserControl);
                    XmlNode xnn = doc;
                    if (!string.IsNullOrEmpty(nc.XmlTagName))
                    {
                        // Mirrors saveControlsState: a tagged user control reads its children from
                        // its own sub-node.
                        xnn = XmlUtil.getFirstSubnodeByTag(doc, nc.XmlTagName);
                    }
                    restoreControlsState(ctrl, xnn);

                }
                else restoreControlsState(ctrl, doc);
            }
        }

        //Делегат для решения задачи
        public delegate void VisualCompDelegate(ICourierVisualComponent component);

        //Обходчик по всем компонентам под переданном контролом (без учета неактивных контрол [Enable] и контролов под ними)
        public static void walk(Control rootControl, VisualCompDelegate func, bool skipDisabled = false)
        {
            // With skipDisabled, a disabled root or disabled container is not entered, but a
            // component child is passed to func whatever its own Enabled is; the root itself is
            // never passed to func.
            if (skipDisabled && !rootControl.Enabled) return;
            foreach (Control c in rootControl.Controls)
            {
                //Если визуальный компонент
                if (c as ICourierVisualComponent == null)
                {
                    if (!skipDisabled || c.Enabled) walk(c, func, skipDisabled);
                }
                else
                {
                    func((c as ICourierVisualComponent));
                }
            }
        }

        public static void refreshAfterReferenceUpdate(Control rootControl, String category = "")
        {
            // An empty category refreshes every reference picker; otherwise only pickers whose
            // category matches, ignoring case.
            walk(rootControl, delegate(ICourierVisualComponent c)
            {
                if (c is CourierSubEdit) (c as CourierSubEdit).refreshAfterReferenceUpdate(category);
                else if (c is CourierCloneTabControl)
                {
                    // walk does not descend into components, so the clone tab control's children
                    // are refreshed by this explicit recursion before its tab names are rebuilt.
                    refreshAfterReferenceUpdate(c as Control, category);
                    (c as CourierCloneTabControl).refreshTabNames();
                }
                else if (c is ReferencePicker)
                {
                    ReferencePicker r = (c as ReferencePicker);
                    // This return leaves only the delegate for this component; the walk continues
                    // with the next one.
                    if (string.IsNullOrEmpty(r.ReferenceCategory)) return;
                    if (string.IsNullOrEmpty(category) || r.ReferenceCategory.Equals(category, StringComparison.OrdinalIgnoreCase)) r.setTextByKey();
                }
                else if (c is ReferencePickerWithDropdown)
                {
                    ReferencePickerWithDropdown r = (c as ReferencePickerWithDropdown);
                    if (string.IsNullOrEmpty(r.ReferenceCategory)) return;
                    if (string.IsNullOrEmpty(category) || r.ReferenceCategory.Equals(category, StringComparison.OrdinalIgnoreCase)) r.setTextByKey();
                }
            });
        }


        /// <summary>
        /// A CheckPattern equal to one of these keys is validated by its function instead of a
        /// regex; each function returns an empty string for a valid value or an error message, e.g.
        /// "{$innfl}" with a 10-character value returns the length message without calling
        /// checkINN.
        /// </summary>
        static Dictionary<String, Func<String, String>> specialCheckPatterns = new Dictionary<string, Func<string, string>>()
        {
            { "{$inn}", p => TaxHelper.checkINN(p) },
            { "{$innfl}", p => p.Length!=12 ? "Неверная длина (для ИННФЛ должна быть 12)" : TaxHelper.checkINN(p) },
            { "{$innul}", p => p.Length!=10 ? "Неверная длина (для ИННЮЛ должна быть 10)" : TaxHelper.checkINN(p) },
            { "{$kpp}", p => TaxHelper.checkKPP(p, false) },
            { "{$bik}", p => TaxHelper.checkBIK(p) },
            { "{$ogrn}", p => TaxHelper.checkOGRN(p) },
            { "{$okpo}", p => TaxHelper.checkOKPO(p) },
            { "{$okpo1}", p => TaxHelper.checkOKPOLessStrict(p) },
            { "{$snils}", p => TaxHelper.checkSnils(p) },
            { "{$pfrregnum}", p => RegExHelper.IsValidPFRNum(p) ? "" : "Значение не соответствует маске" },
            { "{$email}", p => RegExHelper.IsValidEmail(p) ? "" : "Значение не соответствует маске" },
            { "{$currency}", p => RegExHelper.IsValidCurrency(p,19,false) ? "" : "Значение не соответствует формату указания суммы (например, 123.45 или 678)" },
            {"{$currency-}", p=>RegExHelper.IsValidCurrency(p,19,true)?"":"Значение не соответствует формату указания суммы со знаком или без знака (например, 123.45 или -456.78)"},
        };


        //Глобальный список контролов с ошибками до их последующего выделения
        public static List<ICourierVisualComponent> ControlsWithErrors = new List<ICourierVisualComponent>();
        //Выделение ТОЛЬКО проблемных контролов
        //Первый вариант - по ссылке на ControlsWithErrors
        public static void HighlightControlsWithErrors()
        {
            // With no recorded errors nothing is selected, focused or blinked.
            if (ControlsWithErrors.Count == 0) return;

            //ОЧИЩАЕМ КОЛЛЕКЦИЮ BGCOLORS ПЕРЕД ПОДСВЕТКОЙ КОНТРОЛОВ
            bgColors.Clear();

            //Наводимся на первый контрол на вырезанной вкладке
            Control firstErrorControl = ControlsWithErrors[0] as Control;
            // Walks up from the first failing control to the form and selects every enclosing
            // TabPage, so the control is visible even inside nested tabs; a failure at any level
            // is ignored.
            for (Control ctrl = firstErrorControl.Parent; ctrl != null && !(ctrl is Form); ctrl = ctrl.Parent)
            {
                try
                {
                    if (ctrl is TabPage)
                    {
                        ((ctrl as TabPage).Parent as TabControl).SelectedTab = ctrl as TabPage;
                    }
                }
                catch { }
            }
            try { firstErrorControl.Focus(); }
            catch { }


            try
            {
                // Blinks three times: yellow for 200 ms, then back for 200 ms, about 1.2 s in all;
                // the UI thread is blocked, and DoEvents lets the controls repaint between steps.
                for (int i = 0; i < 3; i++)
                {
                    foreach (ICourierVisualComponent ctrl in ControlsWithErrors)
                    {
                        Color prevColor;
                        setBGColor(ctrl as Control, Color.Yellow, out prevColor);
                        // Only the first color seen is stored, so later cycles, or a component
                        // listed twice, cannot record yellow as the color to restore.
                        if (!bgColors.ContainsKey(ctrl)) bgColors.Add(ctrl, prevColor);
                    }
                    Application.DoEvents();
                    Thread.Sleep(200);
                    foreach (ICourierVisualComponent ctrl in ControlsWithErrors)
                    {
                        Color temp;
                        setBGColor(ctrl as Control, bgColors[ctrl], out temp);
                    }
                    Application.DoEvents();
                    Thread.Sleep(200);
                }
            }
            catch
            {
            }
        }
        //Второй вариант - по переданному списку ошибочных контролов
        public static void HighlightControlsWithErrors(List<Control> ControlsWithErrors)
        {
            // Unlike the first overload, this one neither clears bgColors nor selects tabs or
            // focuses; a control already in bgColors is restored to the color stored the first
            // time.
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    foreach (Control ctrl in ControlsWithErrors)
                    {
                        Color prevColor;
                        setBGColor(ctrl as Control, Color.Yellow, out prevColor);
                        if (!bgColors.ContainsKey(ctrl)) bgColors.Add(ctrl, prevColor);
                    }
                    Application.DoEvents();
                    Thread.Sleep(200);
                    foreach (Control ctrl in ControlsWithErrors)
                    {
                        Color temp;
                        setBGColor(ctrl as Control, bgColors[ctrl], out temp);
                    }
                    Application.DoEvents();
                    Thread.Sleep(200);
                }
            }
            catch
            {
            }
        }

        //Получить контрол, находящийся в фокусе
        public static Control FindFocusedControl(Form form)
        {
            Control focused = null;
            IntPtr handle = GetFocus();
            // Returns null when no window has focus or when the focused handle does not belong to
            // a .NET control.
            if (handle != IntPtr.Zero) focused = Control.FromHandle(handle);
            return focused;
        }

        //функция проверки поля на заполненность
        //если addToErrorList true то будет добавлять в глобальный список ошибочных контролов
        public static bool checkField(ICourierVisualComponent ctrl, out string errorMessage, bool addToErrorList = true)
        {
            // Checks run in order: a disabled component passes, a required empty value fails, an
            // optional empty value passes without pattern checks, then a special pattern key or a
            // regex is applied.
            errorMessage = "";
            if (!ctrl.Enabled) return true;
            String value = ctrl.getValue();
            //При не обязательном поле и пустом значении проверка считается пройдена 
            if (ctrl.Required && String.IsNullOrEmpty(value))
            {
                errorMessage = "Значение обязательного реквизита не может быть пустым!";
                // A failing component is added each time it is checked, unless addToErrorList is
                // false.
                if (addToErrorList && ControlsWithErrors != null) ControlsWithErrors.Add(ctrl);
                return false;
            }
            if (String.IsNullOrEmpty(value)) return true;
            if (!String.IsNullOrEmpty(ctrl.CheckPattern))
            {
                Func<String, String> func;
                if (specialCheckPatterns.TryGetValue(ctrl.CheckPattern, out func))
                {
                    errorMessage = func.Invoke(value);
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        if (addToErrorList && ControlsWithErrors != null) ControlsWithErrors.Add(ctrl);
                        return false;
                    }
                }
                else if (!Regex.IsMatch(value, ctrl.CheckPattern))
                {
                    errorMessage = "Значение не удовлетворяет форматной маске!";
                    if (addToErrorList && ControlsWithErrors != null) ControlsWithErrors.Add(ctrl);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns an empty list for a disabled root; otherwise each reached component's own check
        /// method decides, and disabled containers are skipped.
        /// </summary>
        public static List<ComponentWithError> checkGroup(Control root)
        {
            List<ComponentWithError> componentsWithErrors = new List<ComponentWithError>();
            if (!root.Enabled) return componentsWithErrors;

            walk(root, delegate(ICourierVisualComponent c)
            {
                String errorMessage="";
                Boolean checkReqOrPattern = c.check(out errorMessage);
                if (!checkReqOrPattern) componentsWithErrors.Add(new ComponentWithError() { ctrl = c, errorMessage = errorMessage });
            }, true);
            return componentsWithErrors;
        }
        /// <summary>
        /// Holds original background colors between highlighting and restoring; keyed by object so
        /// it can hold both components and plain controls.
        /// </summary>
        private static Dictionary<object, Color> bgColors = new Dictionary<object, Color>();
        private static void setBGColor(Control ctrl, Color col, out Color prevColor)
        {
            Control ctrlToColor = ctrl;
            // Pickers and labeled edits are colored through their inner text box, and a date
            // picker through its title label when it has one; prevColor is taken from the control
            // that is actually colored.
            if (ctrl is ReferencePicker) ctrlToColor = (ctrl as ReferencePicker).textBox;
            else if (ctrl is CourierLabeledEdit) ctrlToColor = (ctrl as CourierLabeledEdit).textBox;
            else if (ctrl is CourierDatePicker)
            {
                if ((ctrl as CourierDatePicker).TitleLabel != null) ctrlToColor = (ctrl as CourierDatePicker).TitleLabel;
            }
            prevColor = ctrlToColor.BackColor;
            ctrlToColor.BackColor = col;
        }

        /// <summary>
        /// A negative value disables tooltip creation; otherwise it is the tooltip's initial delay
        /// in milliseconds.
        /// </summary>
        public static int ToolTipShowDelay = 100;
        public static Color ToolTipColor = Color.FromArgb(200, 255, 200);
        public static Color ToolTipNonReqColor = Color.Gainsboro;
        public static ToolTip generateTooltipForComponent(ICourierVisualComponent cmp)
        {
            return generateTooltipForComponent(cmp, cmp as Control);
        }
        public static ToolTip generateTooltipForComponent(ICourierVisualComponent cmp, Control ctrl)
        {
            // The title falls back from Description to a labeled edit's label or a check box's
            // text, then to ExternalXMLField, then to the control's name.
            string text = cmp.Description;
            if (string.IsNullOrEmpty(text))
            {
                if (cmp is CourierLabeledEdit)
                {
                    text = (cmp as CourierLabeledEdit).LabelText;
                }
                if (cmp is CourierCheckBox)
                {
                    text = (cmp as CourierCheckBox).Text;
                }
            }
            if (string.IsNullOrEmpty(text))
            {
                if (!String.IsNullOrWhiteSpace(cmp.ExternalXMLField)) text = cmp.ExternalXMLField;
                else text = ctrl.Name;
            }

            if (ToolTipShowDelay < 0 || ctrl == null ||
				(string.IsNullOrEmpty(text) && string.IsNullOrEmpty(cmp.ToolTipText)))
                return null;
            ToolTip tt = null;


            //ищем тултип в списке form.ToolTips, у визуального компонента может быть данное свойство null
            if (cmp.form != null && cmp.form.ToolTips != null)
            {
                // A tooltip already registered on the form under the same title is reused, so
                // components with equal titles share one.
                bool canGet = cmp.form.ToolTips.ContainsKey(text);
                if (canGet) tt = cmp.form.ToolTips[text];
            }

            if (tt == null)
            {
                //бывает, что у данного компонента container=null, и ему присваивается контейнер формы
                IContainer cont = (cmp as Control).Container;
                // The form's components container is preferred so the tooltip is disposed with the
                // form; otherwise the control's own container is used, or none.
                if (cmp.form != null && cmp.form.Components != null) cont = cmp.form.Components;
                tt = cont == null
                    ? new ToolTip()
                    : new ToolTip(cont);
                //дефолтные настройки для тултипов
                tt.ToolTipTitle = text;
                tt.ToolTipIcon = ToolTipIcon.Info;

                // Tooltips stay visible for 5000 ms when isVista is true and 32000 ms otherwise.
                tt.AutoPopDelay = W7Utils.isVista() ? 5000: 32000;
                tt.InitialDelay = ToolTipShowDelay;
                tt.ShowAlways = false;
            }
            updateToolTipForComponent(cmp, ctrl, tt);
            return tt;
        }

        //обновление описания и текста тултипа с учетом значения поля Required компонентов
        public static void updateToolTipForComponent(ICourierVisualComponent cmp, Control ctrl, ToolTip tt)
        {
            // A tooltip title that differs from the current Description is left unchanged; in dev
            // mode the difference is only logged.
            if ((tt.ToolTipTitle ?? "") != (cmp.Description ?? ""))
            {
                if (MelveLin.engine.GenericArmEngine.devMode) MelveLin.util.RennefenLogger.warn("Изменилось описание компонента с "+tt.ToolTipTitle + " на "+cmp.Description);
            }
            string s = cmp.ToolTipText;
            if (s == null) s = "";
            // "|" marks line breaks, e.g. ToolTipText "a|b" on a required field becomes "a", "b"
            // and then the required note on three lines; the pattern note follows when
            // CheckPattern is set.
            s = s.Replace("|", "\r\n");

            if (!string.IsNullOrEmpty(s)) s += "\r\n";
            s += cmp.Required
                   ? "Поле ОБЯЗАТЕЛЬНО к заполнению"
                   : "Поле необязательно к заполнению";

            if (!string.IsNullOrEmpty(cmp.CheckPattern)) s += "\r\nЗначение должно соответствовать форматной маске";
            tt.SetToolTip(ctrl, s);
        }
        public static void disposeOfToolTip(ICourierDocumentBaseForm form, ToolTip tt)
        {
            try
            {
                //тултипы хранящиеся в form'e клонированной формы не нужно dispose'ить, они будут dispose'ены при применении
                if (form != null && form.ToolTips != null && form.ToolTips.ContainsKey(tt.ToolTipTitle)) { }
                else
                {
                    // Only tooltips not registered in the form's ToolTips under their title are
                    // disposed here; any exception is ignored.
                    tt.Dispose();
                }
            }
            catch
            {
            }
        }

        //Получить расширенное имя контрола для него. Если в description ничего не заполнено - подбираем автоматически
        public static String getNavigatableName(ICourierVisualComponent cmp)
        {
            return getNavigatableName(cmp, null);
        }
        public static String getNavigatableName(ICourierVisualComponent cmp, Control untilParent)
        {
            // A blank Description on a labeled edit falls back to its label text, and any
            // remaining gap falls back to ExternalXMLField, XmlTagName and finally the control
            // name.
            string result = cmp.Description;
            if (cmp is CourierLabeledEdit && String.IsNullOrWhiteSpace(cmp.Description))
            {
                result = (cmp as CourierLabeledEdit).label.Text;
            }
            Control c = cmp as Control;
            if (string.IsNullOrEmpty(result))
            {
                if (!String.IsNullOrWhiteSpace(cmp.ExternalXMLField)) result = cmp.ExternalXMLField;
                else if (!string.IsNullOrEmpty(cmp.XmlTagName)) result = cmp.XmlTagName;
                else result = c.Name;
            }
            String parent = "";
            // Parent texts are joined from the outermost container inward, stopping at the form or
            // untilParent, e.g. "Amount" in group "Totals" on tab "Page 1" becomes "Amount [Page
            // 1>Totals]"; containers with empty text are skipped.
            for (Control ctrl = c.Parent; ctrl != null && !(ctrl is Form) && ctrl != untilParent; ctrl = ctrl.Parent)
            {
                String txt = ctrl.Text;
                // Texts longer than 32 characters are cut to 30 characters plus "...".
                if (txt != null && txt.Length > 32) txt = txt.Substring(0, 30) + "...";
                if (txt != "")
                    parent = txt + (parent != "" ? ">" + parent : "");
            }
            if (!String.IsNullOrWhiteSpace(parent)) result = result + " [" + parent + "]";
            return result;
        }

        public static bool isRowEmpty(DataGridViewRow row)
        {
            // A row counts as empty when every cell is null or has only whitespace in its string
            // form.
            bool isRowEmpty = true;
            foreach (DataGridViewCell cell in row.Cells)
            {
                if (cell.Value != null && !string.IsNullOrWhiteSpace(cell.Value.ToString()))
                {
                    isRowEmpty = false;
                    break;
                }
            }
            return isRowEmpty;
        }

		/// <summary>
		/// Moves matching subnodes into rDest in the order of tagsOrder, e.g. ["B","A"] gives all B
		/// nodes before all A nodes; subnodes whose tags are not listed stay in rTmp and are
		/// dropped with it when deleteTmpNode is true, which requires rTmp to have a parent.
		/// </summary>
		public static void reorderChildNodes(XmlNode rTmp, XmlNode rDest, List<string> tagsOrder, bool deleteTmpNode = true)
		{
			foreach (string tag in tagsOrder)
			{
				List<XmlNode> subnodes = XmlUtil.getSubnodesByLocalName(rTmp, tag);
				foreach (var subnode in subnodes)
				{
					rDest.AppendChild(subnode);
				}
			}
			if(deleteTmpNode) rTmp.ParentNode.RemoveChild(rTmp);
		}
		
    }
}
