namespace com.rennefen.mns.formatchecker.intf
{
	/// <summary>Признак проверщика значения по шаблону (например, период/дата).</summary>
	public interface ITemplateMatcher
	{
	}
}
