using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace Courier.NET.engine
{
    /// <summary>
    /// фильтр файлов (для окна импорта)
    /// </summary>
    public interface IFileParsingFilter : IComparer
    {

        /// <summary>
        /// распарсить файл
        /// </summary>
        /// <param name="fullpath"></param>
        /// <returns></returns>
        bool parse(string fullpath);

        /// <summary>
        /// прошел ли файл успешно проверку
        /// </summary>
        /// <returns></returns>
        bool isContentSuitable();

        /// <summary>
        /// вернуть заголовки
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> getHeaders();

        /// <summary>
        /// вернуть полный путь к файлу
        /// </summary>
        /// <returns></returns>
        string getFullPath();

        /// <summary>
        /// вернуть "превью файла" - например, заголовки и часть содержимого
        /// </summary>
        /// <returns></returns>
        string getFilePreview();

        /// <summary>
        /// как подсвечивать
        /// </summary>
        /// <returns></returns>
        Color getItemForeColor();

        /// <summary>выдает шрифт для файла</summary>
        Font getItemFont();
        /// <summary>задает базовый шрифт для выдачи шрифтов</summary>
        void setItemFontPrototype(Font prototype);

        /// <summary>
        /// как подсвечивать
        /// </summary>
        /// <returns></returns>
        String getItemIconName();


        /// <summary>
        /// выдает доп. имена колонок
        /// </summary>
        /// <returns></returns>
        String[] getExtraColumnNames();

        /// <summary>индекс колонки для сортировки (-1 не сортировать)</summary>
        int SortColumnIndex { get; set; }

        /// <summary>true - сортировать по возрастанию, false - по убыванию</summary>
        bool SortAscending { get; set; }

        /// <summary>
        /// перечеркивать ли то, что уже было импортировано
        /// </summary>
        bool strikeoutAlreadyImported { get; set; }

        /// <summary>
        /// Title for the open-file dialog of the import window that uses this filter.
        /// </summary>
        string getFileDialogTitle();

        /// <summary>
        /// Whether the import window shows the checkbox bound to strikeoutAlreadyImported. The
        /// IComparer base lets that window sort items, guided by SortColumnIndex and SortAscending.
        /// </summary>
        bool showCbStrikeoutAlreadyImported();

        /// <summary>
        /// Help page for the import window of this file kind.
        /// </summary>
        string getOnlineHelpPage();
    }
}
