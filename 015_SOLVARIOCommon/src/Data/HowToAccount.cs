/*
 * Publish account with a login and password, whose endpoint is a fixed string rather than a stored
 * value. ToWordpressAccount copies Id, Name, Login, Password and that endpoint into a new
 * WordPressAccount, so later edits to either object do not reach the other.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class HowToAccount : ServiceAccount
    {
        #region Constructors (1)

        public HowToAccount(Guid id, string name, string login, string password)
            : base(id, name)
        {
            Login = login;
            Password = password;
        }

        #endregion Constructors

        public WordPressAccount ToWordpressAccount()
        {
            return new WordPressAccount(Id, Name, Login, Password, Endpoint);
        }

        #region Properties (3)

        public string Login { get; set; }

        public string Password { get; set; }

        public override ServiceAccountType Type => ServiceAccountType.Publish;

        public string Endpoint => "http://howto-portal.example/";

        #endregion Properties
    }
}
