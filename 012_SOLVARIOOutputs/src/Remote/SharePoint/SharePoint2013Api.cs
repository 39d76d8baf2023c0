/*
 * Carries out SharePoint operations through the client object model. Each public method passes a
 * lambda to DoFunc, which starts a task, builds a fresh ClientContext from the stored account with
 * GetClient, runs the lambda and disposes the context. Folder operations parse the Id of the
 * container's root item as the list Guid. The target folder is the list's RootFolder when the
 * container has no parent, and otherwise the folder at its RelativeUrl. Objects become readable
 * only after Load and ExecuteQuery. Uploads go through File.SaveBinaryDirect, and nested folders
 * are created one segment at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.SharePoint.Client;

using SOLVARIO.Common;
using SOLVARIO.Common.Data;

using Se7enRedLines;

using File = Microsoft.SharePoint.Client.File;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    public class SharePoint2013Api : ISharePointProvider
    {
        /// <summary>
        /// Supplies the endpoint, login and password for every context GetClient builds; no context
        /// is kept between calls.
        /// </summary>
        private readonly SharePointAccount _account;

        public SharePoint2013Api(SharePointAccount account)
        {
            _account = account;
        }

        #region Implementation of ISharePointProvider

        /// <summary>
        /// Sends an empty query batch to test the credentials. Only exceptions from ExecuteQuery
        /// are logged and turned into false; a failure inside GetClient faults the task through
        /// DoFunc instead.
        /// </summary>
        public Task<Boolean> TryAuthenticateAsync(CancellationToken cancellationToken)
        {
            return DoFunc((client) =>
                {
                    try
                    {
                        client.ExecuteQuery();
                        return true;
                    }
                    catch (Exception e)
                    {
                        PDLog.Error(e);
                        return false;
                    }
                }, cancellationToken);
        }

        public Task<SharePointContainer[]> GetListsAsync(CancellationToken cancellationToken)
        {
            return DoFunc((client) =>
                {
                    // Load Lists
                    var lists = client.Web.Lists;
                    // The lists collection stays uninitialised until Load is queued and
                    // ExecuteQuery runs, and reading it earlier throws in the client object model.
                    client.Load(lists);
                    client.ExecuteQuery();

                    // Each list becomes a parentless container whose Id is the list Guid as a
                    // string, which the folder methods later parse back with new Guid.
                    return lists.ToArray().Select(l => l.Map()).ToArray();
                }, cancellationToken);
        }

        public Task<SharePointContainer[]> GetFoldersAsync(SharePointContainer parent, CancellationToken cancellationToken)
        {
            return DoFunc((client) =>
                {
                    var item = parent.GetRoot();
                    // GetRoot has to reach a container made from a List, because new Guid throws
                    // on a null or non-Guid Id, and folder containers carry a URL as their Id.
                    var id   = new Guid(item.Id);

                    // Locate List
                    var list = client.Web.Lists.GetById(id);

                    // Locate root folder
                    var root = (parent.Parent == null) ? list.RootFolder : client.Web.GetFolderByServerRelativeUrl(parent.RelativeUrl);
                    client.Load(root);
                    client.ExecuteQuery();

                    // Load children
                    client.Load(root.Folders);
                    client.ExecuteQuery();

                    // Only direct subfolders are returned. Each is mapped with the passed
                    // container as its Parent, so GetRoot on it still reaches the list.
                    return root.Folders.Select(f => f.Map(parent)).ToArray();
                },
                cancellationToken);
        }

        public Task<String> UploadFileAsync( SharePointContainer container,
                                             String fileName,
                                             Byte[] content,
                                             Boolean includeFileNameInResult,
                                             CancellationToken cancellationToken)
        {
            return DoFunc( (client) =>
                {
                    var item = container.GetRoot();
                    var id   = new Guid(item.Id);

                    // Locate List
                    var list = client.Web.Lists.GetById(id);

                    // Locate root folder
                    var folder = (container.Parent == null) ? list.RootFolder : client.Web.GetFolderByServerRelativeUrl(container.RelativeUrl);
                    // Loading the folder makes ServerRelativeUrl readable. It becomes the URL
                    // prefix for list containers, whose RelativeUrl is null because the List
                    // mapping never sets it.
                    client.Load(folder);
                    client.ExecuteQuery();

                    // Upload file
                    var info = new FileCreationInformation
                        {
                            Content   = content,
                            Overwrite = true,
                            Url       = string.Format("{0}/{1}", container.RelativeUrl ?? folder.ServerRelativeUrl, fileName)
                        };
                    using (var stream = new MemoryStream(content))
                    {
                        // SaveBinaryDirect writes the stream straight to info.Url, outside the
                        // ExecuteQuery batch, and the final true replaces any existing file with
                        // that name.
                        File.SaveBinaryDirect(client, info.Url, stream, true);
                    }

                    // Example: folder /Docs/Reports with fileName a.pdf returns
                    // /Docs/Reports/a.pdf when includeFileNameInResult is true, otherwise
                    // /Docs/Reports.
                    return includeFileNameInResult ? info.Url : folder.ServerRelativeUrl;
                }, cancellationToken);
        }

        /// <summary>
        /// Uploads fileNames[i] with content[i] one file at a time, so content needs at least as
        /// many entries as fileNames. A failure partway leaves the earlier uploads in place. An
        /// empty fileNames array uploads nothing and still returns the folder URL.
        /// </summary>
        public Task<String> UploadFileAsync(SharePointContainer container,
                                            String[] fileNames,
                                            Byte[][] content,
                                            CancellationToken cancellationToken)
        {
            return DoFunc( (client) =>
                {
                    var item = container.GetRoot();
                    var id   = new Guid(item.Id);

                    // Locate list
                    var list = client.Web.Lists.GetById(id);

                    // Locate root folder
                    var folder = (container.Parent == null) ? list.RootFolder : client.Web.GetFolderByServerRelativeUrl(container.RelativeUrl);
                    client.Load(folder);
                    client.ExecuteQuery();

                    // Upload file
                    for (var i = 0; i < fileNames.Length; i++)
                    {
                        var info = new FileCreationInformation
                            {
                                Content   = content[i],
                                Overwrite = true,
                                Url       = string.Format("{0}/{1}", container.RelativeUrl ?? folder.ServerRelativeUrl, fileNames[i])
                            };

                        using (var stream = new MemoryStream(content[i]))
                        {
                            File.SaveBinaryDirect(client, info.Url, stream, true);
                        }
                    }

                    return folder.ServerRelativeUrl;
                }, cancellationToken);
        }

        /// <summary>
        /// The name is normalised before the task starts, so a null folderName throws to the caller
        /// instead of faulting the task, and no cancellation token is used.
        /// </summary>
        public Task<Boolean> DeleteFolder(SharePointContainer parent, string folderName)
        {
            folderName = folderName.Replace("\\", "/"); // sharepoint uses unix-style directories in all cases

            return DoFunc((client) =>
            {
                var web = client.Web;
                var item = parent.GetRoot();
                var id = new Guid(item.Id);

                // Locate list
                var list = client.Web.Lists.GetById(id);

                // Locate root folder
                var root = (parent.Parent == null) ? list.RootFolder : client.Web.GetFolderByServerRelativeUrl(parent.RelativeUrl);
                web.Context.Load(root.Folders);
                web.Context.ExecuteQuery();

                // Any exception while finding or deleting the subfolder is swallowed and reported
                // as false; errors from the earlier load fault the task.
                try
                {
                    var folder = root.Folders.GetByUrl(folderName);
                    if (folder != null)
                    {
                        folder.DeleteObject();
                        web.Context.ExecuteQuery();
                        return true;
                    }
                }
                catch (Exception)
                {
                }

                return false;
            }, CancellationToken.None);
        }

        /// <summary>
        /// folderName may hold several segments, such as a/b, and segments that already exist are
        /// reused. The result is a container for the last segment, whose Parent is set to parent
        /// itself with no containers for the segments in between.
        /// </summary>
        public Task<SharePointContainer> CreateFolder(SharePointContainer parent, string folderName)
        {
            folderName = folderName.Replace("\\", "/"); // sharepoint uses unix-style directories in all cases

            return DoFunc((client) =>
            {
                var web = client.Web;
                var item = parent.GetRoot();
                var id = new Guid(item.Id);

                // Locate list
                var list = client.Web.Lists.GetById(id);

                // Locate root folder
                var root = (parent.Parent == null) ? list.RootFolder : client.Web.GetFolderByServerRelativeUrl(parent.RelativeUrl);

                // create the folder (recursively, if needed)
                var newFolder = CreateFolderInternal(web, root, folderName);

                return newFolder.Map(parent);
            }, CancellationToken.None);
        }

        /// <summary>
        /// Handles one segment per call: it loads the first segment under parentFolder, adds it if
        /// the server reports DirectoryNotFoundException, and then recurses with the rest. For
        /// example, a/b/c resolves a, then b/c, then c, and returns c. Empty segments from doubled
        /// or edge slashes are dropped, and a path with no segments throws at curFolders[0].
        /// </summary>
        private static Microsoft.SharePoint.Client.Folder CreateFolderInternal(Web web, Microsoft.SharePoint.Client.Folder parentFolder, string fullFolderUrl)
        {
            var curFolders= fullFolderUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var folderName = curFolders[0];

            var curFolder= parentFolder.Folders.GetByUrl(folderName);
            try
            {
                web.Context.Load(curFolder);
                web.Context.ExecuteQuery();
            }
            catch(ServerException ex)
            {
                // Only a missing folder is created; any other server error propagates.
                if (ex.ServerErrorTypeName == "System.IO.DirectoryNotFoundException")
                {
                    curFolder = parentFolder.Folders.Add(folderName);
                    web.Context.Load(curFolder);
                    web.Context.ExecuteQuery();
                }
                else
                {
                    throw;
                }
            }

            if (curFolders.Length > 1)
            {
                // Example: segments [a, b, c] are joined from index 1 for 2 items, giving b/c.
                var remainingPath = String.Join("/", curFolders, 1, curFolders.Length - 1);
                return CreateFolderInternal(web, curFolder, remainingPath);
            }

            return curFolder;
        }

        /// <summary>
        /// Runs action on a task with its own ClientContext, which is disposed afterward.
        /// Exceptions are passed to PDLog.Error and rethrown, so the task faults. The token can
        /// only stop the task from starting; the action never checks it.
        /// </summary>
        protected Task<T> DoFunc<T>(Func<ClientContext, T> action, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
                {
                    using (var client = GetClient(_account))
                    {
                        try
                        {
                            return action.Invoke(client);
                        }
                        catch (Exception ex)
                        {
                            PDLog.Error(ex);
                            throw;
                        }
                        finally
                        {
                        }
                    }
                }, cancellationToken);
        }

        protected Task DoAction(Action<ClientContext> action, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
                {
                    using (var client = GetClient(_account))
                    {
                        try
                        {
                            action.Invoke(client);
                        }
                        catch (Exception ex)
                        {
                            PDLog.Error(ex);
                            throw;
                        }
                        finally
                        {
                        }
                    }
                }, cancellationToken);
        }

        /// <summary>
        /// Builds a context that the caller must dispose. A login containing @ gets
        /// SharePointOnlineCredentials and any other login gets a NetworkCredential; both receive
        /// the password as a SecureString. A null Login or Password throws here.
        /// </summary>
        protected ClientContext GetClient(SharePointAccount account)
        {
            // Re-create credentials
            var securePassword = new SecureString();
            account.Password.ToCharArray().ForEach(securePassword.AppendChar);

            ICredentials credentials = null;

            // Create credentials
            if (account.Login.Contains("@"))
            {
                credentials = new SharePointOnlineCredentials(account.Login, securePassword);
            }
            else
            {
                credentials = new NetworkCredential(account.Login, securePassword);
            }

            // Create client
            var client = new ClientContext(account.Endpoint)
                {
                    Credentials = credentials
                };

            return client;
        }

        #endregion
    }
}
