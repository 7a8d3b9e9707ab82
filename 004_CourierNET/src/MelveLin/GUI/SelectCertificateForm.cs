/*
 * Lists the certificates of one X509 store in the inherited selection list. Each row shows owner,
 * issuer, expiry date and thumbprint, and carries the certificate object as its Tag. The show
 * methods first fill the list, then return either the single selected certificate or the checked
 * ones, or null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Выбор сертификатов из хранилища (личного, "Другие пользователи" и т.д.).
    /// </summary>
    public class SelectCertificateForm : SelectListItemForm
    {
        public SelectCertificateForm()
        {
            Text = "Выбор сертификата";
            Width = 700;
            fillColumns("Владелец", "Издатель", "Действует по", "Отпечаток");
        }

        /// <summary>Сертификаты хранилища; onlyValid - только действующие на сегодня.</summary>
        private void fillList(StoreName storeName, StoreLocation location, bool onlyValid)
        {
            list.Items.Clear();
            X509Store store = new X509Store(storeName, location);
            // The store is opened read-only, and the finally block closes it even if reading a
            // certificate throws.
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    // With onlyValid set, a certificate is skipped if the current local time is
                    // outside its NotBefore..NotAfter range, for example one that expired
                    // yesterday.
                    if (onlyValid && (cert.NotAfter < DateTime.Now || cert.NotBefore > DateTime.Now)) continue;
                    ListViewItem item = new ListViewItem(new[] { cert.GetNameInfo(X509NameType.SimpleName, false),
                        cert.GetNameInfo(X509NameType.SimpleName, true), cert.NotAfter.ToString("dd.MM.yyyy"), cert.Thumbprint });
                    item.Tag = cert;
                    list.Items.Add(item);
                }
            }
            finally
            {
                store.Close();
            }
        }

        public X509Certificate2 showSelectSingleDialog(StoreName storeName, StoreLocation location, bool onlyValid)
        {
            fillList(storeName, location, onlyValid);
            // Gives null on cancel or when the store yielded no rows.
            return selectItem() as X509Certificate2;
        }

        public List<X509Certificate2> showSelectMultipleDialog(StoreName storeName, StoreLocation location, bool onlyValid)
        {
            fillList(storeName, location, onlyValid);
            return selectItems<X509Certificate2>();
        }
    }
}
