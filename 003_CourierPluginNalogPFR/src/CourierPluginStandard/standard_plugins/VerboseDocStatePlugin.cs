using System;
using System.Collections.Generic;
using MelveLin.engine;
using Courier.NET.engine;
using MelveLin.util;

namespace Courier.NET.standard_plugins
{
    /// <summary>
    /// Плагин "Состояние документа" CourierColumnFormatPlugin, который позволяет отображать вербальную интерпретацию дефолтного значения состояния документа в таблице входящих/исходящих (минуя по сути технитю) . Используется в большинстве исполнений "Курьера"
    /// </summary>
    [ColumnPlugin]
    public class VerboseDocStatePlugin: AbstractColumnPlugin
    {
        /// <summary>
        /// Ассоциативный массив состояний НБО 
        /// </summary>
        protected static Dictionary<String,String> states = new Dictionary<String, String>();

        /// <summary>
        /// Признак того, что плагин уже инициализирован
        /// </summary>
        protected static bool initialized=false;

        public override void init() {
            // The dictionary is static and filled once per process, and later instances skip this
            // step.
            if (initialized) return;
            initialized = true;

            states.Add("ANSWERED", "Получен ответ");
            states.Add("CHECKED", "Прошел ФЛК");
            states.Add("CHECKED_NOFLK", "Импортирован, ФЛК не проводился");
            states.Add("CRYPTED", "Подготовлен к отправке");
            states.Add("DELETED", "Удален");
            states.Add("DRAFT", "Черновик (не прошел ФЛК)");
            states.Add("PROCESSED", "Обработан");
            states.Add("RECEIVED", "Получен");
            states.Add("SENT", "Отправлен");
            states.Add("SIGNED", "Подписан");
            states.Add("SIGNING", "Зафиксирован (частично подписан)");
            states.Add("PROCESSING_ERROR", "ОШИБКА ОБРАБОТКИ");
            states.Add("HISTORY", "Предыдущая версия");
            
            if (System.IO.File.Exists("ref/states.txt"))
            {
                // The file, resolved against the current working directory, receives the built-in
                // table. The result replaces it, so entries in the file can add names or override
                // built-in ones.
                states = SimplePropertiesReader.readProperties("ref/states.txt",states);
            }
        }

        /// <summary>
        /// Абстрактное статическое преобразование состояния документа в вербальное описание.
        /// </summary>
        /// <param name="s">Состояние</param>
        /// <returns>Краткое описание</returns>
        public static String simpleVerboseState(String s)
        {
            try
            {
                String o;
                // An unknown state is returned as is. A null key makes TryGetValue throw, which is
                // caught, and s is returned.
                if (states.TryGetValue(s,out o)) return o;
                return s;
            }
            catch (Exception)
            {
                return s;
            }
        }

        /// <summary>
        /// Вычисление состояния документа и конвертация в человекопонятный вид на основе типа, кода, состояния и расширенного состояния.
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Описание статуса (розничное)</returns>
        public static String verboseState(IGenericArmDocument doc)
        {
            try
            {
                // Lookups go from most to least specific. For type "X", code "Y" and state "SENT",
                // the keys tried are "X_Y_SENT", "X_SENT", "SENT_" + extState, "SENT", and finally
                // the raw state.
                String s = doc.docType + "_" + doc.Code + "_" + doc.state;
                String o = "";

                if (states.TryGetValue(s,out o))
                    return o;
                s = doc.docType + "_" + doc.state;
                if (states.TryGetValue(s, out o)) return o;
                s = doc.state + "_" + doc.extState;
                if (states.TryGetValue(s, out o)) return o;

                if (states.TryGetValue(doc.state, out o)) return o;
                return doc.state;
            }
            catch (Exception)
            {
                return doc.state;
            }
            
               
            
        }

        #region Методы-перекрытия плагина
        public override string formatLine(object val, IGenericArmDocument doc)
        {
            // A state_extState entry wins here even over type-specific keys that verboseState
            // would try first.
            if (!string.IsNullOrWhiteSpace(doc.extState))
            {
                String k=doc.state + "_" + doc.extState;
                if (states.ContainsKey(k)) return states[k];
            }
            return verboseState(doc);
        }
        #endregion
    }
}
