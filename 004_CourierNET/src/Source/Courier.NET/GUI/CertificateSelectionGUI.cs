using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.GUI;

namespace Courier.NET {
    /// <summary>
    /// загрузка сертификата
    /// </summary>
    /// <param name="listItem"></param>
    /// <param name="cert"></param>
    /// <param name="x509Cert"></param>
    /// <returns></returns>
    public delegate bool LoadCertHandler(ListViewItem listItem, CourierCert cert, X509Certificate2 x509Cert);
}
