using System;
using System.Collections.Generic;
using CourierNETLib;
using Courier.NET.DB;
using Courier.NET.VisualComponents;
using com.rennefen.mns.formatchecker.intf;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.GUI;
using CourierNETLib.GUI;


namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface IImportDocPlugin:IGenericDocPlugin
    {
        /// <summary>
        /// импорт в БД с созданием нового docId
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        bool import(string filename);

        /// <summary>
        /// Выдает содержимое XML-файла в случае простого формата импорта с единственным файлом (fileDialogFilter==null)
        /// </summary>
        /// <returns></returns>
        string getXmlContent();

       /// <summary>
       /// Фильтр OpenFileDialog
       /// </summary>
       /// <returns></returns>
        string getFileDialogFilter();

        /// <summary>
        /// Плагин умеет обрабатывать документ "в несколько файлов"
        /// </summary>
        /// <returns></returns>
        bool isMultiFile();

        /// <summary>
        /// Recipients the imported document may be addressed to. isAvailableForAbonent then checks
        /// one chosen abonent and explains a refusal through errorMessage.
        /// </summary>
        List<CourierAbonent> getAvailableRecipients();

        /// <summary>
        /// проверяет принадлежность к формату по выбранному абоненту (например, указан свой ОКДП и т.д.)
        /// </summary>
        /// <param name="abn"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool isAvailableForAbonent(CourierAbonent abn, out string errorMessage);

        /// <summary>
        /// Тип фильтра файлов для окна импорта (null, если не реализован)
        /// </summary>
        /// <returns></returns>
        Type getFileParsingFilterType();
    }
}
