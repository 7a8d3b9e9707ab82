using System.Collections.Generic;

namespace MelveLin.util
{
    public static class CollectionUtils
    {
        /// <summary>Значение по ключу или пустая строка, если ключа нет</summary>
        public static string getMapValue(Dictionary<string, string> map, string key)
        {
            string v;
            return map != null && map.TryGetValue(key, out v) ? v : "";
        }
    }
}
