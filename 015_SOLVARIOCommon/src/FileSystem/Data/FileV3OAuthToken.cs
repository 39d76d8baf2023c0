/*
 * Holds a token's secret and value strings, written as the "secret" and "value" attributes of the
 * element that contains it.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class FileV3OAuthToken
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OAuthToken()
        {
        }

        public FileV3OAuthToken(string secret, string value)
        {
            Secret = secret;
            Value = value;
        }

        [XmlAttribute("secret")]
        public string Secret { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
