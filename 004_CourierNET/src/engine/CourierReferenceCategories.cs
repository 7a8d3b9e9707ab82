/*
 * Loads reference-book category definitions from an XML file whose root must be References. The
 * categories are kept both in file order and in a map keyed by upper-cased name. Each Reference
 * element becomes a CourierReferenceCategory, which reads its attributes, optional plugins, one
 * Key and any Column elements. Visibility and editability depend on GenericArmEngine.devMode and
 * on the local organization's type from the CourierEngine singleton, so that engine and its
 * LocalOrganization must exist before loading. A category may also set the collection's
 * DefaultRefCategory while it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelveLin.util;

namespace Courier.NET.engine
{
    public class CourierReferenceCategories
    {

        protected CourierEngine engine;
        public CourierEngine Engine { get { return this.engine; } }
        /// <summary>
        /// категория справочников, помеченная как категория по умолчанию для данной Aбоненту по умолчанию для данного АРМа
        /// </summary>
        public string DefaultRefCategory;

        public CourierReferenceCategories(CourierEngine engine)
        {
            this.engine = engine;
        }


        /// <summary>
        /// The index ignores case because keys are upper-cased names. Two categories whose names
        /// differ only in case make loadFromXML throw on Add.
        /// </summary>
        protected Dictionary<string, CourierReferenceCategory> categoryMap = new Dictionary<string, CourierReferenceCategory>();

        /// <summary>
        /// Keeps the categories in the order they appear in the file, for callers that list them.
        /// </summary>
        protected List<CourierReferenceCategory> categories = new List<CourierReferenceCategory>();

        public List<CourierReferenceCategory> Categories
        {
            get { return categories; }
        }





        /// <summary>
        /// Appends to the existing collections rather than replacing them, so loading the same file
        /// twice throws on duplicate names. The error message includes the file name when the root
        /// element is wrong.
        /// </summary>
        public void loadFromXML(string filename)
        {

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            string root = doc.DocumentElement.Name;
            if(!root.Equals("References"))
                throw new Exception("Корневой элемент файла " + filename + " должен быть <References>!");

            // DefaultCategory is read before the elements. A Reference element whose
            // DefaultForAbnTypes lists the local organization's type then overwrites it, and the
            // last such element in the file wins.
            DefaultRefCategory = XmlUtil.getAttrValue(doc.DocumentElement, "DefaultCategory");

            // GetElementsByTagName finds Reference elements at any depth, not only direct children
            // of the root.
            XmlNodeList nodeList = doc.GetElementsByTagName("Reference");
            for(int i = 0; i < nodeList.Count; i++) {
                XmlNode node = nodeList[i];
                CourierReferenceCategory listing = new CourierReferenceCategory(this);
                listing.loadFromXML(node);
                categoryMap.Add(listing.Name.ToUpper(), listing);
                categories.Add(listing);
            }
        }


        public CourierReferenceCategory getCategory(string name)
        {
            try {
                // The upper-cased name matches the upper-cased keys. An unknown name returns null
                // through the caught KeyNotFoundException, and a null name also ends in null.
                return categoryMap[name.ToUpper()];
            } catch(Exception) {
                return null;
            }
        }

    }

    /// <summary>
    /// Describes one category: display settings, the key field, the column list and the optional
    /// reference and filter plugins. All of these are filled by loadFromXML.
    /// </summary>
    public class CourierReferenceCategory
    {
        private CourierReferenceCategories categories;
        public CourierReferenceCategories Categories { get { return categories; } }
        public string Name { get; set; }
        public string Title { get; set; }
        public int FormWidth { get; set; }
        public bool IsEditable { get; set; }
        public bool IsHidden { get; set; }
        public string EntryDescFormat { get; set; }
        public ReferenceKey Key { get; set; }

        private List<ReferenceColumn> columns = new List<ReferenceColumn>();

        public List<ReferenceColumn> Columns { get { return columns; } }

        /// <summary>
        /// Describes the key field. The property defaults ShowKeyColumn to false, but loadFromXML
        /// sets it to true unless the attribute is "false".
        /// </summary>
        public class ReferenceKey
        {
            public string Title { get; set; }
            public string Pattern { get; set; }
            public int ColWidth { get; set; }
            public bool isGUID { get; set; }
            
            public bool ShowKeyColumn { get; set; } = false;
        }


        public class ReferenceColumn
        {
            /// <summary>
            /// These are the ColType values as read from XML; TYPE_TEXTBOX is the loader's default
            /// when ColType is absent.
            /// </summary>
            public const string TYPE_TEXTBOX = "Text";
            public const string TYPE_DATE = "Date";
            public const string TYPE_CHECKBOX = "CheckBox";
            public const string TYPE_COMBOBOX = "ComboBox";
            public const string TYPE_COMBOBOXLIST = "DropDownList";
            public const string TYPE_SUBEDIT = "SubEdit";

            public string Title { get; set; }
            public string Pattern { get; set; }
            public bool NotEmpty { get; set; }
            public int MaxLength { get; set; }
            public int ColWidth { get; set; }
            public string ColType { get; set; }
            public string ComboBoxItems { get; set; }
            public string DBRefCategory { get; set; }
            public string ItemTextFormat { get; set; }
            public string Hint { get; set; }
            public string ToolTip { get; set; }
            public bool ShowColumn { get; set; } = true;
        }


        public IReferencePlugin plugin = null;


        public IReferenceFilter FilterPlugin = null;


        public CourierReferenceCategory(CourierReferenceCategories categories)
        {
            this.categories = categories;
        }

        public void loadFromXML(XmlNode node)
        {
            // Category and Title are required attributes. If either is absent, the indexer returns
            // null and reading Value throws.
            Name = node.Attributes["Category"].Value;
            Title = node.Attributes["Title"].Value;
            string pluginName = null;
            if(node.Attributes["FormWidth"] != null)
                FormWidth = int.Parse(node.Attributes["FormWidth"].Value);
            // In devMode every category is editable and none is hidden. Otherwise IsEditable is
            // true unless the attribute is "false" in any case, and IsHidden is true only for
            // "true".
            IsEditable = MelveLin.engine.GenericArmEngine.devMode || XmlUtil.getAttrValue(node, "IsEditable", "true").ToLower() != "false";
            IsHidden = !MelveLin.engine.GenericArmEngine.devMode && XmlUtil.getAttrValue(node, "IsHidden", "false").ToLower() == "true";
            if(!IsHidden) {
                // AbnTypes hides a visible category unless the local organization's type is
                // listed. Entries are split on semicolons, commas and spaces, so "A; B" shows the
                // category only for types A and B. This check is skipped when the category is
                // already hidden, which includes every case in devMode.
                string types = XmlUtil.getAttrValue(node, "AbnTypes");
                if(!String.IsNullOrEmpty(types))
                    this.IsHidden = !(new List<string>(types.Split(";, ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)).Contains(CourierEngine.Instance.LocalOrganization.type));
            }

            // When the local organization's type is listed, this category becomes the
            // collection-wide default. A later matching category overrides an earlier one.
            string defaultFor = XmlUtil.getAttrValue(node, "DefaultForAbnTypes");
            if(!String.IsNullOrWhiteSpace(defaultFor)) {
                string[] abnTypes = defaultFor.Split(",; ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if(abnTypes.Contains(CourierEngine.Instance.LocalOrganization.type))
                    categories.DefaultRefCategory = Name;
            }

            EntryDescFormat = XmlUtil.getAttrValue(node, "EntryDescFormat");

            if(node.Attributes["Plugin"] != null)
                pluginName = node.Attributes["Plugin"].Value;

            // A plugin that throws while loading is reported in a message box and leaves plugin
            // null. A class that loads but is not an IReferencePlugin also ends as null through
            // the as-cast.
            if(!String.IsNullOrEmpty(pluginName)) {
                try {
                    plugin = CourierEngine.Instance.PluginsManager.getPluginByClassName(pluginName) as IReferencePlugin;
                } catch(Exception e) {
                    System.Windows.Forms.MessageBox.Show("Невозможно загрузить плагин " + pluginName + " для категории справочника " + Title + ": " + e.Message);
                }
            }


            // pluginName is reset when FilterPlugin is absent, so the Plugin value read above is
            // not reused as a filter.
            if(node.Attributes["FilterPlugin"] != null)
                pluginName = node.Attributes["FilterPlugin"].Value;
            else
                pluginName = "";

            if(!String.IsNullOrEmpty(pluginName)) {
                try {
                    FilterPlugin = CourierEngine.Instance.PluginsManager.getPluginByClassName(pluginName) as IReferenceFilter;
                } catch(Exception e) {
                    System.Windows.Forms.MessageBox.Show("Невозможно загрузить плагин " + pluginName + " для категории справочника " + Title + ": " + e.Message);
                }
            }

            // загрузка поля "Ключ" - поле 1
            XmlNode keyNode = node.SelectNodes("Key")[0];
            // A Key child is required: without one keyNode is null, and the next attribute access
            // throws. The ColWidth variable is reused below for each column and reset there.
            int ColWidth = 0;
            if(keyNode.Attributes["ColWidth"] != null)
                ColWidth = int.Parse(keyNode.Attributes["ColWidth"].Value);
            // IsGUID is true only for the value "true" in any case; an absent attribute gives
            // false.
            bool isGUID = keyNode.Attributes["IsGUID"] != null && keyNode.Attributes["IsGUID"].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
            string pattern = "";
            if(keyNode.Attributes["Pattern"] != null && keyNode.Attributes["Pattern"].Value != "") {
                pattern = keyNode.Attributes["Pattern"].Value;
            }

            Key = new CourierReferenceCategory.ReferenceKey() {
                Title = keyNode.Attributes["Title"].Value,
                isGUID = isGUID,
                Pattern = pattern,
                ColWidth = ColWidth,
                ShowKeyColumn = XmlUtil.getAttrValue(keyNode, "ShowColumn", "true").ToLower() != "false"
            };


            // Columns start as NotEmpty true and MaxLength 0. A bad MaxLength or NotEmpty value is
            // logged and the remaining defaults are kept, but a bad ColWidth is parsed outside
            // that try and throws. If MaxLength parses but NotEmpty fails, the parsed MaxLength
            // stays.
            foreach(XmlNode node_col in node.SelectNodes("Column")) {
                int maxLength = 0;
                bool notEmpty = true;
                ColWidth = 0;

                if(node_col.Attributes["ColWidth"] != null)
                    ColWidth = int.Parse(node_col.Attributes["ColWidth"].Value);

                try {
                    if(node_col.Attributes["MaxLength"] != null)
                        maxLength = Convert.ToInt32(node_col.Attributes["MaxLength"].Value);
                    if(node_col.Attributes["NotEmpty"] != null)
                        notEmpty = Convert.ToBoolean(node_col.Attributes["NotEmpty"].Value);
                } catch(Exception e) {
                    MelveLin.util.RennefenLogger.warn("Ошибка загрузки категории " + Name + ": " + e.Message);
                }

                pattern = "";
                if(node_col.Attributes["Pattern"] != null && node_col.Attributes["Pattern"].Value != "")
                    pattern = node_col.Attributes["Pattern"].Value;
                string type = XmlUtil.getAttrValue(node_col, "ColType", ReferenceColumn.TYPE_TEXTBOX);
                string listItems = XmlUtil.getAttrValue(node_col, "ListItems");

                string title = node_col.Attributes["Title"].Value;
                // Hint falls back to the column title. Title itself is required, so reading it
                // throws when the attribute is absent.
                string hint = XmlUtil.getAttrValue(node_col, "Hint", title);
                bool showCol = XmlUtil.getAttrValue(node_col, "ShowColumn", "true").ToLower() != "false";
                ReferenceColumn colObj = new CourierReferenceCategory.ReferenceColumn() {
                    Title = title,
                    NotEmpty = notEmpty,
                    MaxLength = maxLength,
                    ColWidth = ColWidth,
                    Pattern = pattern,
                    ColType = type,
                    ComboBoxItems = listItems,
                    Hint = hint,
                    ToolTip = XmlUtil.getAttrValue(node_col, "ToolTip", ""),
                    DBRefCategory = XmlUtil.getAttrValue(node_col, "DBRefCategory"),
                    ItemTextFormat = XmlUtil.getAttrValue(node_col, "ItemTextFormat"),
                    ShowColumn = showCol,
                };
                columns.Add(colObj);
            }
        }


    }
}
