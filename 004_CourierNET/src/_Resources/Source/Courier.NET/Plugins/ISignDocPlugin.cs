using CourierNETLib;
using Courier.NET.DB;
using com.cryptopro.plugin.courier;
using System.Windows.Forms;
using Evrenia.NDS2.App.Func;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;
using CourierNETLib.GUI;
using CourierNETLib.VisualComponents;
using MelveLin.engine;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface ISignDocPlugin:IGenericDocPlugin
    {

        /// <summary>
        /// проверяет наличие подписей
        /// </summary>
        /// <returns></returns>
        bool checkSignaturesSet();
        
        /// <summary>
        /// верифицирует подписи, сообщает о неудаче, а при проигрывании - бросает исключение
        /// </summary>
        void checkSignatures();

        int getSignatureFlags();
        
        /// <summary>
        /// накладывает подпись указанным ключом
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        bool sign(CourierCert cert);

        /// <summary>
        /// очищает содержимое подписывающих полей, сохраняя поток
        /// </summary>
        /// <returns></returns>
        bool unsign();

        /// <summary>
        /// проверяет подписи и выдает сообщение - при обнаружении проблемы
        /// </summary>
        void checkAndShowDocSignatures();

    }
}
