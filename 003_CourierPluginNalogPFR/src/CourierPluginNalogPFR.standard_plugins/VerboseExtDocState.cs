/*
 * Turns a document's extended status code into readable text for a column. init runs the base
 * setup, then initExtStates fills the shared states table once with built-in texts and, if
 * ref/extStates.txt exists, replaces it with what SimplePropertiesReader returns for that file and
 * table. verboseExtState tries keys built from the document's fields, and simpleVerboseExtState
 * looks up a given string directly. Both load the table first if needed and fall back to the raw
 * code.
 */
using System;
using MelveLin.engine;
using MelveLin.util;

namespace CourierPluginNalogPFR.standard_plugins
{
    [ColumnPluginAttribute]
    public class VerboseExtDocStatePlugin : Courier.NET.standard_plugins.VerboseDocStatePlugin
    {
        public override void init()
        {
            // The base table must exist before extended entries are added to it, so base init runs
            // first unless already done.
            if (!initialized)
                base.init();
            if (initializedExt)
                return;
            initExtStates();
        }

        public static void initExtStates()
        {

            if (initializedExt)
                return;
            // The flag is set before the entries are added, so later calls return early instead of
            // adding the same keys again.
            initializedExt = true;


            states.Add("ACCEPTED", "Принят получателем");
            states.Add("CONFIRMED", "Подтверждение отправки");
            states.Add("DELIVERED", "Подтверждение доставки");
            states.Add("ANSWER", "Имеется ответ");
            states.Add("PENDING", "Ожидает решения пользователя");
            states.Add("EOD_ERROR", "Отвергнут ЭОД (ошибка)");
            states.Add("EOD_OK", "Принят ЭОД");
            states.Add("EOD_UU", "Требование об уточнении от ЭОД");
            states.Add("ERROR", "Критическая ошибка");
            states.Add("REJECTED", "Отвергнут получателем");
            states.Add("UNREAD", "Не прочитан");
            states.Add("WITHDRAW", "Отозван");
            states.Add("NOFLK", "Без ФЛК");

            // Combined keys pair the unread flag with a status and are looked up as one string.
            states.Add("UNREAD REJECTED", "Не прочитан (отвергнут)");
            states.Add("UNREAD CONFIRMED", "Не прочитан (подтвержден)");
            states.Add("UNREAD PENDING", "Не прочитан (ожидает решения пользователя)");


            if (System.IO.File.Exists("ref/extStates.txt"))
            {
                // Runs after the built-in entries, so the reader receives the filled table;
                // whatever it returns becomes the shared table.
                states = SimplePropertiesReader.readProperties("ref/extStates.txt", states);
            }
        }

        // хранение списка состояний для ПИ:
        protected static bool initializedExt = false;

        /// <summary>
        /// Keys go from most to least specific. With docType 1002000, Code 00103 and extState
        /// ACCEPTED, it tries 1002000_00103_ACCEPTED before 1002000_ACCEPTED and ACCEPTED, and the
        /// first hit wins.
        /// </summary>
        public static string verboseExtState(IGenericArmDocument doc)
        {
            if (!initializedExt)
                initExtStates();

            initializedExt = true;
            try
            {
                // попробовать сначала doc.Code+state
                string idx = doc.docType+"_"+doc.Code+"_"+doc.state+ "_" + doc.extState;
                string answer = "";
                if (states.TryGetValue(idx, out answer))
                    return answer;


                // иначе только Code. Например, 1002000_00103_ACCEPTED
                idx = doc.docType+"_"+doc.Code + "_" + doc.extState;
                if (states.TryGetValue(idx, out answer))
                    return answer;


                // Если нет, то вернуть только статус: 1002000_EOD_ERROR
                idx =  doc.docType +  "_"+doc.extState;
                if (states.TryGetValue(idx, out answer))
                    return answer;


                // иначе только статус
                if (states.TryGetValue(doc.extState, out answer))
                    return answer;


                // иначе сам statusCode
                return doc.extState;
            }
            catch (Exception)
            {
                // Any exception during lookup returns the raw extended status instead of failing
                // the column.
                return doc.extState;
            }
        }


        /*
         * Преобразует "длинный" статус в "человеческий"
         */
        public static string simpleVerboseExtState(string s)
        {
            if (!initializedExt)
                initExtStates();

            initializedExt = true;

            try
            {
                string answer = "";
                if (states.TryGetValue(s, out answer))
                {
                    return answer;
                }

                // Strings not in the table come back unchanged.
                return s;
            }
            catch (Exception)
            {
                return s;
            }
        }
        /// <summary>
        /// The cell value val is ignored; the text comes from the document alone.
        /// </summary>
        public override string formatLine(object val, IGenericArmDocument doc)
        {
            return verboseExtState(doc);
        }

    }

}
