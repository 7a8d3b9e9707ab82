using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using MelveLin.util;

namespace Courier.NET.engine
{
    /// <summary>
    /// право на подпись
    /// </summary>
    public class CourierSignRight
    {

        private CourierSignRights courierSignRights;
        public CourierSignRights CourierSignRights { get { return courierSignRights; } }

        private int flag = 0;
        public int Flag { get { return flag; } }

        private bool isSetByDefault = true;
        public bool IsSetByDefault { get { return isSetByDefault; } }

        private string description;
        public string Description { get { return description; } }

        private string shortDesc;
        public string ShortDesc { get { return shortDesc; } }

        private List<string> suitableAbnTypes = new List<string>();
        public List<string> SuitableAbnTypes { get { return suitableAbnTypes; } }

        public CourierSignRight(CourierSignRights courierSignRights)
        {
            this.courierSignRights = courierSignRights;
        }

        public void loadFromXML(XmlNode node)
        {
            // Flag, Desc and ShortDesc are required; Flag must be an integer.
            this.flag = int.Parse(node.Attributes["Flag"].Value);
            this.description = node.Attributes["Desc"].Value;
            this.shortDesc = node.Attributes["ShortDesc"].Value;
            string AbnTypes = XmlUtil.getAttrValue(node, "AbnTypes");
            // Only "true", in any case, keeps the right on by default; a missing attribute also
            // means true.
            this.isSetByDefault = XmlUtil.getAttrValue(node, "IsSetByDefault", "true").Equals("true", StringComparison.OrdinalIgnoreCase);
            suitableAbnTypes = new List<string>(AbnTypes.Split(",".ToCharArray()));
            // An empty AbnTypes splits into one empty string, which is cleared so the right
            // applies to all types. Items are not trimmed: "A, B" gives " B".
            if(suitableAbnTypes.Count == 1 && suitableAbnTypes[0].Length == 0)
                suitableAbnTypes.Clear();
        }

        /// <summary>
        /// проверка, доступен ли данный подписи абонент с указанным типом
        /// </summary>
        /// <param name="abnType">тип абонента</param>
        /// <returns>true - доступен, false - нет</returns>
        public bool isSuitableForAbnType(string abnType)
        {
            if(suitableAbnTypes.Count == 0)//нет описаний - разрешено для всех
                return true;
            else
                return suitableAbnTypes.Contains(abnType);
        }

    }

    /// <summary>
    /// Класс для описания типов прав/флагов на подпись.
    /// Считывается из файла SignRights.Xml
    /// </summary>
    public class CourierSignRights
    {
        protected CourierEngine engine;
        public CourierEngine Engine { get { return this.engine; } }

        protected Dictionary<int, CourierSignRight> rightsMap = new Dictionary<int, CourierSignRight>();

        protected List<CourierSignRight> rights = new List<CourierSignRight>();

        public List<CourierSignRight> SignRights { get { return rights; } }

        public CourierSignRights(CourierEngine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// загрузка из Xml-файла
        /// </summary>
        /// <param name="filename">Путь к Xml-файлу</param>
        public void loadFromXML(string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNodeList nodeList = doc.GetElementsByTagName("SignRight");
            for(int i = 0; i < nodeList.Count; i++) {
                XmlNode node = nodeList[i];
                CourierSignRight right = new CourierSignRight(this);
                right.loadFromXML(node);
                rights.Add(right);
                // Flags must be unique; a repeated Flag makes Add throw.
                rightsMap.Add(right.Flag, right);
            }
        }

        /// <summary>
        /// Возвращает право на подпись для заданного флага
        /// </summary>
        /// <param name="flag">флаг</param>
        /// <returns>объект перечисления для заданного флага</returns>
        public CourierSignRight getRightForFlag(int flag)
        {
            // Throws KeyNotFoundException for an unknown flag.
            return rightsMap[flag];
        }

        /// <summary>
        /// Формирует для заданного набора флагов строку, содержащую короткие наименования
        /// каждого установленного флага.
        /// </summary>
        /// <param name="signRights">набор флагов</param>
        /// <returns>строка, содержащая код каждого установленного флага</returns>
        public string getSignRightsString(int signRights)
        {
            // Zero returns early; without it a right with flag 0 would always match.
            if(signRights == 0)
                return String.Empty;
            StringBuilder result = new StringBuilder();
            foreach(CourierSignRight right in Engine.SignRights.SignRights) {
                // A right matches only when all its bits are set, and bits with no right are
                // ignored. With rights 1 "A", 2 "B", 4 "C", the value 5 gives "A, C" in file
                // order.
                if((signRights & right.Flag) == right.Flag) {
                    result.Append(right.ShortDesc);
                    result.Append(", ");
                }
            }
            // Drops the trailing ", ".
            if(result.Length > 2)
                result.Remove(result.Length - 2, 2);
            return result.ToString();
        }

        /// <summary>
        /// Возвращает право на подпись по его описанию
        /// </summary>
        /// <param name="code">описание права</param>
        /// <returns>объект перечисления для заданного описания</returns>
        public CourierSignRight getRightForString(string code)
        {                       
            foreach (var right in rightsMap.Values) {
                // Compares the full description rather than ShortDesc, ignoring case; returns null
                // when nothing matches.
                if (right.Description.Equals(code, StringComparison.CurrentCultureIgnoreCase))
                    return right;
            }

            return null;
        }

    }
}
