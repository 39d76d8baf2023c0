using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;


namespace AlroLio.Kernel.Common.Licensing
{
    /// <summary>
    /// Advanced Encryption Standard (AES) class for providing strong encryption and
    /// decryption services.
    /// </summary>
    public class Crypto
    {
        #region Private Class Members
        // Declare the transforms
        // used to encrypt and decrypt the data.
        private ICryptoTransform EncryptorTransform, DecryptorTransform;

        // Declare a UTFEncoding object used to convert
        // strings to byte arrays and back.
        private UTF8Encoding UTFEncoder;
        #endregion

        #region Constructors.
        /// <summary>
        /// Initializes an instance of the Crypto
        /// class with the built-in key and initialization vector.
        /// </summary>
        public Crypto()
        {
            //This is our encryption method
            var rm = new RijndaelManaged();

            //Create an encryptor and a decryptor using our encryption method, key, and vector.
            EncryptorTransform = rm.CreateEncryptor(this.Key, this.Vector);
            // Both transforms use the same key and vector, so any Crypto instance can decrypt what
            // another produced. Equal input always gives equal ciphertext, which LicenseHelper
            // relies on to recompute tokens. Both transforms are reused on every call.
            DecryptorTransform = rm.CreateDecryptor(this.Key, this.Vector);

            //Used to translate bytes to text and vice versa
            UTFEncoder = new System.Text.UTF8Encoding();
        }
        #endregion

        #region Generate Random Numbers for key and vector
        /// <summary>
        /// Generates a unique encryption key for
        /// use with the AdvancedEncryptionStandard
        /// class.
        /// </summary>
        /// <returns>A byte array representing the key.</returns>
        public static byte[] GenerateEncryptionKey()
        {
            //Generate a Key.
            RijndaelManaged rm = new RijndaelManaged();
            // RijndaelManaged defaults to a 256-bit key, so this returns 32 bytes, the same length
            // as the Key field.
            rm.GenerateKey();
            return rm.Key;
        }

        /// <summary>
        /// Generates a unique encryption vector for
        /// use with the AdvancedEncryptionStandard
        /// class.
        /// </summary>
        /// <returns>A byte array representing the vector.</returns>
        public static byte[] GenerateEncryptionVector()
        {
            //Generate a Vector
            RijndaelManaged rm = new RijndaelManaged();
            // The IV is one block long, 16 bytes with the default 128-bit block size, matching the
            // Vector field.
            rm.GenerateIV();
            return rm.IV;
        }
        #endregion

        #region Encrypt Methods
        /// <summary>
        /// Encrypts a string. Returns a string containing
        /// the encrypted bytes as three-digit decimal numbers.
        /// </summary>
        /// <param name="textValue">
        /// A string representing the text to encrypt.
        /// </param>
        public string EncryptToString(string textValue)
        {
            //First encrypt the string
            byte[] rawBytes = Encrypt(textValue);

            //now turn the bytes into a string for easy storage
            //longer, but more portable than byte data type

            return ByteArrToString(rawBytes);
        }

        /// <summary>
        /// Encrypts a string. Returns a byte array
        /// containing the encrypted bytes.
        /// </summary>
        /// <param name="textValue">
        /// A string representing the text to encrypt.
        /// </param>
        public byte[] Encrypt(string textValue)
        {
            //Translates our text value into a byte array.
            Byte[] bytes = UTFEncoder.GetBytes(textValue);

            //refactored to avoid duplicate code
            return EncryptBytes(bytes);
        }

        public byte[] EncryptBytes(byte[] bytes)
        {
            //Used to stream the data in and out of the CryptoStream.
            MemoryStream memoryStream = new MemoryStream();

            /*
             * We will have to write the unencrypted bytes to the stream,
             * then read the encrypted result back from the stream.
             */
            #region Write the unencrypted value to the encryption stream
            CryptoStream cs = new CryptoStream(memoryStream, EncryptorTransform, CryptoStreamMode.Write);
            cs.Write(bytes, 0, bytes.Length);
            // FlushFinalBlock writes the padded last block; without it the tail of the data is
            // lost. With the default PKCS7 padding the output rounds up to the next 16-byte
            // multiple: 20 bytes give 32, and 16 bytes also give 32.
            cs.FlushFinalBlock();
            #endregion

            #region Read encrypted value back out of the stream
            // The data must be read before cs.Close(), because closing the CryptoStream also
            // closes memoryStream.
            memoryStream.Position = 0;
            byte[] encrypted = new byte[memoryStream.Length];
            memoryStream.Read(encrypted, 0, encrypted.Length);
            #endregion

            //Clean up.
            cs.Close();
            memoryStream.Close();

            return encrypted;
        }
        #endregion

        #region Decrypt
        /// <summary>
        /// Decrypts a string. The input string should hold the encrypted
        /// bytes as three-digit decimal numbers. Returns an unencrypted string.
        /// </summary>
        /// <param name="encryptedString">
        /// A string containing a decimal representation of
        /// an encrypted array of bytes.
        /// </param>
        public string DecryptString(string encryptedString)
        {
            //Translates our string into a byte array.
            byte[] bytes = StrToByteArray(encryptedString);
            return Decrypt(bytes);
        }

        /// <summary>
        /// Decrypts an array of bytes.
        /// Returns an unencrypted string.
        /// </summary>
        /// <param name="encryptedValue">
        /// A byte array containing the encrypted values.
        /// </param>
        public string Decrypt(byte[] encryptedValue)
        {
            //Call our helper method.
            return UTFEncoder.GetString(DecryptBytes(encryptedValue));
        }

        public byte[] DecryptBytes(byte[] encryptedValue)
        {
            //Write the encrypted value to the decryption stream
            MemoryStream encryptedStream = new MemoryStream();
            // Decryption is done by writing ciphertext through the decryptor. FlushFinalBlock
            // strips the padding and throws CryptographicException when the padding is invalid,
            // for example with corrupted input.
            CryptoStream decryptStream = new CryptoStream(encryptedStream, DecryptorTransform, CryptoStreamMode.Write);
            decryptStream.Write(encryptedValue, 0, encryptedValue.Length);
            decryptStream.FlushFinalBlock();

            //Read the decrypted value from the stream.
            encryptedStream.Position = 0;
            // The length is the plaintext length after the padding has been removed.
            Byte[] decryptedBytes = new Byte[encryptedStream.Length];
            encryptedStream.Read(decryptedBytes, 0, decryptedBytes.Length);
            encryptedStream.Close();
            return decryptedBytes;
        }
        #endregion

        #region Conversion Methods
        public byte[] StrToByteArray(string str)
        {
            // Each byte takes exactly three digits. A length that is not a multiple of 3 makes the
            // last Substring throw, and a group above 255 makes byte.Parse throw
            // OverflowException. Example: "072101" gives {72, 101}.
            if (str.Length == 0)
                throw new Exception("Invalid string value in StrToByteArray");

            byte val;
            byte[] byteArr = new byte[str.Length / 3];
            int i = 0;
            int j = 0;
            do
            {
                val = byte.Parse(str.Substring(i, 3));
                byteArr[j++] = val;
                i += 3;
            }
            while (i < str.Length);
            return byteArr;
        }

        /// <summary>
        /// Each byte is zero-padded to three digits, so {7, 42, 200} becomes "007042200". An empty
        /// array gives an empty string, which StrToByteArray rejects.
        /// </summary>
        public string ByteArrToString(byte[] byteArr)
        {
            byte val;
            string tempStr = "";
            for (int i = 0; i <= byteArr.GetUpperBound(0); i++)
            {
                val = byteArr[i];
                if (val < (byte)10)
                    tempStr += "00" + val.ToString();
                else if (val < (byte)100)
                    tempStr += "0" + val.ToString();
                else
                    tempStr += val.ToString();
            }
            return tempStr;
        }

        /// <summary>
        /// Conversione da byte[] a stringa esadecimale.
        /// </summary>
        public static string ByteArrToHexString(byte[] byteArr)
        {
            // BitConverter gives "0A-FF"; removing the dashes leaves "0AFF", two uppercase hex
            // digits per byte.
            string Result = BitConverter.ToString(byteArr);
            Result = Result.Replace("-", "");
            return Result;
        }

        public static byte[] HexStringToByteArr(string hexString)
        {
            // An odd length is rejected here. A non-hex pair makes byte.Parse throw
            // FormatException.
            if ((hexString.Length & 1) != 0)
                throw new ArgumentOutOfRangeException("hexString", hexString, "hexString must contain an even number of characters.");

            byte[] result = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
                result[i / 2] = byte.Parse(hexString.Substring(i, 2), NumberStyles.HexNumber);
            return result;
        }
        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so Key and Vector are already
        /// allocated when the transforms are created. The lengths 32 and 16 match a 256-bit key and
        /// a 128-bit block.
        /// </summary>
        private byte[] Key = new byte[32];
        private byte[] Vector = new byte[16];
    }

}
