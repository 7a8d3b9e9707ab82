namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// событие проверки поля - с доп. кастомной проверкой
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="errorMessage"></param>
    public delegate bool CheckFieldEventHandler(object sender, out string errorMessage);
}
