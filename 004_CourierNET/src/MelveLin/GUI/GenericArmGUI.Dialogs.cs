/*
 * Helpers through which the program drives its main window: splash screen, progress window, status
 * bar, message boxes, file and input dialogs, content viewers, the warnings panel above the
 * document list and the colour palette. The static mainForm set by init owns every dialog, and
 * iArmMainForm gives access to the status label, progress bar and warnings label. Until init runs
 * with a form that implements IGenericArmMainForm, the status and warnings helpers return without
 * doing anything. Warnings are stored in genericWarnings by key and redrawn into one link label on
 * every change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using MelveLin.engine;
using MelveLin.GUI.CustomDialogBox;
using MelveLin.util;
using Courier.NET.GUI;

namespace MelveLin.GUI
{
    /// <summary>
    /// GUI АРМ: главная форма, заставка, окно хода операций, строка состояния, диалоги и панель предупреждений.
    /// </summary>
    public partial class GenericArmGUI
    {
        /// <summary>
        /// Owner window for all dialogs here; it stays null until init is called.
        /// </summary>
        public static Form mainForm;
        /// <summary>
        /// The same form seen through its interface. It is null when the form does not implement
        /// that interface, and then the status bar and warnings panel helpers do nothing.
        /// </summary>
        public static IGenericArmMainForm iArmMainForm;
        public static SplashForm splash;
        public static ProgressForm progressForm;
        public static IconsCache iconsCache = new IconsCache();
        /// <summary>Фон панелей инструментов (тема оформления).</summary>
        public static Image ToolbarGradientImage;

        public ToolStrip MainToolBar;
        public MenuStrip MainMenu;
        public GenericGUIControls GUIControls;

        /// <summary>Предупреждения на панели над списком: код - текст (ссылки вида {текст|действие}).</summary>
        protected Dictionary<string, string> genericWarnings = new Dictionary<string, string>();
        /// <summary>
        /// Each added warning sets this to false; while it is false, remindAboutUnseenWarnings
        /// highlights the panel.
        /// </summary>
        protected bool warningsSeen = true;

        public static Image OKBtnImg { get { return iconsCache.getIcon("button_ok.png", 16); } }
        public static Image CancelBtnImg { get { return iconsCache.getIcon("stop.png", 16); } }

        /// <summary>Привязка к главной форме.</summary>
        public void init(Form form)
        {
            mainForm = form;
            iArmMainForm = form as IGenericArmMainForm;
            // DocList is taken from the form only when the form implements the interface;
            // otherwise it keeps its previous value.
            if (iArmMainForm != null) DocList = iArmMainForm.getDocList();
        }

        public virtual GenericArmEngine getEngine() { return engine; }

        #region Заставка
        public static SplashForm showSplash()
        {
            string name = "Courier.NET";
            try
            {
                // The product name comes from the settings file's ProductInfo node. The name
                // attribute is preferred, with codename passed as its fallback, and any load or
                // lookup error keeps "Courier.NET".
                XmlDocument doc = new XmlDocument();
                doc.Load(GenericArmEngine.SETTINGS_FILE);
                XmlNode n = doc.SelectSingleNode("/Settings/ProductInfo");
                name = XmlUtil.getAttrValue(n, "name", XmlUtil.getAttrValue(n, "codename", name));
            }
            catch (Exception) { }
            splash = new SplashForm(name);
            splash.Show();
            // Pumps messages once so the splash is painted before the blocking startup work
            // continues.
            Application.DoEvents();
            return splash;
        }

        /// <summary>Этап загрузки на заставке; progress - доля от 0 до 1.</summary>
        public static void updateSplashState(string text, double progress)
        {
            // Each stage is logged even when no splash is shown.
            RennefenLogger.info(text);
            if (splash == null || splash.IsDisposed) return;
            splash.StateLabel.Text = text;
            splash.ProgressBox.Style = ProgressBarStyle.Continuous;
            // A progress of 0.37 shows 37; values outside 0..1 are clamped, so 1.5 shows 100 and
            // -0.2 shows 0.
            splash.ProgressBox.Value = Math.Max(0, Math.Min(100, (int)(progress * 100)));
            Application.DoEvents();
        }
        #endregion

        #region Ход операций
        public static void showProgressForm(string text, int percent = -1)
        {
            // One progress window is reused, and a new one is made only after the old one has been
            // disposed.
            if (progressForm == null || progressForm.IsDisposed) progressForm = new ProgressForm();
            progressForm.setState(text, percent);
            // Shown modeless with the main form as owner, so it stays above that form while work
            // continues on the same thread.
            if (!progressForm.Visible) progressForm.Show(mainForm);
            Application.DoEvents();
        }

        public static void hideProgressForm()
        {
            if (progressForm != null && !progressForm.IsDisposed) progressForm.Hide();
        }

        public static void showSubProgress(string text)
        {
            // Sub-state text is dropped when the progress window is not currently visible.
            if (progressForm != null && !progressForm.IsDisposed && progressForm.Visible)
            {
                progressForm.setSubState(text);
                Application.DoEvents();
            }
        }

        /// <summary>Строка состояния главного окна; progress: 0..100, -1 - объем неизвестен, иначе индикатор скрыт.</summary>
        public static void showState(string text, int progress = -2)
        {
            if (iArmMainForm == null) return;
            iArmMainForm.getStateLabel().Text = text;
            ToolStripProgressBar bar = iArmMainForm.getProgressBar();
            // The default -2, or any value below -1, hides the bar; -1 shows a marquee; 0 and
            // above show a continuous bar, and 150 is capped to 100.
            bar.Visible = progress >= -1;
            if (progress == -1) bar.Style = ProgressBarStyle.Marquee;
            else if (progress >= 0)
            {
                bar.Style = ProgressBarStyle.Continuous;
                bar.Value = Math.Min(100, progress);
            }
        }
        #endregion

        #region Диалоги
        public static DialogResult showDialogBoxStatic(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner)
        {
            // A null title falls back to the product name.
            return MessageBox.Show(owner, msg, title ?? GenericArmEngine.ProductName, buttons, icon);
        }

        public bool showConfirmDlgYesNo(string msg, string title = null)
        {
            return showDialogBoxStatic(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, mainForm) == DialogResult.Yes;
        }

        public bool showWarningDlg(string msg)
        {
            // The cast picks the title overload, because a bare null would be ambiguous with the
            // NeverAskAgainInfo overload.
            return showWarningDlg(msg, (string)null);
        }

        public bool showWarningDlg(string msg, string title, MessageBoxIcon icon = MessageBoxIcon.Warning)
        {
            // Returns true only for OK; Cancel or closing the box gives false.
            return showDialogBoxStatic(msg, title, MessageBoxButtons.OKCancel, icon, mainForm) == DialogResult.OK;
        }

        /// <summary>Предупреждение; ответ с ключом info.Key запоминается в доп. параметрах и больше не спрашивается.</summary>
        public bool showWarningDlg(string msg, NeverAskAgainInfo? info)
        {
            return showWarningDlg(msg, null, info);
        }

        public bool showWarningDlg(string msg, string title, NeverAskAgainInfo? info)
        {
            // An info with an empty key behaves like the plain warning dialog, and nothing is
            // remembered.
            string key = info.HasValue && !String.IsNullOrEmpty(info.Value.Key) ? "NeverAsk_" + info.Value.Key : null;
            GenericArmEngine eng = getEngine();
            // A stored answer is returned without showing the dialog. Once the user has pressed
            // Cancel for key "X", later calls with that key return false silently.
            if (key != null && eng != null && eng.ExtraParams != null && eng.ExtraParams.ContainsKey(key))
                return eng.ExtraParams[key] == "true";
            bool res = showWarningDlg(msg, title);
            // Both answers are stored, not only OK.
            if (key != null && eng != null && eng.ExtraParams != null) eng.setExtraParam(key, res ? "true" : "false");
            return res;
        }

        public bool showWarningDlgYesNo(string msg)
        {
            return showDialogBoxStatic(msg, null, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, mainForm) == DialogResult.Yes;
        }

        public bool showErrorDlg(string msg, string title = null)
        {
            return showDialogBoxStatic(msg, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Error, mainForm) == DialogResult.OK;
        }

        public bool showErrorDlgYesNo(string msg)
        {
            return showDialogBoxStatic(msg, null, MessageBoxButtons.YesNo, MessageBoxIcon.Error, mainForm) == DialogResult.Yes;
        }

        /// <summary>Диалог с произвольными кнопками ("Текст|значок.png"); возвращает номер нажатой кнопки с 1, 0 - окно закрыто.</summary>
        public int showCustomDlg(string title, string iconName, string msg, string[] buttons)
        {
            using (Form dlg = new Form { Text = title, Width = 480, Height = 200, FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                dlg.Controls.Add(new PictureBox { Image = iconsCache.getIcon(iconName, 32), Left = 10, Top = 10, Width = 32, Height = 32 });
                dlg.Controls.Add(new Label { Text = msg, Left = 52, Top = 10, Width = 410, Height = 100 });
                FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
                // Buttons are added last-first into a right-to-left panel, so on screen they
                // appear in array order from left to right.
                for (int i = buttons.Length - 1; i >= 0; i--)
                {
                    string[] parts = buttons[i].Split('|');
                    // Each button closes the dialog with OK and carries its 1-based position. For
                    // {"Send|mail.png", "Later"}, pressing Later returns 2; the text after '|'
                    // names a 16-pixel icon.
                    Button b = new Button { Text = parts[0], AutoSize = true, DialogResult = DialogResult.OK, Tag = i + 1,
                        Image = parts.Length > 1 ? iconsCache.getIcon(parts[1], 16) : null, TextImageRelation = TextImageRelation.ImageBeforeText };
                    // The dialog's Tag records which button was pressed, since all buttons return
                    // the same DialogResult.
                    b.Click += (s, e) => dlg.Tag = ((Button)s).Tag;
                    panel.Controls.Add(b);
                }
                dlg.Controls.Add(panel);
                // Closing with the window's close box gives Cancel and therefore 0.
                return dlg.ShowDialog(mainForm) == DialogResult.OK && dlg.Tag is int ? (int)dlg.Tag : 0;
            }
        }

        /// <summary>Ввод строки; pattern - регулярное выражение для проверки (если задано), maxLength - 0 без ограничения. null - отказ.</summary>
        public static string getSimpleTextInputFromUser(string title, string defaultText, string pattern, int maxLength)
        {
            using (SimpleEnterTextForm frm = new SimpleEnterTextForm())
            {
                frm.Text = title;
                frm.textBox1.Text = defaultText;
                if (maxLength > 0) frm.textBox1.MaxLength = maxLength;
                // The dialog is shown again after each rejected value until the text matches, or
                // until the user cancels, which returns null.
                while (frm.ShowDialog(mainForm) == DialogResult.OK)
                {
                    // IsMatch succeeds on a match anywhere in the text, so a pattern must be
                    // anchored with ^ and $ to check the whole value.
                    if (String.IsNullOrEmpty(pattern) || System.Text.RegularExpressions.Regex.IsMatch(frm.textBox1.Text, pattern))
                        return frm.textBox1.Text;
                    getInstance().showWarningMessage("Значение не соответствует формату!");
                }
                return null;
            }
        }

        public static string showOpenFileDlg(string title, string filter)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Title = title, Filter = filter })
                return dlg.ShowDialog(mainForm) == DialogResult.OK ? dlg.FileName : null;
        }

        public static string[] showMultiselectOpenFileDlg(string title, string filter)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Title = title, Filter = filter, Multiselect = true })
                return dlg.ShowDialog(mainForm) == DialogResult.OK ? dlg.FileNames : null;
        }

        public static string showSaveFileDlg()
        {
            return showSaveFileDlg("", "", "");
        }

        public static string showSaveFileDlg(string title, string filter, string fileName)
        {
            using (SaveFileDialog dlg = new SaveFileDialog { Title = title, FileName = fileName })
            {
                // An empty filter leaves the dialog's default filter in place.
                if (!String.IsNullOrEmpty(filter)) dlg.Filter = filter;
                return dlg.ShowDialog(mainForm) == DialogResult.OK ? dlg.FileName : null;
            }
        }

        /// <summary>Выполнение в потоке главной формы.</summary>
        public object Invoke(Delegate method)
        {
            // When called from another thread, the delegate is marshalled to the main form's
            // thread and waited for; otherwise it runs directly on the calling thread.
            return mainForm != null && mainForm.InvokeRequired ? mainForm.Invoke(method) : method.DynamicInvoke();
        }

        public static void setFormIconAsMainform(Form form)
        {
            if (mainForm != null && mainForm.Icon != null) form.Icon = mainForm.Icon;
        }

        /// <summary>Показ XML-содержимого документа.</summary>
        public void showDocument(IGenericArmDocument doc)
        {
            using (Form frm = new Form { Text = doc.filename, Width = 800, Height = 600, StartPosition = FormStartPosition.CenterParent })
            {
                frm.Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
                    Text = (doc.getDocContentXML() ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n") });
                frm.ShowDialog(mainForm);
            }
        }

        /// <summary>Просмотр изображений (сканов вложений) лентой.</summary>
        public void showImagesAsBand(List<MemoryFile> list)
        {
            using (Form frm = new Form { Text = "Просмотр изображений", Width = 900, Height = 700, StartPosition = FormStartPosition.CenterParent })
            {
                FlowLayoutPanel band = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
                foreach (MemoryFile f in list)
                {
                    try
                    {
                        // Each file is decoded on its own; one that is not a readable image gets a
                        // text line in the band instead of stopping the viewer.
                        Image img = Image.FromStream(new System.IO.MemoryStream(f.Content));
                        band.Controls.Add(new PictureBox { Image = img, SizeMode = PictureBoxSizeMode.AutoSize });
                    }
                    catch (Exception) { band.Controls.Add(new Label { Text = f.FileName + ": не изображение", AutoSize = true }); }
                }
                frm.Controls.Add(band);
                frm.ShowDialog(mainForm);
            }
        }

        /// <summary>Реакция GUI на подсказку к ошибке (наследники обновляют оповещения и т.п.).</summary>
        public virtual void processErrorHint(ErrorHintsHelper.ErrorHint hint) { }

        public virtual void setProxySettings() { }
        #endregion

        #region Панель предупреждений
        public void addGenericWarning(string key, string text)
        {
            // Adding an existing key again replaces its text instead of adding a second line.
            genericWarnings[key] = text;
            warningsSeen = false;
            updateWarningsPanel();
        }

        public void clearGenericWarning(string key)
        {
            // The panel is redrawn only if the key was present.
            if (genericWarnings.Remove(key)) updateWarningsPanel();
        }

        /// <summary>Предупреждения, которые показываются при выходе (в тексте - ссылки {текст|действие}).</summary>
        public string NotEmptyFoldersWarnings
        {
            // Only warnings that contain '{', that is, that carry link markup, are joined here,
            // one per line.
            get { return String.Join("\r\n", genericWarnings.Values.Where(w => w.Contains("{"))); }
        }

        public void remindAboutUnseenWarnings()
        {
            if (warningsSeen || iArmMainForm == null) return;
            Control panel = iArmMainForm.getWarningsLabel().Parent;
            // The panel behind the warnings label is painted gold as a reminder.
            if (panel != null) panel.BackColor = Color.Gold;
        }

        protected void updateWarningsPanel()
        {
            if (iArmMainForm == null) return;
            LinkLabel label = iArmMainForm.getWarningsLabel();
            // All links are rebuilt from scratch because the whole label text is regenerated.
            label.Links.Clear();
            string text = "";
            foreach (string w in genericWarnings.Values)
            {
                string line = w;
                int a, b, c;
                // Each {text|action} is replaced by its text and recorded as a link. For "Expires
                // {Renew|act1}", a=8, b=14 and c=19, which gives a link of length 5 over "Renew"
                // with data "act1" and leaves the line as "Expires Renew". The loop then searches
                // the rewritten line for the next link.
                while ((a = line.IndexOf('{')) >= 0 && (b = line.IndexOf('|', a)) > a && (c = line.IndexOf('}', b)) > b)
                {
                    string linkText = line.Substring(a + 1, b - a - 1);
                    // Offsets add text.Length so that links in later warnings point past the lines
                    // and CRLF pairs already collected.
                    label.Links.Add(text.Length + a, linkText.Length, line.Substring(b + 1, c - b - 1));
                    line = line.Substring(0, a) + linkText + line.Substring(c + 1);
                }
                text += line + "\r\n";
            }
            label.Text = text.TrimEnd();
            // The whole panel is hidden when there are no warnings.
            if (label.Parent != null) label.Parent.Visible = genericWarnings.Count > 0;
            resizeWarningsLabel();
        }

        public void resizeWarningsLabel()
        {
            if (iArmMainForm == null) return;
            LinkLabel label = iArmMainForm.getWarningsLabel();
            if (label.Parent == null) return;
            int lines = Math.Max(1, label.Text.Split('\n').Length);
            // The height fits the line count, with a 40-pixel minimum. With a 13-pixel font, 3
            // lines give 3 * 15 + 8 = 53, and one line gives 23, which is raised to 40.
            label.Parent.Height = Math.Max(40, lines * (label.Font.Height + 2) + 8);
        }
        #endregion

        #region Цвета
        /// <summary>Пользовательские цвета из настроек (узел Color): атрибуты с именами полей CustomColorPalette.</summary>
        protected virtual void loadUserColors(XmlNode settings)
        {
            // Each colour keeps its current value when the attribute is empty or cannot be parsed.
            CustomColorPalette.MainForeColor = getColorFromString(XmlUtil.getAttrValue(settings, "MainForeColor"), CustomColorPalette.MainForeColor);
            CustomColorPalette.MainMenuForeColor = getColorFromString(XmlUtil.getAttrValue(settings, "MainMenuForeColor"), CustomColorPalette.MainMenuForeColor);
            CustomColorPalette.StatusBarForeColor = getColorFromString(XmlUtil.getAttrValue(settings, "StatusBarForeColor"), CustomColorPalette.StatusBarForeColor);
            CustomColorPalette.AdvertisedActionColor = getColorFromString(XmlUtil.getAttrValue(settings, "AdvertisedActionColor"), CustomColorPalette.AdvertisedActionColor);
            CustomColorPalette.SelectedTreeNodeBackColor = getColorFromString(XmlUtil.getAttrValue(settings, "SelectedTreeNodeBackColor"), CustomColorPalette.SelectedTreeNodeBackColor);
        }

        /// <summary>Цвет по имени или в виде #RRGGBB; пустая или неверная строка - defaultColor.</summary>
        public static Color getColorFromString(string s, Color defaultColor)
        {
            if (String.IsNullOrEmpty(s)) return defaultColor;
            try
            {
                // FromHtml accepts names such as "Red" as well as #RRGGBB; a string it cannot
                // parse throws and yields defaultColor.
                Color c = ColorTranslator.FromHtml(s);
                return c.IsEmpty ? defaultColor : c;
            }
            catch (Exception) { return defaultColor; }
        }
        #endregion
    }
}
