using System;

namespace MelveLin.util
{
    /// <summary>Ожидаемая ошибка, текст которой показывается пользователю как есть; Level - INFO, WARN или ERROR</summary>
    public class RegularExceptionWithMessage : Exception
    {
        public string Level { get; private set; }

        public RegularExceptionWithMessage(string message, string level = "ERROR") : base(message)
        {
            Level = level;
        }
    }
}
