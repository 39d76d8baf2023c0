/*
 * Turns an annotations XML string into a list of drawing objects by deserializing it as a
 * SerializationHelper and copying its Graphics array.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;

	public class DocumentFileV1DrawingsSerializer
	{
		public static List<PropertiesGraphicsBase> LoadXml(string annotations)
		{
			try
			{
				// Null or empty input and a document without graphics both give an empty list
				// rather than null.
				if (String.IsNullOrEmpty(annotations)) { return new List<PropertiesGraphicsBase>(); }

				SerializationHelper helper;

				XmlSerializer xmlSerializer = new XmlSerializer(typeof(SerializationHelper));
				using (StringReader stringReader = new StringReader(annotations))
				{
					helper = (SerializationHelper)xmlSerializer.Deserialize(stringReader);
				}

				if (helper.Graphics == null) { return new List<PropertiesGraphicsBase>(); }

                return helper.Graphics.ToList();
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
