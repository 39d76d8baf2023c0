using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    /// <summary>
    /// Hands out one API instance for a given account.
    /// </summary>
    public interface IEasyDitaProviderFactory
    {
        IEasyDitaAPI GetProvider(EasyDitaAccount account);
    }

    /// <summary>
    /// Turns a response body into a result.
    /// </summary>
    public interface IResponseParser<T>
    {
        /// <summary>
        /// Maps a raw response body to T; each result type supplies its own parser.
        /// </summary>
        T InterpretResponse(string responseData);
    }

    /// <summary>
    /// The easyDITA REST repository: browse, create, upload and delete.
    /// </summary>
    public interface IEasyDitaAPI
    {
        /// <summary>
        /// Async, unlike the Confluence provider's synchronous TryConnect.
        /// </summary>
        Task<bool> TryConnectAsync(CancellationToken cancellationToken);
        Task<IEnumerable<Repository>> GetRepositoriesAsync();
        Task<IEnumerable<Repository>> GetRepositoriesAsync(CancellationToken cancellationToken);
        Task<IEnumerable<RepositoryItem>> GetContentAsync(RepositoryContainer container);
        Task<IEnumerable<RepositoryItem>> GetContentAsync(RepositoryContainer container, CancellationToken cancellationToken);
        /// <summary>
        /// Creation is overloaded by item kind; each overload returns the created resource or
        /// container.
        /// </summary>
        Task<RepositoryResource> CreateAsync(RepositoryResource newResource);
        Task<RepositoryResource> CreateAsync(RepositoryResource newResource, CancellationToken cancellationToken);
        Task<RepositoryContainer> CreateAsync(RepositoryContainer newContainer);
        Task<RepositoryContainer> CreateAsync(RepositoryContainer newContainer, CancellationToken cancellationToken);
        /// <summary>
        /// Resources and containers each get their own delete overloads.
        /// </summary>
        Task DeleteAsync(RepositoryResource resource);
        Task DeleteAsync(RepositoryResource resource, CancellationToken cancellationToken);
        Task DeleteAsync(RepositoryContainer container);
        Task DeleteAsync(RepositoryContainer container, CancellationToken cancellationToken);
        /// <summary>
        /// Uploads accept raw bytes or a string, each with and without a token.
        /// </summary>
        Task UploadAsync(RepositoryResource resource, byte[] content);
        Task UploadAsync(RepositoryResource resource, byte[] content, CancellationToken cancellationToken);
        Task UploadAsync(RepositoryResource resource, string content);
        Task UploadAsync(RepositoryResource resource, string content, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A repository branch; content of a repository is read from its branch.
    /// </summary>
    public class Branch
    {
        /// <summary>
        /// Id and Name have private setters, so only Branch itself can change them after
        /// construction.
        /// </summary>
        public Branch(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }
    }
}
