using CourierNETLib;
using Courier.NET.DB;
using MelveLin.engine;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface IEditDocPlugin:IGenericDocPlugin
    {
        /// <summary>
        /// модально редактировать документ
        /// </summary>
        /// <returns>true, если было сохранение</returns>
        bool edit();


        /// <summary>
        /// показать (_немодально_) документ
        /// </summary>
        /// <returns></returns>
        void view();

        /// <summary>
        /// Модально показать документ как текст
        /// </summary>
        void viewDocAsText();


        /// <summary>Просмотреть вложение (точный способ определит по parameter). Вместо parameter обычно null для обычного текста, .view для HTML, .viewgost для GOST-формата и т.п.
        /// </summary>
        void viewAttachment(CourierAttachment attachment, string parameter);



        /// <summary>
        /// возвращает true, если для указанного вложения есть возможность просмотра вложения (при заданном parameter)
        /// </summary>
        /// <param name="attachment"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool isAttachmentViewable(CourierAttachment attachment, string parameter);


        /// <summary>
        /// Модально показать вложение как текст
        /// </summary>
        /// <param name="attachment"></param>
        void viewAttachmentAsText(CourierAttachment attachment);


        /// <summary>
        /// Открывает предпросмотр документа
        /// </summary>
        void previewDocument();

        /// <summary>
        /// возвращает превью документа как текст
        /// </summary>
        /// <returns></returns>
        string previewDocumentToStr();


        /// <summary>
        /// выдает превью во внешнее приложение
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        bool nativePreview(out string filename);

        /// <summary>
        /// Пытается перекодировать контент вложения в Win-1251
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        byte[] getContentInWin1251(byte[] content);

        /// <summary>
        /// Renders attachment content as HTML, next to getContentInWin1251 for re-encoding. It is
        /// used for HTML viewing, which viewAttachment selects by the .view parameter.
        /// </summary>
        string getContentAsHtml(byte[] content);
    }
}
