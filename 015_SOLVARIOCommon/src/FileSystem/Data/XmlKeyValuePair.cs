/*
 * String key and value stored as the key and value attributes of one XML element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class XmlKeyValuePair
    {
        /// <summary>
        /// Marked obsolete as an error so code that calls it is rejected at build time, while
        /// XmlSerializer still reaches this constructor by reflection when reading.
        /// </summary>
        [Obsolete("You don't look like a serializer", true)]
        public XmlKeyValuePair()
        {
        }

        public XmlKeyValuePair(KeyValuePair<string, string> pair)
            :this(pair.Key, pair.Value)
        {
        }
        
        public XmlKeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
