using System.Collections.Generic;
using CourierNETLib;
using Courier.NET.DB;
using MelveLin.engine;
using System.Security.Cryptography.X509Certificates;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface IExchangeDocPlugin:IGenericDocPlugin
    {

        /// <summary>
        /// выбирает по содержимому тэги для получателя, находит его записи? выдает 
        /// </summary>
        /// <returns></returns>
        X509Certificate2Collection getRecipientCerts(byte[] content);

        /// <summary>
        /// собирает сертификаты получателя - нечто наподобие определения маршрута? 
        ///     (но многоуровневого)/определяет собственно маршрут (для несекретного, для шифрованного, перенаправляет и т.д.)
        /// </summary>
        /// <returns></returns>
        X509Certificate2Collection calcRecipientCerts(bool addSenderCerts);

        /// <summary>
        /// подготовка к отправке (вычитывает из таблиц и т.д. и сохраняет в ФС)
        /// </summary>
        /// <returns></returns>
        bool prepareToSend(X509Certificate2Collection rcptCerts);

        /// <summary>
        /// (опционально) подготовка к подписанию (сделать файл в тмп)
        /// </summary>
        /// <returns></returns>
        bool prepareToSign();

        /// <summary>
        /// обработка входящего документа, c полным сохранением всех необходимых для этого записей в БД
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        bool processIncoming(byte[] content);

        /// <summary>
        /// Генерирует subject для E-Mail
        /// </summary>
        /// <returns></returns>
        string generateMsgSubject();

        /// <summary>
        /// Extra message headers, produced alongside the subject from generateMsgSubject.
        /// </summary>
        List<string> generateHeaders();

        /// <summary>
        /// генерирует имя файла для вложения в письмо
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        string generateAttachmentName(CourierDocument doc);

        /// <summary>
        /// возвращать, что пишем пользователю об ошибке обработки входящего документа
        /// </summary>
        /// <returns></returns>
        string getErrorMessageForIncoming();

        /// <summary>
        /// сообщение пользователю после отправки панепта
        /// </summary>
        /// <returns></returns>
        string getNoticeAfterExchange();


        /// <summary>
        /// Last hook of sending. Recipient certificates from calcRecipientCerts feed prepareToSend
        /// before the send, and this runs afterwards.
        /// </summary>
        void afterDocumentSent();
    }
}
