/*
 * Builds an HTML page listing the current user's local organizations grouped by abonent type, with
 * per-folder document counts, writes it to tmp/page.htm in Windows-1251 and opens it in the GUI.
 * execute parses the parameter into a search or exact filter or a newly created abonent id, then
 * renderAbonentsList walks the types in a fixed order and calls fillAbonentsList for each.
 * fillAbonentsList filters rows through the caller's predicate and extraFilter, precomputes counts
 * with one grouped query per folder in calcHotCountInfoForAll, and emits rows with addAbnRow.
 * Instance fields (filter, strictFilter, gp3Accs, newBINAccs, DocCntMap, nonEmptyHotFolders) carry
 * state between these calls, so the call order matters. Folder configurations are cached per
 * abonent type in a static dictionary.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Text;

using Microsoft.Win32;

using System.Xml.Xsl;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.GUI;
using Courier.NET;
using Courier.NET.engine;
using Courier.NET.DB;
using Courier.NET.Utils;
using Courier.NET.GUI;
using System.Linq;


namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Action plugin whose single instance keeps search and GP-3 state between executions;
    /// everything except the password-cache command runs under a lock on the engine.
    /// </summary>
    [Plugin]
    public class GetAbonentsInfoPlugin : IActionPlugin
    {
        /// <summary>
        /// Abonent id taken from a numeric first token of the parameter; addAbnItem marks that row
        /// as created or updated. Stays 0 when the token is not a number.
        /// </summary>
        protected int newAbnId = 0;
        /// <summary>
        /// Lower-cased search text; empty means no filtering. Reset on every execute, and cleared
        /// again when a search finds nothing.
        /// </summary>
        protected string filter = "";
        /// <summary>
        /// True for FILTER: (exact match of code or name), false for SEARCH: (substring). It is not
        /// reset otherwise, which is harmless because extraFilter ignores it while filter is empty.
        /// </summary>
        bool strictFilter = false;
        /// <summary>
        /// Empty means every type is rendered with collapsible headers; a type name limits
        /// rendering to that type.
        /// </summary>
        protected string currAbnType = "";
        /// <summary>
        /// Template name under ./html; the engine may swap it for an abonent-type specific variant.
        /// </summary>
        protected string pagename = "abonents_info.htm";
        /// <summary>
        /// Codes of abonents that addAbnRow recognised as new GP-3 accounts; a later non-GP-3 row
        /// with the same code is shown as archived. Kept across executions.
        /// </summary>
        HashSet<string> gp3Accs = new HashSet<string>();
        /// <summary>
        /// Upper-cased identifiers of active taxpayer accounts with the new BIN prefix, filled in
        /// BIN mode; entries are only ever added.
        /// </summary>
        HashSet<string> newBINAccs = new HashSet<string>();
        /// <summary>
        /// Set at the start of every renderAbonentsList; isArchiveBIN depends on it.
        /// </summary>
        protected string oldBINPrefix;

        /// <summary>
        /// Generic entry point. The argument's static type after the as-cast is CourierEngine, so
        /// overload resolution calls the typed overload below.
        /// </summary>
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as global::Courier.NET.engine.CourierEngine, parameter);
        }

        public virtual bool execute(global::Courier.NET.engine.CourierEngine engine, string parameter)
        {
            // The password-cache command is handled before locking and parsing, and builds no
            // page.
            if (parameter == "CLEAR_PWD_CACHE")
            {
                clearPwdCache();
                return true;
            }

            // Serialises page builds, because the render steps share this instance's fields for
            // the whole pass.
            lock (engine)
            {
                CourierGUI gui = GenericArmGUI.getInstance() as CourierGUI;
                GenericArmGUI.showState("Получение информации об организациях");
                StringBuilder abonents_info = new StringBuilder();
                abonents_info.Length = 0;

                // Only the first space-separated token is used, and only as an abonent id.
                string[] ps = parameter.Split(' ');
                newAbnId = 0;
                filter = "";
                int cnt = 0;

                // The length check requires text after the 7-character prefix; a bare "SEARCH:"
                // falls to the else branch, fails to parse and leaves newAbnId at 0. Example:
                // "FILTER:7701" gives filter "7701" with strictFilter true; "SEARCH:Roga" gives
                // filter "roga" with substring matching.
                if ((parameter.StartsWith("SEARCH:") || parameter.StartsWith("FILTER:")) && parameter.Length > 7)
                {
                    filter = parameter.Substring(7).ToLowerInvariant();
                    strictFilter = parameter.StartsWith("FILTER:");
                }
                else if (ps.Length > 0)
                {
                    // A non-numeric token is ignored silently; "15 x" gives newAbnId 15.
                    try { newAbnId = Int32.Parse(ps[0]); }
                    catch { }
                }


                // The main list accepts every abonent; collapsible headers are requested but only
                // apply when currAbnType is empty. cnt accumulates the rows emitted over all
                // sections.
                renderAbonentsList(engine, abonents_info, ref cnt, (p)=>true, true);

                // When a search matched nothing, a red notice is appended and filter is cleared.
                // The ###filter### placeholder then comes out empty, and renderMyOrgs, which also
                // runs through extraFilter, renders without a filter.
                if (cnt == 0 && !String.IsNullOrEmpty(filter))
                {
                    abonents_info.AppendLine("<br/></br><h2 style='color:red'>Записей по условию поиска [" + HTMLHelper.filterHTML(filter) + "] не обнаружено</h2>");
                    filter = "";
                }

                string pagename_mod = CourierEngine.Instance.getAbnTypeRelatedFileName("./html/" + pagename);
                // The template is read as Windows-1251; the reader is closed only after the page
                // text has been built.
                StreamReader php = new StreamReader(pagename_mod, Encoding.GetEncoding(1251));
                // tweakPage adjusts the raw template for the local organization before any
                // placeholder is substituted.
                var abonentsInfoPage = new StringBuilder(CourierNETLib.Utils.AbnHtmlPageTweaker.tweakPage(php.ReadToEnd(), engine.LocalOrganization));

                // The filter text and the user label are HTML-escaped; the list markup at
                // ###abonents_info### is inserted as-is.
                abonentsInfoPage.Replace("###filter###", HTMLHelper.filterHTML(filter));
                abonentsInfoPage.Replace("###username###", HTMLHelper.filterHTML("["+engine.User.login+"]" + engine.User.name, false, false));

                abonentsInfoPage.Replace("###abonents_info###", abonents_info.ToString());

                // Must follow the template load, since renderMyOrgs substitutes
                // ###my_abonents_info### in the same builder.
                abonents_info = renderMyOrgs(engine, abonentsInfoPage);

                string content = abonentsInfoPage.ToString();

                php.Close();
                // Overwrites tmp/page.htm under the startup folder in the template's encoding; the
                // GUI then opens that file.
                StreamWriter utw = new StreamWriter(Application.StartupPath + "/tmp/page.htm", false, Encoding.GetEncoding(1251));
                utw.Write(content);
                utw.Close();

                GenericArmGUI.getInstance().openUrl(Application.StartupPath + "/tmp/page.htm");

                return true;
            } // lock
        }

        /// <summary>
        /// Renders the same type sections without collapsible headers (one 64x64 type icon per
        /// section), keeping rows whose name equals the local organization's name ignoring case, or
        /// whose non-empty card id equals its card id. extraFilter still applies, so an active
        /// search narrows this block too. Writes the result into sb1 and also returns it.
        /// </summary>
        protected virtual StringBuilder renderMyOrgs(CourierEngine engine, StringBuilder sb1)
        {
            var sb2 = new StringBuilder();
            int cnt = 0;

            // The name comparison ignores case; the card id comparison is ordinal and
            // case-sensitive.
            renderAbonentsList(engine, sb2, ref cnt, (p) => (p["ABN_NAME"] as string).Equals(
                            engine.LocalOrganization.Name, StringComparison.OrdinalIgnoreCase) ||
                            !String.IsNullOrEmpty(p["ABN_CARD_ID"] as string) && (p["ABN_CARD_ID"] as string).Equals (
                                    engine.LocalOrganization.CardId), false);

            sb1.Replace("###my_abonents_info###", sb2.ToString());

            return sb2;
        }

        /// <summary>
        /// Clears the engine's cached user passwords, the password saved by the login form and the
        /// update proxy password, then tells the user.
        /// </summary>
        private void clearPwdCache()
        {
            CourierEngine.Instance.clearCachedUserPasswords();
            DBLoginForm.clearPasswordInSettings();
            Courier.NET.updates.UpdatesLoader.clearProxyPwd();
            CourierGUI.Instance.showMessage("Кэш паролей очищен!");
        }

        /// <summary>
        /// True only when the upper-cased identifier starts with the old BIN prefix and its new-BIN
        /// counterpart is in newBINAccs, meaning the account has a new-BIN twin. Depends on
        /// renderAbonentsList having set oldBINPrefix and filled newBINAccs first.
        /// </summary>
        public bool isArchiveBIN(string subjectIdentifier)
        {
            if (subjectIdentifier == null)
                return false;
            string subjId = subjectIdentifier.ToUpper();
            return subjId.ToUpper().StartsWith(oldBINPrefix) && 
                newBINAccs.Contains(CourierNETLib.Utils.BINMigrationHelper.getNewBINSubjIdentifier(subjId));            
        }

        /// <summary>
        /// Emits one section per abonent type in a fixed order and adds each section's row count to
        /// cnt. filterFunc is combined with per-section conditions.
        /// </summary>
        void renderAbonentsList(CourierEngine engine, StringBuilder sb, ref int cnt, 
                                Func<Dictionary<string, object>, bool> filterFunc, bool addCollpasibleHeader)
        {
            // The GP-3 mail domain comes from settings and is lower-cased for the suffix check on
            // lower-cased e-mails.
            string gp3Domain = engine.getSetting("GP3", "DomainName", "gpk.nalog.ru").ToLower();
            // Collapsible headers are used only when all types are shown.
            addCollpasibleHeader &= (currAbnType == "");
            oldBINPrefix = CourierNETLib.Utils.BINMigrationHelper.OldPrefix;

            // In BIN mode, loads taxpayer abonents that are neither deleted nor blocked and whose
            // identifier begins with the new prefix (LIKE prefix%).
            if (CourierNETLib.Utils.BINMigrationHelper.isBINMode()) {
                // На всякий случай соберем новые БИН-аккаунты и создадим кэш с ними
                var bins = CourierAbonent.getAll<CourierAbonent>(
                    "ABN_IDENTIFIER LIKE @param1 AND ABN_TYPE='НП' AND ABN_DELETED=0 AND ABN_BLOCKED=0", "ABN_ID",
                                               CourierNETLib.Utils.BINMigrationHelper.NewPrefix + "%");
                foreach (var b in bins)
                {
                    var subjId = b.subjectIdentifier.ToUpper();

                    if (!newBINAccs.Contains(subjId))
                        newBINAccs.Add(subjId);
                }
            }
            
            // An empty prefix would make StartsWith true for every identifier and a null one would
            // throw, so a fixed fallback prefix is substituted.
            if (string.IsNullOrEmpty(oldBINPrefix)) oldBINPrefix = "ZYX";

            // Current GP-3 taxpayers: e-mail ends with the GP-3 domain and the identifier is not
            // an archived BIN. Rendering this section first lets addAbnRow fill gp3Accs before the
            // archive section checks codes against it.
            if (currAbnType == "" || currAbnType == "НП")
                cnt += fillAbonentsList(sb, "НП", "Налогоплательщики (отчетность в НО через ГП-3)", "ИНН",
                    (abn) => (abn["ABN_EMAIL"] as string).ToLower().EndsWith(gp3Domain) &&
                                    !isArchiveBIN(abn["ABN_IDENTIFIER"] as string) && filterFunc(abn), 
                    addCollpasibleHeader);

            // Archive section, the complement of the one above: e-mail outside the GP-3 domain, or
            // an archived old BIN. Example: an address in the GP-3 domain whose old-BIN identifier
            // has a new-BIN twin lands here. Skipped without collapsible headers, so renderMyOrgs
            // and single-type views omit it.
            if (addCollpasibleHeader)
                cnt += fillAbonentsList(sb, "НП", "Налогоплательщики (архивные)", "ИНН",
                    (abn) => (!(abn["ABN_EMAIL"] as string).ToLower().EndsWith(gp3Domain)
                        || isArchiveBIN(abn["ABN_IDENTIFIER"] as string)) && filterFunc(abn), 
                        addCollpasibleHeader);

            // The remaining types use only the caller's predicate and render when currAbnType is
            // empty or names that type.
            if (currAbnType == "" || currAbnType == "Респондент")
                cnt += fillAbonentsList(sb, "Респондент", "Респонденты (отчетность в Росстат)", "ОКПО",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            if (currAbnType == "" || currAbnType == "Страхователь")
                cnt += fillAbonentsList(sb, "Страхователь", "Страхователи (отчетность в ПФР)", "Рег.Номер",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            if (currAbnType == "" || currAbnType == "КлиентСФ")
                cnt += fillAbonentsList(sb, "КлиентСФ", "Абоненты СЭД \"Счета-Фактуры\"", "ИНН",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            if (currAbnType == "" || currAbnType == "Нотариат")
                cnt += fillAbonentsList(sb, "Нотариат", "Нотариусы", "ИНН",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            if (currAbnType == "" || currAbnType == "КлиентФСС")
                cnt += fillAbonentsList(sb, "КлиентФСС", "Страхователи (отчетность в ФСС)", "Рег.номер",
                        (abn) => filterFunc(abn), addCollpasibleHeader);
            
            if (currAbnType == "" || currAbnType == "СверкаКлиент")
                cnt += fillAbonentsList(sb, "СверкаКлиент", "Клиенты Сверки Платежей (между контрагентами)", "ИНН",
                        (abn) => filterFunc(abn), addCollpasibleHeader);
            
            if (currAbnType == "" || currAbnType == "АлкоКлиент")
                cnt += fillAbonentsList(sb, "АлкоКлиент", "Алкодекларанты (отчетность в ФСРАР)", "ИНН",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            if (currAbnType == "" || currAbnType == "ФТСКлиент")
                cnt += fillAbonentsList(sb, "ФТСКлиент", "ФТС (отчетность банков в ФТС)", "Рег.номер",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            // Both employment-centre types also require isAbnTypeLocal to report the type.
            if (CourierAbonent.isAbnTypeLocal("КлиентЦЗН") && (currAbnType == "" || currAbnType == "КлиентЦЗН"))
                cnt += fillAbonentsList(sb, "КлиентЦЗН", "Клиенты ЦЗН (отчетность в центры занятости населения)", "ИНН",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

            if (CourierAbonent.isAbnTypeLocal("ЦЗН") && (currAbnType == "" || currAbnType == "ЦЗН"))
                cnt += fillAbonentsList(sb, "ЦЗН", "Приемные места ЦЗН (отчетность в центры занятости населения)", "Рег.номер",
                        (abn) => filterFunc(abn), addCollpasibleHeader);

        }

        /// <summary>
        /// Renders one section and returns its row count, or 0 without emitting anything when the
        /// user has no abonents of the type or none pass filterFunc and extraFilter. The row
        /// counter is local, so zebra striping restarts in every section.
        /// </summary>
        private int fillAbonentsList(StringBuilder sb, string abnType, string readableAbnType, string abnCodeFieldName,
                            Func<Dictionary<string, object>, bool> filterFunc, bool addCollpasibleHeader)
        {
            var  l = ChooseOrgLoginForm.getLocalOrganizationsList(CourierEngine.Instance.User.login, abnType);
            int cnt = 0;
            if (l.Count == 0) return 0;

            // First pass only checks that at least one row survives, so no empty header or table
            // is written.
            bool found = false;
            foreach (var abnp in l)
            {
                var abn = abnp;
                if (filterFunc(abn) && extraFilter(abn))
                {
                    found = true;
                    break;
                }
            }

            if (!found) return 0;
            // A random id ties the header's collapseDiv call to its own div.
            string divId = TextUtils.getGUIDNoDashes();

            if (!String.IsNullOrWhiteSpace(readableAbnType))
            {
                if (addCollpasibleHeader) {
                // The GUI/FixJQueryBugs setting picks "show" or "none" as the default state; while
                // a filter is active the block is always shown so matches stay visible.
                var showupDivByDefault = CourierEngine.Instance.getBoolSetting("GUI", "FixJQueryBugs", false) ? "show" : "none";

                sb.AppendLine(@"<span href=# id='auto2' style='cursor:pointer;width:98%;background-image:url(../images/bluegradient_vm.png);border-radius:3 3;border:1px solid #ccddff' class='main' onclick=""collapseDiv(this, '" + divId + @"')"">" + readableAbnType +
                        @"<image src=""../images/16x16/downarrow.png"" style=""cursor:pointer;border:none"" alt=""Нажмите, чтобы свернуть или развернуть блок""/>" +
                        "\r\n                    </span><br/><div id='" + divId + @"' style='display:" + (String.IsNullOrEmpty(filter) ? showupDivByDefault : "show") + ";'>");
                } else {
                // Non-collapsible layout: each section sits in a table beside a 64x64 type icon;
                // that table is closed at the end of this method.
                sb.AppendLine(@"<table><tr><td><img src=""../images/64x64/AbnType_" + abnType + @".png"" width=64 height=64/></td><td width='100%'>");
                sb.AppendLine("<!-- div class='small'>" + readableAbnType + "</div --><div>");
                }
            }
            
            sb.AppendLine("<table style='border:1px solid gray;width:98%;border-collapse: collapse;'>");

            // The second column is titled "Наименование" with headers or a single type; otherwise
            // it is titled "Категория", because addAbnRow then shows the readable type there
            // instead of the name.
            if (addCollpasibleHeader || currAbnType != "")
                sb.AppendLine("<th>" + abnCodeFieldName + "</th><th style='text-align:left'>Наименование</th>");
            else
                sb.AppendLine("<th>" + abnCodeFieldName + "</th><th style='text-align:left'>Категория</th>");

            if (String.IsNullOrWhiteSpace(abnType))
                sb.AppendLine("<th>Тип</th>");

            // A null type falls back to the taxpayer folder configuration.
            var folders = getCourierFolders(abnType ?? "НП");

            // Rebuilds DocCntMap for this type's folders before any column or cell is decided.
            calcHotCountInfoForAll(folders);

            // Reset per section so each section shows only its own non-empty folder columns.
            nonEmptyHotFolders = new HashSet<string>();

            // Rows passing both filters are collected once and reused for the columns and the
            // rows.
            var vabns = new List<Dictionary<string, object>>();

            foreach (var abnp in l)
            {
                var abn = abnp;
                if (!filterFunc(abn) || !extraFilter(abn))
                    continue;
                vabns.Add(abn);
            }

            // A folder gets a column only if it has a hot-count query and at least one visible
            // abonent has an entry under "folderName#abnId"; the scan stops at the first hit,
            // since only non-zero matters.
            foreach (GenericArmFolder f in folders.Folders)
            {
                if (String.IsNullOrEmpty(f.sqlQueryHotCount))
                    continue;

                int cntx = 0;
                foreach (var abnp in vabns)
                {
                    var abn = abnp;
                    int docCnt;
                    if (DocCntMap.TryGetValue(f.name + "#" + abn["ABN_ID"], out docCnt)) {
                        cntx += docCnt;
                        break;
                    }
                }

                if (cntx == 0)
                {
                    continue;
                }

                if (!nonEmptyHotFolders.Contains(f.name))
                    nonEmptyHotFolders.Add(f.name);

                sb.AppendLine(@"<th><img src=""..\images\16x16\" + f.iconName + @""" alt='" + f.title + @"'/></th>");
            }

            foreach (var abnp in vabns)
            {
                var abn = abnp;
                // Rows alternate between "cell" and "cell1". In category mode (no headers, all
                // types) the readable type replaces the name in the second column.
                addAbnRow(sb, abn, folders, (cnt % 2) == 0 ? "cell" : "cell1",
                     (addCollpasibleHeader || currAbnType != "") ? "" : readableAbnType);
                cnt++;

                // Progress is measured against the unfiltered list: with 3 of 12 abonents visible
                // it peaks at 100*3/12 = 25.
                GenericArmGUI.showState("Получение информации об организациях", 100 * cnt / l.Count);
            } // foreach

            sb.AppendLine("</table>");

            // Closes the div opened by either header branch.
            if (!String.IsNullOrWhiteSpace(readableAbnType))
            {
                sb.AppendLine("</div>");
            }

            if (!addCollpasibleHeader) {
                sb.AppendLine("</td></tr></table>");
            }

            return cnt;
        }

        /// <summary>
        /// An empty filter passes everything. In substring mode the filter is sought in "lowercase
        /// name&lt;tab&gt;code", so "roga" matches the name "Roga i Kopyta". In strict mode it must
        /// equal the code exactly (not lower-cased) or the whole lower-cased name, so "7701"
        /// matches code "7701" but not "77011".
        /// </summary>
        bool extraFilter(Dictionary<string, object> abn) {
            if (!String.IsNullOrEmpty(filter))
            {
                if (!strictFilter) {
                    var t = ((string)abn["ABN_NAME"]).ToLowerInvariant() + "\t" + (string)abn["ABN_CODE"];
                    if (!t.Contains(filter)) return false;
                } else {
                    if (!filter.Equals((string)abn["ABN_CODE"]) && 
                        !filter.Equals(((string)abn["ABN_NAME"]).ToLowerInvariant())) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts "_" plus the type before the last dot and returns that path if the file exists,
        /// otherwise the original. Example: "./config/folders.xml" with "НП" tries
        /// "./config/folders_НП.xml". No dot, or a dot only at index 0, returns the name unchanged.
        /// </summary>
        public string getAbnTypeRelatedFileName(string filename, string abnType)
        {
            var l = filename.LastIndexOf(".");
            if (l <= 0)
                return filename;

            var nf = filename.Substring(0, l) + "_" + abnType + filename.Substring(l);
            if (File.Exists(nf))
                return nf;

            return filename;
        }

        /// <summary>
        /// Shared by all instances and keyed by upper-cased type; each configuration is loaded from
        /// XML once and reused afterwards.
        /// </summary>
        protected static Dictionary<string, CourierFolders> foldersCache = new Dictionary<string,CourierFolders>();
        protected CourierFolders getCourierFolders(string abnType)
        {
            CourierFolders folders = null;
            if (foldersCache.TryGetValue(abnType.ToUpper(), out folders))
                return folders;
           
            folders = new CourierFolders(CourierEngine.Instance);
            folders.loadFromXML(getAbnTypeRelatedFileName(@"./config/folders.xml", abnType));
            foldersCache.Add(abnType.ToUpper(), folders);
            return folders;
        }

        /// <summary>
        /// Names of folders with a non-zero count among the current section's visible abonents;
        /// drives both the header columns and addHotCountInfo2's cells.
        /// </summary>
        HashSet<string> nonEmptyHotFolders = new HashSet<string>();
        /// <summary>
        /// Maps "folderName#abnId" to a document count; rebuilt for each section by
        /// calcHotCountInfoForAll.
        /// </summary>
        Dictionary<string, int> DocCntMap = new Dictionary<string, int>();

        /// <summary>
        /// Writes one table row: a code cell, a name cell and one count cell per non-empty folder.
        /// Both text cells link to #cc_switch_user_{login}_{id}, which carries the login and the
        /// abonent id.
        /// </summary>
        void addAbnRow(StringBuilder sb, Dictionary<string, object> abn, CourierFolders folders, string cellStyle, string mainColumnValue = "")
        {
            string login = (string)abn["USER_LOGIN"];
            int id = (int)abn["ABN_ID"];
            string name = HTMLHelper.filterHTML((string)abn["ABN_NAME"]);
            string abnType = (string)abn["ABN_TYPE"];
            string abnTypeReadable = abnType;
            if (abn.ContainsKey("REF_VALUE"))
                abnTypeReadable = (string)abn["REF_VALUE"];

            string code = (string)abn["ABN_CODE"];

            bool gp3acc = false;

            // New GP-3 taxpayer accounts get a [ГП-3] suffix, have their code recorded and are
            // flagged if they sit on the old BIN server. Other taxpayers get a region suffix and
            // an [АРХИВ] prefix when their code was already recorded as GP-3.
            if (abnType == "НП")
            {
                if (Courier.NET.Utils.GP3MigratorHelper.isNewGP3Account((string)abn["ABN_EMAIL"]))
                {
                    name += " [ГП-3]";

                    if (!gp3Accs.Contains(code))
                        gp3Accs.Add(code);
                    gp3acc = CourierNETLib.Utils.BINMigrationHelper.isOldBINAccount((string)abn["ABN_IDENTIFIER"]);
                    if (gp3acc) name += " [СТАРЫЙ СЕРВЕР БИН]";
                }                
                else {
                    name = name + " [Регион: " + CourierAbonent.getExtProperty(abn, "ExtInfo/Address/RegionCode") + "]";
                    gp3acc = gp3Accs.Contains(code);
                    if (gp3acc) name = "[АРХИВ] " + name;
                }            
            }

            sb.AppendLine("<tr>");

            // The current organization gets style cell2, plain black text without hover handlers,
            // and an arrow icon.
            bool currOrg = id == CourierEngine.Instance.LocalOrganization.Id;
            if (currOrg) cellStyle = "cell2";

            // Archived and old-BIN rows are shown in grey.
            string CLRN = gp3acc ? "color:gray" : "";

            // Two fresh GUIDs give each cell a unique element id that its hover handlers refer to
            // by name.
            string itemId = TextUtils.getGUIDNoDashes();
            string itemId2 = TextUtils.getGUIDNoDashes();

            string lStyle1 = @" id=""t" + itemId + @""" style=""vertical-align: middle;text-align:left;cursor:hand;width:100%;" + CLRN + @""" class=""mainmenu""" +
                    @" onmouseover=""t" + itemId + @".className='highlight';"" onmouseout=""t" + itemId + @".className='mainmenu';"""
            ;
            string lStyle2 = @" id=""t" + itemId2 + @""" style=""vertical-align: middle;text-align:center;width:120px;cursor:hand;" + CLRN + @""" class=""mainmenu""" +
                    @" onmouseover=""t" + itemId2 + @".className='highlight';"" onmouseout=""t" + itemId2 + @".className='mainmenu';"""
            ;

            string extraImg = "";
            if (currOrg)
            {
                lStyle1 = @" style='color:black;text-align:left;' class='mainmenu'";
                lStyle2 = @" style='color:black;text-align:center;' class='mainmenu'";
                extraImg = "<img src='../images/16x16/agt_forward.png'/ border='0'>";
            }

            sb.AppendLine(@"<td class=" + cellStyle + @" style='text-align:center;width:120px;" + CLRN + @"'><a href='#cc_switch_user_" + login + "_" + id +
                @"' style='text-decoration:none'><div" + lStyle2 + ">" + HTMLHelper.filterHTML(code) + @"</div></a></td>");

            if (!String.IsNullOrEmpty(mainColumnValue))
                name = mainColumnValue;

            sb.AppendLine(@"<td class=" + cellStyle + @" style='text-align:center'><a href='#cc_switch_user_" + login + "_" + id +
                @"' style='text-decoration:none'><div" + lStyle1 + ">" + extraImg + name + @"</div></a></td>");

            // Count cells come from the same folders.Folders order and non-empty set as the header
            // loop, so they line up under their columns.
            addHotCountInfo2(sb, id, folders, cellStyle);
            sb.AppendLine("</tr>");
        }

        /// <summary>
        /// Alternative rendering as a clickable title block with inline counts from direct queries.
        /// Respondents show their identifier instead of the code. Taxpayers load the full abonent
        /// record to read the region and show their e-mail.
        /// </summary>
        void addAbnItem(StringBuilder sb, Dictionary<string, object> abn)
        {
            string login = (string)abn["USER_LOGIN"];
            int id = (int)abn["ABN_ID"];
            string name = HTMLHelper.filterHTML((string)abn["ABN_NAME"]);
            string abnType = (string)abn["ABN_TYPE"];

            string code = (string)abn["ABN_CODE"];
            if (abnType == "Респондент")
                code = (string)abn["ABN_IDENTIFIER"];

            if (abnType == "НП")
            {
                var abnf = CourierAbonent.get<CourierAbonent>("ABN_ID=@param1", abn["ABN_ID"]);
                name = name + " [Регион: " + abnf.getExtProperty("ExtInfo/Address/RegionCode") + "]";
            }


            string email = (string)abn["ABN_EMAIL"];
            string LStyle = @"<table id=""t" + id + @""" style=""vertical-align: middle;cursor:hand"" width=""100%"" class=""mainmenu"" " +
                            "onclick=\"navigate('#cc_switch_user_" + login + "_" + id + @"')"""+
                            @" onmouseover=""t" + id + @".className='mainmenuHighlight';"" onmouseout=""t" + id + @".className='mainmenu';"">";

            string email_descr = abnType == "НП" ? "&nbsp;&nbsp;&lt;" + email + "&gt;" : "";
            string extraIcon = "";

            bool currOrg = id == CourierEngine.Instance.LocalOrganization.Id;
            bool newAbn = false;

            if (currOrg)
            {
                extraIcon = "<img src='../images/32x32/agt_forward.png'/>";
                email_descr += " - выбрана!";
                newAbn = true;
            }
            // When the row is both the current organization and the new one, the add-user icon
            // wins and both notes are appended.
            if (newAbnId == id)
            {
                extraIcon = "<img src='../images/32x32/add_user.png'/>";
                email_descr += " - создана или обновлена!";
                newAbn = true;
            }

            sb.AppendLine(LStyle + @"<tr><td>");
            sb.AppendLine("<p class=title " + (newAbn ? "style=\"color=#FF8800\"" : "") +
                    ">" + extraIcon + code + "&nbsp;" + name + email_descr + "</p>");

            var folders = getCourierFolders(abnType);
            addHotCountInfo(sb, id, folders);

            sb.AppendLine("</td></tr></table>");
        }

        /// <summary>
        /// Adds num to the stored value or inserts it, and returns the new total; a key holding 3
        /// plus num 2 gives 5.
        /// </summary>
        protected int addToCntMap(Dictionary<String, int> map, string key, int num) {
            int v = 0;
            if (map.TryGetValue(key, out v)) {
                map[key] = v + num;
                return v+num;
            } else {
                map.Add(key, num);
                return num;
            }
        }

        /// <summary>
        /// For each folder with a hot-count query, rewrites COUNT(*) to also select the sender and
        /// recipient ids and appends a GROUP BY, so one query per folder yields counts per
        /// sender/recipient pair. The query text must contain the literal COUNT(*) and accept a
        /// trailing GROUP BY.
        /// </summary>
        protected void calcHotCountInfoForAll(CourierFolders folders)
        {
            DocCntMap = new Dictionary<string, int>();
            var tn = CourierGUI.Instance.MainFoldersTree.FoldersTree.Nodes;

            foreach (GenericArmFolder fld in folders.Folders)
            {
                if (String.IsNullOrEmpty(fld.sqlQueryHotCount))
                {
                    continue;
                }

                // The tree node is used only to give the warning a readable folder name.
                var node = FoldersTreeView.findNodeByTag(tn, fld.name, true);
                var q = fld.sqlQueryHotCount.Replace("COUNT(*)", "COUNT(*) as cnt, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID")
                    + " GROUP BY DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID";

                var l = DBHelper.executeQuery(q);
                // A null result is logged and the folder skipped, leaving its counts absent so it
                // gets no column.
                if (l == null)
                {
                    RennefenLogger.warn( "Ошибка вычисления счетчиков для каталога " + (node == null ? fld.name : node.Text));
                    continue;
                }
                foreach (var l0 in l) {
                    int cnt = (int)l0["CNT"];
                    int s_id = (int)l0["DOC_SENDER_ABN_ID"];
                    int r_id = (int)l0["DOC_RECIPIENT_ABN_ID"];
                    // В DocCntMap должен входить и отправитель и получатель
                    if (cnt > 0) {
                        // Each group is credited to both sides: group (5, 9) with count 4 adds 4
                        // to "name#5" and to "name#9".
                        addToCntMap(DocCntMap, fld.name + "#" + s_id, cnt);
                        addToCntMap(DocCntMap, fld.name + "#" + r_id, cnt);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one scalar query per folder for the abonent, matching it as sender or recipient,
        /// and writes one cell per folder, leaving zero counts blank.
        /// </summary>
        protected void addHotCountInfo1(StringBuilder sb, int abnId, CourierFolders folders, string cellStyle)
        {
            foreach (GenericArmFolder fld in folders.Folders)
            {
                if (String.IsNullOrEmpty(fld.sqlQueryHotCount))
                {
                    continue;
                }

                string q = fld.sqlQueryHotCount + " AND (DOC_SENDER_ABN_ID=@param1 OR DOC_RECIPIENT_ABN_ID=@param1)";
                int cnt = DBHelper.executeScalar<int>(q, abnId);
                string r = cnt > 0 ? "" + cnt : "";
                sb.AppendLine("<td class=" + cellStyle + " style='text-align:center;width:30px'>"+r+"</td> ");
            }
        }


        /// <summary>
        /// Reads only the precomputed DocCntMap and skips folders outside nonEmptyHotFolders, so it
        /// must run after calcHotCountInfoForAll and the header loop. A missing key leaves cnt at
        /// 0, giving a blank cell.
        /// </summary>
        protected void addHotCountInfo2(StringBuilder sb, int abnId, CourierFolders folders, string cellStyle)
        {
            foreach (GenericArmFolder fld in folders.Folders)
            {
                if (String.IsNullOrEmpty(fld.sqlQueryHotCount) || !nonEmptyHotFolders.Contains(fld.name))
                {
                    continue;
                }

                int cnt = 0;
                DocCntMap.TryGetValue(fld.name + "#" + abnId, out cnt);

                string r = cnt > 0 ? ""+cnt : "";
                sb.AppendLine("<td class="+cellStyle+" style='text-align:center;width:30px'>" +r+"</td> ");
            }
        }
        
        /// <summary>
        /// Like addHotCountInfo1, but for the title-block rendering: it writes an icon, the folder
        /// title and the count inline, and only for non-zero counts.
        /// </summary>
        protected void addHotCountInfo(StringBuilder sb, int abnId, CourierFolders folders)
        {
            foreach (GenericArmFolder fld in folders.Folders)
            {
                if (String.IsNullOrEmpty(fld.sqlQueryHotCount))
                {
                    continue;
                }

                string q = fld.sqlQueryHotCount + " AND (DOC_SENDER_ABN_ID=@param1 OR DOC_RECIPIENT_ABN_ID=@param1)";
                int cnt = DBHelper.executeScalar<int>(q, abnId);
                if (cnt> 0)
                sb.AppendLine(@"<img src=""..\images\16x16\" + fld.iconName + @"""/><font class=small>" + fld.title + ":" + cnt + @"</font> ");
            }
        }
    }
}
