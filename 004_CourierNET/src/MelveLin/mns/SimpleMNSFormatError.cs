using com.rennefen.mns.formatchecker;
using com.rennefen.mns.formatchecker.intf;

namespace MelveLin.mns
{
    /// <summary>
    /// Ошибка дополнительной (не XSD) проверки файла: реквизит и текст, без строки и позиции в файле
    /// </summary>
    public class SimpleMNSFormatError : IMNSFormatError
    {
        public string requisite = "";
        public string desc = "";
        public string code = MNSFormatError.WRONG_VALUE;
        public bool critical = true;

        public string getErrorCode() { return code; }
        public string getErrorDesc() { return desc; }
        public int getErrorLine() { return 0; }
        public int getErrorCol() { return 0; }
        public string getRequisite() { return requisite; }
        public bool isCrytical() { return critical; }
        public void setCritical(bool b) { critical = b; }
    }
}
