using SignatureAttribute = IKVM.Attributes.SignatureAttribute;

namespace com.rennefen.mns.formatchecker.util
{
	/// <summary>
	/// Отображение со строковыми ключами без учета регистра: ключи приводятся к верхнему регистру,
	/// как в CaseInsensitiveHashSet.
	/// </summary>
	[SignatureAttribute("<V:Ljava/lang/Object;>Ljava/util/HashMap<Ljava/lang/String;TV;>;")]
	public class CaseInsensitiveHashMap : java.util.HashMap
	{
		public override object get(object key)
		{
			return base.get(key is string ? ((string)key).ToUpper() : key);
		}

		public override object put(object key, object value)
		{
			return base.put(key is string ? ((string)key).ToUpper() : key, value);
		}
	}
}
