/*
 * Exposes what a format check shares with its parts: the file digest, the schema cache,
 * string-keyed file header values and the root IMNSFormatChecker.
 */
using IKVM.Attributes;
using java.util;
using com.rennefen.mns.formatchecker.doc;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMNSBasicFormatChecker
	{
		SimpleMNSFileInfo getFileDigest();

		MNSFormatCache getSchemaCache();

		IMNSFormatChecker getRootChecker();

		[Signature("()Ljava/util/Map<Ljava/lang/String;Ljava/lang/String;>;")]
		Map getFileHeaderInfo();
	}
}
