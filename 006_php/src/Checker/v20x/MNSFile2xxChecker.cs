/*
 * Reads and checks the header block of a 2xx-format file. readMainHeader takes the next block from
 * the shared reader and reads header requisites in a fixed order through MNSFormBlockHelper, which
 * stores them in fileHeaderInfo and logs format errors to the supplied list. It records the
 * declared document count in docNumClaimed, then reads either legal-entity or individual sender
 * fields. getDocChecker hands that same header map to MNSDoc2xxChecker, so it should be called
 * after readMainHeader.
 */
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.util;
using java.util;

namespace com.rennefen.mns.formatchecker.v20x
{
public class MNSFile2xxChecker : BasicMNSFileChecker
{
    public MNSFile2xxChecker(MNSDocByteArrayReader reader, IMNSFormatChecker checker, string majorVersion)
      : base(reader, checker, majorVersion)
    { }

    protected internal virtual void readHeaderULPart(MNSFormBlockHelper fbh)
    {
      // далее свойства отправителя. Если есть суффикс Юл - значит ЮЛ
      fbh.readExpectedRequisite("НаимОтпрЮл", 0, "T(254)");
      fbh.readExpectedRequisite("ТелОтпр", 1, "T(20)");
      fbh.readExpectedRequisite("ДолжнОтпр", 2 /* OPTIONAL*/, "T(45)");
      fbh.readExpectedRequisite("ФИООтпр", 2, "T2(25),T2(25),T2(25)");
    }

  protected internal virtual void readHeaderFLPart(MNSFormBlockHelper fbh)
    {
      // последний считывает данные физикалного лица - отправителья
      fbh.readExpectedRequisite("ФИООтпрФЛ", 0, "T2(60), T2(60), T2(60)");
      fbh.readExpectedRequisite("ТелОтпр", 1, "T(20)");
    }

    protected internal override CaseInsensitiveHashMap readMainHeader(List log)
    {
      fileHeaderInfo = new CaseInsensitiveHashMap();
      int lineNum = reader.getLineNum();
      List block = reader.readNextBlock();
      MNSFormBlockHelper fbh = new MNSFormBlockHelper(block, lineNum, fileHeaderInfo, log, checker);
      string fileId = fbh.readExpectedRequisite("ИдФайл", 0, "I1(35)");
      fbh.readExpectedReqValue("ТипИнф", "ОТЧЕТНОСТЬНП", false);
      fbh.readExpectedRequisite("ВерсФорм", 0, "N(4.2)");
      fbh.readExpectedRequisite("ИдПол", 0, "K(4)");
      fbh.readExpectedRequisite("ВерсПрог", 2, "T(40)"); // опционально
      // The line number is captured before КолДок is read, so a parse error points at that
      // requisite's line.
      int currlin = fbh.getCurrentLineNum();
      string docNum = fbh.readExpectedRequisite("КолДок", 0, "N(3)");
      try
      {
        // If the value is missing or not numeric, parseInt throws, docNumClaimed keeps its
        // previous value, and a WRONG_VALUE error is logged.
        docNumClaimed = java.lang.Integer.parseInt(docNum);
      }
      catch (java.lang.Exception)
      {
         log.add(new MNSFormatError("КолДок", "WRONG_VALUE", "Значение КолДок '" + docNum + "' должно быть целым числом >=1", currlin));
      }
      if (fileId == null) fileId = "";
      // The Length check guards the index. For an ИдФайл such as "0123456789*X" the eleventh
      // character is '*', so legal-entity fields follow; a shorter or null ИдФайл takes the
      // individual branch.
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
      return new MNSDoc2xxChecker(checker, reader, fileHeaderInfo);
    }
}
}
