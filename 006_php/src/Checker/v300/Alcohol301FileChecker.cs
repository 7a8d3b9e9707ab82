/*
 * Reads the header block of a 3.01 file the same way as the other file checkers, with two
 * differences. ТипИнф is checked only against a format rather than a fixed value, and the sender
 * is always read as a legal entity, without branching on ИдФайл. getDocChecker passes the filled
 * fileHeaderInfo to Alcohol301FormChecker, so readMainHeader should run first.
 */
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.util;
using java.util;

namespace com.rennefen.mns.formatchecker.v300
{
public class Alcohol301FileChecker : com.rennefen.mns.formatchecker.BasicMNSFileChecker
{
    public Alcohol301FileChecker(MNSDocByteArrayReader reader, IMNSFormatChecker checker, string majorVersion)
      : base(reader, checker, majorVersion)
    { }

    protected internal override GenericMNSFormChecker getDocChecker()
    {
      return new Alcohol301FormChecker(checker, reader, fileHeaderInfo);
    }

    protected internal override CaseInsensitiveHashMap readMainHeader(List log)
    {
      fileHeaderInfo = new CaseInsensitiveHashMap();
      int lineNum = reader.getLineNum();
      List block = reader.readNextBlock();
      MNSFormBlockHelper fbh = new MNSFormBlockHelper(block, lineNum, fileHeaderInfo, log, checker);
      string fileId = fbh.readExpectedRequisite("ИдФайл", 0, "I1(35)");
      // Any ТипИнф that matches the descriptor is accepted here, unlike the 2xx and 300 readers,
      // which require one specific value.
      fbh.readExpectedRequisite("ТипИнф", 0, "K(7)");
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
           // The reported line comes from the helper after КолДок has been read, not from a
           // position saved beforehand.
           log.add(new MNSFormatError("КолДок", "WRONG_VALUE", "Значение КолДок '" + docNum + "' должно быть целым числом >=1", fbh.getCurrentLineNum1()));
      }

      // далее свойства отправителя. Если есть суффикс Юл - значит ЮЛ
      fbh.readExpectedRequisite("НаимОтпрЮЛ", 0, "T(1000)");
      fbh.readExpectedRequisite("ТелОтпр", 1, "T(20)");
      fbh.readExpectedRequisite("EmailОтпр", 2, "T(45)");
      fbh.readExpectedRequisite("ДолжнОтпр", 2, "T(45)");
      fbh.readExpectedRequisite("ФИООтпр", 2, "T2(60),T2(60),T2(60)");
      return fileHeaderInfo;
    }
}
}
