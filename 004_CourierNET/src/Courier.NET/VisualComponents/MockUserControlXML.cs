namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Страница вкладок-копий, создаваемых из кода (CourierCloneTabControlXML); PageTitle - заголовок страницы в списке вкладок.
    /// </summary>
    public class MockUserControlXML : CourierUserControl
    {
        public string PageTitle { get; set; }
    }
}
