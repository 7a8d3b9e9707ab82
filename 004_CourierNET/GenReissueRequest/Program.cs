// Утилита формирования запроса на перевыпуск сертификата (её вызывает CertRequestForm.startCerGenUtil):
//   GenReissueRequest.exe <cer_<отпечаток>.xml> <request_<отпечаток>.xml> [-offcc|-offccfat] [-setbin]  (ключи - режимы КриптоПро, здесь без действия)
// По файлу generateReissueRequest (thumb, certificate) создаёт новый закрытый ключ (key_<отпечаток>.pem рядом с выходным файлом -
// ключевой носитель) и запрос PKCS#10 с именем владельца перевыпускаемого сертификата (openssl x509 -x509toreq), подписывает
// запрос сертификатом, который перевыпускается (его закрытый ключ - в хранилище "Личные"), и пишет reissueRequest: name, extName
// (носитель нового ключа) и signedRequest (CMS в base64). При ошибке - код возврата 1 и errorMessage в выходном файле.
using MelveLin.util;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace GenReissueRequest
{
    static class Program
    {
        static int Main(string[] args)
        {
            XmlDocument result = new XmlDocument();
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(args[0]);
                string thumb = request.GetElementsByTagName("thumb")[0].InnerText, dir = Path.GetDirectoryName(Path.GetFullPath(args[1]));
                X509Certificate2 old = CryptUtils.getCertFromStore(thumb, StoreName.My, StoreLocation.CurrentUser);
                if (old == null || !old.HasPrivateKey)
                    throw new Exception("Сертификат " + thumb + " с закрытым ключом не найден в хранилище \"Личные\"");
                string key = Path.Combine(dir, "key_" + thumb + ".pem"), cer = Path.Combine(dir, "old_" + thumb + ".cer"), req = Path.Combine(dir, "req_" + thumb + ".p10");
                File.WriteAllBytes(cer, old.RawData);
                openssl("genrsa -out \"" + key + "\" 2048");
                openssl("x509 -x509toreq -inform DER -in \"" + cer + "\" -signkey \"" + key + "\" -out \"" + req + "\"");
                SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(req)), false);
                cms.ComputeSignature(new CmsSigner(old));
                XmlNode root = XmlUtil.AppendNode(result, "reissueRequest");
                XmlUtil.AppendNode(root, "name", key);
                XmlUtil.AppendNode(root, "extName", Path.GetFileName(key));
                XmlUtil.AppendNode(root, "signedRequest", Convert.ToBase64String(cms.Encode()));
                result.Save(args[1]);
                Console.WriteLine("Запрос на перевыпуск сертификата " + thumb + " сформирован: " + args[1]);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                result.RemoveAll();
                XmlUtil.AppendNode(XmlUtil.AppendNode(result, "result"), "errorMessage", ex.Message);
                result.Save(args[1]);
                return 1;
            }
        }

        static void openssl(string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("openssl " + arguments + ": " + err);
            }
        }
    }
}
