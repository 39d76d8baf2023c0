/*
 * Immutable login, password and host for easyDITA calls; EasyDitaProvider puts login and password
 * into its HTTP client and uses Host to build request URLs.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaCredentials
    {
        public EasyDitaCredentials(string login, string password, string host)
        {
            Login = login;
            Password = password;
            Host = host;
        }

        public string Login { get; protected set; }
        public string Password { get; protected set; }
        public string Host { get; protected set; }
    }
}
