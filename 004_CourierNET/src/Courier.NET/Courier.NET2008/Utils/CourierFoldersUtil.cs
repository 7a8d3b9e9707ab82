/*
 * Counts "hot" documents per folder from each folder's count query, either grouped by sender and
 * recipient across all accounts or filtered to one account. Folder definitions come from
 * config/folders.xml, or from a type-specific variant of it, and are cached per upper-cased
 * account type, so each type's file is read once per process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Courier.NET.GUI;
using MelveLin.util;
using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.DB;

namespace CourierNETLib.Utils
{
    public class CourierFoldersUtil
    {
        /// <summary>
        /// Rewrites COUNT(*) to also select both account ids and appends GROUP BY, so the query
        /// must contain COUNT(*) and must end where a GROUP BY may follow. Each row's count is
        /// added under both the sender key and the recipient key. A row of 3 with sender 5 and
        /// recipient 7 in folder Inbox adds 3 to "Inbox#5" and 3 to "Inbox#7"; a row where both ids
        /// are 5 adds 6 to "Inbox#5". The tree node is used only to name the folder in the warning.
        /// </summary>
        public static Dictionary<String, Int32> calcHotCountInfoForAll(CourierFolders folders)
        {
            Dictionary<String, Int32> result = new Dictionary<string, int>();

            var nodes = CourierGUI.Instance.MainFoldersTree.FoldersTree.Nodes;
            foreach (GenericArmFolder folder in folders.Folders)
            {
                if (String.IsNullOrEmpty(folder.sqlQueryHotCount)) continue;
                var node = FoldersTreeView.findNodeByTag(nodes, folder.name, true);
                
                var newSql = folder.sqlQueryHotCount.Replace("COUNT(*)", "COUNT(*) as cnt, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID") + " GROUP BY DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID";
                var rows = DBHelper.executeQuery(newSql);
                if (rows == null)
                {
                    RennefenLogger.warn("Ошибка вычисления счетчиков для каталога " + (node == null ? folder.name : node.Text));
                    continue;
                }

                foreach (var fieldValues in rows)
                {
                    // Values are unboxed directly to int, so these columns must come back as
                    // Int32.
                    int cnt            = (int)fieldValues["CNT"];
                    int senderAbn      = (int)fieldValues["DOC_SENDER_ABN_ID"];
                    int recipientAbn   = (int)fieldValues["DOC_RECIPIENT_ABN_ID"];
                    if (cnt > 0)
                    {
                        addToCntMap(result, folder.name + "#" + senderAbn, cnt);
                        addToCntMap(result, folder.name + "#" + recipientAbn, cnt);
                    }
                }
            }
            return result;
        }

        public static Dictionary<GenericArmFolder, Int32> calcHotCountInfoForAbn(CourierAbonent abn)
        {
            Dictionary<GenericArmFolder, Int32> result = new Dictionary<GenericArmFolder, int>();

            CourierFolders folders = getCourierFolders(abn.type);

            foreach (GenericArmFolder folder in folders.Folders)
            {
                if (String.IsNullOrEmpty(folder.sqlQueryHotCount)) continue;
                string sql = folder.sqlQueryHotCount + " AND (DOC_SENDER_ABN_ID=@param1 OR DOC_RECIPIENT_ABN_ID=@param1)";
                int cnt = DBHelper.executeScalar<Int32>(sql, abn.Id);

                if (cnt > 0 )
                {
                    result.Add(folder, cnt);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the new total for the key: adding 2 to an existing 3 stores and returns 5.
        /// </summary>
        protected static int addToCntMap(Dictionary<string, int> map, string key, int num)
        {
            int current = 0;
            if (map.TryGetValue(key, out current))
            {
                map[key] = current + num;
                return current + num;
            }
            else map.Add(key, num);
            return num;
        }

        //теперь - специализация для разных видов учетных записей через другой файл в конфиге и закэшированные варианты
        protected static Dictionary<String, CourierFolders> foldersCache = new Dictionary<string, CourierFolders>();

        /// <summary>
        /// Inserts "_" and the type before the last dot, so "./config/folders.xml" with type T
        /// becomes "./config/folders_T.xml", which is used only if that file exists. A name with no
        /// dot, or whose last dot is at index 0, is returned unchanged.
        /// </summary>
        public static String getAbnTypeRelatedFileName(String filename, String abnType)
        {
            int ppos = filename.LastIndexOf(".");
            if (ppos <= 0) return filename;
            String newFileName = filename.Substring(0, ppos) + "_" + abnType + filename.Substring(ppos);
            if (File.Exists(newFileName)) return newFileName;
            return filename;
        }
        /// <summary>
        /// The cache is never cleared, so edits to the folder files are not seen until restart.
        /// Lookup and insert both upper-case the type, so "нп" and "НП" share one entry.
        /// </summary>
        public static CourierFolders getCourierFolders(String abnType)
        {
            CourierFolders foldersInfo = null;
            if (foldersCache.TryGetValue(abnType.ToUpper(), out foldersInfo)) return foldersInfo;
            foldersInfo = new CourierFolders(CourierEngine.Instance);
            foldersInfo.loadFromXML(getAbnTypeRelatedFileName("./config/folders.xml", abnType));
            foldersCache.Add(abnType.ToUpper(), foldersInfo);
            return foldersInfo;
        }

    }
}
