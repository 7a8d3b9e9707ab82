/*
 * Checks every signature of a document with the document's sign plug-in and lists one row per
 * signer, showing the thumbprint and the outcome. All checks are done before the dialog opens.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;

namespace Courier.NET.GUI
{
    /// <summary>Проверка подписей документа: по строке на подпись (ФИО, отпечаток, результат проверки)</summary>
    public class CheckSignaturesForm : Form
    {
        readonly ListView list = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };

        public CheckSignaturesForm()
        {
            Text = "Проверка подписей";
            Width = 700; Height = 300;
            StartPosition = FormStartPosition.CenterParent;
            list.Columns.Add("Подписант", 200);
            list.Columns.Add("Отпечаток", 200);
            list.Columns.Add("Результат", 260);
            Controls.Add(list);
            Button close = new Button { Text = "Закрыть", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(close);
            CancelButton = close;
        }

        public void ShowAndCheck(CourierDocument document)
        {
            // The plug-in is looked up for this document and cast with as to DefaultSignDocPlugin.
            DefaultSignDocPlugin plugin = CourierEngine.Instance.PluginsManager.getSignDocPlugin(document) as DefaultSignDocPlugin;
            foreach (CourierSignature sign in document.getSignatures())
            {
                string result;
                // Each signature is checked on its own; an exception becomes that row's result
                // text, and the remaining signatures are still checked.
                try
                {
                    X509Certificate2 cert = plugin.checkSignatureAndVerboseCert(sign, true);
                    // The expiry date is appended only when a certificate comes back.
                    result = "Подпись верна" + (cert == null ? "" : ", сертификат до " + cert.NotAfter.ToShortDateString());
                }
                catch (Exception ex) { result = "Ошибка: " + ex.Message; }
                list.Items.Add(new ListViewItem(new[] { sign.FIO, sign.CertThumbprint, result }));
            }
            ShowDialog();
        }
    }
}
