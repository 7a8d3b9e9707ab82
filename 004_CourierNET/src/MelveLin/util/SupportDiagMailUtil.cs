using System.Collections.Generic;
using System.IO;
using MelveLin.engine;

namespace MelveLin.util
{
    /// <summary>
    /// Диагностические сведения для службы поддержки: вложения архивом diag_*.zip во временном каталоге
    /// и письмо в почтовой программе пользователя с указанием архива.
    /// </summary>
    public static class SupportDiagMailUtil
    {
        public static string sendReport(string subject, List<MemoryFile> attach)
        {
            string zip = Path.Combine(GenericArmEngine.TempPath, "diag_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            File.WriteAllBytes(zip, ZipUtils.zipToMemory(attach, 6));
            RennefenLogger.info(subject + ": сведения для поддержки - " + zip);
            SupportUtils.sendMailToSupport(subject, "Приложите к письму файл " + zip);
            return zip;
        }
    }
}
