/*
 * Account for a Confluence remote output target: Type and AccountProvider are fixed overrides,
 * while the host name, login and password are plain settable strings.
 */
using SOLVARIO.Core.PDSettings.Accounts;
using System;

namespace SOLVARIO.Outputs.Remote.Confluence
{
	[Serializable]
	public class ConfluenceAccount : Account
	{
		public override AccountType Type
		{
			get { return AccountType.Remote_Output; }
		}

		public override AccountProvider AccountProvider
		{
			get { return AccountProvider.Confluence; }
		}

		public string Login { get; set; }

		public string Password { get; set; }

		public string HostName { get; set; }
	}
}
