/*
 * Checks the payer part of a 2.00 or 2.01 tax document, then walks the forms that follow it.
 * checkFormat calls readPayerInfo, which picks a version-specific reader from the header's
 * ВерсФорм value. That reader checks the generic block, then uses the next line to choose the IO,
 * FL or UL payer reader; each pulls requisites through an MNSFormBlockHelper and appends
 * MNSFormatError entries to a shared list. The generic readers leave dokPr, formNumClaimed and,
 * for 2.00, currentBlockHelper and currentPos set for the payer readers. checkFormat then hands
 * each ПризФОтч section to MNSForm2xxChecker and compares the form count with КолФОтч.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker.v20x
{
    /// <summary>
    /// Document-level checker for the 2.0x formats, built on GenericMNSFormChecker. It owns the
    /// payer data and the per-form headers, while each form is checked by an MNSForm2xxChecker that
    /// shares the same reader. Its state is filled by checkFormat, so getPayerInfo, getFormHeaders
    /// and getReqValue give only the initial values until that has run.
    /// </summary>
    [Implements(new string[]
    {
        "com.rennefen.mns.formatchecker.intf.IMNSFormChecker"
    })]
    public class MNSDoc2xxChecker : global::com.rennefen.mns.formatchecker.GenericMNSFormChecker, global::com.rennefen.mns.formatchecker.intf.IMNSFormChecker
    {
        // One header map per checked form, added in the order the forms appear in the document;
        // getPayerInfo copies them into the payer object.
        [Signature("Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<" +
"Ljava/lang/String;>;>;")]
        protected internal global::java.util.List formHeaders;

        // The map handed to every block helper the payer readers create; readPayerInfo replaces
        // it, and it is passed on to each MNSForm2xxChecker and to SimpleMNSPayer.
        [Signature("Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;")]
        protected internal global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap payerInfo;

        // Count declared in КолФОтч; stays 0 until a generic reader runs, and is set to 1 when the
        // value does not parse as an int.
        protected internal int formNumClaimed;

        // Number of ПризФОтч sections that checkFormat handed to a form checker; compared with
        // formNumClaimed once the loop ends.
        protected internal int formNumCnt;

        // Single ДокПредст character set by checkDokPredst ('1' when the value is missing or
        // empty); the payer readers test it to decide which values are allowed and which
        // requisites get getCondType(true).
        protected internal char dokPr;

        // ИдДок value as returned by whichever generic reader ran.
        protected internal string idDoc;

        // Line number where the 2.00 generic block started; the 2.00 payer readers report
        // ДокПредст mismatches at this line because they keep reading from that same block.
        protected internal int currentPos;

        // Helper of the 2.00 generic block, kept open so the 2.00 payer readers continue with the
        // requisites that follow in that block. Only readGenericPayerInfo200 assigns it, so in
        // 2.01 it stays null.
        protected internal global::com.rennefen.mns.formatchecker.MNSFormBlockHelper currentBlockHelper;

        // ВерсФорм string; readIOPayerInfo20x and readFLPayerInfo20x open a block of their own
        // only when it equals "2.01".
        protected internal string majorFormatVersion;

        // One pattern shared by every address requisite (АдрОтдИОРФ, АдрМЖ, АдрЮр, АдрИсОрг, АдрОП
        // and the person addresses), so all addresses are checked against the same layout.
        protected internal const string ADDR_PATTERN = "K(3),N(6),K(2),T1(40),T1(40),T1(40),T1(40),T1(7),T1(7),T1(7)";

		// Reads a 2.00 payer section. The generic reader runs first and stores its helper in
		// currentBlockHelper. The next line of that block then selects the payer reader: a line
		// starting with НаимОИОПол: goes to the IO reader, one starting with ФИО: to the FL
		// reader, and anything else falls through to the UL reader. Every reader writes into the
		// same new map, which is returned and becomes payerInfo.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;)Lcom/" +
"rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>" +
";")]
        [LineNumberTable(new byte[]
        {
            44, 102, 96, 136, 108, 112, 109, 112, 141, 136
        })]
        protected internal virtual global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap readPayerInfo200(global::java.util.List log)
        {
            global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap caseInsensitiveHashMap = new global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
            readGenericPayerInfo200(caseInsensitiveHashMap, log);
            // The peek goes through the block helper, not the raw reader, because in 2.00 the
            // payer-specific requisites continue inside the generic block.
            string nextLine = currentBlockHelper.peekLine();
            if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(nextLine, "НаимОИОПол:"))
            {
                readIOPayerInfo20x(caseInsensitiveHashMap, log);
            }
            else
            {
                if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(nextLine, "ФИО:"))
                {
                    readFLPayerInfo20x(caseInsensitiveHashMap, log);
                }
                else
                {
                    readULPayerInfo200(caseInsensitiveHashMap, log);
                }
            }
            return caseInsensitiveHashMap;
        }

		// Reads a 2.01 payer section with the same three-way dispatch as readPayerInfo200. Here
		// the generic block ends with its own ###, so the choice is made on the reader's next line
		// and each payer reader opens a block of its own; the UL case goes to readULPayerInfo201.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;)Lcom/" +
"rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>" +
";")]
        [LineNumberTable(new byte[]
        {
            89, 102, 96, 136, 108, 112, 109, 112, 141, 136
        })]
        protected internal virtual global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap readPayerInfo201(global::java.util.List log)
        {
            global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap caseInsensitiveHashMap = new global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
            readGenericPayerInfo201(log, caseInsensitiveHashMap);
            // This peek sees the line after the generic block; when that block lacked its ###,
            // readGenericPayerInfo201 may already have rolled the reader back so a payer line
            // shows up here.
            string nextLine = reader.peekLineCP866();
            if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(nextLine, "НаимОИОПол:"))
            {
                readIOPayerInfo20x(caseInsensitiveHashMap, log);
            }
            else
            {
                if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(nextLine, "ФИО:"))
                {
                    readFLPayerInfo20x(caseInsensitiveHashMap, log);
                }
                else
                {
                    readULPayerInfo201(caseInsensitiveHashMap, log);
                }
            }
            return caseInsensitiveHashMap;
        }

		// Opens the first block of a 2.00 document and checks, in fixed order, the requisites
		// shared by all payer types, storing ДокПредст through checkDokPredst and КолФОтч in
		// formNumClaimed. No closing ### is read, because the payer-specific requisites follow in
		// the same block; the helper and start line are kept in currentBlockHelper and currentPos
		// for those readers.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;" +
">;)V")]
        [LineNumberTable(new byte[]
        {
            61, 108, 108, 135, 144, 103, 119, 178, 114, 105,

            114, 115, 110, 106, 147, byte.MaxValue, 13, 69, 229, 60,
            97, 103, 113, 42, 166
        })]
        protected internal virtual void readGenericPayerInfo200(global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info, global::java.util.List log)
        {
            // The line number is taken before readNextBlock moves the reader, so it is the block's
            // starting line; it goes both to the helper and to currentPos.
            int lineNum = reader.getLineNum();
            global::java.util.List expNextBlock = reader.readNextBlock();
            currentPos = lineNum;
            global::com.rennefen.mns.formatchecker.MNSFormBlockHelper mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, lineNum, info, log, checker);
            currentBlockHelper = mNSFormBlockHelper;
            idDoc = mNSFormBlockHelper.readExpectedRequisite("ИдДок", 0, "I2(33)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаДок", 0, "D(10)");
            string text = mNSFormBlockHelper.readExpectedRequisite("ДокПредст", 0, "K(1)");
            checkDokPredst(text, mNSFormBlockHelper, log);
            mNSFormBlockHelper.readExpectedRequisite("Свидетельство", 0, "T1(25)|E(0),D(10)|E(0),N(4)|E(0)");
            // A missing КатНП comes back null and is mapped to "", which checkKatNP accepts
            // without logging anything.
            string text2 = mNSFormBlockHelper.readExpectedRequisite("КатНП", 3, "K(2)");
            if (text2 == null)
            {
                text2 = "";
            }
            checkKatNP(text2, mNSFormBlockHelper, log);
            // Integer.parseInt throws NumberFormatException for null, empty or non-numeric text
            // such as "1a"; the catch then sets formNumClaimed to 1 and logs WRONG_VALUE at the
            // helper's current line. A valid value such as "003" gives 3.
            string text3 = mNSFormBlockHelper.readExpectedRequisite("КолФОтч", 0, "N(3)");
            try
            {
                formNumClaimed = global::java.lang.Integer.parseInt(text3);
            }
            catch (global::System.Exception ex)
            {
                // MapException returns null for throwables that are not java.lang.Exception, and
                // those are rethrown unchanged; only Java exceptions such as NumberFormatException
                // become a format error.
                if (global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.Unused) == null)
                {
                    throw;
                }
                formNumClaimed = 1;
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("КолФОтч", "WRONG_VALUE", "Показатель КолФОтч не содержит корректного числа.", mNSFormBlockHelper.getCurrentLineNum1()));
            }
        }

		// Checks IO payer requisites. In 2.01 it reads a new block starting at the reader's
		// current line; otherwise it continues in the generic block and reports against
		// currentPos. It requires ДокПредст 5 or 6, makes АдрОтдИОРФ depend on ДокПредст being 5,
		// reads ИННИО only in 2.01, and ends by expecting ###.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;" +
">;)V")]
        [LineNumberTable(new byte[]
        {
            161, 25, 103, 96, 117, 108, 108, 112, 101, 135,
            122, 188, 114, 117, 146, 114, 114, 127, 11, 114, 114, 114,
            114, 109
        })]
        protected internal virtual void readIOPayerInfo20x(global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info, global::java.util.List log)
        {
            int num = currentPos;
            global::com.rennefen.mns.formatchecker.MNSFormBlockHelper mNSFormBlockHelper;
            if (global::java.lang.String.instancehelper_equals(majorFormatVersion, "2.01"))
            {
                num = reader.getLineNum();
                global::java.util.List expNextBlock = reader.readNextBlock();
                mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, num, info, log, checker);
            }
            else
            {
                mNSFormBlockHelper = currentBlockHelper;
            }
            // dokPr was set by checkDokPredst in the generic reader, which must therefore run
            // first; a missing ДокПредст leaves '1', so this check logs an error.
            if (dokPr != '5' && dokPr != '6')
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ДокПредст", "WRONG_VALUE", "Для плательщика - ИО реквизит ДокПредст должен быть равен 5 или 6", num));
            }
            mNSFormBlockHelper.readExpectedRequisite("НаимОИОПол", 0, "T(254)");
            if (global::java.lang.String.instancehelper_equals(majorFormatVersion, "2.01"))
            {
                mNSFormBlockHelper.readExpectedRequisite("ИННИО", 1, "I3(10)");
            }
            mNSFormBlockHelper.readExpectedRequisite("КППИО", 1, "I4(9)");
            mNSFormBlockHelper.readExpectedRequisite("КППИмИО", 1, "I4(9)");
            // getCondType gets true only for dokPr '5', so the 5 and 6 cases pass different
            // condition codes for АдрОтдИОРФ.
            mNSFormBlockHelper.readExpectedRequisite("АдрОтдИОРФ", getCondType(dokPr == '5'), ADDR_PATTERN);
            mNSFormBlockHelper.readExpectedRequisite("КодИОСтрРег", 1, "T(50)");
            mNSFormBlockHelper.readExpectedRequisite("СтрИО", 1, "T(120)");
            mNSFormBlockHelper.readExpectedRequisite("КодСтрИО", 0, "K(2)");
            mNSFormBlockHelper.readExpectedRequisite("АдрИО", 0, "T(128)");
            // Closing marker of the IO part; in 2.00 it also ends the generic block that this
            // reader continued.
            mNSFormBlockHelper.readExpectedLine("###", true);
        }

		// Checks FL payer requisites; like the IO reader, 2.01 opens its own block and 2.00 reuses
		// currentBlockHelper. Most personal requisites depend on ИННФЛ: when it is missing or
		// empty, getCondType(true) is passed for birth date and place, Пол, Гражд, identity
		// document and addresses. Errors go to the list named req, and no ДокПредст check is made
		// here.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;" +
">;)V")]
        [LineNumberTable(new byte[]
        {
            160, 237, 103, 96, 117, 108, 108, 112, 101, 135,
            114, 108, 112, 113, 42, 166, 115, 110, 115, 135, 105, byte.MaxValue, 24, 69,
            229, 60, 97, 145, 10, 230, 69, 115, 110, 127, 10, 127,
            10, 127, 10, 127, 11, 111, 127, 10, 127, 10, 127,
            10, 127, 10, 127, 10, 109
        })]
        private void readFLPayerInfo20x(global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info, global::java.util.List req)
        {
            global::java.util.List expNextBlock;
            global::com.rennefen.mns.formatchecker.MNSFormBlockHelper mNSFormBlockHelper;
            if (global::java.lang.String.instancehelper_equals(majorFormatVersion, "2.01"))
            {
                int lineNum = reader.getLineNum();
                expNextBlock = reader.readNextBlock();
                mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, lineNum, info, req, checker);
            }
            else
            {
                mNSFormBlockHelper = currentBlockHelper;
            }
            // ФИО holds three comma-separated parts; the exact value ",," means all three are
            // empty and is logged as WRONG_VALUE.
            string text = mNSFormBlockHelper.readExpectedRequisite("ФИО", 0, "T2(25),T2(25),T2(25)");
            if (text == null)
            {
                text = "";
            }
            if (global::java.lang.String.instancehelper_equals(text, ",,"))
            {
                req.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ФИО", "WRONG_VALUE", "Показатель ФИО не должен иметь вид ',,'", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            // Null becomes "" so the length tests further down treat a missing ИННФЛ the same as
            // an empty one.
            string text2 = mNSFormBlockHelper.readExpectedRequisite("ИННФЛ", 1, "I5(12)");
            if (text2 == null)
            {
                text2 = "";
            }
            // КолДнейРФ is optional; when present it must parse to a positive int. Example: "045"
            // passes, "000" parses to 0 and is thrown into the catch, and "4x" fails inside
            // parseInt; both failures log the same WRONG_VALUE error.
            string text3 = mNSFormBlockHelper.readExpectedRequisite("КолДнейРФ", 1, "N(3)");
            if (text3 != null)
            {
                try
                {
                    int num2 = global::java.lang.Integer.parseInt(text3);
                    // The non-positive case is raised as a java.lang.Exception so that it shares
                    // the catch, and its message, with parse failures.
                    if (num2 <= 0)
                    {
                        string text4 = "Должно быть положительным числом";
                        throw new global::java.lang.Exception(text4);
                    }
                }
                catch (global::System.Exception ex)
                {
                    if (global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.Unused) == null)
                    {
                        throw;
                    }
                    req.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("КолДнейРФ", "WRONG_VALUE", "Ошибка в показателе КолДнейРФ (должен быть целым положительным числом)", mNSFormBlockHelper.getCurrentLineNum1()));
                }
            }
            string text5 = mNSFormBlockHelper.readExpectedRequisite("ТелСлуж", 1, "T(20)");
            if (text5 == null)
            {
                text5 = "";
            }
            // The condition for ТелДом depends on whether ТелСлуж came back empty, so ТелСлуж has
            // to be read first.
            mNSFormBlockHelper.readExpectedRequisite("ТелДом", getCondType(global::java.lang.String.instancehelper_length(text5) == 0), "T(20)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаРожд", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "D(10)");
            mNSFormBlockHelper.readExpectedRequisite("МестоРожд", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "T(128)");
            string text6 = mNSFormBlockHelper.readExpectedRequisite("Пол", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "K(1)");
            // checkGender itself skips a null or empty Пол, so only a present value outside 1 and
            // 2 is logged here.
            checkGender(text6, "Пол", mNSFormBlockHelper, req);
            mNSFormBlockHelper.readExpectedRequisite("Гражд", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "K(3)");
            mNSFormBlockHelper.readExpectedRequisite("УдЛичн", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "K(2),T1(25)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичн", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "D(10)");
            mNSFormBlockHelper.readExpectedRequisite("АдрМЖ", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            mNSFormBlockHelper.readExpectedRequisite("АдрМЖРез", getCondType(global::java.lang.String.instancehelper_length(text2) == 0), "T(128)");
            mNSFormBlockHelper.readExpectedLine("###", true);
        }

		// Checks UL payer requisites for 2.00 in two blocks. The first continues the generic block
		// through currentBlockHelper: names, ИНН and КПП, and the address requisites driven by
		// ПризАдр, closed by ###. The second is a new block for people: the head, whose ФИОРук is
		// always read, then optional Бух and УпПред groups, each read only when its ФИО is present
		// and not ",,", closed by ###.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;" +
">;)V")]
        [LineNumberTable(new byte[]
        {
            160, 134, 103, 103, 127, 8, 188, 127, 8, 114,
            114, 114, 114, 114, 114, 114, 108, 127, 1, 113, 42, 166,
            115, 127, 3, 127, 6, 145, 10, 198, 127, 2, 127, 2,
            141, 108, 109, 145, 115, 103, 113, 113, 42, 198, 115, 110,
            121, 114, 114, 114, 115, 111, 114, 114, 114, 115, 110, 104, 159, 19,
            115, 103, 113, 115, 110, 121, 114, 114, 114, 115, 111, 114, 114, 114,
            115, 110, 104, byte.MaxValue, 19, 69, 115, 103, 113, 115, 110, 121,
            114, 114, 114, 115, 111, 114, 114, 114, 115, 110, 104, 191, 19, 109
        })]
        protected internal virtual void readULPayerInfo200(global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info, global::java.util.List log)
        {
            int num = currentPos;
            global::com.rennefen.mns.formatchecker.MNSFormBlockHelper mNSFormBlockHelper = currentBlockHelper;
            // For a UL payer ДокПредст must be 1, 2 or 4; the error is placed at the generic
            // block's start line.
            if (dokPr != '1' && dokPr != '2' && dokPr != '4')
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ДокПредст", "WRONG_VALUE", "Для плательщика - ЮЛ реквизит ДокПредст должен быть равен 1, 2 или 4", num));
            }
            // A single condition value, true for ДокПредст 2 or 4, drives both НаимОППол and
            // КППОП.
            int condType = getCondType(dokPr == '2' || dokPr == '4');
            mNSFormBlockHelper.readExpectedRequisite("НаимЮЛПол", 0, "T(254)");
            mNSFormBlockHelper.readExpectedRequisite("НаимОППол", condType, "T(254)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("ИННЮЛ", 1, "I3(10)");
            mNSFormBlockHelper.readExpectedRequisite("КППЮЛ", 1, "I4(9)");
            mNSFormBlockHelper.readExpectedRequisite("КППОП", condType, "I4(9)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("КППИном", 2, "I4(9)|E(0)");
            // ПризАдр must be exactly "1" or "2"; null is mapped to "" so a missing value is also
            // logged as wrong here.
            string text = mNSFormBlockHelper.readExpectedRequisite("ПризАдр", 0, "K(1)");
            if (text == null)
            {
                text = "";
            }
            if (!global::java.lang.String.instancehelper_equals(text, "1") && !global::java.lang.String.instancehelper_equals(text, "2"))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ПризАдр", "WRONG_VALUE", "Неверное значение ПризАдр: должно быть 1 или 2", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            string expected = mNSFormBlockHelper.readExpectedRequisite("АдрЮр", 0, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            // АдрИсОрг gets getCondType(true) only for ПризАдр "2". With ПризАдр "1", a present
            // АдрИсОрг must equal the АдрЮр string exactly under equals, so the same address
            // written with different spacing or case is logged.
            string text2 = mNSFormBlockHelper.readExpectedRequisite("АдрИсОрг", getCondType(global::java.lang.String.instancehelper_equals(text, "2")), global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            if (text2 != null && global::java.lang.String.instancehelper_equals(text, "1") && !global::java.lang.String.instancehelper_equals(text2, expected))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("АдрИсОрг", "WRONG_VALUE", "Неверное значение АдрИсОрг: при значении ПризАдр=1 должно отсутствовать или совпадать с АдрЮр", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            // АдрОП and ТелОП use the same ПризАдр "2" condition as АдрИсОрг.
            mNSFormBlockHelper.readExpectedRequisite("АдрОП", getCondType(global::java.lang.String.instancehelper_equals(text, "2")), global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            mNSFormBlockHelper.readExpectedRequisite("ТелОП", getCondType(global::java.lang.String.instancehelper_equals(text, "2")), "T(20)|E(0)");
            mNSFormBlockHelper.readExpectedLine("###", true);
            // After the first ### the reader sits at the next block; its start line is read before
            // readNextBlock and given to the new helper for error positions.
            num = reader.getLineNum();
            global::java.util.List expNextBlock = reader.readNextBlock();
            mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, num, info, log, checker);
            // ФИОРук is always read; ",," is logged, but unlike the optional groups below it does
            // not stop the head's other requisites from being read.
            string text3 = mNSFormBlockHelper.readExpectedRequisite("ФИОРук", 0, "T2(25),T2(25),T2(25)");
            if (text3 != null && global::java.lang.String.instancehelper_equals(text3, ",,"))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ФИОРук", "WRONG_VALUE", "Неверное значение ФИОРук: значение ',,' запрещено", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            string text4 = mNSFormBlockHelper.readExpectedRequisite("ИННРук", 1, "I5(12)");
            if (text4 == null)
            {
                text4 = "";
            }
            // condType is recomputed from ИННРук for the head's personal requisites; text4 and
            // condType are reused by each later group, so every group computes its own before use.
            condType = getCondType(global::java.lang.String.instancehelper_length(text4) == 0);
            mNSFormBlockHelper.readExpectedRequisite("ТелРук", 1, "T(20)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаРождРук", condType, "D(10)");
            mNSFormBlockHelper.readExpectedRequisite("МестоРождРук", condType, "T(128)");
            string text5 = mNSFormBlockHelper.readExpectedRequisite("ПолРук", condType, "K(1)");
            checkGender(text5, "ПолРук", mNSFormBlockHelper, log);
            mNSFormBlockHelper.readExpectedRequisite("ГраждРук", condType, "K(3)");
            mNSFormBlockHelper.readExpectedRequisite("УдЛичнРук", condType, "K(2),T1(25)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичнРук", condType, "D(10)");
            string text6 = mNSFormBlockHelper.readExpectedRequisite("АдрМЖРукРФ", condType, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            if (text6 == null)
            {
                text6 = "";
            }
            // АдрМЖРукРез gets getCondType(true) only when ИННРук is empty and АдрМЖРукРФ does not
            // start with "643". Example: no INN with an address beginning "643," gives false,
            // while no INN and no address ("" after the null mapping) gives true.
            mNSFormBlockHelper.readExpectedRequisite("АдрМЖРукРез", getCondType(global::java.lang.String.instancehelper_length(text4) == 0 && !global::java.lang.String.instancehelper_startsWith(text6, "643")), "T(128)");
            text3 = mNSFormBlockHelper.readExpectedRequisite("ФИОБух", 0, "T2(25),T2(25),T2(25)");
            // The Бух group is read only when ФИОБух is non-null and not ",,"; otherwise none of
            // its ИНН, phone or personal requisites are requested.
            if (text3 != null && !global::java.lang.String.instancehelper_equals(text3, ",,"))
            {
                text4 = mNSFormBlockHelper.readExpectedRequisite("ИННБух", 1, "I5(12)");
                if (text4 == null)
                {
                    text4 = "";
                }
                condType = getCondType(global::java.lang.String.instancehelper_length(text4) == 0);
                mNSFormBlockHelper.readExpectedRequisite("ТелБух", 1, "T(20)");
                mNSFormBlockHelper.readExpectedRequisite("ДатаРождБух", condType, "D(10)");
                mNSFormBlockHelper.readExpectedRequisite("МестоРождБух", condType, "T(128)");
                string text7 = mNSFormBlockHelper.readExpectedRequisite("ПолБух", condType, "K(1)");
                checkGender(text7, "ПолБух", mNSFormBlockHelper, log);
                mNSFormBlockHelper.readExpectedRequisite("ГраждБух", condType, "K(3)");
                mNSFormBlockHelper.readExpectedRequisite("УдЛичнБух", condType, "K(2),T1(25)");
                mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичнБух", condType, "D(10)");
                string text8 = mNSFormBlockHelper.readExpectedRequisite("АдрМЖБухРФ", condType, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
                if (text8 == null)
                {
                    text8 = "";
                }
                mNSFormBlockHelper.readExpectedRequisite("АдрМЖБухРез", getCondType(global::java.lang.String.instancehelper_length(text4) == 0 && !global::java.lang.String.instancehelper_startsWith(text8, "643")), "T(128)");
            }
            // The УпПред group follows the same rule, keyed on ФИОУпПред.
            text3 = mNSFormBlockHelper.readExpectedRequisite("ФИОУпПред", 0, "T2(25),T2(25),T2(25)");
            if (text3 != null && !global::java.lang.String.instancehelper_equals(text3, ",,"))
            {
                text4 = mNSFormBlockHelper.readExpectedRequisite("ИННУпПред", 1, "I5(12)");
                if (text4 == null)
                {
                    text4 = "";
                }
                condType = getCondType(global::java.lang.String.instancehelper_length(text4) == 0);
                mNSFormBlockHelper.readExpectedRequisite("ТелУпПред", 1, "T(20)");
                mNSFormBlockHelper.readExpectedRequisite("ДатаРождУпПред", condType, "D(10)");
                mNSFormBlockHelper.readExpectedRequisite("МестоРождУпПред", condType, "T(128)");
                string text9 = mNSFormBlockHelper.readExpectedRequisite("ПолУпПред", condType, "K(1)");
                checkGender(text9, "ПолУпПред", mNSFormBlockHelper, log);
                mNSFormBlockHelper.readExpectedRequisite("ГраждУпПред", condType, "K(3)");
                mNSFormBlockHelper.readExpectedRequisite("УдЛичнУпПред", condType, "K(2),T1(25)");
                mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичнУпПред", condType, "D(10)");
                string text10 = mNSFormBlockHelper.readExpectedRequisite("АдрМЖУпПредРФ", condType, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
                if (text10 == null)
                {
                    text10 = "";
                }
                mNSFormBlockHelper.readExpectedRequisite("АдрМЖУпПредРез", getCondType(global::java.lang.String.instancehelper_length(text4) == 0 && !global::java.lang.String.instancehelper_startsWith(text10, "643")), "T(128)");
            }
            // Closes the people block.
            mNSFormBlockHelper.readExpectedLine("###", true);
        }

		// Stores ДокПредст in dokPr and validates it. dokPr is first reset to '1', so a null or
		// empty value leaves '1' with no error. A one-character value is stored and must lie
		// between '1' and '7'; a longer one keeps '1' and is logged. Example: "5" sets '5'
		// silently, "8" sets '8' and logs, "12" keeps '1' and logs, quoting "12".
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/lang/String;Lcom/rennefen/mns/formatchecker/MNSFormBlockHelper;Ljava/util" +
"/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;)V")]
        [LineNumberTable(new byte[]
        {
            19, 104, 103, 108, 108, 141, 127, 7, 159, 17, 10, 198
        })]
        protected internal virtual void checkDokPredst(string val, global::com.rennefen.mns.formatchecker.MNSFormBlockHelper fbh, global::java.util.List log)
        {
            // The reset comes before the early returns so that a value left by an earlier call
            // never survives into this document.
            dokPr = '1';
            if (val == null)
            {
                return;
            }
            if (global::java.lang.String.instancehelper_length(val) == 0)
            {
                return;
            }
            if (global::java.lang.String.instancehelper_length(val) == 1)
            {
                dokPr = global::java.lang.String.instancehelper_charAt(val, 0);
            }
            if (global::java.lang.String.instancehelper_length(val) != 1 || dokPr < '1' || dokPr > '7')
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ДокПредст", "WRONG_VALUE", new global::java.lang.StringBuilder().append("Значение ДокПредст должно находиться в диапазоне от 1 до 7 (найдено ").append(val).append(")").toString(), fbh.getCurrentLineNum1()));
            }
        }

		// Accepts null or empty without a message; any other value must be exactly "01", "02" or
		// "03", so "1" or "04" is logged together with the value found.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/lang/String;Lcom/rennefen/mns/formatchecker/MNSFormBlockHelper;Ljava/util" +
"/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;)V")]
        [LineNumberTable(new byte[]
        {
            9, 103, 108, 127, 17, 159, 17, 10, 198
        })]
        protected internal virtual void checkKatNP(string val, global::com.rennefen.mns.formatchecker.MNSFormBlockHelper fbh, global::java.util.List log)
        {
            if (val == null)
            {
                return;
            }
            if (global::java.lang.String.instancehelper_length(val) == 0)
            {
                return;
            }
            if (!global::java.lang.String.instancehelper_equals(val, "01") && !global::java.lang.String.instancehelper_equals(val, "02") && !global::java.lang.String.instancehelper_equals(val, "03"))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("КатНП", "WRONG_VALUE", new global::java.lang.StringBuilder().append("Значение КатНП должно находиться в диапазоне от 01 до 03 (найдено ").append(val).append(")").toString(), fbh.getCurrentLineNum1()));
            }
        }

		// 2.01 counterpart of the generic reader. It reads its own block with extra requisites
		// (НаимНО, КодНО, НаимОИВ, ОКВЭД, ОКАТО, КБК) in fixed order, handles ДокПредст, КатНП and
		// КолФОтч as the 2.00 reader does, and expects the block to end with ###. It sets neither
		// currentBlockHelper nor currentPos, and its parameters come in (log, info) order,
		// reversed from the other readers.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;Lcom/" +
"rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>" +
";)V")]
        [LineNumberTable(new byte[]
        {
            161, 54, 108, 140, 144, 119, 114, 114, 114, 114,
            114, 105, 114, 114, 114, 114, 115, 110, 106, 147, byte.MaxValue, 13, 69, 229,
            60, 97, 103, 113, 42, 166, 113, 109, 191, 20, 172
        })]
        protected internal virtual void readGenericPayerInfo201(global::java.util.List log, global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info)
        {
            int lineNum = reader.getLineNum();
            global::java.util.List expNextBlock = reader.readNextBlock();
            global::com.rennefen.mns.formatchecker.MNSFormBlockHelper mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, lineNum, info, log, checker);
            idDoc = mNSFormBlockHelper.readExpectedRequisite("ИдДок", 0, "I2(33)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаДок", 0, "D(10)");
            mNSFormBlockHelper.readExpectedRequisite("НаимНО", 2, "T(254)");
            mNSFormBlockHelper.readExpectedRequisite("КодНО", 0, "K(4)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("НаимОИВ", 0, "T(254)|E(0)");
            string text = mNSFormBlockHelper.readExpectedRequisite("ДокПредст", 0, "K(1)");
            checkDokPredst(text, mNSFormBlockHelper, log);
            mNSFormBlockHelper.readExpectedRequisite("Свидетельство", 0, "T1(25)|E(0),D(10)|E(0),N(4)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("ОКВЭД", 0, "K(8)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("ОКАТО", 2, "K(11)");
            mNSFormBlockHelper.readExpectedRequisite("КБК", 2, "K(7)");
            string text2 = mNSFormBlockHelper.readExpectedRequisite("КатНП", 2, "K(2)");
            if (text2 == null)
            {
                text2 = "";
            }
            checkKatNP(text2, mNSFormBlockHelper, log);
            string text3 = mNSFormBlockHelper.readExpectedRequisite("КолФОтч", 0, "N(3)");
            try
            {
                formNumClaimed = global::java.lang.Integer.parseInt(text3);
            }
            catch (global::System.Exception ex)
            {
                if (global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.Unused) == null)
                {
                    throw;
                }
                formNumClaimed = 1;
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("КолФОтч", "WRONG_VALUE", "Показатель КолФОтч не содержит корректного числа.", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            // readExpectedLine returns true when the ### marker is found, and the method is done.
            if (mNSFormBlockHelper.readExpectedLine("###", true))
            {
                return;
            }
            // When ### was missing and the reader's last line begins a payer section, the reader
            // is rolled back so that readPayerInfo201's peek sees that line. The prefixes
            // НаимЮЛПол and ФИО carry no colon, so a line such as ФИОРук also matches.
            string lastLine = reader.getLastLine();
            if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(lastLine, "НаимЮЛПол") || com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(lastLine, "ФИО") || com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(lastLine, "НаимОИОПол:"))
            {
                reader.rollBack();
            }
        }

		// 2.01 UL reader with the same two-block structure as readULPayerInfo200, but it opens its
		// first block itself, adds ОГРН, and its people groups omit birth date, birth place and
		// gender, so checkGender is never called here.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;" +
">;)V")]
        [LineNumberTable(new byte[]
        {
            107, 108, 127, 8, 188, 108, 127, 8, 112, 114,
            114, 114, 114, 114, 114, 114, 115, 110, 127, 3, 113, 42,
            166, 115, 127, 4, 127, 7, 145, 10, 198, 127, 3, 127,
            3, 141, 108, 108, 144, 115, 103, 113, 113, 42, 198, 115,
            110, 121, 114, 114, 114, 115, 110, 104, 159, 19, 115, 103,
            113, 115, 110, 121, 114, 114, 114, 115, 110, 104, byte.MaxValue, 19,
            69, 115, 103, 113, 115, 110, 121, 114, 114, 114, 115,
            110, 104, 191, 19, 109
        })]
        protected internal virtual void readULPayerInfo201(global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap info, global::java.util.List log)
        {
            // The line number is read before the block; it serves both as the ДокПредст error line
            // and as the helper's start line.
            int lineNum = reader.getLineNum();
            // ДокПредст is checked before readNextBlock, so its error points at the block's first
            // line rather than at a requisite inside it.
            if (dokPr != '1' && dokPr != '2' && dokPr != '4')
            {
				log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ДокПредст", "WRONG_VALUE", "Для плательщика - ЮЛ реквизит ДокПредст должен быть равен 1, 2 или 4", lineNum));
            }
            global::java.util.List expNextBlock = reader.readNextBlock();
            int condType = getCondType(dokPr == '2' || dokPr == '4');
            global::com.rennefen.mns.formatchecker.MNSFormBlockHelper mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, lineNum, info, log, checker);
            mNSFormBlockHelper.readExpectedRequisite("НаимЮЛПол", 0, "T(254)");
            mNSFormBlockHelper.readExpectedRequisite("НаимОППол", condType, "T(254)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("ИННЮЛ", 1, "I3(10)");
            mNSFormBlockHelper.readExpectedRequisite("КППЮЛ", 1, "I4(9)");
            mNSFormBlockHelper.readExpectedRequisite("КППОП", condType, "I4(9)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("КППИном", 2, "I4(9)|E(0)");
            mNSFormBlockHelper.readExpectedRequisite("ОГРН", 1, "I6(13)");
            string text = mNSFormBlockHelper.readExpectedRequisite("ПризАдр", 0, "K(1)");
            if (text == null)
            {
                text = "";
            }
            if (!global::java.lang.String.instancehelper_equals(text, "1") && !global::java.lang.String.instancehelper_equals(text, "2"))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ПризАдр", "WRONG_VALUE", "Неверное значение ПризАдр: должно быть 1 или 2", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            string expected = mNSFormBlockHelper.readExpectedRequisite("АдрЮр", 0, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            string text2 = mNSFormBlockHelper.readExpectedRequisite("АдрИсОрг", getCondType(global::java.lang.String.instancehelper_equals(text, "2")), global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            if (text2 != null && global::java.lang.String.instancehelper_equals(text, "1") && !global::java.lang.String.instancehelper_equals(text2, expected))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("АдрИсОрг", "WRONG_VALUE", "Неверное значение АдрИсОрг: при значении ПризАдр=1 должно отсутствовать или совпадать с АдрЮр", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            mNSFormBlockHelper.readExpectedRequisite("АдрОП", getCondType(global::java.lang.String.instancehelper_equals(text, "2")), global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            mNSFormBlockHelper.readExpectedRequisite("ТелОП", getCondType(global::java.lang.String.instancehelper_equals(text, "2")), "T(20)|E(0)");
            mNSFormBlockHelper.readExpectedLine("###", true);
            lineNum = reader.getLineNum();
            expNextBlock = reader.readNextBlock();
            mNSFormBlockHelper = new global::com.rennefen.mns.formatchecker.MNSFormBlockHelper(expNextBlock, lineNum, info, log, checker);
            string text3 = mNSFormBlockHelper.readExpectedRequisite("ФИОРук", 0, "T2(25),T2(25),T2(25)");
            if (text3 != null && global::java.lang.String.instancehelper_equals(text3, ",,"))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("ФИОРук", "WRONG_VALUE", "Неверное значение ФИОРук: значение ',,' запрещено", mNSFormBlockHelper.getCurrentLineNum1()));
            }
            string text4 = mNSFormBlockHelper.readExpectedRequisite("ИННРук", 1, "I5(12)");
            if (text4 == null)
            {
                text4 = "";
            }
            condType = getCondType(global::java.lang.String.instancehelper_length(text4) == 0);
            mNSFormBlockHelper.readExpectedRequisite("ТелРук", 1, "T(20)");
            mNSFormBlockHelper.readExpectedRequisite("УдЛичнРук", condType, "K(2),T1(25)");
            mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичнРук", condType, "D(10)");
            string text5 = mNSFormBlockHelper.readExpectedRequisite("АдрМЖРукРФ", condType, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
            if (text5 == null)
            {
                text5 = "";
            }
            // Same "643" rule as in 2.00: the residence text is asked for with getCondType(true)
            // only when there is no ИННРук and the address does not start with "643".
            mNSFormBlockHelper.readExpectedRequisite("АдрМЖРукРез", getCondType(global::java.lang.String.instancehelper_length(text4) == 0 && !global::java.lang.String.instancehelper_startsWith(text5, "643")), "T(128)");
            text3 = mNSFormBlockHelper.readExpectedRequisite("ФИОБух", 0, "T2(25),T2(25),T2(25)");
            if (text3 != null && !global::java.lang.String.instancehelper_equals(text3, ",,"))
            {
                text4 = mNSFormBlockHelper.readExpectedRequisite("ИННБух", 1, "I5(12)");
                if (text4 == null)
                {
                    text4 = "";
                }
                condType = getCondType(global::java.lang.String.instancehelper_length(text4) == 0);
                mNSFormBlockHelper.readExpectedRequisite("ТелБух", 1, "T(20)");
                mNSFormBlockHelper.readExpectedRequisite("УдЛичнБух", condType, "K(2),T1(25)");
                mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичнБух", condType, "D(10)");
                string text6 = mNSFormBlockHelper.readExpectedRequisite("АдрМЖБухРФ", condType, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
                if (text6 == null)
                {
                    text6 = "";
                }
                mNSFormBlockHelper.readExpectedRequisite("АдрМЖБухРез", getCondType(global::java.lang.String.instancehelper_length(text4) == 0 && !global::java.lang.String.instancehelper_startsWith(text6, "643")), "T(128)");
            }
            text3 = mNSFormBlockHelper.readExpectedRequisite("ФИОУпПред", 0, "T2(25),T2(25),T2(25)");
            if (text3 != null && !global::java.lang.String.instancehelper_equals(text3, ",,"))
            {
                text4 = mNSFormBlockHelper.readExpectedRequisite("ИННУпПред", 1, "I5(12)");
                if (text4 == null)
                {
                    text4 = "";
                }
                condType = getCondType(global::java.lang.String.instancehelper_length(text4) == 0);
                mNSFormBlockHelper.readExpectedRequisite("ТелУпПред", 1, "T(20)");
                mNSFormBlockHelper.readExpectedRequisite("УдЛичнУпПред", condType, "K(2),T1(25)");
                mNSFormBlockHelper.readExpectedRequisite("ДатаУдЛичнУпПред", condType, "D(10)");
                string text7 = mNSFormBlockHelper.readExpectedRequisite("АдрМЖУпПредРФ", condType, global::com.rennefen.mns.formatchecker.v20x.MNSDoc2xxChecker.ADDR_PATTERN);
                if (text7 == null)
                {
                    text7 = "";
                }
                mNSFormBlockHelper.readExpectedRequisite("АдрМЖУпПредРез", getCondType(global::java.lang.String.instancehelper_length(text4) == 0 && !global::java.lang.String.instancehelper_startsWith(text7, "643")), "T(128)");
            }
            mNSFormBlockHelper.readExpectedLine("###", true);
        }

		// Accepts null or empty without a message; otherwise the value must be exactly "1" or "2".
		// req names the requisite in the error, and the line comes from getCurrentLineNum rather
		// than the getCurrentLineNum1 used by the other checks.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/lang/String;Ljava/lang/String;Lcom/rennefen/mns/formatchecker/MNSFormB" +
"lockHelper;Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatErro" +
"r;>;)V")]
        [LineNumberTable(new byte[]
        {
            34, 103, 108, 127, 1, 159, 30, 10, 198
        })]
        protected internal virtual void checkGender(string val, string req, global::com.rennefen.mns.formatchecker.MNSFormBlockHelper fbh, global::java.util.List log)
        {
            if (val == null)
            {
                return;
            }
            if (global::java.lang.String.instancehelper_length(val) == 0)
            {
                return;
            }
            if (!global::java.lang.String.instancehelper_equals(val, "1") && !global::java.lang.String.instancehelper_equals(val, "2"))
            {
                log.add(new global::com.rennefen.mns.formatchecker.MNSFormatError(req, "WRONG_VALUE", new global::java.lang.StringBuilder().append("Значение реквизита ").append(req).append(" должно быть 1 или 2 (найдено ").append(val).append(")").toString(), fbh.getCurrentLineNum()));
            }
        }

		// Reads ВерсФорм from the file header into majorFormatVersion without validation and
		// dispatches: exactly "2.00" goes to readPayerInfo200, any other value to
		// readPayerInfo201. The result replaces payerInfo, and errors are collected in a new list
		// that checkFormat merges into its own.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
        [LineNumberTable(new byte[]
        {
            159, 189, 134, 123, 117, 146, 141
        })]
        protected internal virtual global::java.util.List readPayerInfo()
        {
            global::java.util.ArrayList arrayList = new global::java.util.ArrayList();
            majorFormatVersion = (string)fileHeaderInfo.get("ВерсФорм");
            if (global::java.lang.String.instancehelper_equals(majorFormatVersion, "2.00"))
            {
                payerInfo = readPayerInfo200(arrayList);
            }
            else
            {
                payerInfo = readPayerInfo201(arrayList);
            }
            return arrayList;
        }

		// Passes checker, reader and header to the base class, then sets the starting state: an
		// empty formHeaders list, an empty payerInfo, zero counts, dokPr '0', an empty idDoc and
		// no block helper. majorFormatVersion stays null until readPayerInfo or
		// setMajorFormatVersion assigns it.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Lcom/rennefen/mns/formatchecker/intf/IMNSFormatChecker;Lcom/rennefen/mns/format" +
"checker/util/MNSDocByteArrayReader;Lcom/rennefen/mns/formatchecker/util/Case" +
"InsensitiveHashMap<Ljava/lang/String;>;)V")]
        [LineNumberTable(new byte[]
        {
            159, 184, 235, 44, 140, 107, 103, 103, 104, 139,
            103, 231, 76
        })]
        public MNSDoc2xxChecker(global::com.rennefen.mns.formatchecker.intf.IMNSFormatChecker checker, global::com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader reader, global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap fileHeaderInfo)
            : base(checker, reader, fileHeaderInfo)
        {
            formHeaders = new global::java.util.ArrayList(1);
            payerInfo = new global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
            formNumClaimed = 0;
            formNumCnt = 0;
            dokPr = '0';
            idDoc = "";
            currentPos = 0;
            currentBlockHelper = null;
        }

		// Runs the payer checks, then loops over the lines after the payer section until ===, end
		// of input, or a line starting with ИдДок. Each ПризФОтч line starts a form handed to a
		// new MNSForm2xxChecker on the same reader; any other line is logged as WRONG_MARKER and
		// skipped up to the next header. After the loop it compares the form count with КолФОтч,
		// runs checkFIOReqs, and returns all errors in the order found.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
        [LineNumberTable(new byte[]
        {
            161, 97, 102, 109, 107, 139, 108, 102, 150, 10,
            166, 133, 117, 117, 112, 158, 109, 103, 109, 114, 114, 110,
            101, 159, 18, 10, 166, 141, 101, 113, 191, 48, 234, 61,
            230, 69, 103
        })]
        public override global::java.util.List checkFormat()
        {
            global::java.util.ArrayList arrayList = new global::java.util.ArrayList();
            arrayList.addAll(readPayerInfo());
            // The inherited KBK and OKATO lists are cleared so that a second call does not add
            // each form's lists twice.
            kbkLists.clear();
            okatoLists.clear();
            while (true)
            {
                // The line is only looked at here; each branch that does not break must move the
                // reader on, through the form checker or skipTillNextHeader, or the same line
                // would be seen again.
                string text = reader.peekLineCP866();
                if (text == null)
                {
                    // End of input before === is a structural error, reported at the reader's
                    // current line.
                    arrayList.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("", "WRONG_STRUCT", "Неожиданный конец файла, файл должен заканчиваться маркером ===", reader.getLineNum()));
                    break;
                }
                // "===" is compared exactly and case-sensitively, unlike the prefix tests below,
                // which ignore case.
                if (global::java.lang.String.instancehelper_equals(text, "==="))
                {
                    break;
                }
                // A line starting with ИдДок ends the loop without an error, and the line is left
                // for whoever reads next.
                if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(text, "ИдДок"))
                {
                    break;
                }
                if (com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(text, "ПризФОтч"))
                {
                    // The form checker receives payerInfo along with the shared reader; its header
                    // map and its KBK and OKATO lists are collected once it has finished.
                    global::com.rennefen.mns.formatchecker.v20x.MNSForm2xxChecker mNSForm2xxChecker = new global::com.rennefen.mns.formatchecker.v20x.MNSForm2xxChecker(checker, reader, fileHeaderInfo, payerInfo);
                    arrayList.addAll(mNSForm2xxChecker.checkFormat());
                    global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap formHeaderInfo = mNSForm2xxChecker.getFormHeaderInfo();
                    formHeaders.add(formHeaderInfo);
                    kbkLists.addAll(mNSForm2xxChecker.getKBKLists());
                    okatoLists.addAll(mNSForm2xxChecker.getOKATOLists());
                    formNumCnt++;
                }
                else
                {
                    arrayList.add(new global::com.rennefen.mns.formatchecker.MNSFormatError(text, "WRONG_MARKER", new global::java.lang.StringBuilder().append("Реквизит/маркер '").append(text).append("' в данном месте не ожидался (ожидался ===, ИдДок или ПризФОтч)").toString(), reader.getLineNum()));
                    // The loop resumes at whatever line skipTillNextHeader leaves the reader on.
                    reader.skipTillNextHeader(false);
                }
            }
            // Example: КолФОтч 2 with one ПризФОтч section logs counts (1) and (2). When КолФОтч
            // failed to parse, formNumClaimed is 1, so a single form adds no further error here.
            if (formNumCnt != formNumClaimed)
            {
                arrayList.add(new global::com.rennefen.mns.formatchecker.MNSFormatError("КолФОтч", "WRONG_VALUE", new global::java.lang.StringBuilder().append("Количество форм в документе (").append(formNumCnt).append(") не совпадает с объявленным в КолФОтч (").append(formNumClaimed).append(")").toString(), reader.getLineNum()));
            }
            // checkFIOReqs runs only after all forms have been checked.
            checkFIOReqs();
            return arrayList;
        }

		// Looks in importantRequisites, then payerInfo, then fileHeaderInfo, and the first
		// non-null value wins, so an entry in importantRequisites hides a payer or header value of
		// the same name. Returns null when none of the three maps has the key.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[]
        {
            161, 144, 114, 104, 114, 104, 114
        })]
        public override string getReqValue(string reqName)
        {
            string text = (string)importantRequisites.get(reqName);
            if (text != null)
            {
                return text;
            }
            text = (string)payerInfo.get(reqName);
            if (text != null)
            {
                return text;
            }
            return (string)fileHeaderInfo.get(reqName);
        }

        // Returns null: this checker has no single form header of its own; per-form headers come
        // from getFormHeaders.
        [Signature("()Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Strin" +
"g;>;")]
        public override global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap getFormHeaderInfo()
        {
            return null;
        }

        // Returns the field itself, so callers see any headers a later checkFormat call adds.
        [Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap" +
"<Ljava/lang/String;>;>;")]
        public override global::java.util.List getFormHeaders()
        {
            return formHeaders;
        }

        // Null until readPayerInfo or setMajorFormatVersion assigns it.
        public virtual string getMajorFormatVersion()
        {
            return majorFormatVersion;
        }

		// Accepts only "2.00" or "2.01", throwing java.lang.Exception and leaving the field
		// unchanged otherwise. readPayerInfo later overwrites the field from the header's ВерсФорм
		// value without this check.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[]
        {
            161, 190, 127, 1, 112, 103
        })]
        [Throws(new string[]
        {
            "java.lang.Exception"
        })]
        public virtual void setMajorFormatVersion(string majorFormatVersion)
        {
            if (!global::java.lang.String.instancehelper_equals(majorFormatVersion, "2.00") && !global::java.lang.String.instancehelper_equals(majorFormatVersion, "2.01"))
            {
                string text = "Значение ВерсФорм отлично от 2.00 или 2.01!";
                throw new global::java.lang.Exception(text);
            }
            this.majorFormatVersion = majorFormatVersion;
        }

        // Always returns false in this class, whatever the line.
        protected internal override bool prizFOtchFound(string firstLine)
        {
            return false;
        }

		// Always throws java.lang.Exception, so this class cannot be used for the period check.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(570)]
        [Throws(new string[]
        {
            "java.lang.Exception"
        })]
        protected internal override void checkFormPeriod(global::com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema)
        {
            string text = "Этот метод в данном классе не должен вызываться!";
            throw new global::java.lang.Exception(text);
        }

		// Builds a SimpleMNSPayer from payerInfo, then adds each form header and all KBK and OKATO
		// lists to it. formHeaders is empty until checkFormat has run, so calling this earlier
		// yields a payer without form headers.
		[MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[]
        {
            161, 209, 108, 159, 4, 109, 98, 114, 114
        })]
        public override global::com.rennefen.mns.formatchecker.doc.SimpleMNSPayer getPayerInfo()
        {
            global::com.rennefen.mns.formatchecker.doc.SimpleMNSPayer simpleMNSPayer = new global::com.rennefen.mns.formatchecker.doc.SimpleMNSPayer(payerInfo);
            // Headers are added one at a time, in form order, to the list returned by the payer
            // object's getFormHeaders.
            global::java.util.Iterator iterator = formHeaders.iterator();
            while (iterator.hasNext())
            {
                global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap item = (global::com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap)iterator.next();
                simpleMNSPayer.getFormHeaders().add(item);
            }
            simpleMNSPayer.getKbkLists().addAll(kbkLists);
            simpleMNSPayer.getOkatoLists().addAll(okatoLists);
            return simpleMNSPayer;
        }
    }
}
