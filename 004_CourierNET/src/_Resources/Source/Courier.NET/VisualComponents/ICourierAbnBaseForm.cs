using Courier.NET.DB;
using Courier.NET.engine;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Abonent counterpart of ICourierDocumentBaseForm: bind with init(engine), then edit modally;
    /// AbnType names the kind of abonent form.
    /// </summary>
    public interface ICourierAbnBaseForm
    {
        CourierEngine Engine { get; set; }

        /// <summary>
        /// привязка формы к движку
        /// </summary>
        /// <param name="engine"></param>
        void init(CourierEngine engine);

        /// <summary>
        /// модальное редактирование абонента или группы абонентов
        /// </summary>
        /// <returns></returns>
        bool edit(CourierAbonent abn);

        string AbnType { get; set; }
    }
}
