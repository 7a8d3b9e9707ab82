using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;
using MelveLin;
using Courier.NET.engine;

namespace Courier.NET.DB
{
    /// <summary>
    /// Files are addressed by document id plus file name. The read methods take failOnNotFound,
    /// default true, to decide whether a missing file counts as failure.
    /// </summary>
    public interface ICourierFilestore
    {
        //IO для файлов в БД

        /// <summary>
        /// удалить файл
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        bool deleteFile(int docId, string filename);

        /// <summary>
        /// читает содержимое файла
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="failOnNotFound"></param>
        /// <returns></returns>
        byte[] readFile(int docId, string filename, bool failOnNotFound = true);

        /// <summary>
        /// читает содержимое файла
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="failOnNotFound"></param>
        /// <returns></returns>
        Stream readStream(int docId, string filename, bool failOnNotFound = true);

        /// <summary>
        /// достает файл во временную папку и возвращает полный путь
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="failOnNotFound"></param>
        /// <returns></returns>
        string readFileToTmp(int docId, string filename, bool failOnNotFound = true);

        /// <summary>
        /// пишет содержимое файла
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="content"></param>
        void writeFile(int docId, string filename, byte[] content);


        /// <summary>
        /// запислывает файл из ФС (на локальных дисках имя файла желательно указать с указанием дисковода, т.е. #:\...
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="srcFilePath"></param>
        void writeFileFromFS(int docId, string filename, string srcFilePath);

        /// <summary>
        /// вычитывает из БД контент вложения
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="attId"></param>
        /// <returns></returns>
        byte[] readFile(int docId, int? attId);


        /// <summary>
        /// обновляет имя вложения
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        void updateFileName(int docId, string oldName, string newName);

      
        /// <summary>
        /// Names of files stored for the document; filemask narrows the result.
        /// </summary>
        List<string> getAssociatedFilenames(int docId, string filemask = "");
    }


}
