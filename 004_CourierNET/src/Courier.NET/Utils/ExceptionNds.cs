using System;

namespace Courier.NET.Utils
{
    /// <summary>Ошибка обработки файла НДС (сообщение - для пользователя)</summary>
    public class ExceptionNds : Exception
    {
        public ExceptionNds(string message) : base(message) { }
    }
}
