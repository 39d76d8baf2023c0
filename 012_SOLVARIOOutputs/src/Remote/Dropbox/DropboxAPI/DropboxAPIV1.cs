/*
 * Wraps the Spring.Social Dropbox client. One static service provider, built with app-folder
 * access, handles the two-step OAuth 1 sign-in: OpenOAuth opens the browser, then
 * CompleteOAuthAsync exchanges the token and builds a DropboxAccount. The same provider creates a
 * client for each account. Instance methods upload, list and delete through MakeRequest and map
 * the library's Entry metadata into DropboxFile and DropboxDirectory trees.
 */
using SOLVARIO.Common.Data;
using Spring.Social.Dropbox.Api;
using Spring.Social.OAuth1;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Spring.Social.Dropbox.Connect;
using Spring.IO;
using System.Linq;
using OAuthToken = SOLVARIO.Common.Data.OAuthToken;

namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxAPIV1 : RemoteAPIBase<IDropbox>
    {
        private const string AppKey = "YOUR_DROPBOX_APP_KEY";

        private const string AppSecret = "YOUR_DROPBOX_APP_SECRET";

        private static readonly DropboxServiceProvider _provider;

        private readonly DropboxAPIV1Config _config;

        static DropboxAPIV1()
        {
            // Created once per process and shared by every instance and by the static OAuth
            // methods.
            _provider = new DropboxServiceProvider(AppKey, AppSecret, AccessLevel.AppFolder);
        }

        public DropboxAPIV1(DropboxAPIV1Config config, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            _config = config;

            // The client is authorised with the access token value and secret stored on the
            // account.
            _client = _provider.GetApi(_config.Account.Token.Value, _config.Account.Token.Secret);
        }

        public static OAuthToken OpenOAuth()
        {
            // Blocks until the request token arrives; failures surface as AggregateException.
            var requestToken = _provider.OAuthOperations.FetchRequestTokenAsync(null, (NameValueCollection)null).Result;

            OAuth1Parameters oAuthParameters = new OAuth1Parameters
            {
                { "locale", CultureInfo.CurrentUICulture.IetfLanguageTag }
            };

            // Opens the authorisation page through the shell, normally in the default browser,
            // passing the UI locale.
            Process.Start(_provider.OAuthOperations.BuildAuthorizeUrl(requestToken.Value, oAuthParameters));

            // This OAuthToken is built secret first, while the library token in CompleteOAuthAsync
            // takes the value first; keep each order when touching either.
            return new OAuthToken(requestToken.Secret, requestToken.Value);
        }

        public static Task<DropboxAccount> CompleteOAuthAsync(OAuthToken token)
        {
            // The stored request token is wrapped with a null verifier before the exchange.
            var requestToken = new AuthorizedRequestToken(new Spring.Social.OAuth1.OAuthToken(token.Value, token.Secret), null);

            return _provider.OAuthOperations.ExchangeForAccessTokenAsync(requestToken, (NameValueCollection)null).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception;
                }

                OAuthToken oauthToken = new OAuthToken(t.Result.Secret, t.Result.Value);

                var api = _provider.GetApi(oauthToken.Value, oauthToken.Secret);
                api.Locale = CultureInfo.CurrentUICulture.IetfLanguageTag;

                // The profile is fetched synchronously inside the continuation, only to read the
                // display name for the new account, which gets a fresh Guid.
                var user = api.GetUserProfileAsync().Result;

                return new DropboxAccount(Guid.NewGuid(), user.DisplayName, oauthToken, null);
            });
        }

        public Task<UploadResponse> UploadAsync(UploadRequest request)
        {
            string serverFile = Path.Combine(request.UploadPath, request.FileName);
            // E.g. root upload path Apps/Out, an empty upload path and file a.zip give
            // Apps/Out\a.zip on Windows, which the replace turns into Apps/Out/a.zip.
            string remotePath = Path.Combine(_config.Account.RootUploadPath, serverFile).Replace('\\', '/');

            return MakeRequest(api =>
            {
                return api.UploadFileAsync(new ByteArrayResource(request.Data), remotePath, request.Overwrite, null, _cancellationToken).ContinueWith(t =>
                {
                    // The link is fetched before t.Result is read, and t.Result rethrows any
                    // upload failure wrapped in AggregateException.
                    var link = api.GetShareableLinkAsync(remotePath).Result;

                    var file = (DropboxFile)Map(t.Result);
                    file.SharableLink = link.Url;

                    return new UploadResponse(file);
                });
            });
        }

        public Task<GetContentResponse> GetContentAsync()
        {
            return MakeRequest(api =>
            {
                // Lists the top level of the root.
                return api.GetMetadataAsync("", new MetadataParameters()).ContinueWith(t =>
                {
                    return new GetContentResponse(Map(t.Result));
                });
            });
        }

        public Task<GetContentResponse> GetContentAsync(GetContentRequest request)
        {
            return MakeRequest(api =>
            {
                return api.GetMetadataAsync(request.Root.Path, new MetadataParameters()).ContinueWith(t =>
                {
                    var e = t.Result;

                    // The caller's root object is updated in place and returned; a file root comes
                    // back unchanged.
                    var root = request.Root;

                    if (root is DropboxDirectory)
                    {
                        (root as DropboxDirectory).Children = (Map(e) as DropboxDirectory).Children;
                    }

                    return new GetContentResponse(root);
                });
            });
        }

        /// <summary>
        /// Recursive: a directory maps every entry in Contents, and each name is the last segment
        /// of the entry path.
        /// </summary>
        private static DropboxEntry Map(Entry entry)
        {
            if (entry.IsDirectory)
            {
                var children = entry.Contents.Select(Map).ToArray();

                return new DropboxDirectory(Path.GetFileName(entry.Path), entry.Root, entry.Path, entry.Icon, children);
            }
            else
            {
                return new DropboxFile(Path.GetFileName(entry.Path), entry.Root, entry.Path, entry.Icon, entry.MimeType);
            }
        }

        public Task<DeleteResponse> DeleteAsync(DeleteRequest request)
        {
            return MakeRequest(api =>
            {
                return api.DeleteAsync(request.Path).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        throw t.Exception;
                    }

                    return new DeleteResponse();
                });
            });
        }
    }
}
