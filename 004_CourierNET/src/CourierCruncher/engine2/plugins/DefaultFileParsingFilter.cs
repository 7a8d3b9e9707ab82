/*
 * Default file-parsing filter for a file-browser list: it remembers the chosen path, supplies
 * styling and extra columns for list entries, builds a text preview, and sorts the list view.
 * parse only stores the path, so getFullPath, getItemFont and getFilePreview all work on the path
 * given to the last parse call and need that call first. The italic and strikeout fonts are
 * static, shared by every instance, and built from the first prototype passed to
 * setItemFontPrototype. Compare orders ListViewItem entries using SortColumnIndex and
 * SortAscending, which the caller sets before sorting.
 */
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Courier.NET.engine
{
    public class DefaultFileParsingFilter : IFileParsingFilter, IComparer
    {
        /// <summary>
        /// Returned as-is by getHeaders; this class never fills it, so it stays empty unless a
        /// subclass adds entries.
        /// </summary>
        protected Dictionary<String, String> headers = new Dictionary<string, string>();
        protected String fullPath;
        protected Font defaultFont = null;
        /// <summary>
        /// Static, so created once from the first prototype and reused by all filter instances.
        /// </summary>
        protected static Font italicFont = null;
        protected static Font strikeoutFont = null;

        public virtual String getFileDialogTitle()
        {
            return "Выберите файл:";
        }

        public virtual String getOnlineHelpPage()
        {
            return "import.htm";
        }


        public virtual bool parse(String fullpath)
        {
            // Stores the path and reports success without opening the file; subclasses override
            // this to read the content.
            fullPath = fullpath;
            return true;
        }

        public virtual bool isContentSuitable()
        {
            return true;
        }

        public virtual void setItemFontPrototype(Font prototype)
        {
            defaultFont = prototype;
            // Each static font is only created while still null, so a later prototype with a
            // different family or size does not replace them.
            if (italicFont == null)
                italicFont = new Font(prototype, FontStyle.Italic);

            if (strikeoutFont == null)
                strikeoutFont = new Font(prototype, FontStyle.Strikeout);
        }

        public virtual Color getItemForeColor()
        {
            return CustomColorPalette.MainForeColor;
        }

        public virtual string getItemIconName()
        {
            return null;
        }

        public virtual Font getItemFont()
        {
            // When the strikeout option is off, no per-file lookup runs and null is returned.
            if (!strikeoutAlreadyImported)
                return null;

            // The file name is upper-cased before the lookup, so it matches DOC_FILENAME only when
            // that column holds upper-case names.
            String filename = Path.GetFileName(fullPath).ToUpper();
            // Counts non-purged documents sent by the local organization under the same file name;
            // any match marks the file as already imported.
            int n = DBHelper.executeScalar<int>(@"select count(*) from DOCS where DOC_FILENAME=@param1 and DOC_PURGED=0 AND DOC_SENDER_ABN_ID=@param2", filename, CourierEngine.Instance.LocalOrganization.Id);
            return n == 0 ? null : strikeoutFont;
        }

        public virtual Dictionary<String, String> getHeaders()
        {
            return headers;
        }

        public String getFullPath()
        {
            return fullPath;
        }

        public virtual string getFilePreview()
        {
            // Code page 1251 is the fallback; only a readable XML declaration replaces it.
            Encoding enc = Encoding.GetEncoding(1251);
            try
            {
                // Only files ending in .xml, compared case-insensitively, get their declared
                // encoding read; every other file is previewed in 1251.
                if (fullPath.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                {
                    using (FileStream file = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                    {
                        using (System.Xml.XmlTextReader txtr = new System.Xml.XmlTextReader(file))
                        {
                            // MoveToContent reads past the XML declaration, after which the
                            // reader's Encoding holds the declared encoding.
                            txtr.MoveToContent();
                            enc = txtr.Encoding;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CourierGUI.Instance.showWarningMessage("При попытке выяснить кодировку xml-файла произошла ошибка:\r\n" + e.Message + "\r\nСкорее всего, заголовок файла сформирован неправильно и файл некорректен. Для предпросмотра он будет открыт в кодировке, определенной эмпирически (может содержать нечитаемые символы)");
                try
                {
                    //пытаемся эмпирически определить кодировку в первых же символах файла.
                    String str0 = readTextWithLimit(fullPath, enc, 2048).ToLower();
                    if (str0.Contains("utf8"))
                        enc = Encoding.UTF8;
                }
                catch { }
                RennefenLogger.error("Ошибка разбора файла для извлечения кодировки на предпросмотре", e);
            }

            // The preview is capped at 32 * 1024 = 32768 characters and sits outside the try, so
            // an error reading the file here reaches the caller.
            return readTextWithLimit(fullPath, enc, 32 * 1024);
        }

        //считывает не более maxLength символов прочитанного файла
        protected string readTextWithLimit(String filename, Encoding enc, int maxLength)
        {
            string str = "";
            using (System.IO.FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // The stream is closed by the using block even if readFirstChars throws.
                str = FileUtils.readFirstChars(fs, enc, maxLength);
            }
            return str;
        }

        //считывает не более maxLength байт, используется для предварительного информационного просмотра бинарных файлов
        protected byte[] readFirst(String filename, int maxLength)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                long len = fs.Length;
                // Caps the buffer at the smaller of file length and maxLength, e.g. a 10000-byte
                // file with maxLength 4096 yields 4096 bytes.
                if (len > maxLength) len = maxLength;
                byte[] res = new byte[len];
                int off = 0;
                // Read can return fewer bytes than requested, so the loop keeps reading until the
                // buffer is full.
                while (off < len)
                    off += fs.Read(res, off, (int)len - off);
                return res;
            }
        }

        public virtual String[] getExtraColumnNames()
        {
            // A string without commas splits into a single-element array; subclasses can return a
            // comma-separated list to get several columns.
            return "Описание".Split(',');
        }

        public virtual bool showCbStrikeoutAlreadyImported()
        {
            return true;
        }

        #region IComparer Members

        /// <summary>
        /// Index 0 is the ".." entry and is kept first; then directories come before files, and
        /// directories are ordered by text ascending whatever SortAscending says.
        /// </summary>
        public int Compare(object item1, object item2)
        {
            int result = 0;
            try
            {
                ListViewItem litem1 = (ListViewItem)item1;
                ListViewItem litem2 = (ListViewItem)item2;
                //".."
                if (litem1.Index == 0)
                    return -1;
                if (litem2.Index == 0)
                    return 1;

                if (litem1.Tag is DirectoryInfo && !(litem2.Tag is DirectoryInfo))
                    return -1;
                if (litem2.Tag is DirectoryInfo && !(litem1.Tag is DirectoryInfo))
                    return 1;
                if (litem1.Tag is DirectoryInfo && litem2.Tag is DirectoryInfo)
                {
                    result = ((IComparable)litem1.Text).CompareTo(litem2.Text);
                    return result;
                }

                // Items lacking the sort column compare as equal.
                if (litem1.SubItems.Count > SortColumnIndex && litem2.SubItems.Count > SortColumnIndex)
                {
                    // Typed subitem Tags are compared through IComparable so that values such as
                    // numbers or dates sort by value; without Tags on both items the column text
                    // is compared as strings.
                    if (litem1.SubItems[SortColumnIndex].Tag != null && litem2.SubItems[SortColumnIndex].Tag != null)
                    {
                        object tag1 = litem1.SubItems[SortColumnIndex].Tag;
                        object tag2 = litem2.SubItems[SortColumnIndex].Tag;
                        result = ((IComparable)tag1).CompareTo(tag2);
                    }
                    else
                    {
                        string column1 = litem1.SubItems[SortColumnIndex].Text;
                        string column2 = litem2.SubItems[SortColumnIndex].Text;
                        result = column1.CompareTo(column2);
                    }
                    // Only the column comparison is reversed for descending order; the ".." entry
                    // and the directory-first rule stay fixed.
                    if (!SortAscending) result = -result;
                    return result;
                }
                return 0;
            }
            catch (Exception)
            {
                // Any failure, such as a non-ListViewItem argument or a Tag that is not
                // IComparable, makes the two items compare as equal instead of aborting the sort.
                return 0;
            }
        }

        public int SortColumnIndex { get; set; }

        public bool SortAscending { get; set; }

        #endregion

        public virtual int getReportYear()
        {
            return 0;
        }

        /// <summary>
        /// Read by getItemFont; when true, each item triggers a database count for its file.
        /// </summary>
        public bool strikeoutAlreadyImported { get; set; }
    }
}
