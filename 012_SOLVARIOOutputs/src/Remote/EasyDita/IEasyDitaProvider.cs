/*
 * Declares the remote operations on an easyDITA repository: listing repositories and container
 * contents, creating and deleting folders, deleting resources, and uploading binary or text files.
 * Every operation takes optional credentials that default to null, alongside a Credentials
 * property and a WithCredentials method.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    public interface IEasyDitaProvider : IRemoteProvider
    {
        EasyDitaCredentials Credentials { get; }

        IEasyDitaProvider WithCredentials(EasyDitaCredentials credentials);

        Task<IEnumerable<Repository>> GetRepositories(EasyDitaCredentials credentials = null);

        Task<IEnumerable<RepositoryItem>> GetContent(RepositoryContainer container, EasyDitaCredentials credentials = null);

        Task DeleteResource(RepositoryResource resource, EasyDitaCredentials credentials = null);

        Task<RepositoryContainer> CreateFolder(RepositoryContainer parent, RepositoryContainer newFolder, EasyDitaCredentials credentials = null);

        Task DeleteFolder(RepositoryContainer folder, EasyDitaCredentials credentials = null);

        Task<RepositoryResource> UploadBinary(RepositoryContainer parent, string name, string path, string mimeType, EasyDitaCredentials credentials = null);

        Task<RepositoryResource> UploadText(RepositoryContainer parent, string name, string path, string mimeType, EasyDitaCredentials credentials = null);

        /// <summary>
        /// This overload takes an existing resource as its first argument instead of a parent
        /// container.
        /// </summary>
        Task<RepositoryResource> UploadText(RepositoryResource document, string name, string path, string mimeType, EasyDitaCredentials credentials = null);
    }
}
