namespace Courier.NET.engine
{
	using System;
	

	/// <summary>
	/// Атрибут класса формы документа, который обозначает, какие данные класса документа должны быть 
	/// выведены для просмотра пользователю
	/// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class CourierDocFormAttribute : Attribute
    {
	}
}
