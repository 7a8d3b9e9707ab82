using MelveLin.engine;
using Courier.NET.DB;

namespace Courier.NET.engine {
    /// <summary>
    /// Both hooks fire after the database change, so the attachment row already exists or is
    /// already gone.
    /// </summary>
    public interface IDocumentPlugin:IGenericArmDocumentPlugin, IGenericDocPlugin {
        /// <summary>
        /// вызывется после удаления вложения в БД
        /// </summary>
        /// <param name="att"></param>
        void afterDeleteAttachment(CourierAttachment att);

        /// <summary>
        /// вызывается после вставки вложения в БД
        /// </summary>
        /// <param name="att"></param>
        void afterAddAttachment(CourierAttachment att);
    }
}
