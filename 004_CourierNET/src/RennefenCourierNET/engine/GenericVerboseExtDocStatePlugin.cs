/*
 * Adds extended-state captions to the static dictionary of GenericVerboseDocStatePlugin and
 * renders a document's extended state. formatLine first tries the combined key
 * "state<TAB>extState", then the extended state alone, and falls back to the raw value. Its own
 * flag makes sure these captions are added only once, whatever order the plugins start in.
 */
using MelveLin.engine;
using System;

namespace Courier.NET.engine
{
    [ColumnPluginAttribute]
    public class GenericVerboseExtDocStatePlugin : GenericVerboseDocStatePlugin
    {
        /// <summary>
        /// Kept separate from initialized, because the base captions and the extended captions can
        /// be loaded at different times.
        /// </summary>
        protected static bool initializedExt = false;

        public override void init()
        {
            // Loads the base captions first, then the extended ones, each at most once.
            if (!initialized) base.init();
            if (initializedExt) return;

            initExtStates();
        }

        public static void initExtStates()
        {
            if (initializedExt) return;

            initializedExt = true;

            states.Add("ACCEPTED", "Принят получателем");
            states.Add("CONFIRMED", "Подтверждение отправки");
            states.Add("DELIVERED", "Подтверждение доставки");
            states.Add("EOD_ERROR", "Отвергнут Получателем (ошибка)");
            states.Add("EOD_OK", "Принят Получателем");
            states.Add("EOD_UU", "Требование об уточнении от ЭОД");
            states.Add("ERROR", "Критическая ошибка");
            states.Add("REJECTED", "Отвергнут получателем");
            states.Add("UNREAD", "Не прочитан");
            states.Add("UNREAD REJECTED", "Не прочитан (отвергнут автоматически)");
            states.Add("UNREAD CONFIRMED", "Не прочитан (подтвержден автоматически)");
            // A combined key, matched only through the tab-joined state and extState built in
            // formatLine.
            states.Add("PROCESSED\tCONFIRMED", "Принято (сформирована квитанция/извещение)");
            states.Add("WITHDRAW", "Отозван");
        }
        
        public static string verboseExtState(string val)
        {
            if (!initializedExt) initExtStates();
            initializedExt = true;

            try
            {
                // An unknown key throws KeyNotFoundException and a null key throws
                // ArgumentNullException; both return the value unchanged, so null stays null.
                return states[val];
            }
            catch (Exception)
            {
                return val;
            }
        }

        public override string formatLine(Object val, MelveLin.engine.IGenericArmDocument doc)
        {
            // Loads only the extended captions. Base captions are present only if some base init
            // has already run.
            if (!initializedExt) initExtStates();
            initializedExt = true;

            // For example, state PROCESSED with extState CONFIRMED gives a key that has its own
            // caption. SENT with DELIVERED has no combined entry, so the caption for DELIVERED
            // alone is used.
            string key = doc.state + '\t' + doc.extState;
            
            if (states.ContainsKey(key))return verboseExtState(key);
            else return verboseExtState(doc.extState);
        }
    }
}
