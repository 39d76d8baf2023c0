using System.Threading;
using System.Threading.Tasks;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    /// <summary>
    /// Resolved from the IoC container by SharePointUploadJob; each provider it returns serves the
    /// one account it was given.
    /// </summary>
    public interface ISharePointProviderFactory
    {
        ISharePointProvider GetProvider(SharePointAccount account);
    }

    /// <summary>
    /// Browses SharePoint lists and folders and uploads files for an account.
    /// </summary>
    public interface ISharePointProvider
    {
        Task<bool> TryAuthenticateAsync(CancellationToken cancellationToken);
        Task<SharePointContainer[]> GetListsAsync(CancellationToken cancellationToken);
        Task<SharePointContainer[]> GetFoldersAsync(SharePointContainer parent, CancellationToken cancellationToken);
        /// <summary>
        /// SharePointUploadJob passes true and resolves the returned string against the account
        /// endpoint, so it may be relative or absolute.
        /// </summary>
        Task<string> UploadFileAsync(SharePointContainer container, string fileName, byte[] content, bool includeFileNameInResult, CancellationToken cancellationToken);
        Task<string> UploadFileAsync(SharePointContainer container, string[] fileNames, byte[][] content, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a Task despite the missing Async suffix; SharePointUploadJob blocks on
        /// CreateFolder with .Result.
        /// </summary>
        Task<bool> DeleteFolder(SharePointContainer parent, string folderName);
        Task<SharePointContainer> CreateFolder(SharePointContainer parent, string folderName);
    }
}
