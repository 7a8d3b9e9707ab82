namespace MelveLin.GUI
{
    /// <summary>
    /// Подсказки к ошибкам: что GUI должен сделать после показа ошибки (например, обновить оповещения).
    /// </summary>
    public static class ErrorHintsHelper
    {
        public class ErrorHint
        {
            public string Text;
            public bool IsAlertsRefreshNeeeded;
        }
    }
}
