/*
 * Dropbox account settings plus static helpers for the three-step OAuth 1 sign-in that produces
 * the token value and secret kept here. StartGetAccessToken opens the authorization page, and once
 * the user approves, FinishGetAccessToken exchanges the same request token for an access token.
 * Both use one lazily created service provider.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using SOLVARIO.Core.PDSettings.Accounts;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Connect;
using Spring.Social.OAuth1;

namespace SOLVARIO.Outputs.Remote.Dropbox
{
    [Serializable]
    public class DropboxAccount : Account
    {
        private const string DropboxAppKey = "YOUR_DROPBOX_APP_KEY";
        private const string DropboxAppSecret = "YOUR_DROPBOX_APP_SECRET";

        private static DropboxServiceProvider _dropboxServiceProvider;

        public override AccountType Type
        {
            get { return AccountType.StorageOutput; }
        }

        public override AccountProvider AccountProvider
        {
            get { return AccountProvider.Dropbox; }
        }

        /// <summary>
        /// Dropbox access token secret
        /// </summary>
        public string TokenSecret { get; set; }

        public string RemoteFolder { get; set; }

        /// <summary>
        /// Dropbox access token value
        /// </summary>
        public string TokenValue { get; set; }

        /// <summary>
        /// Blocks on .Result until the request token arrives; a failed request surfaces as an
        /// AggregateException.
        /// </summary>
        public static OAuthToken StartGetAccessToken()
        {
            // Step 1 Fetching a request token
            OAuthToken oauthToken = Provider.OAuthOperations.FetchRequestTokenAsync(null, null).Result;

            // Step 2 Directing.
            var oauthParameters = new OAuth1Parameters
                {
                    { "locale", CultureInfo.CurrentUICulture.IetfLanguageTag }
                };

            string authenticateUrl = Provider.OAuthOperations.BuildAuthorizeUrl(oauthToken.Value, oauthParameters);
            // Opens the authorization URL with the system's default handler; the returned request
            // token must be kept and passed to FinishGetAccessToken after the user has approved
            // access.
            Process.Start(authenticateUrl);
            return oauthToken;

        }

        public static OAuthToken FinishGetAccessToken(OAuthToken oauthToken)
        {
            // Step 3 Obtaining an access token.
            var authenticatedRequestToken = new AuthorizedRequestToken(oauthToken, null);
            // Blocks until the exchange completes; under OAuth 1 this succeeds only after the user
            // has authorized the request token.
            return Provider.OAuthOperations.ExchangeForAccessTokenAsync(authenticatedRequestToken, null).Result;

        }

        public static DropboxServiceProvider Provider
        {
            get
            {
                // Created on first access and then shared by all callers; AppFolder access
                // confines the app to its own Dropbox folder.
                return _dropboxServiceProvider ?? (_dropboxServiceProvider =
                        new DropboxServiceProvider(DropboxAppKey, DropboxAppSecret, AccessLevel.AppFolder));
            }
        }
    }
}
