/*
 * Describes one versioned document format: its XSD name, start and finish dates, allowed periods
 * and prefixes, root chapter and a map from requisite name to block. Block order is judged through
 * isCorrectSequence and value lists through isValueInLOV. Condition scripts are fetched by name,
 * and after-checks come back as a list.
 */
using IKVM.Attributes;
using java.util;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMNSDocSchema
	{
		string getVersion();

		string getXsdSchemaName();

		Date getStart();

		Date getFinish();

		bool isCorrectSequence(IRequisiteBlock irb1, IRequisiteBlock irb2);

		IRequisiteBlock getBlockForRequisite(string str);

		bool isPeriodAllowed(string str);

		[Signature("()Ljava/util/Set<Ljava/lang/String;>;")]
		Set getAllowedPeriods();

		string getKnd();

		IMNSConditionScript getConditionScript(string str);

		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSConditionScript;>;")]
		List getAfterchecks();

		MNSFormatCache getSchemaCache();

		bool isLoaded();

		[Throws(new string[] { "java.lang.Exception" })]
		void loadDescription();

		IChapter getRootChapter();

		/// <summary>
		/// Keys are strings and values are IRequisiteBlock, per the Signature attribute.
		/// </summary>
		[Signature("()Ljava/util/Map<Ljava/lang/String;Lcom/rennefen/mns/formatchecker/intf/IRequisiteBlock;>;")]
		Map getReqBlockMap();

		bool isValueInLOV(string str1, string str2);

		void setXsdSchemaName(string str);

		void setAllowedPeriods(string str);

		void setAllowedPrefixes(string str);

		string getAllowedPrefixes();

		bool isRelayAllowed();

		void setRelayAllowed(bool b);
	}
}
