using System.Xml;
using System.Windows.Forms;
using Courier.NET.VisualComponents;
using MelveLin.GUI;

namespace Courier.NET.GUI
{
    /// <summary>
    /// A form field with two XML shapes: transport XML under XmlTagName, and the external
    /// attachment-info XML under ExternalXMLField. check reports failures through errorMessage.
    /// </summary>
    public interface ICourierVisualComponent
    {
        //общий (трансп.) и внешний xml
        /// <summary>
        /// тэг, в котором должен записываться данный компонент (транспорт)
        /// </summary>
        string XmlTagName { get; set; }

        /// <summary>
        /// что это за поле? - маска
        /// </summary>
        string CheckPattern { get; set; }

        /// <summary>
        /// нужно ли проверять на пустоту
        /// </summary>
        bool DontCheckEmpty { get; set; }

        /// <summary>
        /// относится к заголовку (при этом состояние при записи не может быть отключено)
        /// </summary>
        bool IsDocHeader { get; set; }

        /// <summary>
        /// Записать (транспортный) в указанный родительский узел
        /// </summary>
        XmlNode writeToXML(XmlNode parent);


        /// <summary>
        /// прочитать (транспортный) из указанного XML-узла
        /// </summary>
        /// <param name="node"></param>
        void readFromXML(XmlNode node);

        /// <summary>
        /// привязать к форме и вычитать нужно
        /// </summary>
        /// <param name="form"></param>
        void init(ICourierDocumentBaseForm form);

        /// <summary>
        /// описание
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// тултип
        /// </summary>
        string ToolTipText { get; set; }

        /// <summary>
        /// данные как текст
        /// </summary>
        /// <returns></returns>
        string getValue();

        /// <summary>
        /// задает данные из текста
        /// </summary>
        /// <param name="value"></param>
        void setValue(string value);

        /// <summary>
        /// включено или выключено
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// обязательно должно быть заполнено?
        /// </summary>
        bool Required { get; set; }

        //работа с внешним XML

        /// <summary>
        /// Записать во внешний специальный XML (Сведения о вложении) в указанный родительский узел
        /// </summary>
        XmlNode writeToExternalXML(XmlNode parent);

        /// <summary>
        /// название тэга (должно быть задано для Tag, LongString, CheckedListBox) для записи во внешний XML
        /// </summary>
        string ExternalXMLField { get; set; }

        /// <summary>
        /// проверка валидности
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool check(out string errorMessage);

        /// <summary>
        /// будет вызван для доп. проверок, кастомных
        /// </summary>
        event CheckFieldEventHandler CustomCheck;

        /// <summary>
        /// The owning form; init binds the component to it.
        /// </summary>
        ICourierDocumentBaseForm form { get; set; }
    }
}
