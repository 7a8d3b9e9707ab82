using System.IO;
using System.Security.Cryptography.Pkcs;
using Courier.NET.DB;
using MelveLin.util;

namespace Courier.NET.engine
{
    /// <summary>
    /// Проверка подписи по содержимому (часть DefaultSignDocPlugin, которой не было среди исходников).
    /// </summary>
    public partial class DefaultSignDocPlugin
    {
        /// <summary>Проверяет подпись sign над содержимым content; при неверной подписи - исключение</summary>
        protected virtual void checkSignature(byte[] content, CourierSignature sign)
        {
            byte[] signContent = getSignatureContent(sign);
            if (signContent[0] == '<')
            {
                var data = SignedXmlCryptUtil.checkSignature(new MemoryStream(content), signContent, true);
                if (!data.IsCorrect) throw new System.Exception(data.errMsg);
                return;
            }
            SignedCms cms = new SignedCms();
            cms.Decode(signContent);
            if (cms.Detached) CryptUtils.checkDetachedSignStream(new MemoryStream(content), signContent);
            else CryptUtils.checkSignature(content, signContent, out cms);
        }
    }
}
