/*
 * Serializable V3 service accounts for three services, each built on FileV3ServiceAccount with an
 * id and a name. The two login-based accounts keep only PasswordCrypt in stored form. Assigning
 * Password routes the text through Encrypt, and GetPassword returns the result of Decrypt on
 * PasswordCrypt. The Dropbox account instead stores a token element and an upload path.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
	[XmlType("confluenceV3")]
	public class FileV3ConfluenceAccount: FileV3ServiceAccount
	{
		[Obsolete("You don't look like a serializer", true)]
		public FileV3ConfluenceAccount()
			: base()
		{
		}

		public FileV3ConfluenceAccount(Guid id, String name, String password, String endpoint, String login)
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

		/// <summary>
		/// The getter always returns empty, so the plain text is never written back out. A null or
		/// empty value leaves PasswordCrypt unchanged, while a non-empty password attribute read
		/// from XML is stored through Encrypt.
		/// </summary>
		[XmlAttribute("password")]
		public String Password
		{
			get { return String.Empty; }
			set { if (!String.IsNullOrEmpty(value)) { PasswordCrypt = Encrypt(value); } }
		}

		public String GetPassword()
		{
			// PasswordCrypt stays null until a non-empty password is set or a passwordCrypt
			// attribute is read.
			return this.Decrypt<String>(PasswordCrypt);
		}

		[XmlAttribute("endpoint")]
		public String Endpoint { get; set; }
	}

	[XmlType("dropboxV3")]
	public class FileV3DropboxAccount : FileV3ServiceAccount
	{
		[Obsolete("You don't look like a serializer", true)]
		public FileV3DropboxAccount()
			: base()
		{
		}

		public FileV3DropboxAccount(Guid id, string name, FileV3OAuthToken token, string uploadPath)
			: base(id, name)
		{
			Token = token;
			UploadPath = uploadPath;
		}

		[XmlElement("token")]
		public FileV3OAuthToken Token { get; set; }

		[XmlAttribute("uploadPath")]
		public string UploadPath { get; set; }
	}

	[XmlType("easyditaV3")]
	public class FileV3EasyDitaAccount: FileV3ServiceAccount
	{
		[Obsolete("You don't look like a serializer", true)]
		public FileV3EasyDitaAccount()
			: base()
		{
		}

		public FileV3EasyDitaAccount(Guid id, String name, String login, String password, String endpoint)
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

		[XmlAttribute("endpoint")]
		public String Endpoint { get; set; }
	}
}
