using System;
using AlroLio.Kernel.Common.Licensing;
using Bobasoft.Serialization;
using Newtonsoft.Json;

namespace SOLVARIO.Common.PDSettings
{
	/// <summary>
	/// Values are written as JSON (with their type names) and then encrypted with Crypto; reading
	/// reverses the steps and throws on data it cannot decrypt.
	/// </summary>
	public class CryptoJsonConverter : IConverter
	{
		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
		private readonly Crypto _crypto = new Crypto();

		public string Serialize(object value)
		{
			return _crypto.EncryptToString(JsonConvert.SerializeObject(value, Settings));
		}

		public object Deserialize(string value)
		{
			return JsonConvert.DeserializeObject(_crypto.DecryptString(value), Settings);
		}

		public object Deserialize(string value, Type type)
		{
			return JsonConvert.DeserializeObject(_crypto.DecryptString(value), type, Settings);
		}

		public T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, typeof(T));
		}
	}
}
