using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MelveLin.GUI;
using MelveLin.util;

using System.Xml;
using GostCryptography.Cryptography;
using System.Text.RegularExpressions;
using System.Net;
using MelveLin.mns;
using Courier.NET.DB;
using Courier.NET.GUI;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;
using MelveLin.engine;
using Courier.NET.Utils;
using MelveLin.transport;
using Courier.NET.engine;

namespace CourierNETLib.Utils
{
    /// <summary>
    /// тут будут собраны диагностические штуки - всякие заведомо ненужные, но временно полезные
    /// в дальнейшем они будут / не будут добавлены в программу
    /// </summary>
    public static class ExperimentalAndDiagUtils
    {
        private static Courier.NET.engine.CourierEngine engine { get { return Courier.NET.engine.CourierEngine.Instance; } }
        private static Courier.NET.GUI.CourierGUI gui { get { return Courier.NET.GUI.CourierGUI.Instance; } }
        /// <summary>
        /// пробует расшифровать enveloped xml из ПФР
        /// </summary>
        public static void decodePFRContainerWithAccountCerts()
        {
            //ключи шифрования нашей организации
            List<CourierCert> certs = engine.User.getCertificatesForCrypting();
            X509Certificate2Collection collection = new X509Certificate2Collection();
            foreach (CourierCert cert in certs)
            {
                X509Certificate2 cert2 = CryptUtils.getCertFromStore(cert.Thumbprint, StoreName.My,StoreLocation.CurrentUser);
                //не найден сертификат в хранилище
                if (cert2 == null)
                {
                    throw new Exception("Не удалось найти сертификат \"" + cert.OwnerFIO + " (" + cert.Thumbprint + ")\" в хранилище сертификатов \"Личные\" текущего пользователя.");
                }
                //нечем расшифровывать
                if (!cert2.HasPrivateKey) continue;
                //добавим сертификат к списку получателей шифрования
                collection.Add(cert2);
            }
            //выходим, если нечем расшифровывать
            if (collection.Count == 0)
            {
                gui.showWarningMessage("Не обнаружено ни одного валидного сертификата шифрования с привязкой к ключевому носителю!");
                return;
            }
            //открываем файл
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Выберите зашифрованный файл";
                dialog.Filter = "Файлы .enc|*.enc|Все файлы|*.*";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    //грузим (расшифровываем) файл в память
                    byte[] decrypted = CryptUtils.decrypt(File.ReadAllBytes(dialog.FileName), collection, out EnvelopedCms cms);
                    //сохраняем результат
                    string outfile = dialog.FileName;
                    outfile = outfile.EndsWith(".enc") ? outfile.Substring(0, outfile.LastIndexOf(".")) : outfile + ".decrypted";
                    File.WriteAllBytes(outfile, decrypted);
                    StringBuilder sb = new StringBuilder("Файл расшифрован. Информация о реципиентах:\r\n");
                    RecipientInfoEnumerator rie = cms.RecipientInfos.GetEnumerator();
                    //информация о получателях
                    while (rie.MoveNext())
                    {
                        RecipientInfo info = rie.Current;
                        sb.AppendLine(info.RecipientIdentifier.ToString());

                    }
                    //ПФР выдает еще и zip - посмотрим
                    if (outfile.EndsWith(".gz"))
                    {
                        MemoryStream ms1 = new MemoryStream(decrypted);
                        using (MemoryStream ms2 = new MemoryStream())
                        {
                            using (System.IO.Compression.GZipStream gz = new System.IO.Compression.GZipStream(ms1, System.IO.Compression.CompressionMode.Decompress))
                            {
                                gz.CopyTo(ms2);
                            }
                            decrypted = ms2.ToArray();
                        }
                        outfile = outfile.Substring(0, outfile.LastIndexOf("."));
                        File.WriteAllBytes(outfile, decrypted);
                    }
                    gui.showMessage(sb.ToString());
                }
            }
        }
        /// <summary>
        /// пробует проверить врученный изначально в СКБ подписанный xml
        /// </summary>
        public static void checkEnvelopedXmlSignature()
        {
            //открываем файл
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Выберите Xml-файл с подписью";
                dialog.Filter = "Файлы xml|*.xml";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.PreserveWhitespace = false;
                    doc.Load(dialog.FileName);
                    //тут у нас грузится настоящий файл

                    //проверка подписи
                    SignedXmlCryptUtil.XmlSignatureData xsd = SignedXmlCryptUtil.checkSignature(doc);
                    StringBuilder sb= new StringBuilder();
                    sb.AppendLine("Подпись (PreserveWhitespace = false): " + (xsd.IsCorrect ? "ВЕРНА" : "НЕВЕРНА"));

                    //грузим файл из массива байт одной строкой = иначе лажа
                    byte[] byttes = XmlUtil.getXmlByteArray(doc, Encoding.UTF8, false, " ");
                    byte[] byttes2 = XmlUtil.getXmlByteArray(doc, Encoding.UTF8, true, "  ");

                    //тест подписи из массива
                    doc = new XmlDocument();
                    doc.PreserveWhitespace = false;
                    doc.Load(new MemoryStream(byttes));
                    xsd = SignedXmlCryptUtil.checkSignature(doc);
                    sb.AppendLine("Подпись (PreserveWhitespace = false, одной строкой): " + (xsd.IsCorrect ? "ВЕРНА" : "НЕВЕРНА"));

                    doc = new XmlDocument();
                    doc.PreserveWhitespace = false;
                    doc.Load(new MemoryStream(byttes2));
                    xsd = SignedXmlCryptUtil.checkSignature(doc);
                    sb.AppendLine("Подпись (PreserveWhitespace = false, с форматированием): " + (xsd.IsCorrect ? "ВЕРНА" : "НЕВЕРНА"));


                    //грузим файл из файла с учетом форматирования = как должно быть
                    doc = new XmlDocument();
                    doc.PreserveWhitespace = true;
                    doc.Load(dialog.FileName);

                    //проверка подписи
                    xsd = SignedXmlCryptUtil.checkSignature(doc);
                    sb.AppendLine("Подпись (PreserveWhitespace = true): " + (xsd.IsCorrect ? "ВЕРНА" : "НЕВЕРНА"));
                    //грузим файл из массива байт одной строкой = иначе лажа
                    byttes = XmlUtil.getXmlByteArray(doc, Encoding.UTF8, false, " ");
                    byttes2 = XmlUtil.getXmlByteArray(doc, Encoding.UTF8, true, "  ");

                    //тест подписи из массива
                    doc = new XmlDocument();
                    doc.PreserveWhitespace = true;
                    doc.Load(new MemoryStream(byttes));
                    xsd = SignedXmlCryptUtil.checkSignature(doc);
                    sb.AppendLine("Подпись (PreserveWhitespace = true, одной строкой): " + (xsd.IsCorrect ? "ВЕРНА" : "НЕВЕРНА"));

                    doc = new XmlDocument();
                    doc.PreserveWhitespace = true;
                    doc.Load(new MemoryStream(byttes2));
                    xsd = SignedXmlCryptUtil.checkSignature(doc);
                    sb.AppendLine("Подпись (PreserveWhitespace = true, с форматированием): " + (xsd.IsCorrect ? "ВЕРНА" : "НЕВЕРНА"));

                    //результат
                    CourierGUI.Instance.showMessage(sb.ToString());
                }
            }
        }
        /// <summary>
        /// демо-функция расшифрования документа СФР при наличии имеющегося ключа расшифрования
        /// </summary>
        public static void decryptXmlFSS()
        {
            //открываем файл
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Выберите зашифрованный Xml-конверт СФР";
                dialog.Filter = "Файлы xml|*.xml";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.PreserveWhitespace = false;
                        doc.Load(dialog.FileName);

                        //загружаем файл в шифровальщик ГОСТов
                        GostCryptography.Xml.GostEncryptedXml decXML = new GostCryptography.Xml.GostEncryptedXml(doc);
                        //покажем получателя - должен быть таки наш
                        RennefenLogger.info("Получатель: " + decXML.Recipient);
                        //получим данные о EncryptedData
                        XmlNamespaceManager nsmng = new XmlNamespaceManager(doc.NameTable);
                        nsmng.AddNamespace("enc", "http://www.w3.org/2001/04/xmlenc#");
                        XmlNodeList list = doc.SelectNodes("//enc:EncryptedData", nsmng);

                        XmlElement elem = list[0] as XmlElement;

                        EncryptedData ed = new EncryptedData();
                        ed.LoadXml(elem);

                        verboseEncryptedXmlData(dialog.FileName, decXML, ed);
                        
                        //получим сертификаты
                        XmlNode node = doc.GetElementsByTagName("X509Certificate", "*")[0];
                        byte[] certBase = Convert.FromBase64String(node.InnerText);
                        X509Certificate2 cer = new X509Certificate2(certBase);
                        Dictionary<string, string> names = ASN1Parser.parse(cer.Subject);
                        RennefenLogger.info("Сертификат получателя. Отпечаток " + cer.Thumbprint + ", серийный номер " + cer.SerialNumber + " ФИО " + ASN1Parser.getName(names));

                        //возьмем сертификат из хранилища
                        cer = CryptUtils.getCertFromStore(cer.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
                        string docout = SignedXmlCryptUtil.DecryptXml(doc.OuterXml,cer);
                        CourierGUI.Instance.showMessage("Документ расшифрован и сохранен");

                        File.WriteAllText(dialog.FileName + ".decrypted" , docout);
                    }
                    catch (Exception ex)
                    {
                        CourierGUI.Instance.showErrorMessage("Ошибка расшифровки Encrypted Xml", ex);
                    }
                }
            }
        }

        /// <summary>
        /// диагностика информации о транспортной части шифрованного конверта Xml Enc
        /// </summary>
        /// <param name="encryptedData"></param>
        public static void verboseEncryptedXmlData(string filename, GostCryptography.Xml.GostEncryptedXml exml, EncryptedData encryptedData)
        {
            byte[] value = encryptedData.CipherData.CipherValue;
            var enumerator = encryptedData.KeyInfo.GetEnumerator();
            EncryptedKey encryptedKey = null;
            while (enumerator.MoveNext())
            {
                KeyInfoEncryptedKey enKey = enumerator.Current as KeyInfoEncryptedKey;
                if (enKey == null) continue;
                encryptedKey = enKey.EncryptedKey;
                if (encryptedKey == null)
                {
                    continue;
                }
                RennefenLogger.infoDevMode("Реципиент: " + encryptedKey.Recipient );
                KeyInfo kinfo = encryptedKey.KeyInfo;
                RennefenLogger.infoDevMode("Алгоритм: " + encryptedKey.EncryptionMethod?.KeyAlgorithm + ", размер ключа: " + encryptedKey.EncryptionMethod?.KeySize);
                RennefenLogger.infoDevMode("Кодировка: " + encryptedKey.Encoding);
                RennefenLogger.infoDevMode("===Свойства ключа==");
                foreach (EncryptionProperty ep in encryptedKey.EncryptionProperties)
                {
                    RennefenLogger.infoDevMode(ep.Id + ": " + ep.Target);
                }

                var e2 = kinfo.GetEnumerator();
                while (e2.MoveNext())
                {
                    KeyInfoX509Data x509d = e2.Current as KeyInfoX509Data;
                    if (x509d == null) continue;
                    foreach (object c in x509d.Certificates)
                    {
                        RennefenLogger.infoDevMode("Серт получателя: " + c.ToString());
                    }
                }
                break;
            }
            GostCryptography.Asn1.Common.GostKeyExchange ke = new GostCryptography.Asn1.Common.GostKeyExchange();
            ke.Decode(encryptedKey.CipherData.CipherValue);
            File.WriteAllBytes(filename + ".parameters", encryptedKey.CipherData.CipherValue);
            RennefenLogger.infoDevMode($"Длина TransportData: {encryptedKey.CipherData.CipherValue.Length}, данные: {getHex(encryptedKey.CipherData.CipherValue)}");
            RennefenLogger.infoDevMode($"Mode: {exml.Mode}, Padding: {exml.Padding}");
            RennefenLogger.infoDevMode("Mac: " + getHex(ke.SessionEncryptedKey.Mac) + ", UKM: " + getHex(ke.SessionEncryptedKey.Ukm));
            RennefenLogger.infoDevMode("KeyAlgorithm: " + encryptedKey.EncryptionMethod.KeyAlgorithm + ", PublicKeyParamSet: " + ke.TransportParameters.PublicKeyParamSet + ", TransportParameters.EncryptionParamSet: " + ke.TransportParameters.EncryptionParamSet + ", EncryptionParamSet: " + ke.TransportParameters.EncryptionParamSet + ", SessionEncryptedKey.EncryptionParamSet: " + ke.SessionEncryptedKey.EncryptionParamSet);
            String sessionKeyBase64 = System.BitConverter.ToString(ke.SessionEncryptedKey.EncryptedKey).Replace("-", " ");
            RennefenLogger.infoDevMode("SessionKey: " + sessionKeyBase64);
            String pubKeyBase64 = System.BitConverter.ToString(ke.TransportParameters.PublicKey).Replace("-", " ");
            RennefenLogger.infoDevMode("PublicKey: " + pubKeyBase64);
        }

        private static String getHex(byte[] content)
        {
            return System.BitConverter.ToString(content).Replace("-", " ");
        }
        /// <summary>
        /// проверка и расшифровка шифронакета PKCS7
        /// </summary>
        public static void checkAndDecryptPKCS7()
        {
            string[] files = GenericArmGUI.showMultiselectOpenFileDlg("Выберите файлы с зашифрованными данными", "Все файлы|*.*");
            foreach(string fname in files)
            {
                checkAndDecryptPKCS7(fname);
            }
        }
        public static void checkAndDecryptPKCS7(string fname)
        {
            StringBuilder sb = new StringBuilder(Path.GetFileName(fname) + "\r\n");
            try
            {
                //читаем зашифрованный массив
                byte[] rawData = File.ReadAllBytes(fname);
                //разбираем шифронакет
                EnvelopedCms enveloped = new EnvelopedCms();

                enveloped.Decode(rawData);
                sb.AppendLine(CryptUtils.verboseInfoForEncryptedContainer(enveloped));

                //попробуем провести расшифровку зажигалкой
                RecipientInfo recInfo = null;

                enveloped.Decrypt();
                File.WriteAllBytes(fname + ".decoded", enveloped.ContentInfo.Content);

            }
            catch (Exception ex)
            {
                RennefenLogger.error("Ошибка разбора контейнера или расшифровки", ex);
                sb.AppendLine("ОШИБКА: " + ex.Message);
            }
            string msg = sb.ToString();
            MessageBox.Show(msg);
            RennefenLogger.info(msg);
        }
        /// <summary>
        /// проверка отсоединенной ЭЦП PKCS7
        /// </summary>
        public static void checkDetachedPKCS7Signature()
        {
            string fData = GenericArmGUI.showOpenFileDlg("Выберите файл с данными", "Все файлы|*.*");
            if (String.IsNullOrEmpty(fData)) return;
            string fsign = GenericArmGUI.showOpenFileDlg("Выберите файл с отсоединенной ЭЦП pkcs7", "Файлы ЭЦП|*.*");
            if (String.IsNullOrEmpty(fsign)) return;
            SignedCms signed = new SignedCms(new ContentInfo(File.ReadAllBytes(fData)), true);
            signed.Decode(File.ReadAllBytes(fsign));
            checkAndVerboseSignature(signed);
        }

        /// <summary>
        /// проверка присоединенной ЭЦП
        /// </summary>
        public static void checkAttachedPKCS7Signature()
        {
            string fsign = GenericArmGUI.showOpenFileDlg("Выберите файл с данными и присоединенной ЭЦП pkcs7", "Файлы ЭЦП|*.*");
            if (String.IsNullOrEmpty(fsign)) return;
            SignedCms signed = new SignedCms();
            signed.Decode(File.ReadAllBytes(fsign));
            checkAndVerboseSignature(signed);
        }

        /// <summary>
        /// проверка и показ информации по ЭЦП PKCS7
        /// </summary>
        /// <param name="cms"></param>
        public static void checkAndVerboseSignature(SignedCms cms)
        {
            StringBuilder sb = new StringBuilder("Сертификаты:\r\n");
            X509Certificate2Enumerator e = cms.Certificates.GetEnumerator();
            X509Certificate2 cert;
            while (e.MoveNext())
            {
                cert = e.Current;
                sb.AppendLine(cert.Thumbprint + " " + cert.Subject);
            }
            sb.AppendLine("Подписанты:");
            //выводим данные о подписантах
            SignerInfoEnumerator sie = cms.SignerInfos.GetEnumerator();
            while (sie.MoveNext())
            {
                SignerInfo info = sie.Current;
                string name = info.SignerIdentifier.Value.ToString();
                if (info.SignerIdentifier.Value is X509IssuerSerial)
                {
                    X509IssuerSerial serial = (X509IssuerSerial)info.SignerIdentifier.Value;
                    name = serial.SerialNumber + " " + serial.IssuerName;
                }
                sb.AppendLine(info.SignerIdentifier.Type.ToString() + " " + name);
                //вывод информации о подписанных атрибутах
                CryptographicAttributeObjectEnumerator sattr = info.SignedAttributes.GetEnumerator();
                while (sattr.MoveNext())
                {
                    CryptographicAttributeObject sa = sattr.Current;
                    string vals = "";
                    AsnEncodedDataEnumerator vse = sa.Values.GetEnumerator();
                    while (vse.MoveNext())
                    {
                        AsnEncodedData val = vse.Current;
                        vals += val.Format(true) + "; ";
                    }
                    sb.AppendLine("Подп. атрибут: " + sa.Oid.Value + " " + vals);
                }

            }
            //проверка
            try
            {
                sb.AppendLine("Сверка хэш-суммы:");
                cms.CheckHash();
                sb.AppendLine("OK");

            }
            catch (Exception ex)
            {
                sb.AppendLine("ОШИБКА: " + ex.Message);
                RennefenLogger.error("Ошибка проверки хэшсуммы", ex);
            }
            //проверка подписи с игнором проблем с сертификатом
            try
            {
                sb.AppendLine("Проверка подписи:");
                cms.CheckSignature(true);
                sb.AppendLine("OK");
                //проверка сертификатов
                try
                {
                    sb.AppendLine("Проверка сертификатов:");
                    cms.CheckSignature(false);
                    sb.AppendLine("OK");
                }
                catch (Exception ex) {
                    sb.AppendLine("ОШИБКА: " + ex.Message);
                    RennefenLogger.error("Ошибка проверки сертификатов", ex);
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("ОШИБКА: " + ex.Message);
                RennefenLogger.error("Ошибка проверки подписи", ex);
            }
            sb.AppendLine($"Версия: {cms.Version} тип содержимого: {cms.ContentInfo.ContentType.FriendlyName}");
            CourierGUI.Instance.showMessage(sb.ToString());
        }
        /// <summary>
        /// вытаскивает из ЭЦП PKCS7 сертификаты и записывает в папку (напр для отправки в СЭВ 2 с ЭЦП Актива/ФСБ)
        /// </summary>
        public static void extractCertsFromPKCS7Signature()
        {
            string fsign = GenericArmGUI.showOpenFileDlg("Выберите файл ЭЦП pkcs7", "Файлы ЭЦП|*.sgn*;*.sign");
            if (String.IsNullOrEmpty(fsign)) return;
            SignedCms signed = new SignedCms();
            signed.Decode(File.ReadAllBytes(fsign));
            string info = "";
            //выводим данные о подписантах
            X509Certificate2Enumerator sie = signed.Certificates.GetEnumerator();
            while (sie.MoveNext())
            {
                X509Certificate2 cert = sie.Current;
                string path = Path.GetDirectoryName(fsign);
                File.WriteAllBytes(Path.Combine(path, cert.Thumbprint + ".cer"), cert.RawData);
                info += cert.Thumbprint + " " + cert.Subject + "\r\n";
            }
            CourierGUI.Instance.showMessage("Сертификаты успешно сохранены:\r\n" + info);
        }
        /// <summary>
        /// подпись с возможностью работы с файлом потоком
        /// </summary>
        public static void streamingCryptoTest()
        {
            string fname = GenericArmGUI.showOpenFileDlg("Выберите файл для подписи", "Все файлы|*.*");
            if (String.IsNullOrEmpty(fname)) return;

            CourierCert cert = engine.LocalOrganization.getMyCertificatesForCrypting()[0];
            X509Certificate2 cert2 = CryptUtils.getCertFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
            if (!cert2.HasPrivateKey) throw new Exception("У сертификата нет закрытого ключа!");
            StreamSignHelper sh = new StreamSignHelper();
            sh.detached = true;
            using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
            {
                using (FileStream os = new FileStream(fname + ".sign", FileMode.OpenOrCreate, FileAccess.Write))
                {
                    sh.Encode(cert2, fs, os, true);
                }
            }
            gui.showMessage("Подпись сформирована!");
            using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
            {
                using (FileStream os = new FileStream(fname + ".sign", FileMode.Open, FileAccess.Read))
                {
                    sh.Decode(fs, os);
                }
            }
            gui.showMessage("Подпись проверена по-новому! Засеките потребление памяти перед проверкой по-старому!");
            SignedCms scms = null;
            CryptUtils.checkSignature(File.ReadAllBytes(fname), File.ReadAllBytes(fname + ".sign"), out scms);
            gui.showMessage("Подпись проверена по-старому!");
        }
        /// <summary>
        /// отображает цепочку сертификатов и инфу о ее валидности
        /// </summary>
        public static void showCertChain()
        {
            string fname = GenericArmGUI.showOpenFileDlg("Выберите сертификат", "Файлы сертификатов|*.cer");
            if (String.IsNullOrEmpty(fname)) return;
            X509Certificate2 cert = new X509Certificate2(fname);
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            if (!chain.Build(cert))
            {
                gui.showWarningMessage("Не удалось построить цепочку издателей невалидна (не удалось построить полностью)");
            }
            StringBuilder sb = new StringBuilder("Участники цепочки\r\n");
            X509ChainElementEnumerator e = chain.ChainElements.GetEnumerator();
            while (e.MoveNext())
            {
                X509ChainElement el = e.Current;
                sb.AppendLine(el.Certificate.Subject);
                //СКАД ФСБ, VandA ставят OIDы согласно спеке на ГОСТ 2012
                Oid oid = new Oid("1.2.643.3.131.1.1");
                sb.AppendLine(oid.FriendlyName);
                oid = new Oid("1.2.643.3.131.1.1!5");
                sb.AppendLine(oid.FriendlyName);
                sb.AppendLine(el.Certificate.SubjectName.Format(true));
            }

            gui.showMessage(sb.ToString());
        }
        /// <summary>
        /// проверка xml на валидность по xsd
        /// </summary>
        public static void checkByXSD()
        {
            string xmlFile = GenericArmGUI.showOpenFileDlg("Выберите XML-файл для парсинга", "XML-файлы|*.xml");
            if (String.IsNullOrEmpty(xmlFile)) return;
            string xsdFile = GenericArmGUI.showOpenFileDlg("Выберите XSD-файл", "XML-файлы|*.xsd");
            if (String.IsNullOrEmpty(xsdFile)) return;
            List<string> errors = XmlUtil.xsdCheck(new FileStream(xmlFile, FileMode.Open, FileAccess.Read), xsdFile, null);
            if (errors.Count == 0) gui.showMessage("Ошибок не найдено!");
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in errors)
                {
                    sb.AppendLine(s);
                }
                gui.showErrorMessage(sb.ToString());
            }
        }

        /// <summary>
        /// проба разбора на фильтрующем пассивном SAX парсере - с фильтром Баланс
        /// </summary>
        public static void testFilteringSAXParser()
        {
            string fname = GenericArmGUI.showOpenFileDlg("Выберите файл НБО для парсинга","Все файлы|NO_*.xml");

            MNSXmlFileHeaderInfo hinfo = new MNSXmlFileHeaderInfo(Application.StartupPath + "/XDesc");
            //грузим заголовок файла
            hinfo.parse(fname);

            IXMLFilterPlugin plugin = engine.PluginsManager.getXmlFilterDocPlugin("NALOGXML534", hinfo.KND, hinfo.Version);

            if (plugin != null)
            {
                //Форма фильтрации почти наверняка  IXMLFilterPlugin - стандартный плагин - дефолтная сборка форм фильтрации
                if (!plugin.showFilterForm()) return;
            }
            //для примера заюзаем наш обобщенный плагин без платформ и иных зловредных штук
            //он просто фильтрует теги с указанными именами как им покажется нужным
            plugin = new DefaultXmlFilterPlugin2();
            (plugin as DefaultXmlFilterPlugin2).filterableTagName = "Баланс";
            //парсим
            XmlDocument xmlRes = new XmlTagFilterUtil().filterXmlTags1(fname, plugin as IXMLFilterPlugin2, null);
            //сохранение с CP1251
            byte[] data = XmlUtil.saveIn1251(xmlRes);
            File.WriteAllBytes("d:\\parsed.xml", data);
            gui.showMessage("Разбор завершен!");

        }

        /// <summary>
        /// отправляет файл с расширением .ef4 (формат фонда) на сайт СФР
        /// </summary>
        public static void sendFSSContainer()
        {
            //регистрационный номер СФР
            string regNum = engine.getSetting("FSS", "RegNum");
            
            string filename = GenericArmGUI.showOpenFileDlg("Выберите шифрованный контейнер СФР", "Файлы СФР|" + regNum + "_????_??.ef4");
            if (String.IsNullOrEmpty(filename)) return;//отказ от выбора файла

            string url = engine.getSetting("FSS", "FSSSite") + "/uploadfile";

            GenericArmGUI.showProgressForm("Отправка файла на сайт СФР", -1);

            byte[] file = File.ReadAllBytes(filename);

            try
            {
                WebResponse resp = FSSUtils.sendMultipartHTTPPost(filename, url, file);

                GenericArmGUI.showProgressForm("Получение ответа СФР", -1);

                Stream stream = resp.GetResponseStream();

                string fileName = GenericArmEngine.TempPath + Path.DirectorySeparatorChar + "answer.html";
                string s = "";

                using (MemoryStream ms = new MemoryStream())
                {
                    while (true)
                    {
                        int b = stream.ReadByte();
                        if (b == -1) break;
                        ms.WriteByte((byte)b);
                    }
                    s = Encoding.UTF8.GetString(ms.ToArray());
                }

                Regex regex = new Regex(@"\d{2,8}-\d{2,8}(-\d{2,12})*");

                MatchCollection matches = regex.Matches(s);

                //На сайте указаны разные ID, находим самый длинный
                int i = 0;
                s = "";
                foreach (Match match in matches)
                {
                    if (i < match.Value.Length)
                    {
                        s = match.Value;
                        i = s.Length;
                    }
                }
#if !DEBUG
                GenericArmGUI.hideProgressForm();
#endif
                gui.showMessage("Файл, наверное, отправлен:) Идентификатор, вытащенный из страницы - " + s);
                gui.openUrl(engine.getSetting("FSS", "FSSSite") + "/fss/statusreport?service=3&id=" + s);
            }
            catch (Exception ex)
            {
#if !DEBUG
                GenericArmGUI.hideProgressForm();
#endif
                gui.showErrorMessage("Ошибка загрузки: " + ex.Message);
            }
        }

        /// <summary>
        /// проба преобразования с помощью xslt
        /// </summary>
        public static void transformWithXSLT()
        {
            string fname = GenericArmGUI.showOpenFileDlg("Выберите xml-файл","XML-файл|*.xml");
            if (String.IsNullOrEmpty(fname)) return;
            string xsname = GenericArmGUI.showOpenFileDlg("Выберите xsl-файл", "XSLT-файл|*.xsl|XSLT-Saxon файл|*.saxon");
            if (String.IsNullOrEmpty(xsname)) return;
            string outfile = GenericArmGUI.showSaveFileDlg();
            if (String.IsNullOrEmpty(outfile)) return;

            //для компилированныхх (может сработать только если сначала компилить - а ее как-то не очень ProcessXsl или не очень ее понимает)
            if (xsname.ToLower().EndsWith(".saxon"))
            {
                XsltUtils.transformCompiledFile(fname, null, File.ReadAllBytes(xsname), outfile);
            }
            else
            {
                XsltUtils.transformToFile(fname, File.ReadAllBytes(xsname), outfile);
            }

            gui.showMessage("Преобразование выполнено!");
        }
        /// <summary>
        /// готовит контейнер для отправки в фонд
        /// </summary>
        public static void prepareFSSContainer()
        {
            //регистрационный номер СФР
            string regNum = engine.getSetting("FSS", "RegNum");

            string filename = GenericArmGUI.showOpenFileDlg("Выберите файл СФР", "Файлы СФР|" + regNum + "_????_?.xml");
            if (String.IsNullOrEmpty(filename)) return;//отказ от выбора файла

            byte[] file = File.ReadAllBytes(filename);

            X509Certificate2 cert;
            CourierCert cc = Courier.NET.engine.CourierEngine.Instance.LocalOrganization.chooseCryptCertForSignFromMY(out cert);

            //готовим файл
            byte[] tmpOut = FSSUtils.prepareContainer(file, cert, engine.getSetting("FSS", "Cert"));

            File.WriteAllBytes(Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + ".ef4", tmpOut);

            gui.showMessage("Файл сохранен в подкаталог crypted!");

        }
    }
}
