/*
 * Converts objects to and from encrypted text. Serializing runs BinaryFormatter, Base64-encodes
 * the bytes and encrypts that string, and deserializing reverses the three steps in the opposite
 * order.
 */
using System;
using System.Linq;
using Bobasoft.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using AlroLio.Kernel.Common.Licensing;

namespace SOLVARIO.Core.PDSettings
{
    public class CryptoBinaryConverter : IConverter
    {
        private readonly AlroLio.Kernel.Common.Licensing.Crypto _crypto = new Crypto();

        public string Serialize(object value)
        {
            string str = Convert.ToBase64String(BinarySerialize(value));
            return _crypto.EncryptToString(str);
        }

        public object Deserialize(string value)
        {
            var buf = Convert.FromBase64String(_crypto.DecryptString(value));
            return BinaryDeserialize(buf);
        }

        /// <summary>
        /// The type argument is not used; the stored bytes alone decide what object comes back.
        /// </summary>
        public object Deserialize(string value, Type type)
        {
            return Deserialize(value);
        }

        public T Deserialize<T>(string value)
        {
            // Throws InvalidCastException when the stored object is not a T.
            return (T)Deserialize(value);
        }

        protected byte[] BinarySerialize(object obj)
        {
            var stream = new MemoryStream();
            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, obj);
            stream.Seek(0, SeekOrigin.Begin);
            var buffer = stream.ToArray();
            stream.Close();
            return buffer;
        }

        protected object BinaryDeserialize(byte[] serializedObject)
        {
            var stream = new MemoryStream();
            stream.Write(serializedObject, 0, serializedObject.Length);
            // The stream is rewound after writing so the formatter reads from the first byte.
            stream.Seek(0, SeekOrigin.Begin);
            var formatter = new BinaryFormatter();
            object desObj = formatter.Deserialize(stream);
            stream.Close();
            return desObj;
        }
    }
}
