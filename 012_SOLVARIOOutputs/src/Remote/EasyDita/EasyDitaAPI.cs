/*
 * Wraps a remote document store's REST interface as asynchronous operations for listing branches,
 * browsing folder contents, creating folders and resources, uploading content and deleting items.
 * Every public operation sends its request through MakeRequest on one shared HttpClient, and
 * builds absolute request addresses from the account endpoint with GetRequestUri. Each response is
 * handled in a ContinueWith step that calls EnsureSuccessStatusCode and then hands the body to a
 * parser. Create and delete calls also update the local tree by replacing the parent's Children
 * array, so callers see the change without fetching the listing again.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    using SOLVARIO.Common.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    public class EasyDitaAPI : IEasyDitaAPI, IRemoteProvider
    {
        #region Private fields

        /// <summary>
        /// Supplies the endpoint used in every request address and the login and password used for
        /// the handler's credentials.
        /// </summary>
        private readonly EasyDitaAccount _account;
        /// <summary>
        /// Built once in the constructor and reused by every request, so all calls share its
        /// credentials and ten-minute timeout.
        /// </summary>
        private readonly HttpClient _client;

        /// <summary>
        /// In these formats {0} is the account endpoint and {1} is the item Id, both filled in by
        /// GetRequestUri.
        /// </summary>
        private const string GetBranchesUrlFormat = "{0}/rest/branches";
        /// <summary>
        /// The {branch-name} token has to be replaced with a real branch name before GetRequestUri
        /// runs, because string.Format throws a FormatException on a placeholder that is not
        /// numeric.
        /// </summary>
        private const string GetContentInRpositoryUrlFormat = "{0}/rest/branches/{branch-name}/repositories/{1}/documents/";
        private const string GetContentInContainerUrlformat = "{0}/rest/all-files/{1}";
        private const string CreateFolderUrlFormat = "{0}/rest/all-files/{1}";
        private const string CreateFolderInRepositoryUrlFormat = "{0}/rest/branches/{branch-name}/repositories/{1}/documents/";
        private const string CreateDocumentUrlFormat = "{0}/rest/all-files/{1}";
        private const string CreateDocumentInRepositoryUrlFormat = "{0}/rest/branches/{branch-name}/repositories/{1}/documents/";
        private const string UploadDocumentContentUrlFormat = "{0}/rest/all-files/{1}/content";

        private const string DeleteResourceUrlFormat = "{0}/rest/all-files/{1}";

        #endregion

        #region Constructors

        public EasyDitaAPI(EasyDitaAccount account)
        {
            this._account = account;
            this._client = this.GetHttpClient();
        }

        #endregion

        #region IEasyDitaApi implementation

        public Task<bool> TryConnectAsync(CancellationToken cancellationToken)
        {
            // Any failure counts as not connected rather than as an exception. A faulted request
            // returns false, and a non-success status or a cancelled request, whose Result throws,
            // is caught and also returns false.
            return this.MakeRequest((client) => client.GetAsync(this.GetRequestUri(GetBranchesUrlFormat), cancellationToken).ContinueWith(t => {
                if (t.IsFaulted)
                {
                    return false;
                }

                try
                {
                    t.Result.EnsureSuccessStatusCode();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }, cancellationToken));
        }

        public Task<IEnumerable<Repository>> GetRepositoriesAsync()
        {
            return this.GetRepositoriesAsync(CancellationToken.None);
        }

        public Task<IEnumerable<Repository>> GetRepositoriesAsync(CancellationToken cancellationToken)
        {
            // Branches are fetched and then read as repositories by BranchesResponseParser. A
            // non-success status throws from inside the continuation, so the returned task faults.
            return this.MakeRequest((client) => client.GetAsync(this.GetRequestUri(GetBranchesUrlFormat), cancellationToken).ContinueWith(t => {
                t.Result.EnsureSuccessStatusCode();

                // Reading .Result here blocks the continuation thread until the whole body has
                // been read.
                string responseAsString = t.Result.Content.ReadAsStringAsync().Result;
                var parser = new BranchesResponseParser();

                return parser.InterpretResponse(responseAsString).AsEnumerable();
            }, cancellationToken));
        }

        public Task<IEnumerable<RepositoryItem>> GetContentAsync(RepositoryContainer container)
        {
            return this.GetContentAsync(container, CancellationToken.None);
        }

        public Task<IEnumerable<RepositoryItem>> GetContentAsync(RepositoryContainer container, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) =>
                {
                    // A Repository is listed under its branch path, and any other container under
                    // the all-files path. For example, endpoint E with branch main and repository
                    // Id r1 gives E/rest/branches/main/repositories/r1/documents/.
                    string urlFormat = (container is Repository) ?
                        GetContentInRpositoryUrlFormat.Replace("{branch-name}", ((Repository)container).Branch.Name) :
                        GetContentInContainerUrlformat;

                    return client.GetAsync(this.GetRequestUri(urlFormat, container.Id), cancellationToken).ContinueWith(t =>
                    {
                        t.Result.EnsureSuccessStatusCode();

                        string responseAsString = t.Result.Content.ReadAsStringAsync().Result;
                        var parser = new FolderParser();
                        // FolderParser fills in the container itself, and the result is whatever
                        // its Children hold once parsing is done.
                        parser.InterpretResponse(responseAsString, container);

                        return container.Children.AsEnumerable();
                    }, cancellationToken);
                });
        }

        public Task<RepositoryResource> CreateAsync(RepositoryResource newResource)
        {
            return this.CreateAsync(newResource, CancellationToken.None);
        }

        public Task<RepositoryResource> CreateAsync(RepositoryResource newResource, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) =>
                {
                    var parent = newResource.Parent;

                    // SecurityElement.Escape replaces XML special characters in the name. The mime
                    // type goes into the body unescaped.
                    string content = 
                        string.Format("<resource>\r\n<name>{0}</name>\r\n<mime-type>{1}</mime-type>\r\n</resource>",
                        System.Security.SecurityElement.Escape(newResource.Name),
                        newResource.MimeType);

                    string urlFormat = (parent is Repository) ?
                        GetContentInRpositoryUrlFormat.Replace("{branch-name}", ((Repository)parent).Branch.Name) :
                        GetContentInContainerUrlformat;

                    return client.PostAsync(this.GetRequestUri(urlFormat, parent.Id), new StringContent(content), cancellationToken).ContinueWith(t => {
                        t.Result.EnsureSuccessStatusCode();

                        var parser = new MetadataParser();
                        // The Id comes from the metadata that the server returns for the created
                        // item.
                        newResource.Id = parser.InterpretResponse(t.Result.Content.ReadAsStringAsync().Result);
                        // The resource is appended only if the parent holds neither this same
                        // object nor another child with the same Id, so a repeated create does not
                        // produce duplicate entries.
                        if (!parent.Children.Contains(newResource) && parent.Children.All((c) => c.Id != newResource.Id))
                        {
                            // The parent gets a new array rather than having its existing one
                            // changed.
                            parent.Children = new List<RepositoryItem>(parent.Children) { newResource }.ToArray();
                        }

                        return newResource;
                    }, cancellationToken);
                });
        }

        public Task DeleteAsync(RepositoryResource resource)
        {
            return this.DeleteAsync(resource, CancellationToken.None);
        }

        public Task DeleteAsync(RepositoryResource resource, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) => client.DeleteAsync(this.GetRequestUri(DeleteResourceUrlFormat, resource.Id), cancellationToken).ContinueWith(t => {
                t.Result.EnsureSuccessStatusCode();

                var parent = resource.Parent;
                // Clearing the Id marks the resource as no longer existing on the server. Except
                // then takes it out of the parent's children, and it also drops any duplicates
                // left among the remaining children.
                resource.Id = null;
                parent.Children = parent.Children.Except(new RepositoryResource[] { resource }).ToArray();
            }, cancellationToken));
        }

        public Task DeleteAsync(RepositoryContainer container)
        {
            return this.DeleteAsync(container, CancellationToken.None);
        }

        public Task DeleteAsync(RepositoryContainer container, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) => client.DeleteAsync(this.GetRequestUri(DeleteResourceUrlFormat, container.Id), cancellationToken).ContinueWith(t =>
            {
                t.Result.EnsureSuccessStatusCode();

                var parent = container.Parent;
                container.Id = null;
                // Only the local subtree is cleared. The deleted children are not visited one by
                // one.
                container.Children = new RepositoryItem[0];
                parent.Children = parent.Children.Except(new RepositoryContainer[] { container }).ToArray();
            }, cancellationToken));
        }

        public Task UploadAsync(RepositoryResource resource, byte[] content)
        {
            return this.UploadAsync(resource, content, CancellationToken.None);
        }

        public Task UploadAsync(RepositoryResource resource, byte[] content, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) =>
            {
                var binary = new ByteArrayContent(content);
                // The resource's MimeType is sent as the Content-Type of the PUT body, and
                // MediaTypeHeaderValue throws if the value is not a valid media type.
                binary.Headers.ContentType = new MediaTypeHeaderValue(resource.MimeType);

                return client.PutAsync(this.GetRequestUri(UploadDocumentContentUrlFormat, resource.Id), binary, cancellationToken).ContinueWith(t1 =>
                {
                    t1.Result.EnsureSuccessStatusCode();
                }, cancellationToken);
            });
        }

        public Task UploadAsync(RepositoryResource resource, string content)
        {
            return this.UploadAsync(resource, content, CancellationToken.None);
        }

        public Task UploadAsync(RepositoryResource resource, string content, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) =>
            {
                var text = new StringContent(content);
                // This replaces StringContent's default text/plain header, so no charset parameter
                // is sent unless MimeType includes one.
                text.Headers.ContentType = new MediaTypeHeaderValue(resource.MimeType);

                return client.PutAsync(this.GetRequestUri(UploadDocumentContentUrlFormat, resource.Id), text, cancellationToken).ContinueWith(t1 =>
                    {
                        t1.Result.EnsureSuccessStatusCode();
                    }, cancellationToken);
            });
        }

        public Task<RepositoryContainer> CreateAsync(RepositoryContainer newContainer)
        {
            return this.CreateAsync(newContainer, CancellationToken.None);
        }

        public Task<RepositoryContainer> CreateAsync(RepositoryContainer newContainer, CancellationToken cancellationToken)
        {
            return this.MakeRequest((client) =>
            {
                var parent = newContainer.Parent;

                // Folders are created with the same parent-address choice as resources, and the
                // body carries only the escaped name.
                string content =
                    string.Format("<folder>\r\n<name>{0}</name>\r\n</folder>",
                    System.Security.SecurityElement.Escape(newContainer.Name));

                string urlFormat = (parent is Repository) ?
                    GetContentInRpositoryUrlFormat.Replace("{branch-name}", ((Repository)parent).Branch.Name) :
                    GetContentInContainerUrlformat;

                return client.PostAsync(this.GetRequestUri(urlFormat, parent.Id), new StringContent(content), cancellationToken).ContinueWith(t =>
                {
                    t.Result.EnsureSuccessStatusCode();

                    var parser = new MetadataParser();
                    var id = parser.InterpretResponse(t.Result.Content.ReadAsStringAsync().Result);
                    newContainer.Id = id;
                    // Same rule as for resources: the container is added to its parent only if
                    // neither the object nor its Id is already there.
                    if (!parent.Children.Contains(newContainer) && parent.Children.All((c) => c.Id != newContainer.Id))
                    {
                        parent.Children = new List<RepositoryItem>(parent.Children) { newContainer }.ToArray();
                    }

                    return newContainer;
                }, cancellationToken);
            });
        }

        #endregion

        #region HttpClient functions

        /// <summary>
        /// All requests go through these helpers, which pass in the shared client and return the
        /// task unchanged.
        /// </summary>
        protected Task MakeRequest(Func<HttpClient, Task> action)
        {
            return action(this._client);
        }

        protected Task<T> MakeRequest<T>(Func<HttpClient, Task<T>> action)
        {
            return action(this._client);
        }

        #endregion

        #region Uri generating functions

        protected string GetRequestUri(string format)
        {
            // The result is an absolute address built from the endpoint, so the client's
            // BaseAddress plays no part in resolving it.
            return string.Format(format, _account.Endpoint);
        }

        protected string GetRequestUri(string format, object arg1)
        {
            return string.Format(format, _account.Endpoint, arg1);
        }

        #endregion

        protected HttpClient GetHttpClient()
        {
            // The login and password are given to the handler as network credentials, and the
            // handler presents them when the server asks for authentication.
            var handler = new HttpClientHandler()
            {
                Credentials = new NetworkCredential(this._account.Login, this._account.Password),
            };

            var client = new HttpClient(handler)
            {
                BaseAddress = new Uri(_account.Endpoint),
                Timeout = TimeSpan.FromMinutes(10.0),
            };

            return client;
        }
    }
}
