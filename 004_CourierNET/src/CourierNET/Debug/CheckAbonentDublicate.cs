/*
 * Answers whether a value already occurs in a given ABONENTS column among rows whose ABN_DELETED
 * is 0. The search can be narrowed by abonent type, can exclude the abonent being edited, and in
 * the domain variant can be limited to emails with the same domain. Each query grows by appended
 * conditions whose parameter number follows the argument count. Code checks can ask the user
 * through a warning dialog.
 */
using System;
using System.Collections.Generic;
using MelveLin.util;
using MelveLin.GUI;
using System.Linq;

/**
 * Статический класс проверки абонентов на дублирование.
 */
namespace Courier.NET.DB
{
    public class CheckAbonentDublicate
    {
	    public static bool CheckForDuplicate(long? abnId, String val, String fieldName, String abnType)
	    {
		    // Only the value is a parameter; the column name goes straight into the query text.
		    String query = "SELECT COUNT(*) FROM ABONENTS WHERE ABN_DELETED=CAST(0 as bit) AND "+fieldName+"=@param1";
		    List<object> args = new List<object> { val };

		    if (abnType != null) abnType = abnType.Replace("'", "");
		    // Numbering follows args.Count after Add: with val as @param1, the type becomes
		    // @param2 and the id @param3, or @param2 when no type is given.
		    if (!String.IsNullOrEmpty(abnType)) { args.Add(abnType); query += " AND ABN_TYPE=@param" + args.Count; }
		    if (abnId != null) { args.Add(abnId); query += " AND ABN_ID!=@param" + args.Count; }

		    return DBHelper.executeScalar<int>(query, args.ToArray()) > 0;
	    }

	    /**
	     * Проверка на дубликат с просмотром не зависимо от префикса email'a
	     */
	    public static bool CheckForDuplicateInDomain(long? abnId, String val, String fieldName, String abnType, String email)
	    {
            if (!email.Contains("@")) return CheckForDuplicate(abnId, val, fieldName, abnType);
		    String emailPrefix = email.Split('@').Last();
		    String query = "SELECT COUNT(*) FROM ABONENTS WHERE ABN_DELETED=CAST(0 as bit) AND "+fieldName+"=@param1 AND ABN_EMAIL LIKE @param2";
		    // The domain pattern takes @param2, so the type and id continue from @param3.
		    List<object> args = new List<object> { val, "%@" + emailPrefix };

		    if (abnType != null) abnType = abnType.Replace("'", "");
		    if (!String.IsNullOrEmpty(abnType)) { args.Add(abnType); query += " AND ABN_TYPE=@param" + args.Count; }
		    if (abnId != null) { args.Add(abnId); query += " AND ABN_ID!=@param" + args.Count; }

		    return DBHelper.executeScalar<int>(query, args.ToArray()) > 0;
	    }

	    public static bool CheckAbnCode(long? abnId, String val, String abnType, String fieldTitle = "", bool showWarning = true)
	    {
		    if (val.Equals("000000000000")) return false;
		    bool matches = CheckForDuplicate(abnId, val, "ABN_CODE", abnType);
	        if (String.IsNullOrEmpty(fieldTitle)) fieldTitle = "идентификатором (ИНН, Рег.номер, Email и т.д.)";
            // Only matches of length 10, 12 or 4 raise the dialog, and its result is negated.
            // Declining, or having warnings off, reports a duplicate. Matches of other lengths
            // return unchanged.
            if (matches && (val.Length == 10 || val.Length == 12 || val.Length == 4))
			    return showWarning ? !((GenericArmGUI)GenericArmGUI.getInstance()).showWarningDlg("В БД уже существуют абоненты с "+fieldTitle+" "+val+".\r\n" +
					    "Дубли допустимы в некоторых случаях (филиалы, УП/Удостоверители и т.д.), но чаще являются ошибкой.\r\n" +
					    "Вы уверены в корректности ввода?") : true;
		    return matches;
	    }

	    public static bool CheckAbnEMail(long? abnId, String val, String abnType)
	    {
		    return CheckForDuplicate(abnId, val, "ABN_EMAIL", abnType);
	    }

	    public static bool CheckAbnIdentifier(long? abnId, String val, String abnType)
	    {
		    return CheckForDuplicate(abnId, val, "ABN_IDENTIFIER", abnType);
	    }
    }
}
