using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace MelveLin.util
{
    /// <summary>подпись CMS содержимого потока в поток подписи и её проверка (через CryptUtils)</summary>
    public class StreamSignHelper
    {
        /// <summary>отделённая подпись (иначе - присоединённая, с содержимым)</summary>
        public bool detached = true;

        public void Encode(X509Certificate2 cert, Stream content, Stream signOut, bool closeOutput)
        {
            SignedCms cms;
            byte[] sign = CryptUtils.sign(CryptUtils.readAll(content), cert, out cms, detached);
            signOut.Write(sign, 0, sign.Length);
            if (closeOutput)
                signOut.Close();
        }

        /// <summary>проверка подписи из потока sign под содержимым content; неверная - CryptographicException</summary>
        public void Decode(Stream content, Stream sign)
        {
            SignedCms cms;
            CryptUtils.checkSignature(CryptUtils.readAll(content), CryptUtils.readAll(sign), out cms);
        }
    }
}
