using GalaSoft.MvvmLight;

namespace BelreVia.Metro.Models
{
    /// <summary>
    /// A container for the option models that the account dialogs of each publishing target edit.
    /// </summary>
    public static class AccountOptionsModel
    {
        /// <summary>
        /// Name, login and password shared by every account dialog.
        /// </summary>
        public abstract class Base : ObservableObject
        {
            private string _name;
            private string _login;
            private string _password;

            public string Name
            {
                get { return _name; }
                set { Set("Name", ref _name, value); }
            }

            public string Login
            {
                get { return _login; }
                set { Set("Login", ref _login, value); }
            }

            public string Password
            {
                get { return _password; }
                set { Set("Password", ref _password, value); }
            }
        }

        /// <summary>
        /// An account that names its server by host name.
        /// </summary>
        public abstract class Hosted : Base
        {
            private string _hostName;

            public string HostName
            {
                get { return _hostName; }
                set { Set("HostName", ref _hostName, value); }
            }
        }

        public class Confluence : Hosted { }

        public class EasyDita : Hosted { }

        public class HowTo : Hosted { }

        public class WordPress : Hosted { }

        public class SharePoint : Base
        {
            private string _endpoint;

            public string Endpoint
            {
                get { return _endpoint; }
                set { Set("Endpoint", ref _endpoint, value); }
            }
        }
    }
}
