/*
 * Converts a legacy license record between its properties and a flat XML document with a root
 * element and one child element per field. CreateInstance parses the text and reads each child by
 * name, and GetXML loads the FILESTRUCT template and fills in the same elements. The XmlKeys names
 * are therefore the format that both directions share. Dates are written and read with the en-US
 * culture, so the text parses the same way whatever the machine's culture.
 */
using System;
using System.Globalization;
using System.Xml;

namespace AlroLio.Kernel.Common.Licensing.Legacy {
	public class License{
        public License() { }
		public static License CreateInstance(string text){
 			License b = new License();
            XmlDocument xmlLic = new XmlDocument();
            xmlLic.XmlResolver = null;
            xmlLic.LoadXml(text);
            XmlNode root = xmlLic.SelectSingleNode("root");
            XmlNode node;

            // Every element must be present: SelectSingleNode returns null for a missing one, and
            // reading InnerText from null throws, so parsing stops there.
            node = root.SelectSingleNode(XmlKeys.NAME);
            b.UserName		= node.InnerText;
            node = root.SelectSingleNode(XmlKeys.SURNAME);
            b.UserSurname	= node.InnerText;
            node = root.SelectSingleNode(XmlKeys.ORGANIZATION);
            b.Organization	= node.InnerText;
            node = root.SelectSingleNode(XmlKeys.INFO);
            b.Information	= node.InnerText;
            node = root.SelectSingleNode(XmlKeys.LIC_TYPE);
            // Enum.Parse accepts the member names that GetXML writes through Type.ToString() and
            // throws for any other text.
            b.Type			= (LicenseTypes)System.Enum.Parse(typeof(LicenseTypes),node.InnerText);
            node = root.SelectSingleNode(XmlKeys.DAYS_VALID);
            b.DaysToExpiration = Convert.ToInt32(node.InnerText);
            node = root.SelectSingleNode(XmlKeys.CREATED);
            // Parsed with en-US to match GetXML. The default en-US format keeps whole seconds
            // only, so the fraction of a second is lost on a round trip.
            b.CreationDate	= Convert.ToDateTime(node.InnerText, CultureInfo.GetCultureInfo("en-US"));
			return b;
		}

        public struct XmlKeys {
            public static string FILESTRUCT {
                get {
                    // Template with one empty element per field. GetXML looks elements up by name,
                    // so their order here does not matter, but every key that GetXML fills must
                    // appear here.
                    return string.Format("<root>\r\n    <{0}/>\r\n    <{1}/>\r\n    <{2}/>\r\n    <{3}/>\r\n    <{4}/>\r\n    <{5}/> \r\n    <{6}/> \r\n</root>\r\n", 
                              XmlKeys.NAME, XmlKeys.SURNAME, XmlKeys.LIC_TYPE, XmlKeys.ORGANIZATION, XmlKeys.DAYS_VALID, XmlKeys.CREATED, XmlKeys.INFO);
                }
            }
            public const string NAME = "name";
            public const string SURNAME = "surname";
            public const string ORGANIZATION = "org";
            public const string LIC_TYPE = "type";
            public const string ROOT = "root";
            public const string CREATED = "date_created";
            public const string DAYS_VALID = "days_valid";
            public const string INFO = "info";
        }
        public string UserName { get; set; }
		public string UserSurname { get; set; }
		public string Organization { get; set; }
        public string Information { get; set; }
		public int DaysToExpiration { get; set; }
		public DateTime CreationDate { get; set; }
        public LicenseTypes Type { get; set; }

		public string GetXML() {
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(XmlKeys.FILESTRUCT);

			XmlNode root = xmlDoc.SelectSingleNode(XmlKeys.ROOT);
            
			XmlNode username = root.SelectSingleNode(XmlKeys.NAME);
			username.InnerText = UserName;

            XmlNode usersurname = root.SelectSingleNode(XmlKeys.SURNAME);
			usersurname.InnerText = UserSurname;

			XmlNode org = root.SelectSingleNode(XmlKeys.ORGANIZATION);
			org.InnerText = Organization;
            XmlNode info = root.SelectSingleNode(XmlKeys.INFO);
            info.InnerText = Information;
            XmlNode type = root.SelectSingleNode(XmlKeys.LIC_TYPE);
            type.InnerText = Type.ToString();
            XmlNode days_valid = root.SelectSingleNode(XmlKeys.DAYS_VALID);
			days_valid.InnerText = DaysToExpiration.ToString();
            XmlNode created = root.SelectSingleNode(XmlKeys.CREATED);
            created.InnerText = CreationDate.ToString(CultureInfo.GetCultureInfo("en-US"));

			return xmlDoc.OuterXml;
		}
	}
}
