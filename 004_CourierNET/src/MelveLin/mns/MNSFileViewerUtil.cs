using System.IO;
using MelveLin.engine;

namespace MelveLin.mns
{
    /// <summary>Просмотр и правка файлов отчётности: файл во временном каталоге открывается связанной с ним программой</summary>
    public static class MNSFileViewerUtil
    {
        public static void viewXMLMNSFile(string fileName, byte[] content)
        {
            GenericArmEngine.viewInShell(Path.GetFileName(fileName), content);
        }

        public static void viewFile(string fileName, byte[] content, bool isXml, string xsltName)
        {
            viewXMLMNSFile(fileName, content);
        }

        /// <summary>Файл для правки во временном каталоге; возвращает его путь</summary>
        public static string editXMLMNSFile(string fileName, byte[] content, bool isXml)
        {
            viewXMLMNSFile(fileName, content);
            return Path.Combine(GenericArmEngine.TempPath, Path.GetFileName(fileName));
        }
    }
}
