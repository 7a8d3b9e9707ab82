/*
 * Holds the document types read from an XML file. They are kept both as a list and as a dictionary
 * keyed by a mnemonic built from type, code and version, which getDocType uses for lookup.
 */
namespace Courier.NET.engine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using MelveLin.util;

	/// <summary>
    /// Класс, хранящий список типов документов. параметров их подписей и обработки
	/// </summary>
	public class CourierDocTypes
	{
        protected CourierEngine engine;

        public CourierEngine Engine
        {
            get
            {
                return this.engine;
            }
        }

		public List<CourierDocType> DocTypes { get => docTypes; set => docTypes = value; }
		protected List<CourierDocType> docTypes = new List<CourierDocType>();

		protected Dictionary<string, CourierDocType> docTypeMapByInternalMnemonics = new Dictionary<string, CourierDocType>();

        /// <summary>
        /// Конструктор
        /// </summary>		
        public CourierDocTypes(CourierEngine engine)
		{
            this.engine = engine;
		}

		/// <summary>
		/// Загрузка из файла
		/// </summary>		
		public void readFromXML(string xmlfile)
		{
			XmlDocument doc = new XmlDocument();
			// A null resolver stops the loader from fetching external DTDs or entities referenced
			// by the file.
			doc.XmlResolver = null;
			doc.Load(xmlfile);
			// load DocTypes from XML file
			
			string name = doc.DocumentElement.Name;
			if (!name.Equals("DocTypes"))
			{
				throw new Exception("Корневой тэг файла " + xmlfile + " должен быть <DocTypes>!");
			}
			// Matches DocType elements at any depth under the root, not only its direct children.
			XmlNodeList listElements = doc.GetElementsByTagName("DocType");
			foreach (XmlNode el in listElements)
			{
				CourierDocType dt = new CourierDocType(this);
				dt.loadFromXML(el);
				docTypes.Add(dt);
				// Two entries with the same type, code and version make Dictionary.Add throw,
				// after the second one has already been added to the list.
				docTypeMapByInternalMnemonics.Add(getInternalMnemonics(dt.docType, dt.code, dt.version), dt);
			}
		}

        /// <summary>
        /// Получение внутреннего мнемоника типа документа
        /// </summary>		
        public string getInternalMnemonics(string docType, string code, string version)
        {
            // Examples: A, B, 1 gives A&B&1. A with no code and version 1 gives A&&1. A, B with no
            // version gives A&B. A alone gives A&.
            string err = docType;
            if (!string.IsNullOrEmpty(code))
                err = err + "&" + code;
            else
                err = err + "&";
            if (!string.IsNullOrEmpty(version))
                err = err + "&" + version;
            return err;
        }

        /// <summary>
        /// Получить тип документа по мнемонике
        /// </summary>		
        public CourierDocType getDocType(string docType, string code, string version)
        {
            // An unknown combination throws KeyNotFoundException rather than returning null.
            return docTypeMapByInternalMnemonics[getInternalMnemonics(docType, code, version)];
        }

    }// class
}
