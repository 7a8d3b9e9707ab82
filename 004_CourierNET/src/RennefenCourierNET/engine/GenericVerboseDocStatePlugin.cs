/*
 * Turns document state codes into Russian display captions for a list column. init fills a static
 * code-to-caption dictionary once per process, and the derived extended-state plugin shares that
 * dictionary. verboseState looks a code up and falls back to the code itself.
 */
using MelveLin.engine;
using System;
using System.Collections.Generic;

namespace Courier.NET.engine
{
    [ColumnPluginAttribute]
    public class GenericVerboseDocStatePlugin : AbstractColumnPlugin
    {
        /// <summary>
        /// Static and shared with GenericVerboseExtDocStatePlugin, so both sets of captions end up
        /// in one dictionary.
        /// </summary>
        protected static Dictionary<string, string> states = new Dictionary<string, string>();
        protected static bool initialized = false;
        
        public override void init()
        {
            // The flag is needed because Dictionary.Add throws on a duplicate key.
            if (initialized) return;
            initialized = true;

            states.Add("ANSWERED", "Получен ответ");
            states.Add("CHECKED", "Прошел ФЛК");
            states.Add("CRYPTED", "Подготовлен к отправке");
            states.Add("DELETED", "Удален");
            states.Add("DRAFT", "Черновик (не прошел ФЛК)");
            states.Add("PROCESSED", "Обработан");
            states.Add("RECEIVED", "Получен");
            states.Add("SENT", "Отправлен");
            states.Add("SIGNED", "Подписан");
            states.Add("SIGNING", "Зафиксирован (частично подписан)");
            states.Add("PROCESSING_ERROR", "ОШИБКА ОБРАБОТКИ");
        }

        public static string verboseState(string val)
        {
            try
            {
                string verbose = null;
                // An unknown code returns itself. A null code makes TryGetValue throw, and the
                // catch returns null.
                if(!states.TryGetValue(val, out verbose))
                    verbose = val;

                return verbose;
            }
            catch (Exception)
            {
                return val;
            }
        }

        public override string formatLine(Object val, MelveLin.engine.IGenericArmDocument doc)
        {
            // val is ignored; the caption always comes from doc.state. Before init has run, the
            // raw code is returned.
            return verboseState(doc.state);
        }
    }
}
