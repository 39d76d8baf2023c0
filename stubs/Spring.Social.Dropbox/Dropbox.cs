// Stand-in for the outside Spring.Social.Dropbox client its callers use: Dropbox API v1 calls (metadata,
// files_put, shares, fileops/delete, account/info) signed with OAuth 1.0a, answers read from JSON.
// The service addresses are settable so that another host can stand in for the service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Spring.IO;
using Spring.Social.OAuth1;

namespace Spring.Social.Dropbox.Api
{
    public enum AccessLevel
    {
        Full,
        AppFolder
    }

    public class MetadataParameters
    {
    }

    public class Entry
    {
        public string Path { get; set; }
        public string Root { get; set; }
        public string Icon { get; set; }
        public string MimeType { get; set; }
        public bool IsDirectory { get; set; }
        public IList<Entry> Contents { get; set; }

        internal static Entry FromJson(JObject o)
        {
            var contents = o["contents"] as JArray;
            return new Entry
            {
                Path = (string)o["path"],
                Root = (string)o["root"],
                Icon = (string)o["icon"],
                MimeType = (string)o["mime_type"],
                IsDirectory = (bool?)o["is_dir"] ?? false,
                Contents = contents == null ? new List<Entry>() : contents.OfType<JObject>().Select(FromJson).ToList()
            };
        }
    }

    public class DropboxLink
    {
        public string Url { get; set; }
    }

    public class DropboxProfile
    {
        public string DisplayName { get; set; }
    }

    public interface IDropbox
    {
        string Locale { get; set; }
        Task<DropboxProfile> GetUserProfileAsync();
        Task<Entry> GetMetadataAsync(string path, MetadataParameters parameters);
        Task<Entry> UploadFileAsync(IResource file, string path, bool overwrite, string revision, CancellationToken cancellationToken);
        Task<DropboxLink> GetShareableLinkAsync(string path);
        Task<Entry> DeleteAsync(string path);
    }
}

namespace Spring.Social.Dropbox.Connect
{
    using Spring.Social.Dropbox.Api;

    public class DropboxServiceProvider
    {
        public static string ApiUrl = "https://api.dropbox.com/1/";
        public static string ContentUrl = "https://api-content.dropbox.com/1/";
        public static string AuthorizeUrl = "https://www.dropbox.com/1/oauth/authorize";

        private readonly string _appKey, _appSecret;
        private readonly AccessLevel _accessLevel;

        public DropboxServiceProvider(string appKey, string appSecret, AccessLevel accessLevel)
        {
            _appKey = appKey;
            _appSecret = appSecret;
            _accessLevel = accessLevel;
            OAuthOperations = new OAuth1Template(appKey, appSecret, () => ApiUrl + "oauth/request_token", () => AuthorizeUrl, () => ApiUrl + "oauth/access_token");
        }

        public OAuth1Template OAuthOperations { get; private set; }

        public IDropbox GetApi(string accessToken, string secret)
        {
            return new DropboxTemplate(_appKey, _appSecret, new OAuthToken(accessToken, secret), _accessLevel == AccessLevel.AppFolder ? "sandbox" : "dropbox");
        }

        private class DropboxTemplate : IDropbox
        {
            private readonly OAuth1Signer _signer;
            private readonly string _root;

            public DropboxTemplate(string appKey, string appSecret, OAuthToken token, string root)
            {
                _signer = new OAuth1Signer(appKey, appSecret, token);
                _root = root;
            }

            public string Locale { get; set; }

            public async Task<DropboxProfile> GetUserProfileAsync()
            {
                var o = await SendAsync(HttpMethod.Get, ApiUrl + "account/info", null, null, CancellationToken.None).ConfigureAwait(false);
                return new DropboxProfile { DisplayName = (string)o["display_name"] };
            }

            public async Task<Entry> GetMetadataAsync(string path, MetadataParameters parameters)
            {
                // The parameters argument is ignored and list=true is always sent, whereas
                // Spring.Social.Dropbox turns MetadataParameters options into query values.
                return Entry.FromJson(await SendAsync(HttpMethod.Get, ApiUrl + "metadata/" + _root + "/" + EscapePath(path) + "?list=true", null, null, CancellationToken.None).ConfigureAwait(false));
            }

            public async Task<Entry> UploadFileAsync(IResource file, string path, bool overwrite, string revision, CancellationToken cancellationToken)
            {
                var url = ContentUrl + "files_put/" + _root + "/" + EscapePath(path) + "?overwrite=" + (overwrite ? "true" : "false")
                    + (revision != null ? "&parent_rev=" + OAuth1Signer.Encode(revision) : string.Empty);
                return Entry.FromJson(await SendAsync(HttpMethod.Put, url, new StreamContent(file.GetStream()), null, cancellationToken).ConfigureAwait(false));
            }

            public async Task<DropboxLink> GetShareableLinkAsync(string path)
            {
                var o = await SendAsync(HttpMethod.Post, ApiUrl + "shares/" + _root + "/" + EscapePath(path), null, new Dictionary<string, string>(), CancellationToken.None).ConfigureAwait(false);
                return new DropboxLink { Url = (string)o["url"] };
            }

            public async Task<Entry> DeleteAsync(string path)
            {
                var form = new Dictionary<string, string> { { "root", _root }, { "path", Normalize(path) } };
                return Entry.FromJson(await SendAsync(HttpMethod.Post, ApiUrl + "fileops/delete", null, form, CancellationToken.None).ConfigureAwait(false));
            }

            private async Task<JObject> SendAsync(HttpMethod method, string url, HttpContent content, Dictionary<string, string> form, CancellationToken cancellationToken)
            {
                if (Locale != null)
                    url += (url.Contains("?") ? "&" : "?") + "locale=" + OAuth1Signer.Encode(Locale);
                var request = new HttpRequestMessage(method, url) { Content = form != null ? new FormUrlEncodedContent(form) : content };
                _signer.Sign(request, form);

                using (var client = new HttpClient())
                using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A failed call surfaces as HttpRequestException carrying the status and body,
                    // where Spring.Social.Dropbox throws its own DropboxApiException.
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException(string.Format("Dropbox answered {0}: {1}", (int)response.StatusCode, text));
                    return JObject.Parse(text);
                }
            }

            private static string Normalize(string path)
            {
                return (path ?? string.Empty).Replace('\\', '/').Trim('/');
            }

            private static string EscapePath(string path)
            {
                return string.Join("/", Normalize(path).Split('/').Select(OAuth1Signer.Encode));
            }
        }
    }
}
