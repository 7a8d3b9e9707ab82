using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// базовая форма документа
    /// </summary>
    public interface ICourierDocumentBaseForm
    {
        CourierEngine Engine { get; set; }

        /// <summary>
        /// привязка формы к движку
        /// </summary>
        /// <param name="engine"></param>
        void init(CourierEngine engine);

        /// <summary>
        /// прочитать данные формы из XML-узла документа
        /// </summary>
        /// <param name="docNode"></param>
        void loadFromXML(XmlNode docNode);

        /// <summary>
        /// записать данные формы в XML-узел документа
        /// </summary>
        /// <param name="docNode"></param>
        void saveToXML(XmlNode docNode);

        /// <summary>
        /// модальное редактирование
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        bool edit(XmlNode node);

        /// <summary>
        /// проверка полей формы
        /// </summary>
        /// <returns></returns>
        List<VisualComponentUtils.ComponentWithError> check();

        /// <summary>
        /// DocType, DocCode and DocVersion match the doctype, code and version parameters of
        /// ICreateDocPlugin.createDoc.
        /// </summary>
        string DocType { get; set; }

        string DocCode { get; set; }

        string DocVersion { get; set; }

        string Description { get; set; }

        CourierDocument Document { get; set; }

        bool IsFormLoading { get; set; }

        /// <summary>
        /// Tooltips keyed by string, shared among the form's components.
        /// </summary>
        Dictionary<string, ToolTip> ToolTips { get; set; }

        IContainer Components { get; }
    }
}
