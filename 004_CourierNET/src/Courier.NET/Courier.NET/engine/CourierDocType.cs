namespace Courier.NET.engine
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using MelveLin.util;

	public class CourierDocType
	{
		protected CourierDocTypes docTypeList;

        /// <summary>
        /// Тип документа
        /// </summary>
		public string docType;

        /// <summary>
        /// Код документа
        /// </summary>
		public string code;

		/// <summary>
		/// Версия формата документа
		/// </summary>
        public string version;
        public string description;

		/// <summary>
		/// Each entry is a bit mask for one complete signature set; the entries are alternatives to
		/// each other.
		/// </summary>
		protected List<int> requiredSignatures = new List<int>();

        /// <summary>
        /// Конструктор
        /// </summary>		
		public CourierDocType(CourierDocTypes docTypeList)
		{
            this.docTypeList = docTypeList;
		}

		public List<int> RequiredSignatures
		{
			get
			{
				return requiredSignatures;
			}
		}

        /// <summary>
        /// Полный ли (содержит ли файлы всех подписей из одного набора - например, обе подписи отправителя - или одну из наборов "альтернативных" подписей 
        /// - например, "подписи либо отправителя, либо получателя"?) для этого типа документа набор ЭП (заданный в flags)
        /// </summary>		
        public bool isSignaturesSetComplete(int flags)
		{
            // Complete when every bit of any one set is present in flags. Example: sets 3 and 4,
            // flags 7 gives true, flags 1 gives false. An empty list always gives false.
            foreach (int sigData in requiredSignatures)
            {
                if ((sigData & flags) == sigData) return true;
            }
			return false;
		}

		/// <summary>
		/// Загрузка из определенного тэга
		/// </summary>
		public void loadFromXML(XmlNode node)
		{
            docType = XmlUtil.getAttrValue(node, "DocType");
            description = XmlUtil.getAttrValue(node, "Desc");
			code = XmlUtil.getAttrValue(node, "Code");
			version = XmlUtil.getAttrValue(node, "Version");
            XmlNodeList children = node.ChildNodes;
			foreach (XmlNode child in children)
			{
				if (!child.Name.Equals("RequiredSignatures"))
				{
					continue;
				}
				// A missing or non-integer Flags attribute throws and stops loading.
				int flags = int.Parse(child.Attributes["Flags"].Value);
                requiredSignatures.Add(flags);
			}
		}
	}
}
