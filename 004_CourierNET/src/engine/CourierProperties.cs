using System.Collections.Generic;
using Courier.NET.DB;

namespace Courier.NET.engine
{
    /// <summary>
    /// получение данных о курьере.
    /// Может быть использован в плагине
    /// </summary>
    public class CourierProperties
    {
        public const string ABN_NAME = "ABN_NAME";
        public const string ABN_CODE = "ABN_CODE";
        public const string USER_LOGIN = "USER_LOGIN";
        public const string USER_NAME = "USER_NAME";
        public const string USER_POSITION = "USER_POSITION";


        /// <summary>
        /// перечень покрываемых свойств
        /// </summary>
        private Dictionary<string, string> props = new Dictionary<string, string>();
        /// <summary>
        /// текущий движок Курьера
        /// </summary>
        private CourierEngine engine = null;

        /// <summary>
        /// конструктор
        /// </summary>
        public CourierProperties()
        {
            // Values are copied once here; later changes to the engine's organization or user are
            // not reflected. LocalOrganization and User must already be set.
            engine = CourierEngine.Instance;
            CourierAbonent locOrg = engine.LocalOrganization;
            props[ABN_NAME] = locOrg.Name;
            props[ABN_CODE] = locOrg.code;
            props[USER_LOGIN] = engine.User.login;
            props[USER_NAME] = engine.User.name;
            props[USER_POSITION] = engine.User.position;
        }

        public string this[string key]
        {
            get { return getProperty(key); }
            set { setProperty(key, value); }
        }



        /// <summary>
        /// получить значение свойства
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns>Строковое значение свойства</returns>
        public string getProperty(string key)
        {
            // Throws KeyNotFoundException for a key that was neither preset nor set earlier.
            return props[key];
        }


        /// <summary>
        /// Установка значения свойства
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Строковое значение свойства</param>
        public void setProperty(string key, string value)
        {
            // Overwrites a preset value or adds a new key.
            props[key] = value;
        }

    }
}
