using System;

namespace Bobasoft.Serialization
{
	/// <summary>
	/// Turns objects into strings and back (settings and account secrets).
	/// </summary>
	public interface IConverter
	{
		string Serialize(object value);
		object Deserialize(string value);
		object Deserialize(string value, Type type);
		T Deserialize<T>(string value);
	}
}
