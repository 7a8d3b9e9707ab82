/*
 * Builds a report-options dialog, then a report definition (RDL XML) with one table of
 * sent-package data per chosen organization and module pair. The constructor fills a checked list
 * of modules and a list view of organizations. Each module carries an SQL filter on DT_TYPE, and
 * each organization row groups abonents that share a name. showReport loads the RDL template,
 * keeps its first two CommandText queries, shows the dialog, then pairs every chosen abonent with
 * every checked module. For each pair whose types match and whose count query finds rows, the
 * first pair rewrites the template table and dataset in place. Later pairs append cloned copies
 * placed below it, and the viewer then renders the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Courier.NET;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.GUI;
using MelveLin.util;
using System.IO;
using System.Xml;
using System.Globalization;
using MelveLin.engine;
using ReportingCloud.Engine;
using ReportingCloud.Viewer;


namespace Courier.NET.Reports
{
    public partial class ReportAllWays : MelveLin.w7.GlassedPanelsForm, IReportForm
   
    {
        /// <summary>
        /// Abonent type values as stored in abn_type. They link a Module to the abonents it applies
        /// to; the tax type is the literal "НП".
        /// </summary>
        const string TYPE_PFR = "Страхователь";
        const string TYPE_FSS = "КлиентФСС";
        const string TYPE_ROSSTAT = "Респондент";

        /// <summary>
        /// One organization row: all abonents sharing a Name, typically one per registration type.
        /// Each list view item keeps one in its Tag, and getAllIds expands the checked rows back
        /// into their abonents.
        /// </summary>
        private class Account
        {
            string name;
            List<AbnItem> list;
            /// <summary>
            /// Linear scan over the group; btnFindCurrent_Click uses it to find the row holding the
            /// local organization.
            /// </summary>
            public bool hasId(int id)
            {
                foreach (AbnItem ai in list)
                {
                    if (ai.Id == id) return true;
                }
                return false;
            }

            public Account(string nm, List<AbnItem> list1)
            {
                name = nm;
                list = list1;
            }
            /// <summary>
            /// Joins each abonent's type in list order, e.g. "НП, КлиентФСС", for ToString.
            /// </summary>
            private string getModules()
            {
                List<string> list1 = new List<string>();
                foreach (AbnItem ai in list) {
                    list1.Add(ai.TypeAbn);
                }
                return string.Join(", ", list1.ToArray());
            }
            public override string ToString()
            {
                return name + " (" + getModules() + ")";
            }
            internal IEnumerable<AbnItem> getAbnList()
            {
                return list;
            }

            /// <summary>
            /// Builds the five list view cells in column order: name, then the identifier of the
            /// tax, FSS, PFR and Rosstat abonent. The FSS column shows the abonent code, not
            /// subjectIdentifier. A type absent from the group leaves its cell null, and if two
            /// abonents share a type the later one in the list wins.
            /// </summary>
            public string[] getArray()
            {
                string[] strs = new string[5];

                strs[0] = name;
                foreach (AbnItem ai in list)
                {
                    if(ai.TypeAbn == "НП"){
                        strs[1] = ai.getIdent();
                    }

                    if(ai.TypeAbn == TYPE_FSS){
                        strs[2] = ai.CourierAbn.code;
                    }

                    if(ai.TypeAbn == TYPE_PFR){
                        strs[3] = ai.getIdent();
                    }

                    if(ai.TypeAbn == TYPE_ROSSTAT){
                        strs[4] = ai.getIdent();
                    }
                }
                return strs;
            }
        }

        /// <summary>
        /// Wraps one CourierAbonent and copies the fields used for matching (type, Id) and for
        /// report titles (name, code).
        /// </summary>
        private class AbnItem
        {
            CourierAbonent courierAbn;
            string code;
            string type;
            string name;
            public string getFss(){
                return this.courierAbn.code;
            }
            public string getIdent(){
                return this.courierAbn.subjectIdentifier;
            }

            public CourierAbonent CourierAbn
            {
                get { return courierAbn; }
            }
            
            /// <summary>
            /// Suffix used only for tax abonents and chosen in the constructor; other types keep it
            /// empty.
            /// </summary>
            private string gp3 = "";

            int id;
            public AbnItem(CourierAbonent ab1)
            {
                courierAbn = ab1;
                if (ab1.type == "НП")
                {
                    // The suffix depends on whether the lowercased email ends with one particular
                    // domain. Every other tax abonent gets " (ГПР)".
                    if (ab1.email.ToLower().EndsWith("@gpk.nalog.ru"))
                        gp3 = " (ГП-3)";
                    else
                        gp3 = " (ГПР)";
                }
                   

                type = ab1.type;
                name = ab1.Name;
                id = ab1.Id;
                code = ab1.code;
            }
            public string TypeAbn
            {
                get { return type; }
            }
            public string Code
            {
                get { return code; }
            }

            public override string ToString()
            {
                // Text used in report table titles: name, code in brackets, type, then the tax
                // suffix if any.
                return string.Format("{0} ({1}), {2}{3}", name, code, type, gp3);
            }
            public int Id
            {
                get { return id; }
            }

        }
        
        /// <summary>
        /// A report module: a display name, an SQL condition on DT_TYPE inserted into the queries,
        /// header texts for two table columns, and the abonent type it applies to.
        /// </summary>
        private class Module
        {
            private string name;
            private string where;
            private string nameKodNo;
            private string nameKnd;
            private string abnType;

            public Module(string moduleName, string where1, string nameKodNo1, string nameKnd1, string abnType1)
            {
                abnType = abnType1;
                name = moduleName;
                this.where = where1;
                nameKodNo = nameKodNo1;
                nameKnd = nameKnd1;

            }

            public string TypeAbn
            {
                get { return abnType; }
            }

            public string NameKodNo
            {
                get { return nameKodNo; }
            }

            public string NameKnd
            {
                get { return nameKnd; }
            }

            public override string ToString()
            {
                return name;
            }

            /// <summary>
            /// Raw SQL fragment without a leading AND; every caller prepends " AND ".
            /// </summary>
            public string getWhere
            {
                get { return where; }
            }

            internal string getDescr()
            {
                return name;
            }
        }

        public string reportName { get; set; }
        /// <summary>
        /// Copies of the first and second CommandText of the loaded template. They stay unmodified,
        /// so each dataset query is built from the original text with its placeholders still in
        /// place.
        /// </summary>
        private string sqlCommon;
        private string sqlCommon2;

        private GenericArmEngine engine = null;
        private GenericArmGUI gui = null;

        public ReportAllWays()
        {
            InitializeComponent();
            // Filling here lets the organization box take the space between the top panel and the
            // sort box.
            gbOrganization.Dock = DockStyle.Fill;
            if (Application.OpenForms.Count > 0) this.Icon = Application.OpenForms[0].Icon;
            // Defaults sorting to file date, which processDataset maps to DOC_CREATE_DATE.
            cbSort.SelectedIndex = 0;
            engine = CourierEngine.Instance;
            gui = GenericArmGUI.getInstance();

            panel1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;

            btnOk.Image = GenericArmGUI.OKBtnImg;
            btnCancel.Image = GenericArmGUI.CancelBtnImg;

            CourierDBAdapter cd = engine.dbAdapter;
            var rows = DBHelper.executeQuery("select * from abonents");


            //список модулей
            Module m = new Module("ФНС", @" DT_TYPE in ('NALOGXML534','NALOGION534', 'NALOGXML', 'NALOG534','NALOG', 'UT229', 'NALOG534NPLETTER', 'NALOG534NDFL', 'TCZAYAV534', 'FVBG534', 'UCHASTNIK') ", "Код НО", "КНД", "НП");
            // Modules are added checked, so all four start selected. CheckedItems keeps this
            // insertion order, and that order drives the module loop in showReport.
            listModulesVisual.Items.Add(m, true);

            m = new Module("ФСС", @" DT_TYPE in ('ФСС', 'ФССЭДО') ", "Портал", "Тип формы", TYPE_FSS);
            listModulesVisual.Items.Add(m, true);


            m = new Module("ПФР", @" DT_TYPE in('СведенияПФР','СведПФР_ЭДО', 'письмо', 'УточнениеПлатежей') ", "Код участка ПФР", "Тип пачки", TYPE_PFR);
            listModulesVisual.Items.Add(m, true);

            m = new Module("Росстат", @" DT_TYPE in ('РОССТАТ','РОССТАТписьмоРеспондент', 'РОССТАТотчетСтат') ", "Код ТОГС", "ОКУД / Тип отчетности", TYPE_ROSSTAT);
            listModulesVisual.Items.Add(m, true);

            //добавляем групировку по абонентам.
            CourierAbonent ca1 = (engine as CourierEngine).LocalOrganization;
            // Loads the non-deleted abonents of the four types the modules cover.
            List<CourierAbonent> list1 = CourierAbonent.getAll<CourierAbonent>(" (abn_type in ('Респондент', 'Страхователь', 'НП', 'КлиентФСС')) and ABN_DELETED=cast(0 as bit) ");

            // Groups by exact Name, so one organization registered under several types lands on
            // one row. A differently spelled name makes a separate row.
            Dictionary<string, List<AbnItem>> dict = new Dictionary<string,List<AbnItem>>();
            foreach (var ab in list1)
            {
                if (dict.ContainsKey(ab.Name))
                {
                    dict[ab.Name].Add(new AbnItem(ab));
                }
                else
                {

                    List<AbnItem> ls = new List<AbnItem>();
                    ls.Add(new AbnItem(ab));
                    dict.Add(ab.Name, ls);
                }
            }
            foreach (var vb in dict)
            {
                Account acc = new Account(vb.Key, vb.Value);
                // getArray already returns five strings, matching the five columns.
                ListViewItem li0 = new ListViewItem( acc.getArray() as string  []);
                // The Account kept in Tag lets the checked rows be mapped back to abonents.
                li0.Tag = acc;
                lvAbonents.Items.Add(li0);
            }
        }

        /// <summary>
        /// Returns the Body Height text as is, unit suffix included, e.g. "300pt".
        /// </summary>
        private string getBodyHeight(XmlDocument xml, XmlNamespaceManager mng)
        {
            XmlNode body = xml.DocumentElement.SelectSingleNode("r:Body", mng);
            XmlNode bodyHeight = body.SelectSingleNode("r:Height", mng);
            return bodyHeight.InnerText;
        }

        /// <summary>
        /// Parses with the invariant culture, and on failure swaps the decimal separator and tries
        /// once more. E.g. "36,5" fails, has no dot, becomes "36.5" and parses to 36.5. A second
        /// failure throws.
        /// </summary>
        private double getDouble(string s){
            double d0;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d0)){
                if (s.Contains(".")) s = s.Replace(".", ",");
                else s = s.Replace(",", ".");
                RennefenLogger.info("вторая попытка преобразовать в double: " + s);
                d0 = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return d0;
        }

        /// <summary>
        /// Subtracts two lengths whose last two characters are a unit. Cutting the unit and turning
        /// dots into commas maps "300pt" and "20.5pt" to "300" and "20,5". getDouble reads these as
        /// 300 and 20.5 and the result is 279.5 plus "pt". The result's separator follows the
        /// current culture, and getDouble accepts either on the next call.
        /// </summary>
        private string substitute(string s1, string s2)
        {
            RennefenLogger.info(string.Format("вычитаем [{0}] - [{1}]", s1, s2));
            string s11 = s1.Substring(0, s1.Length - 2).Replace(".", ",");
            string s22 = s2.Substring(0, s2.Length - 2).Replace(".", ",");
            RennefenLogger.info(string.Format("преобразуем в double [{0}],[{1}]", s11, s22));
            double d1 = getDouble(s11);
            double d2 = getDouble(s22);
            return (d1 - d2)+"pt";
        }
        /// <summary>
        /// Same parsing as substitute but adds: "300pt" and "280pt" give "580pt".
        /// </summary>
        private string add(string s1, string s2)
        {
            string s11 = s1.Substring(0, s1.Length - 2).Replace(".", ",");
            string s22 = s2.Substring(0, s2.Length - 2).Replace(".", ",");
            double d1 = getDouble(s11);
            double d2 = getDouble(s22);
            return (d1 + d2) + "pt";
        }
        private void processDataset(XmlNode dataset2, string where, XmlNamespaceManager mng, int id)
        {

            XmlNode datasetCommand = dataset2.SelectSingleNode("r:Query/r:CommandText", mng);
            where += string.Format(" AND (DOC_SENDER_ABN_ID={0} OR DOC_RECIPIENT_ABN_ID={0}) ", id);
            string s2 = sqlCommon.Replace("/*WHERE_EXTRA*/", " AND " + where);
            // DOC_ID is used when cbSort's index is outside 0 to 2.
            string order = "DOC_ID";
            switch (cbSort.SelectedIndex)
            {
                case 0:
                    order = "DOC_CREATE_DATE";
                    break;
                case 1:
                    order = "DOC_FILENAME";
                    break;
                case 2:
                    order = "ИНННП";
                    break;
            }
            // A checked cbSortDir means ascending; unchecked gives descending.
            s2 = s2.Replace("/*ORDERBY*/", "ORDER BY " + order + (cbSortDir.Checked ? " ASC" : " DESC"));
            datasetCommand.InnerText = s2;

            RennefenLogger.info("обновляем датасет. Условие для исходного скрипта: " + where);
        }

        /// <summary>
        /// The template dataset. addTable clones every new dataset from it, not from earlier
        /// clones.
        /// </summary>
        private XmlNode getFirstDataset(XmlDocument xml, XmlNamespaceManager mng)
        {
            XmlNodeList datasets = xml.DocumentElement.SelectNodes("r:DataSets/r:DataSet", mng);
            return datasets[0];
        }

        /// <summary>
        /// Sets the table's title cell and its NoRows message to "Абонент: ..., модуль: ...", so an
        /// empty table still names its pair. Only the title lookup allows a missing node; without
        /// NoRows or the two named textboxes this throws.
        /// </summary>
        private void processTable(XmlNode tab2, XmlNamespaceManager mng, Module mod, AbnItem abn)
        {
            string nameString = "r:Header/r:TableRows/r:TableRow/r:TableCells/r:TableCell/r:ReportItems/r:Textbox/r:Value";
            XmlNode nameNode = tab2.SelectSingleNode(nameString, mng);
            string name1 = "Абонент: " + abn.ToString() + ", модуль: " + mod.getDescr();
            if (nameNode != null)
                nameNode.InnerText = name1;

            XmlNode noRows = tab2.SelectSingleNode("r:NoRows", mng);
            noRows.InnerText = name1 + ", Нет данных по отправленным пакетам";

            // Textbox10 and Textbox11 are header cells relabelled per module, e.g. "Код НО" and
            // "КНД" for the tax module.
            updNode(tab2, mng, "Textbox10", mod.NameKodNo);
            updNode(tab2, mng, "Textbox11", mod.NameKnd);
        }

        private void updNode(XmlNode tab2, XmlNamespaceManager mng, string s, string text2)
        {
            string path = string.Format("r:Header/r:TableRows/r:TableRow/r:TableCells/r:TableCell/r:ReportItems/r:Textbox[@Name='{0}']", s);
            XmlNode node = tab2.SelectSingleNode(path, mng);
            node.SelectSingleNode("r:Value", mng).InnerText = text2;
        }

        /// <summary>
        /// The most recently appended table. Each new table is therefore cloned from the previous
        /// one and inherits its layout and position.
        /// </summary>
        private XmlNode getLastTable(XmlDocument xml, XmlNamespaceManager mng)
        {
            XmlNodeList tables = xml.DocumentElement.SelectNodes("r:Body/r:ReportItems/r:Table", mng);
            return tables[tables.Count - 1];
        }

        /// <summary>
        /// Counts tables appended by addTable. The template table is not included, so showReport
        /// reports totalTables + 1.
        /// </summary>
        int totalTables = 0;
        /// <summary>
        /// Appends one dataset and one table for a pair. The template dataset is cloned, renamed
        /// with the cnt suffix and given its own query. The last table is cloned, renamed the same
        /// way, bound to that dataset, relabelled, and placed at the current body height, which
        /// then grows.
        /// </summary>
        private void addTable(XmlDocument xml, XmlNamespaceManager mng, Module mod, AbnItem abn)
        {

            XmlNode dataset2 = getFirstDataset(xml, mng);
            string datasetName0 = dataset2.Attributes["Name"].Value;
            // E.g. a template dataset "Data" with cnt 1 gives "Data1", and the table gets "_1"
            // appended, keeping names unique in the report.
            string datasetName = datasetName0 + cnt.ToString();

            
            //делаем клон

            XmlNode dataset21 = dataset2.Clone();

            //устанавливаем ему имя: datasetName
            dataset21.Attributes["Name"].Value = datasetName;
            

 
                processDataset(dataset21, mod.getWhere, mng, abn.Id);
      

            //добавляем датасет
            dataset2.ParentNode.AppendChild(dataset21);

            //высота для body
            string bodyHeight = getBodyHeight(xml, mng);
            RennefenLogger.info("bodyHeight: " + bodyHeight);


            XmlNode tab1 = getLastTable(xml, mng);
            //клонирование таблицы, устанавливаем доп. поля
            XmlNode tab2 = tab1.Clone();
            XmlAttribute attrTab2name = tab2.Attributes["Name"];
            attrTab2name.Value = attrTab2name.Value + "_" + cnt.ToString();

            tab2.SelectSingleNode("r:DataSetName", mng).InnerText = datasetName;

            processTable(tab2, mng, mod, abn);

            // Incremented only after both names are built, so a pair's dataset and table share one
            // number.
            cnt++;

            //двигаем ее на bodyHeight
            XmlNode tab2Top = tab2.SelectSingleNode("r:Top", mng);
            string oldTab2Top = tab2Top.InnerText;

            RennefenLogger.info("oldTab2Top: " + oldTab2Top);
            // The new table starts where the body currently ends.
            tab2Top.InnerText = bodyHeight;

            //добавляем таблицу
            tab1.ParentNode.AppendChild(tab2);

            //устанавливаем новую высоту: body = body + (body - oldTab2Top)
            XmlNode bodyHeightNode = xml.DocumentElement.SelectSingleNode("r:Body/r:Height", mng);
            // New body height = body + (body - old top). E.g. body 300pt and template top 20pt
            // give u = 280pt; the table goes to 300pt and the body becomes 580pt. The next add
            // then clones that table (top 300pt), places it at 580pt and grows the body to 860pt.
            string u = substitute(bodyHeight, oldTab2Top);

            string t = add(bodyHeight, u);
            bodyHeightNode.InnerText = t;

            totalTables++;
        }

        /// <summary>
        /// Suffix for the next clone. It starts at 1 so the template keeps its unsuffixed names.
        /// </summary>
        int cnt = 1;

        /// <summary>
        /// False until the first matching pair has reused the template table; showReport resets it
        /// before the loops.
        /// </summary>
        bool firstPassed = false;
        /// <summary>
        /// Returns false when the template cannot be prepared or the dialog is not confirmed with
        /// OK. Otherwise returns true, even if rendering then fails and an error message is shown.
        /// </summary>
        public bool showReport(string[] parameters)
        {


            // Hands the application's database connection to the reporting engine before the
            // template is loaded.
            EngineConfig.ExternalDBConnection = engine.getDBConnection();

            string s0 = "";
            XmlDocument xml;
            XmlNamespaceManager mng;
            AbnItem[] idArr;

            try
            {
                string path1 = "reports/" + reportName;

                string path2 = "reports/SQL/" + reportName;
                // The reports/SQL variant is used only with the "SQL" provider and only if that
                // file exists.
                if (engine.dbProv == "SQL" && File.Exists(path2))
                {
                    path1 = path2;
                }
                  s0 = File.ReadAllText(path1);

                // Include processing runs on the raw text before parsing, so the XML lookups below
                // see the expanded document.
                RdlViewForm.processInclude(ref s0);

                xml = new XmlDocument();
                xml.LoadXml(s0);
                XmlNodeList nl = xml.GetElementsByTagName("ConnectString");
                foreach (XmlNode node in nl) node.InnerText = engine.dbAdapter.ConnectionString;
                // For an SQL CE adapter, every DataProvider element is also switched to "SQLCE".
                if (engine.dbAdapter is CourierSQLCEDBAdapter)
                {
                    nl = xml.GetElementsByTagName("DataProvider");
                    foreach (XmlNode node in nl) node.InnerText = "SQLCE";
                }
                nl = xml.GetElementsByTagName("Description");
                if (nl.Count > 0) Text = nl[0].InnerText;
                XmlNodeList nl2 = xml.GetElementsByTagName("CommandText");
                sqlCommon = nl2[0].InnerText;
                sqlCommon2 = nl2[1].InnerText;

            }
            catch (Exception ex)
            {
                gui.showErrorMessage("Ошибка генерации отчета", ex);
                return false;
            }

            // The dialog opens only after the template loaded without error.
            if (ShowDialog() != DialogResult.OK) return false;
  
            mng = new XmlNamespaceManager(xml.NameTable);
            // The 2005 RDL namespace; every "r:" path in this class resolves through this prefix.
            mng.AddNamespace("r", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");

            idArr = getAllIds();

            firstPassed = false;
            int cntTablesTotal = 0;
            // Grouping changes only the loop nesting. By organization, each abonent meets every
            // module in turn; by module, each module meets every abonent. Tables are appended in
            // that order.
            if (rbByOrganization.Checked)
            {
                for (int j = 0; j < idArr.Length; j++)
                {
                    for (int i = 0; i < listModulesVisual.CheckedItems.Count; i++)
                    {
                        cntTablesTotal += procAbnAndModule(xml, mng, i, j, idArr);
                    }
                }
            }
            else
            {
                for (int i = 0; i < listModulesVisual.CheckedItems.Count; i++)
                {
                    for (int j = 0; j < idArr.Length; j++)
                    {
                        cntTablesTotal += procAbnAndModule(xml, mng, i, j, idArr);
                    }
               }
            }

            // With no matching pair the template table would keep its original query. Its dataset
            // gets the condition 1=0 so it returns nothing.
            if (cntTablesTotal == 0){
                RennefenLogger.info("не обработано ни одной таблицы, выключаем первую...");
                XmlNode dataset2 = getFirstDataset(xml, mng);
                processDataset(dataset2, " 1=0 ", mng, 1);
            }

            RennefenLogger.info("таблиц всего: " + (totalTables + 1));
            
            s0 = xml.OuterXml;
            string s2 = "Группировка: по ";
            s2 += rbByOrganization.Checked ? "организациям" : "модулям";
            if (cbSort.SelectedItem != null) s2 += ", сортировка: " + cbSort.SelectedItem.ToString().ToLower();
            // The table count goes into the header info only when at least one pair matched.
            if (cntTablesTotal > 0) s2 += ", таблиц всего: " + (totalTables+1);
            s0 = s0.Replace("/*EXT_INFO*/", s2 );
            s0 = s0.Replace("/*HEADER_TEXT2*/", "За период с " + dtFrom.Value.ToString("dd.MM.yyyy") + " по " + dtTo.Value.ToString("dd.MM.yyyy"));
            using (RdlViewForm form2 = new RdlViewForm())
            {
                try
                {
                    form2.Width = 1200;
                    form2.viewer.ShowParameterPanel = false;
                    form2.viewer.ZoomMode = ZoomEnum.UseZoom;
                    // dateTo is sent as the day after the chosen end date. hasRows instead uses
                    // the chosen end date up to 23:59:59.
                    form2.viewer.Parameters = "dateFrom=" + dtFrom.Value.ToString("yyyy-MM-dd")+ "&dateTo=" + dtTo.Value.AddDays(1).ToString("yyyy-MM-dd");
                    GenericArmGUI.showProgressForm("Генерация отчета...", -1);
                    form2.viewer.SourceRdl = s0;
                    form2.viewer.Rebuild();
                    GenericArmGUI.hideProgressForm();

                    form2.Text = form2.viewer.ReportDescription;
                    form2.ShowDialog();
                }
                catch (Exception ex)
                {
                    // The progress form is hidden on the error path too, since Rebuild may throw
                    // while it is shown.
                    GenericArmGUI.hideProgressForm();
                    GenericArmGUI.getInstance().showErrorMessage("Ошибка генерации отчета", ex);
                }
            }
            return true;
        }

        bool hasRows(Module mod, AbnItem abn)
        {

            // The range runs from the start of dtFrom's day to 23:59:59 of dtTo's day, written as
            // style-120 datetime literals.
            string s0 = string.Format(" AND DOC_CREATE_DATE BETWEEN convert(datetime, '{0} 00:00:00', 120) and convert(datetime, '{1} 23:59:59', 120) ", dtFrom.Value.ToString("yyyy-MM-dd"), dtTo.Value.ToString("yyyy-MM-dd"));
            s0 = s0 + " AND " + mod.getWhere;
            s0 += string.Format(" AND (DOC_SENDER_ABN_ID={0} OR DOC_RECIPIENT_ABN_ID={0}) ", abn.Id);
            string s2 = sqlCommon2.Replace("/*WHERE_EXTRA1*/", s0);
            var rs = DBHelper.executeQuery(s2);
            if (rs.Count > 0)
            {
                string s3 = rs[0]["CNT"].ToString();
                if (s3 == "0") return false; else return true;
            }
            else return true;
        }


        /// <summary>
        /// Compares list view rows by one column's text using string.Compare. SortOrder.None treats
        /// all rows as equal, and Descending flips the sign.
        /// </summary>
        private class Sorter1 : System.Collections.IComparer
        {
            private SortOrder so;
            private int col;

            public Sorter1(int col1, SortOrder so1)
            {
                so = so1;
                col = col1;
            }
            public int Compare(object x, object y)
            {
                if (so == SortOrder.None) return 0;
                int r = -1;

                r = string.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                if (so == SortOrder.Descending) r *= -1;
                return r;
            }
        }

        /// <summary>
        /// Handles the pair of checked module i and abonent j. Returns 0 when the types differ or
        /// hasRows finds nothing, otherwise 1. The first accepted pair rewrites the template table
        /// and first dataset in place and sets firstPassed; each later one goes through addTable.
        /// </summary>
        private int procAbnAndModule(XmlDocument xml, XmlNamespaceManager mng, int i, int j, AbnItem[] idArr)
        {
                RennefenLogger.info("выполняем procAbnAndModule");
                if (firstPassed == false)
                {
                    //ищем последнюю таблицу
                    XmlNode tab0 = getLastTable(xml, mng);
                    //получаем iый модуль из списка выбранных
                    Module mod = listModulesVisual.CheckedItems[i] as Module;
                    //получаем jый абонент из списка выбранных абонентов
                    AbnItem abn = idArr[j];
                    RennefenLogger.info("Абонент: " + abn + " модуль: " + mod.TypeAbn);
                    if (abn.TypeAbn != mod.TypeAbn) {
                        RennefenLogger.info("несовпадает тип абонента и нужный модуль. Выходим");
                        return 0;
                    }
                    if (!hasRows(mod, abn)){
                        RennefenLogger.info("нет записей по таким условиям. Выходим");
                        return 0;
                    }
                    firstPassed = true;
                    RennefenLogger.info("===================================== обновляем первую таблицу");
                    processTable(tab0, mng, mod, abn);
                    // The first dataset's query is rebuilt from sqlCommon, so the template's own
                    // condition is replaced rather than extended.
                    processDataset(getFirstDataset(xml, mng), mod.getWhere, mng, abn.Id);
                    return 1;
                }
                else
                {
                    Module mod = listModulesVisual.CheckedItems[i] as Module;
                    AbnItem abn = idArr[j];
                    RennefenLogger.info("Абонент: " + abn + " модуль: " + mod.TypeAbn);
                    int resAddTable = 0;
                    if (abn.TypeAbn == mod.TypeAbn )
                    {
                        if (hasRows(mod, abn)){
                            RennefenLogger.info("=================================== добавляем таблицу");
                            addTable(xml, mng, mod, abn);
                            resAddTable = 1;
                        }else
                        {
                            RennefenLogger.info("не нашлось записей.");
                        }
                    }else
                    {
                        RennefenLogger.info("не совпадают типы");
                    }
                    return resAddTable;
                }
        }

        /// <summary>
        /// Flattens every checked row into its abonents. An organization with three registrations
        /// adds three items, each later matched only with the module of its own type.
        /// </summary>
        private AbnItem[] getAllIds()
        {
            List<AbnItem> lst = new List<AbnItem>();

            foreach (ListViewItem it in lvAbonents.CheckedItems)
            {
                Account acc = it.Tag as Account;
                foreach (var vv in acc.getAbnList())
                {
                    lst.Add(vv);
                }
            }
            return lst.ToArray();
        }

        private void ReportAllWays_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// btnOk carries DialogResult.OK; setting None here keeps the dialog open when no module is
        /// checked.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (listModulesVisual.CheckedItems.Count == 0)
            {
                MessageBox.Show("Не выбрано ни одного модуля!");
                DialogResult = DialogResult.None;
                return;
            }

        }

        /// <summary>
        /// Checks only the rows whose Account holds the local organization's Id and unchecks all
        /// others. With several matches index1 keeps the last one, and the list scrolls to the end
        /// and then to that row.
        /// </summary>
        private void btnFindCurrent_Click(object sender, EventArgs e)
        {

            int id0 = (engine as CourierEngine).LocalOrganization.Id;

            int index1 = -1;
            for (int i = 0; i < lvAbonents.Items.Count; i++)
            {
                Account acc = lvAbonents.Items[i].Tag as Account;
                if (acc != null)
                {
                    if (acc.hasId(id0))
                    {
                        lvAbonents.Items[i].Checked = true;
                        index1 = i;
                    }else
	
                    {
                        lvAbonents.Items[i].Checked = false;
                    }
                }
            }

            if (lvAbonents.Items.Count > 0)
            {
                lvAbonents.EnsureVisible(lvAbonents.Items.Count - 1);
                if (index1 >= 0) lvAbonents.EnsureVisible(index1);
            }
        }


        private void cbAbonents_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void button2_Click(object sender, EventArgs e)
        {
            setCheck(true);
        }

        /// <summary>
        /// Used by the "все" button to check every row.
        /// </summary>
        private void setCheck(bool check)
        {
            for (int i = 0; i < lvAbonents.Items.Count; i++)
            {
                lvAbonents.Items[i].Checked = check;
            }
        }

        /// <summary>
        /// Strips arrows and spaces from every header, then prefixes the clicked one: ↓ for
        /// ascending, ↑ for descending. E.g. an ascending sort on "ФНС" shows "↓ФНС".
        /// </summary>
        private void setArrow(int col11)
        {
            for (int i = 0; i < lvAbonents.Columns.Count; i++ )
                lvAbonents.Columns[i].Text = lvAbonents.Columns[i].Text.Trim(new char[] { ' ', '↑', '↓' });

            string s1 = lvAbonents.Columns[col11].Text.Trim(new char[] { ' ', '↑', '↓' });
            string s2 = "";
            
            if (lvAbonents.Sorting == SortOrder.Ascending)
                s2 = "↓";
            else if (lvAbonents.Sorting == SortOrder.Descending)
                s2 = "↑";

            lvAbonents.Columns[col11].Text = s2 + s1;
        }

        /// <summary>
        /// The direction lives in lvAbonents.Sorting, shared by all columns, and each click flips
        /// it. The designer sets Ascending, so the first click sorts descending, and switching
        /// columns also flips the direction.
        /// </summary>
        private void lvAbonents_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column < 0) return;
            if (lvAbonents.Sorting == SortOrder.None)
                lvAbonents.Sorting = SortOrder.Ascending;
            else if (lvAbonents.Sorting == SortOrder.Ascending)
                lvAbonents.Sorting = SortOrder.Descending;
            else if (lvAbonents.Sorting == SortOrder.Descending)
                lvAbonents.Sorting = SortOrder.Ascending;

            // A new comparer is needed on every click because it captures the column and
            // direction.
            lvAbonents.ListViewItemSorter = new Sorter1(e.Column, lvAbonents.Sorting);
            lvAbonents.Sort();
            setArrow(e.Column);
        }

        /// <summary>
        /// Preselects the local organization once the form is on screen.
        /// </summary>
        private void ReportAllWays_Shown(object sender, EventArgs e)
        {
            btnFindCurrent_Click(null, EventArgs.Empty);
        }

    }
}
