namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Вкладки-копии, создаваемые из кода (CourierMultiTabPanel), а не дизайнером формы: страницы - MockUserControlXML.
    /// </summary>
    public class CourierCloneTabControlXML : CourierCloneTabControl
    {
        public CourierCloneTabControlXML()
        {
            templateType = typeof(MockUserControlXML);
        }
    }
}
