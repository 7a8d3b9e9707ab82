/*
 * Fetches license files for an organisation from a license server and unpacks them into the
 * Licenses folder beside the executable. Both public calls build a URL from ServerURL and go
 * through request. request posts the organisation's type, code and INN, turns an HTTP refusal into
 * an error text and unpacks the response body on success. The out error matters only when the
 * result is false.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Courier.NET.DB;
using MelveLin.engine;
using MelveLin.util;

namespace CourierNETLib.Utils
{
    /// <summary>
    /// Получение лицензий с сервера лицензий (настройка OnlineService/LicenseServerURL): сервер отдаёт zip-архив
    /// файлов KO_тип_код_*.lic для учётной записи, архив распаковывается в каталог Licenses; проверка лицензий -
    /// дело LicenseTester. Отказ сервера возвращается текстом ошибки.
    /// </summary>
    public class OnlineLicenseLoader
    {
        /// <summary>
        /// Used when no HTTP answer came back at all, for example a refused connection or a host
        /// name that cannot be resolved.
        /// </summary>
        public const string FATAL_ERR_MSG = "Не удалось связаться с сервером лицензий";
        /// <summary>
        /// Prefix for 5xx answers and for a body that cannot be unpacked; the body text of a 4xx
        /// answer reaches the user without it.
        /// </summary>
        public const string SERVER_ERROR_MSG = "Ошибка на сервере лицензий";

        protected string ServerURL
        {
            get
            {
                // Without an engine instance the setting is not read and the fallback below
                // applies.
                string url = GenericArmEngine.Instance == null ? "" : GenericArmEngine.Instance.getSetting("OnlineService", "LicenseServerURL", "");
                // The entry points append "archive" or "trial" directly, so a configured URL must
                // end with '/'.
                return string.IsNullOrEmpty(url) ? "http://127.0.0.1:18090/licenses/" : url;
            }
        }

        public string LicensesDir = Path.Combine(Application.StartupPath, "Licenses");

        /// <summary>загрузить архив действующих лицензий учётной записи (abn - абонент организации)</summary>
        public bool loadLicenseArchive(CourierAbonent abn, out string error)
        {
            return request(ServerURL + "archive", abn, null, out error);
        }

        /// <summary>запросить временную лицензию, contactData - контактные данные для счёта</summary>
        public bool getTrialLicense(CourierAbonent abn, string contactData, out string error)
        {
            return request(ServerURL + "trial", abn, contactData, out error);
        }

        protected bool request(string url, CourierAbonent abn, string contactData, out string error)
        {
            error = "";
            NameValueCollection form = new NameValueCollection();
            form["type"] = abn.type;
            form["code"] = abn.code;
            form["inn"] = abn.CardId ?? "";
            // Only the trial request passes contact data; the archive request passes null, and the
            // field is then left out of the form.
            if (contactData != null)
                form["contact"] = contactData;
            byte[] archive;
            try
            {
                using (WebClient wc = new WebClient())
                    archive = wc.UploadValues(url, form);
            }
            catch (WebException ex)
            {
                // Response is set only when the server answered with an HTTP status; a pure
                // network failure leaves it null.
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp == null)
                {
                    error = FATAL_ERR_MSG + ": " + ex.Message;
                    return false;
                }
                string text;
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    text = sr.ReadToEnd();
                // For example, a 503 with body "maintenance" becomes the server-error prefix
                // followed by ": maintenance", while a 403 body is returned unchanged.
                error = (int)resp.StatusCode >= 500 ? SERVER_ERROR_MSG + ": " + text : text;
                RennefenLogger.warn("Сервер лицензий отказал: " + (int)resp.StatusCode + " " + text);
                return false;
            }
            try
            {
                Directory.CreateDirectory(LicensesDir);
                // Any unpack failure is reported as a damaged archive, including a 200 answer
                // whose body is not a zip.
                ZipUtils.unzip(new MemoryStream(archive), LicensesDir);
            }
            catch (Exception ex)
            {
                error = SERVER_ERROR_MSG + ": получен повреждённый архив лицензий (" + ex.Message + ")";
                return false;
            }
            return true;
        }
    }
}
