/*
 * Secret and value are set once by the constructor; after that only subclasses can change them.
 */
namespace SOLVARIO.Common.Data
{
    public class OAuthToken
    {
        public OAuthToken(string secret, string value)
        {
            Secret = secret;
            Value = value;
        }

        public string Secret { get; protected set; }

        public string Value { get; protected set; }
    }
}
