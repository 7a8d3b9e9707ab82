/*
 * Finds licence files for an account in the Licenses folder under the startup directory, reverses
 * a byte-wise XOR transform on them, and parses the PKCS#7 signed content into LicenseInfo.
 * checkLicense takes the date-valid licences from findActiveLicenses and filters them again by the
 * engine's local organization, by product edition and by signature. It stores the licence with the
 * latest end date in CourierEngine.currentLicense. The signature step verifies the CMS signature
 * and then requires the first certificate's thumbprint to be in a fixed list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using CourierLicenseChecker;
using System.Security.Cryptography;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.GUI;
using Courier.NET.Utils;
using Courier.NET.engine;
using Courier.NET.DB;

namespace CourierLicenseChecker
{
    public class LicenseTesterPKI
    {
        public const string STANDARD_EDITION = "STANDARD";
        public const string CORPORATE_EDITION = "CORPORATE";

        //лицензия на отчет или лицензия на JALTAREL/ПАК Курьер
        public const string RENNEFEN_OTCHET = "PRIRAREN ОТЧЁТ";
        public const string GKK = "JALTAREL Курьер Корпорация";

        /// <summary>
        /// Lower-case certificate thumbprints; checkLicenseSignature lower-cases the thumbprint
        /// before looking it up here.
        /// </summary>
        private static List<string> KNOWN_SIGNERS = new List<string>()
        {"7e377fe47b64cb65e487da14032131d91e4ff3c5",
         "a64c595786e7170df742894ab30a151e35efadad"
        };
        private const string MSG_SUFFIX = "\r\n(На данный момент, это не сказывается на функционале ПО)";

        /// <summary>
        /// Проверяет наличие одной или нескольких действующих лицензий
        /// для организации-источника данных
        /// в каталоге Licenses
        /// Задает значение параметра Engine, отвечающего за текущую лицензию
        /// </summary>
        /// <returns></returns>
        public static List<LicenseInfo> findActiveLicenses(CourierAbonent abn, DateTime? onDate = null)
        {
            if (onDate == null) onDate = DateTime.Now;
            DateTime licTime = (DateTime)onDate;
            List<LicenseInfo> activeLics = new List<LicenseInfo>();
            string licPath = Application.StartupPath + "\\Licenses";

            if (!Directory.Exists(licPath))
            {
                // DirectoryInfo.GetFiles throws on a missing folder, so the folder is created
                // first.
                Directory.CreateDirectory(licPath);
            }

            DirectoryInfo dirInfo = new DirectoryInfo(licPath);

            // File names must match KO_<type>_<code>_*.lic. Files are decoded and parsed here but
            // their signatures are not verified, and a decoding or parsing error only skips that
            // file.
            FileInfo[] licFiles = dirInfo.GetFiles("KO_" + abn.type + "_" + abn.code + "_*.lic");
            foreach (FileInfo licFile in licFiles)
            {
                try
                {
                    SignedCms cms = new SignedCms();
                    byte[] buffer = LicenseInfo.transform(File.ReadAllBytes(licFile.FullName));
                    cms.Decode(buffer);

                    LicenseInfo li = new LicenseInfo(cms.ContentInfo.Content);
                    if (checkLicenseAgainstAbonent(li, abn, licTime))
                    {
                        li.FileName = licFile.FullName;
                        activeLics.Add(li);
                        MelveLin.util.RennefenLogger.infoDevMode("Найдена подходящая лицензия " + licFile.Name);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    MelveLin.util.RennefenLogger.infoDevMode("Ошибка проверки лицензии: " + ex.Message);
                }
            }
            return activeLics;
        }
        /// <summary>
        /// конкретная лицензия проверенная против организации abn на окончание на проверяемую дату licDate
        /// </summary>
        /// <param name="li"></param>
        /// <param name="licDate"></param>
        /// <returns></returns>
        public static bool checkLicenseAgainstAbonent(LicenseInfo li, CourierAbonent abn, DateTime licDate)
        {
            if (checkLicenseAgainstAbonent(li, abn))
            {
                if (li.From.Date < licDate && li.To.Date.AddDays(1) > licDate)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// просто проверка лицензии против абонента по коду, типу и ИНН
        /// </summary>
        /// <param name="li"></param>
        /// <param name="abn"></param>
        /// <returns></returns>
        public static bool checkLicenseAgainstAbonent(LicenseInfo li, CourierAbonent abn)
        {
            return abn.type == li.AbnType && abn.code == li.AbnCode && li.AbnSubjIdentifier.Equals(abn.subjectIdentifier, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// CheckSignature(true) verifies only the signature against the certificates in the
        /// message; it does not validate the certificate chain.
        /// </summary>
        static void checkSignature(byte[] signature, out SignedCms cms)
        {
            cms = new SignedCms();
            cms.Decode(signature);
            cms.CheckSignature(true);
        }

        /// <summary>
        /// Reads and decodes the file again instead of reusing the parsed licence. Any exception,
        /// including a failed signature check, is logged and gives false.
        /// </summary>
        public static bool checkLicenseSignature(string filename)
        {
            try
            {
                byte[] buffer = File.ReadAllBytes(filename);
                byte[] transBuff = LicenseInfo.transform(buffer);

                SignedCms sc;
                checkSignature(transBuff, out sc);

                // Only the first certificate carried in the message is compared; an unknown
                // thumbprint is also shown to the user.
                if (!KNOWN_SIGNERS.Contains(sc.Certificates[0].Thumbprint.ToLower()))
                {
                    MessageBox.Show(sc.Certificates[0].Thumbprint + " не найден в списке доверенных");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MelveLin.util.RennefenLogger.infoDevMode("Ошибка проверки лицензии: " + ex.Message);
            }
            return false; //не прошла проверку подписи, на всякий случай
        }

        /// <summary>
        /// XORs each byte with the low byte of a key that is multiplied by 257 modulo 99991 before
        /// each byte. The key sequence depends only on position, so applying the method twice
        /// restores the input. The array is changed in place, and the same array is returned.
        /// </summary>
        public static byte[] transform(byte[] buffer)
        {
            long key = 300172;
            for (int i = 0; i < buffer.Length; i++)
            {
                key = key * 257 % 99991;
                buffer[i] = (byte)((byte)buffer[i] ^ (byte)(key & 0xFF));
            }
            return buffer;
        }

        /// <summary>
        /// вызывается при загрузке Курьера
        /// для выявления активной на дату БС лицензии
        /// Устанавливает значение engine (нужно и для статистики)
        /// </summary>
        /// <param name="abn"></param>
        /// <param name="checkLicDate"></param>
        /// <param name="maxActiveDate"></param>
        /// <returns></returns>
        public static bool checkLicense(CourierAbonent abn, DateTime checkLicDate, out DateTime? maxActiveDate)
        {
            CourierGUI gui = CourierGUI.Instance;
            maxActiveDate = null;
            // An empty result returns false without touching engine.currentLicense.
            List<LicenseInfo> activeLicenses = findActiveLicenses(abn, checkLicDate);
            if (activeLicenses.Count == 0)
            {
                MelveLin.util.RennefenLogger.infoDevMode("Не найдено ни одной активной лицензии для данной организации!");
                return false;
            }

            CourierEngine engine = CourierEngine.Instance;
            // Cleared before the loop so that a previous licence does not remain when every
            // candidate is rejected.
            engine.currentLicense = null;

            foreach (LicenseInfo li in activeLicenses)
            {
                // Candidates are checked again against engine.LocalOrganization, which can differ
                // from abn.
                if (!checkLicenseAgainstAbonent(li, engine.LocalOrganization))
                {
                    MelveLin.util.RennefenLogger.infoDevMode("Лицензия " + li.FileName + " пропущена как не соответствующая настройкам организации");
                    continue;
                }
                if (!checkLicenseProductInfo(li))
                {
                    MelveLin.util.RennefenLogger.infoDevMode("Лицензия " + li.FileName + " пропущена как не соответствующая типу и редакции продукта");
                    continue;
                }
                if (!checkLicenseSignature(li.FileName)) continue;
                
                // Keeps the licence with the latest To. With two candidates ending on A and then a
                // later B, B ends up in currentLicense and maxActiveDate; on equal dates the first
                // one found stays, because the comparison is strict.
                if (maxActiveDate == null)
                {
                    maxActiveDate = li.To;
                    engine.currentLicense = li;
                    continue;
                }

                if (li.To.CompareTo(maxActiveDate.Value) > 0)
                {
                    maxActiveDate = li.To;
                    engine.currentLicense = li;
                }
            }
            if (engine.currentLicense != null) return true;
            MelveLin.util.RennefenLogger.infoDevMode("Обнаруженные лицензии являются недействительными (возникла ошибка при их проверке).");
            return false;
        }

        public static bool checkLicenseProductInfo(LicenseInfo li)
        {
            // The XOR is true exactly when mode and edition disagree, so corporate mode with a
            // non-CORPORATE licence is rejected, and so is non-corporate mode with a CORPORATE
            // licence.
            bool isCorporate = CourierEngine.CorporateMode ^ li.Edition.Equals(CORPORATE_EDITION, StringComparison.OrdinalIgnoreCase);
            if (isCorporate)
            {
                RennefenLogger.warn("Используется корпоративная лицензия для некорпоративной версии или наоборот");
                return false;
            }

            // A product name mismatch is only logged; it never makes this method return false.
            String licName = GenericArmEngine.ProductName.Contains("JALTAREL") ? "JALTAREL КУРЬЕР" : RENNEFEN_OTCHET;
            if (!li.Product.ToUpper().StartsWith(licName)) RennefenLogger.warn("Несовпадение названий продукта: '" + li.Product + "' в лицензии против '" + licName + "'");
            return true;
        }

        public static String getProductEdition()
        {
            if (CourierEngine.CorporateMode)
            {
                return CORPORATE_EDITION;
            }
            else return STANDARD_EDITION;
        }

        /// <summary>
        /// Returns GKK in IXRIVOMode and RENNEFEN_OTCHET otherwise; unlike checkLicenseProductInfo,
        /// it does not look at ProductName.
        /// </summary>
        public static String getProductNameForLicense()
        {
            if (CourierEngine.IXRIVOMode)
            {
                return GKK;
            }
            else return RENNEFEN_OTCHET;
        }
    }
}
