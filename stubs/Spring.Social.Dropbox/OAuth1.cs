// Stand-in for the outside Spring.Social OAuth 1.0a pieces its callers use: tokens, the request-token /
// authorize / access-token dance, and HMAC-SHA1 signing of each request (plain HTTP).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Spring.IO
{
    public interface IResource
    {
        Stream GetStream();
    }

    public class ByteArrayResource : IResource
    {
        private readonly byte[] _bytes;

        public ByteArrayResource(byte[] byteArray) { _bytes = byteArray; }

        public Stream GetStream() { return new MemoryStream(_bytes, false); }
    }
}

namespace Spring.Social.OAuth1
{
    public class OAuthToken
    {
        public OAuthToken(string value, string secret)
        {
            Value = value;
            Secret = secret;
        }

        public string Value { get; private set; }
        public string Secret { get; private set; }
    }

    public class AuthorizedRequestToken : OAuthToken
    {
        public AuthorizedRequestToken(OAuthToken requestToken, string verifier) : base(requestToken.Value, requestToken.Secret)
        {
            Verifier = verifier;
        }

        public string Verifier { get; private set; }
    }

    /// <summary>Extra query parameters of the authorize address.</summary>
    public class OAuth1Parameters : NameValueCollection
    {
    }

    /// <summary>The three steps of the OAuth 1.0a sign-in against one service's addresses.</summary>
    public class OAuth1Template
    {
        private readonly string _consumerKey, _consumerSecret;
        private readonly Func<string> _requestTokenUrl, _authorizeUrl, _accessTokenUrl;

        public OAuth1Template(string consumerKey, string consumerSecret, Func<string> requestTokenUrl, Func<string> authorizeUrl, Func<string> accessTokenUrl)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
            _requestTokenUrl = requestTokenUrl;
            _authorizeUrl = authorizeUrl;
            _accessTokenUrl = accessTokenUrl;
        }

        public Task<OAuthToken> FetchRequestTokenAsync(string callbackUrl, NameValueCollection additionalParameters)
        {
            var extra = new Dictionary<string, string>();
            if (callbackUrl != null) extra["oauth_callback"] = callbackUrl;
            return PostForTokenAsync(_requestTokenUrl(), null, extra, additionalParameters);
        }

        public string BuildAuthorizeUrl(string requestToken, OAuth1Parameters parameters)
        {
            var sb = new StringBuilder(_authorizeUrl()).Append("?oauth_token=").Append(OAuth1Signer.Encode(requestToken));
            if (parameters != null)
                foreach (string key in parameters)
                    sb.Append('&').Append(OAuth1Signer.Encode(key)).Append('=').Append(OAuth1Signer.Encode(parameters[key]));
            return sb.ToString();
        }

        public Task<OAuthToken> ExchangeForAccessTokenAsync(AuthorizedRequestToken requestToken, NameValueCollection additionalParameters)
        {
            var extra = new Dictionary<string, string>();
            if (requestToken.Verifier != null) extra["oauth_verifier"] = requestToken.Verifier;
            return PostForTokenAsync(_accessTokenUrl(), requestToken, extra, additionalParameters);
        }

        private async Task<OAuthToken> PostForTokenAsync(string url, OAuthToken token, Dictionary<string, string> oauthExtra, NameValueCollection form)
        {
            var body = new List<KeyValuePair<string, string>>();
            if (form != null)
                foreach (string key in form) body.Add(new KeyValuePair<string, string>(key, form[key]));

            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(body) };
            new OAuth1Signer(_consumerKey, _consumerSecret, token).Sign(request, body, oauthExtra);

            using (var client = new HttpClient())
            using (var response = await client.SendAsync(request).ConfigureAwait(false))
            {
                // A failed answer throws HttpRequestException here, where Spring.Social's template
                // throws its own REST client exceptions.
                response.EnsureSuccessStatusCode();
                var values = OAuth1Signer.ParseForm(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                string value, secret;
                values.TryGetValue("oauth_token", out value);
                values.TryGetValue("oauth_token_secret", out secret);
                if (value == null) throw new InvalidOperationException("The service answered without oauth_token");
                return new OAuthToken(value, secret);
            }
        }
    }

    /// <summary>Adds the OAuth Authorization header (HMAC-SHA1) to a request.</summary>
    public class OAuth1Signer
    {
        private readonly string _consumerKey, _consumerSecret;
        private readonly OAuthToken _token;

        public OAuth1Signer(string consumerKey, string consumerSecret, OAuthToken token)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
            _token = token;
        }

        /// <param name="formParameters">form-encoded body parameters, which take part in the signature</param>
        public void Sign(HttpRequestMessage request, IEnumerable<KeyValuePair<string, string>> formParameters, IDictionary<string, string> oauthExtra = null)
        {
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "oauth_consumer_key", _consumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() },
                { "oauth_version", "1.0" }
            };
            if (_token != null) oauth["oauth_token"] = _token.Value;
            if (oauthExtra != null) foreach (var kv in oauthExtra) oauth[kv.Key] = kv.Value;

            var uri = request.RequestUri;
            var all = oauth.Select(kv => new KeyValuePair<string, string>(Encode(kv.Key), Encode(kv.Value)))
                .Concat(ParseForm(uri.Query.TrimStart('?')).Select(kv => new KeyValuePair<string, string>(Encode(kv.Key), Encode(kv.Value))))
                .Concat((formParameters ?? Enumerable.Empty<KeyValuePair<string, string>>()).Select(kv => new KeyValuePair<string, string>(Encode(kv.Key), Encode(kv.Value))))
                .OrderBy(kv => kv.Key, StringComparer.Ordinal).ThenBy(kv => kv.Value, StringComparer.Ordinal);
            var baseUrl = uri.GetLeftPart(UriPartial.Path);
            var baseString = request.Method.Method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(string.Join("&", all.Select(kv => kv.Key + "=" + kv.Value)));

            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(_consumerSecret) + "&" + Encode(_token != null ? _token.Secret : null))))
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));

            request.Headers.TryAddWithoutValidation("Authorization", "OAuth " + string.Join(", ", oauth.Select(kv => Encode(kv.Key) + "=\"" + Encode(kv.Value) + "\"")));
        }

        /// <summary>RFC 3986 percent-encoding of the UTF-8 bytes.</summary>
        public static string Encode(string value)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static Dictionary<string, string> ParseForm(string form)
        {
            return form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
        }
    }
}
