/*
 * Reads the header block of a 300-format file. Requisites are read in a fixed order through
 * MNSFormBlockHelper into fileHeaderInfo, the declared document count is parsed into
 * docNumClaimed, and the eleventh character of ИдФайл selects legal-entity or individual sender
 * fields. Compared with the 2xx reader, sender names allow longer values, and both branches also
 * read an optional EmailОтпр. getDocChecker passes the same header map to MNSForm300Checker, so
 * readMainHeader has to run before it.
 */
using com.rennefen.mns.formatchecker;
using java.util;
using IMNSFormatChecker = com.rennefen.mns.formatchecker.intf.IMNSFormatChecker;
using CaseInsensitiveHashMap = com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap;
using MNSDocByteArrayReader = com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader;

namespace com.rennefen.mns.formatchecker.v300
{
public class MNSFile300Checker : com.rennefen.mns.formatchecker.BasicMNSFileChecker
{
    public MNSFile300Checker(MNSDocByteArrayReader reader, IMNSFormatChecker checker, string majorVersion)
      : base(reader, checker, majorVersion)
    { }

    protected internal virtual void readHeaderULPart(MNSFormBlockHelper fbh)
    {
      // далее свойства отправителя. Если есть суффикс Юл - значит ЮЛ
      fbh.readExpectedRequisite("НаимОтпрЮл", 0, "T(1000)");
      fbh.readExpectedRequisite("ТелОтпр", 1, "T(20)");
      fbh.readExpectedRequisite("EmailОтпр", 2, "T(45)");
      fbh.readExpectedRequisite("ДолжнОтпр", 2, "T(45)");
      fbh.readExpectedRequisite("ФИООтпр", 2, "T2(60),T2(60),T2(60)");
    }

  protected internal virtual void readHeaderFLPart(MNSFormBlockHelper fbh)
    {
      // последний считывает данные физикалного лица - отправителья
      fbh.readExpectedRequisite("ФИООтпрФЛ", 0, "T2(60), T2(60), T2(60)");
      fbh.readExpectedRequisite("ТелОтпр", 1, "T(20)");
      fbh.readExpectedRequisite("EmailОтпр", 2, "T(45)");
    }

    protected internal override CaseInsensitiveHashMap readMainHeader(List log)
    {
      fileHeaderInfo = new CaseInsensitiveHashMap();
      List block = reader.readNextBlock();
      // The starting line number is fixed at 1 instead of being taken from the reader, so reported
      // lines count from the start of the file.
      MNSFormBlockHelper fbh = new MNSFormBlockHelper(block, 1, fileHeaderInfo, log, checker);
      string fileId = fbh.readExpectedRequisite("ИдФайл", 0, "I1(35)");
      fbh.readExpectedReqValue("ТипИнф", "ОТЧЕТНОСТЬНП", false);
      fbh.readExpectedRequisite("ВерсФорм", 0, "N(4.2)");
      fbh.readExpectedRequisite("ИдПол", 0, "K(4)");
      fbh.readExpectedRequisite("ВерсПрог", 2, "T(40)"); // опционально
      string docNum = fbh.readExpectedRequisite("КолДок", 0, "N(3)");
      try
      {
        docNumClaimed = java.lang.Integer.parseInt(docNum);
      }
      catch (java.lang.Exception)
      {
        log.add(new MNSFormatError("КолДок", "WRONG_VALUE", "Значение КолДок '" + docNum + "' должно быть целым числом >=1", fbh.getCurrentLineNum1()));
      }
      if (fileId == null) fileId = "";
      // For example, an ИдФайл whose eleventh character is '*' selects the legal-entity fields. A
      // null ИдФайл, one that is shorter, or one with any other character there falls through to
      // the individual branch.
      if (fileId.Length > 10 && fileId[10] == '*')
      { // признак юридического лица
        readHeaderULPart(fbh);
      }
      else // признак физического лица
        readHeaderFLPart(fbh);

      return fileHeaderInfo;
    }

    protected internal override GenericMNSFormChecker getDocChecker()
    {
      return new MNSForm300Checker(checker, reader, fileHeaderInfo);
    }
}
}
