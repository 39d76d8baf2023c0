/*
 * Client for the easyDITA REST API that lists repositories and folder contents, creates folders,
 * uploads text and binary resources and deletes items. The parameterless constructor builds a
 * client without credentials; WithCredentials returns a new instance whose HttpClient sends that
 * login and password, leaving the original unchanged. Each call formats its URL from the
 * credentials' Host and picks a repository-specific route when the target is a Repository rather
 * than a folder. Methods return tasks built with ContinueWith; a non-success status makes
 * EnsureSuccessStatusCode throw, which faults the returned task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaProvider : IEasyDitaProvider
    {
        /// <summary>
        /// Built once per instance; authentication comes from this client's handler, not from the
        /// credentials passed to individual calls.
        /// </summary>
        private readonly HttpClient _client;
        private readonly EasyDitaCredentials _credentials;

        private const string GetRepositoriesUrlFormat = "{0}/rest/repositories/";
        private const string GetFoldersUrlFormat = "{0}/rest/repositories/{1}/documents/";
        private const string GetFoldersInFolderUrlFormat = "{0}/rest/all-files/{1}";
        private const string CreateFolderUrlFormat = "{0}/rest/all-files/{1}";
        private const string CreateFolderInRepositoryUrlFormat = "{0}/rest/repositories/{1}/documents/";
        private const string CreateDocumentUrlFormat = "{0}/rest/all-files/{1}";
        private const string CreateDocumentInRepositoryUrlFormat = "{0}/rest/repositories/{1}/documents/";
        private const string UploadDocumentContentUrlFormat = "{0}/rest/all-files/{1}/content";
        private const string DeleteResourceUrlFormat = "{0}/rest/all-files/{1}";

        /// <summary>
        /// Leaves _credentials null, so calls on this instance must pass credentials explicitly or
        /// they throw when reading Host.
        /// </summary>
        public EasyDitaProvider()
        {
            _client = new HttpClient();
        }

        protected EasyDitaProvider(EasyDitaCredentials credentials)
        {
            _credentials = credentials;
            _client = GetHttpClient(credentials);
        }

        public EasyDitaCredentials Credentials
        {
            get { return _credentials; }
        }

        public IEasyDitaProvider WithCredentials(EasyDitaCredentials credentials)
        {
            return new EasyDitaProvider(credentials);
        }

        //lists repositories for account
        public Task<IEnumerable<Repository>> GetRepositories(EasyDitaCredentials credentials = null)
        {

            // Only Host is read from the credentials argument: passing other credentials changes
            // the server addressed but not the login sent.
            credentials = credentials ?? _credentials;
            
            var request = _client.GetAsync(string.Format(GetRepositoriesUrlFormat, credentials.Host));
            return request.ContinueWith(t =>
                {
                    t.Result.EnsureSuccessStatusCode();
                    var responseData = t.Result.Content.ReadAsStringAsync().Result;
                    var responseParser = new RepositoriesResponseParser();
                    var repositoryNames = responseParser.InterpretResponse(responseData);
                    // Each repository name serves as both Id and Name; the sequence is built
                    // lazily when enumerated.
                    var repositories = repositoryNames.Select(r => new Repository { Id = r, Name = r });
                    return repositories;
                });
        }


        //lists all content in the repository
        public Task<IEnumerable<RepositoryItem>> GetContent(RepositoryContainer container, EasyDitaCredentials credentials = null)
        {
            credentials = credentials ?? _credentials;
            // A Repository is listed through its documents route, any other container through the
            // all-files route with its id.
            var urlFormat = container as Repository != null ? GetFoldersUrlFormat : GetFoldersInFolderUrlFormat;
            var request = _client.GetAsync(string.Format(urlFormat, credentials.Host, container.Id));
            return request.ContinueWith(t =>
                {
                    t.Result.EnsureSuccessStatusCode();
                    var responseData = t.Result.Content.ReadAsStringAsync().Result;
                    var responseParser = new FolderParser();
                    var content = (FolderItem) responseParser.InterpretResponse(responseData);
                    // Folders come before files in the result and every entry gets the listed
                    // container as Parent; both child lists of the parsed FolderItem must be
                    // non-null for Select to work.
                    IEnumerable<RepositoryItem> folders = content.ChildFolders.Select(f => new RepositoryContainer { Id = f.ID, Name = f.Name, Parent = container});
                    var files = content.ChildResources.Select(r => new RepositoryResource { Id = r.ID, Name = r.Name, Parent = container });
                    return folders.Concat(files);
                });
        }

        public Task DeleteResource(RepositoryResource resource, EasyDitaCredentials credentials = null)
        {
            credentials = credentials ?? _credentials;
            // The task completes with the raw response; its status code is not checked here, so
            // callers inspect it if needed.
            var request = _client.DeleteAsync(string.Format(DeleteResourceUrlFormat, credentials.Host, resource.Id));
            return request;
            
        }

        public Task DeleteFolder(RepositoryContainer resource, EasyDitaCredentials credentials = null)
        {
            credentials = credentials ?? _credentials;
            // Folders are deleted through the same route as resources.
            var request = _client.DeleteAsync(string.Format(DeleteResourceUrlFormat, credentials.Host, resource.Id));
            return request;
        }

        //uploads binary = non text file to specified container
        public Task<RepositoryResource> UploadBinary(RepositoryContainer parent, string name, string path, string mimeType, EasyDitaCredentials credentials)
        {
            credentials = credentials ?? _credentials;
            // Creation takes two requests: this metadata POST creates the resource and returns its
            // id, then a PUT uploads the file bytes to that id.
            var metadata = string.Format(@"<resource>
<name>{0}</name>
<mime-type>{1}</mime-type>
</resource>", name, mimeType);
            var urlFormat = parent as Repository != null ? CreateDocumentInRepositoryUrlFormat : CreateDocumentUrlFormat;
            var request = _client.PostAsync(string.Format(urlFormat, credentials.Host, parent.Id), new StringContent(metadata));
            return request.ContinueWith(t =>
            {
                t.Result.EnsureSuccessStatusCode();
                var responseParser = new MetadataParser();
                var document = new RepositoryResource
                    {
                        Name = name,
                        Id = responseParser.InterpretResponse(t.Result.Content.ReadAsStringAsync().Result)
                    };
                // The file is read only after the resource exists on the server; a read failure
                // faults the task without removing that resource.
                var content = System.IO.File.ReadAllBytes(path);
                var byteContent = new ByteArrayContent(content);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
                var updateRequest = _client.PutAsync(string.Format(UploadDocumentContentUrlFormat, credentials.Host, document.Id), byteContent);
                // Waiting on .Result holds the continuation's thread until the upload finishes, so
                // the outer task completes only after both requests; the returned resource has no
                // Parent, unlike the one from UploadText.
                return updateRequest.ContinueWith(t1 =>
                    {
                        t1.Result.EnsureSuccessStatusCode();
                        return document;
                    }).Result;

            });

        }

        /// <summary>
        /// Replaces the content of an existing resource with a single PUT; no metadata request is
        /// sent and the same document object is returned.
        /// </summary>
        public Task<RepositoryResource> UploadBinary(RepositoryResource document, string name, string path, string mimeType, EasyDitaCredentials credentials)
        {
            credentials = credentials ?? _credentials;
            var content = System.IO.File.ReadAllBytes(path);
            var byteContent = new ByteArrayContent(content);
            byteContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            var request = _client.PutAsync(string.Format(UploadDocumentContentUrlFormat, credentials.Host, document.Id), byteContent);
            return request.ContinueWith(t1 =>
            {
                t1.Result.EnsureSuccessStatusCode();
                return document;
            });
        }

        public Task<RepositoryResource> UploadText(RepositoryContainer parent, string name, string path, string mimeType, EasyDitaCredentials credentials)
        {
            credentials = credentials ?? _credentials;
            var metadata = string.Format(@"<resource>
<name>{0}</name>
<mime-type>{1}</mime-type>
</resource>", name, mimeType);
            var urlFormat = parent as Repository != null ? CreateDocumentInRepositoryUrlFormat : CreateDocumentUrlFormat;
            var request = _client.PostAsync(string.Format(urlFormat, credentials.Host, parent.Id), new StringContent(metadata));
            return request.ContinueWith(t =>
            {
                t.Result.EnsureSuccessStatusCode();
                var responseParser = new MetadataParser();
                var document = new RepositoryResource
                {
                    Name = name,
                    Id = responseParser.InterpretResponse(t.Result.Content.ReadAsStringAsync().Result),
                    Parent = parent
                };
                // The whole file is read as text; replacing the Content-Type header with mimeType
                // drops the charset that StringContent sets, while the body stays UTF-8 encoded.
                var content = new StringContent(System.IO.File.ReadAllText(path));
                content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
                var updateRequest = _client.PutAsync(string.Format(UploadDocumentContentUrlFormat, credentials.Host, document.Id), content);
                // Blocks until the content upload completes; a failed upload faults the task after
                // the resource has already been created.
                updateRequest.Result.EnsureSuccessStatusCode();
                return document;
            });
        }

        /// <summary>
        /// Text counterpart of the resource overload: one PUT of the file's text to the existing
        /// resource's content route.
        /// </summary>
        public Task<RepositoryResource> UploadText(RepositoryResource document, string name, string path, string mimeType,
            EasyDitaCredentials credentials = null)
        {
            credentials = credentials ?? _credentials;
            var content = new StringContent(System.IO.File.ReadAllText(path));
            content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            var request = _client.PutAsync(string.Format(UploadDocumentContentUrlFormat, credentials.Host, document.Id), content);
            return request.ContinueWith(t1 =>
            {
                t1.Result.EnsureSuccessStatusCode();
                return document;
            });
        }

        //creates a folder in specified
        public Task<RepositoryContainer> CreateFolder(RepositoryContainer parent, RepositoryContainer newFolder, EasyDitaCredentials credentials = null)
        {
            credentials = credentials ?? _credentials;
            // Only the folder name is sent; the id parsed from the response is written onto the
            // caller's newFolder, and that same object is returned.
            var metadata = string.Format(@"<folder>
<name>{0}</name>
</folder>", newFolder.Name);
            var urlFormat = parent as Repository != null ? CreateFolderInRepositoryUrlFormat : CreateFolderUrlFormat;
            var request = _client.PostAsync(string.Format(urlFormat, credentials.Host, parent.Id), new StringContent(metadata));
            return request.ContinueWith(t =>
            {
                t.Result.EnsureSuccessStatusCode();
                var responseParser = new MetadataParser();
                var createdFolderId = responseParser.InterpretResponse(t.Result.Content.ReadAsStringAsync().Result);
                newFolder.Id = createdFolderId;
                return newFolder;
            });
        }

        protected HttpClient GetHttpClient(EasyDitaCredentials credentials)
        {
            // HttpClientHandler offers this NetworkCredential when the server asks for
            // authentication.
            var handler = new HttpClientHandler{ Credentials = new NetworkCredential(credentials.Login, credentials.Password)};
            return new HttpClient(handler);
        }

    }
}
