namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Свойства полей форм документов: категория, под которой они видны в редакторе свойств.
    /// </summary>
    public static class CourierAcceptableProps
    {
        public const string CATEGORY_NAME = "Courier.NET";
    }
}
