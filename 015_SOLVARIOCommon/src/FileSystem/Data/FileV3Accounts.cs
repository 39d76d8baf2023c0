/*
 * Serializable V3 accounts for three more services, built on FileV3ServiceAccount. Each stores
 * login and PasswordCrypt attributes. Setting Password passes non-empty text through Encrypt, its
 * getter returns empty so no plain password is written, and GetPassword hands PasswordCrypt to
 * Decrypt. The how-to account has a fixed endpoint; the other two take theirs from the constructor
 * or the XML.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
	[XmlType("howtoV3")]
	public class FileV3HowToAccount: FileV3ServiceAccount
	{
		[Obsolete("You don't look like a serializer", true)]
		public FileV3HowToAccount()
			: base()
		{
		}

		public FileV3HowToAccount(Guid id, String name, String password, String login)
			: base(id, name)
		{
			Password = password;
			Login = login;
		}

		[XmlAttribute("login")]
		public String Login { get; set; }

		[XmlAttribute("passwordCrypt")]
		public String PasswordCrypt { get; set; }

		[XmlAttribute("password")]
		public String Password
		{
			get { return String.Empty; }
			set { if (!String.IsNullOrEmpty(value)) { PasswordCrypt = Encrypt(value); } }
		}

		public String GetPassword()
		{
			return this.Decrypt<String>(PasswordCrypt);
		}

		/// <summary>
		/// This property is get-only, so XmlSerializer neither writes nor reads this attribute, and
		/// the value comes only from the getter.
		/// </summary>
		[XmlAttribute("endpoint")]
		public String Endpoint { get { return "http://professional-how-to.com/"; } }
	}

	[XmlType("sharepointV3")]
	public class FileV3SharePointAccount: FileV3ServiceAccount
	{
		[Obsolete("You don't look like a serializer", true)]
		public FileV3SharePointAccount()
			: base()
		{
		}

		/// <summary>
		/// Parameter order here is login, password, endpoint, unlike the Confluence and WordPress
		/// accounts, which take password first and login last.
		/// </summary>
		public FileV3SharePointAccount(Guid id, String name, String login, String password, String endpoint)
			: base(id, name)
		{
			Login = login;
			Password = password;
			Endpoint = endpoint;
		}

		[XmlAttribute("login")]
		public String Login { get; set; }

		[XmlAttribute("passwordCrypt")]
		public String PasswordCrypt { get; set; }

		/// <summary>
		/// An empty password leaves any existing PasswordCrypt in place rather than clearing it, so
		/// a blank entry cannot erase a stored password.
		/// </summary>
		[XmlAttribute("password")]
		public String Password
		{
			get { return String.Empty; }
			set {
				if (!String.IsNullOrEmpty(value)) {
					PasswordCrypt = Encrypt(value);
				}
			}
		}

		public String GetPassword()
		{
			return this.Decrypt<String>(PasswordCrypt);
		}

		[XmlAttribute("endpoint")]
		public String Endpoint { get; set; }
	}

	[XmlType("wordpressV3")]
	public class FileV3WordPressAccount: FileV3ServiceAccount
	{
		[Obsolete("You don't look like a serializer", true)]
		public FileV3WordPressAccount()
		{
		}

		public FileV3WordPressAccount(Guid id, String name, String password, String endpoint, String login)
			: base(id, name)
		{
			Password = password;
			Endpoint = endpoint;
			Login = login;
		}

		[XmlAttribute("login")]
		public String Login { get; set; }

		[XmlAttribute("passwordCrypt")]
		public String PasswordCrypt { get; set; }

		[XmlAttribute("password")]
		public String Password
		{
			get { return String.Empty; }
			set {
				if (!String.IsNullOrEmpty(value)) {
					PasswordCrypt = Encrypt(value);
				}
			}
		}

		public String GetPassword()
		{
			return this.Decrypt<String>(PasswordCrypt);
		}

		[XmlAttribute("endpoint")]
		public String Endpoint { get; set; }
	}
}
