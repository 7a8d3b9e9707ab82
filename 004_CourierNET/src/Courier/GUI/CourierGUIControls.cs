/*
 * Refreshes action-dependent GUI state and builds the menu for switching between local accounts.
 * updateActionState recalculates each action against the selected documents, updates the toolbar
 * and menu controls bound to it, and rebuilds the right-aligned advertised-action buttons on the
 * preview toolbar. showSwitchAbnMenu loads the current user's local accounts, keeps one matching
 * account per type, then configures a fixed set of main-form menu items through setAbnMenuItem,
 * which can fill submenus via addAbnSubItem. Both paths read shared singletons (engine instance,
 * main form, icon cache), and previewToolbar must be assigned before updateActionState runs.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using Courier.NET.engine;

namespace Courier.NET.GUI
{
    public class CourierGUIControls : MelveLin.GUI.GenericGUIControls
    {
        public static bool useIconsInStatusBar = true;

        /// <summary>
        /// Must be set before the first updateActionState call, which dereferences it without a
        /// null check.
        /// </summary>
        public ToolStrip previewToolbar = null;
        /// <summary>
        /// Created lazily from the toolbar's font on the first update, then reused by every
        /// advertised button.
        /// </summary>
        public Font boldPreviewToolbarFont = null;

        public CourierGUIControls(MelveLin.engine.GenericArmEngine engine) : base(engine)
        {
        }

        public override void updateActionState()
        {
            if (boldPreviewToolbarFont == null)
                boldPreviewToolbarFont = new System.Drawing.Font(previewToolbar.Font, System.Drawing.FontStyle.Bold);
            int i = 0;
            // Removes every right-aligned item, i.e. the advertised buttons added by the previous
            // call; the index advances only when nothing is removed so the item shifted into slot
            // i is not skipped. Example: [A, R1, R2, B] loses R1 at i=1, then R2 also at i=1, and
            // keeps A and B.
            while (i < previewToolbar.Items.Count) {
                ToolStripItem item = previewToolbar.Items[i];
                if (item.Alignment == ToolStripItemAlignment.Right)
                    previewToolbar.Items.RemoveAt(i);
                else
                    i++;
            }

            List<MelveLin.engine.IGenericArmDocument> selDocs = MelveLin.GUI.GenericArmGUI.getInstance().getSelectedDocs();

            // Captured once after cleanup and never updated, so each insert at i - 1 lands just
            // before the originally last item. Example: [A, B] with i=2 gives [A, X, B] after X,
            // then [A, Y, X, B] after Y, so buttons appear in reverse action order.
            i = previewToolbar.Items.Count;

            foreach (MelveLin.engine.GenericArmAction a in MelveLin.GUI.GenericArmGUI.ActionList.Actions)
            {
                // State is recalculated for the current selection before any of this action's
                // controls or flags below are read.
                this.engine.calcActionState(a, selDocs);
                foreach (object cn in a.Controls)
                {
                    // An action's controls may be strip items or classic menu items; any other
                    // type is ignored.
                    if (cn is ToolStripItem)
                        updateItemState((ToolStripItem)cn, a);
                    else if (cn is MenuItem)
                        updateItemState((MenuItem)cn, a);
                }

                // The wizard action drives the wizard panel's visibility instead of getting a
                // toolbar button, which is why the next condition excludes it.
                if (a.ActionTagName == "WIZARD")
                    ((CourierNETMainForm)form1).WizardPanel.Visible = a.ActionEnabled;

                // Advertised buttons are added only outside simple mode, for document-oriented
                // actions that are both advertised and enabled.
                if (!this.engine.IsSimpleMode && a.isDocOriented() && a.ActionAdvertised && a.ActionEnabled && a.ActionTagName != "WIZARD")
                {
                    ToolStripItem item = new ToolStripButton(a.ActionTitle, getSmallActionItem(a), ((CourierNETMainForm)form1).actionDispatcher);
                    item.Alignment = ToolStripItemAlignment.Right;
                    item.TextImageRelation = TextImageRelation.ImageBeforeText;
                    item.AutoSize = true;
                    item.Font = boldPreviewToolbarFont;
                    item.ForeColor = MelveLin.GUI.CustomColorPalette.AdvertisedActionColor;
                    item.ToolTipText = a.Description;
                    item.Tag = a.ActionTagName;
                    previewToolbar.Items.Insert(i - 1, item);
                }
            }

            // Runs after all buttons are inserted so separator visibility reflects the final item
            // set.
            updateSeparatorsVisibility();
        }

        /// <summary>
        /// Returns null in ZaltatoMode, leaving advertised buttons text-only; otherwise a 16-pixel
        /// icon from the shared cache.
        /// </summary>
        public static Bitmap getSmallActionItem(MelveLin.engine.GenericArmAction action)
        {
            if (Courier.NET.engine.CourierEngine.ZaltatoMode)
                return null;

            return MelveLin.GUI.GenericArmGUI.iconsCache.getIcon(action.getIconName(""), 16);
        }

       
        /// <summary>
        /// Функция отображает меню выбора учетных записей арма
        /// которые находятся на данной машине 
        /// </summary>
        public static void showSwitchAbnMenu()
        {
            // The main form is expected to be a CourierNETMainForm; the menu items configured
            // below belong to it.
            Courier.NET.CourierNETMainForm mainForm = MelveLin.GUI.GenericArmGUI.mainForm as Courier.NET.CourierNETMainForm;

            CourierEngine engine = CourierEngine.Instance;

            // Called with null for the type, unlike the per-type call in setAbnMenuItem.
            List<Dictionary<String, object>> list_abn =
                Courier.NET.ChooseOrgLoginForm.getLocalOrganizationsList(engine.User.login, null);

            Dictionary<string, Dictionary<string, object>> abnsByType = new Dictionary<string, Dictionary<string, object>>();

            // Lowercased so the email suffix check below ignores case.
            string orgDomain = engine.getSetting("GP3", "DomainName", "gpk.nalog.ru").ToLower();

            foreach (Dictionary<string, object> abn in list_abn)
            {
                string tp1 = abn["ABN_TYPE"] as string;

                string abnName = abn["ABN_NAME"] as string;
                string abnCardId = abn["ABN_CARD_ID"] as string;

                // Since && binds tighter than ||, an account matches by name ignoring case, or by
                // a non-empty card id equal to the local organization's.
                if (abnName != null && abnName.Equals(engine.LocalOrganization.Name, StringComparison.OrdinalIgnoreCase)
                    || !String.IsNullOrEmpty(abnCardId) && abnCardId == engine.LocalOrganization.CardId)
                {
                    // Accounts of type "НП" are kept only when their email ends with the
                    // configured domain.
                    if (tp1 == "НП")
                    {
                        if (!(abn["ABN_EMAIL"] as string).ToLower().EndsWith(orgDomain))
                        {
                            continue;
                        }
                    }

                    // Keeps one account per type, the one with the highest ABN_ID; ids 12 and 30
                    // leave 30 whichever comes first.
                    if (!abnsByType.ContainsKey(tp1))
                        abnsByType.Add(tp1, abn);
                    else
                    {
                        Dictionary<String, object> dict = abnsByType[tp1];
                        int dictAbnId = (int) dict["ABN_ID"];
                        if (dictAbnId < (int)abn["ABN_ID"]) //Если для данного типа УЗ есть две уз - выбираем самую "новую".
                        {
                            abnsByType[tp1] = abn;
                        }
                    }
                }
            }

            // Each call configures one fixed menu item from a type code, a display name and a
            // tooltip description.
            setAbnMenuItem(mainForm.AbnFNSMenuItem, abnsByType, "НП", "ФНС", "Федеральная Налоговая Служба");
            setAbnMenuItem(mainForm.AbnPFRMenuItem, abnsByType, "Страхователь", "СФР (ранее ПФР)", "Социальный фонд России (ЕФС-1, в т.ч. электронные трудовые книжки, отчетность)");
            setAbnMenuItem(mainForm.AbnFSSMenuItem, abnsByType, "КлиентФСС", "СФР (ранее ФСС)", "Социальный фонд России (Электронные больничные и проактивные выплаты)");
            setAbnMenuItem(mainForm.AbnRosstatMenuItem, abnsByType, "Респондент", "РОССТАТ", "Федеральная Служба Государственной Статистики");
            setAbnMenuItem(mainForm.AbnSverkaMenuItem, abnsByType, "СверкаКлиент", "СВЕРКА", "Сверка между контрагентами");
            setAbnMenuItem(mainForm.AbnAlcoMenuItem, abnsByType, "АлкоКлиент", "ФСРАР", "Федеральная служба по регулированию алкогольного рынка");
            setAbnMenuItem(mainForm.AbnFTSMenuItem, abnsByType, "ФТСКлиент", "ФТС (Банки)", "Федеральная Таможенная Служба (отчетность банков)");
            setAbnMenuItem(mainForm.AbnCZNClientMenuItem, abnsByType, "КлиентЦЗН", "Работодатель", "Работодатель (отчетность в СЗН)");
            setAbnMenuItem(mainForm.AbnCZNMenuItem, abnsByType, "ЦЗН", "ЦЗН", "Государственная служба занятости (приемный комплекс)");

            // The popup is placed at the switch box's left and bottom edge, converted to screen
            // coordinates through the box's PointToScreen.
            mainForm.SwitchAbnMenu.Show(mainForm.SwitchAbnBox.PointToScreen(
                new System.Drawing.Point(mainForm.SwitchAbnBox.Left, mainForm.SwitchAbnBox.Top + mainForm.SwitchAbnBox.Height)));
        }

        /// <summary>
        /// Ends in one of four states: hidden (type not local or no reference entry), the active
        /// type with a submenu or page tag, another type holding that account's id, or a grey
        /// inactive entry.
        /// </summary>
        private static void setAbnMenuItem(System.Windows.Forms.ToolStripMenuItem item, Dictionary<string, Dictionary<string, object>> abnsByType, string abnType, string accountType, string tooltipAccType)
        {
            CourierEngine engine = CourierEngine.Instance;

            bool isAbnTypeLocal = DB.CourierAbonent.isAbnTypeLocal(abnType);

            item.Visible = isAbnTypeLocal;
            if (!isAbnTypeLocal)
                return;

            // Logo size comes from the GUI setting with a default of 64, and the icon file name is
            // built from the type code.
            int abnLogoSize = engine.getIntSetting("GUI", "AbnLogoSize", 64);
            item.Image = (Image)MelveLin.GUI.GenericArmGUI.iconsCache.getIcon("AbnType_" + abnType + ".png", abnLogoSize);

            // Cleared on every call so reopening the menu does not accumulate sub-items.
            item.DropDownItems.Clear(); //Возможно перестраиваем йтемы меню.

            DB.CourierRefEntry entry = engine.Reference.get(abnType, "ABN_TYPE");
            item.Visible = entry != null;
            if (entry == null)
                return;

            if (abnsByType.ContainsKey(abnType))
            {
                Dictionary<String, object> dict = abnsByType[abnType];
                item.Text = accountType;

                // Only the type of the currently logged-in organization builds a list of accounts
                // to switch to.
                bool activeLocalAcc = (abnType == engine.LocalOrganization.type);

                item.ForeColor = activeLocalAcc ? MelveLin.GUI.CustomColorPalette.AdvertisedActionColor : MelveLin.GUI.CustomColorPalette.MainForeColor;

                if (activeLocalAcc)
                { //Строим меню аккаунтов.
                    item.ToolTipText = "Быстрый переход к другим организациям";

                    // When SwitchAbnsByPage is true the item carries a page tag instead of a
                    // submenu; otherwise the accounts of this type are reloaded and filtered by
                    // the same domain rule as in showSwitchAbnMenu.
                    if (engine.getBoolSetting("GUI", "SwitchAbnsByPage", false))
                    {
                        item.Tag = "ABONENTS_INFO_ABNTYPE";
                    }
                    else
                    {
                        item.Tag = null;

                        List<Dictionary<String, object>> abns =
                                Courier.NET.ChooseOrgLoginForm.getLocalOrganizationsList(engine.User.login, abnType);

                        string domain = engine.getSetting("GP3", "DomainName", "gpk.nalog.ru").ToLower();

                        foreach (Dictionary<String, object> ab in abns)
                        {
                            string tp1 = ab["ABN_TYPE"] as string;
                            if (tp1 == "НП")
                            {
                                if (!(ab["ABN_EMAIL"] as string).ToLower().EndsWith(domain))
                                {
                                    continue;
                                }
                            }

                            addAbnSubItem(item, ab, entry);
                        }
                    }
                }
                else
                {
                    // For another type the tag holds the chosen account's id and the tooltip shows
                    // its code.
                    item.Tag = dict["ABN_ID"];

                    string tooltip = (dict["ABN_CODE"] as string);

                    // The code label comes from the reference column, falling back to "Код" when
                    // empty; any exception leaves the bare code. Example: an empty label and code
                    // 123 give "Код: 123" under the description line.
                    try
                    {
                        string cprompt = entry.getColumnValue("Поле Кода");
                        if (String.IsNullOrEmpty(cprompt))
                            cprompt = "Код";
                        tooltip = cprompt + ": " + tooltip;
                    }
                    catch { }

                    tooltip = tooltipAccType + "\r\n" + tooltip;
                    item.ToolTipText = tooltip;
                }
            }
            else
            {
                // No matching account of this type: grey, untagged, with a tooltip saying the
                // account is not active.
                item.Text = accountType;

                item.ForeColor = Color.Gray;
                item.Tag = null;
                item.ToolTipText = tooltipAccType + "\r\nУчетная запись не активна. Обратитесь в Техподдержку, чтобы использовать данный вид отчетности";
            }
        }

        private static void addAbnSubItem(System.Windows.Forms.ToolStripMenuItem item, Dictionary<string, object> ab, DB.CourierRefEntry entry)
        {
            string binOrId = ab["ABN_IDENTIFIER"] as string;

            // String.Concat turns a null value into an empty string, so a missing field yields "[]
            // Name" rather than an exception.
            string name = "[" + String.Concat(ab["ABN_CODE"]) + "] " + String.Concat(ab["ABN_NAME"]);

            // Accounts recognised by the helper as old-server accounts get a suffix so they can be
            // told apart.
            if (CourierNETLib.Utils.BINMigrationHelper.isOldBINAccount(binOrId))
            {
                name += " (старый сервер)";
            }

            ToolStripItem subItem = item.DropDownItems.Add(name);
            int abnId = (int)ab["ABN_ID"];
            subItem.Tag = abnId;

            // The current organization's own entry is shown but disabled.
            subItem.Enabled = (abnId != CourierEngine.Instance.LocalOrganization.Id);

            Courier.NET.CourierNETMainForm mainForm = MelveLin.GUI.GenericArmGUI.mainForm as Courier.NET.CourierNETMainForm;

            subItem.Font = mainForm.MainMenu.Font;

            // Every sub-item, whatever its parent menu, is wired to the same FNS item click
            // handler.
            subItem.Click += new EventHandler(mainForm.AbnFNSMenuItem_Click);
        }
    }
}
