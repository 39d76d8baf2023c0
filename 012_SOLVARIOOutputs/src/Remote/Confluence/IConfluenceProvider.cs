using System.Threading;
using System.Threading.Tasks;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    /// <summary>
    /// Where MovePageAsync places a page relative to relativePage.
    /// </summary>
    public enum ConfluencePagePosition
    {
        Above,
        Below,
        Append
    }

    public interface IConfluenceProviderFactory
    {
        IConfluenceProvider GetProvider(ConfluenceAccount account);
    }

    /// <summary>
    /// Browses and publishes Confluence spaces and pages for an account.
    /// </summary>
    public interface IConfluenceProvider
    {
        /// <summary>
        /// The only synchronous member; it reports failure as false.
        /// </summary>
        bool TryConnect(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Most operations come in pairs, one without a token and one with.
        /// </summary>
        Task<ConfluenceSpace[]> GetSpacesAsync();
        Task<ConfluenceSpace[]> GetSpacesAsync(CancellationToken cancellationToken);
        Task<ConfluencePage[]> GetPagesAsync(ConfluenceSpace space);
        Task<ConfluencePage[]> GetPagesAsync(ConfluenceSpace space, CancellationToken cancellationToken);
        Task<ConfluencePage> CreateAsync(ConfluencePage newPage);
        Task<ConfluencePage> CreateAsync(ConfluencePage newPage, CancellationToken cancellationToken);
        /// <summary>
        /// recursive and purge are passed through unchanged to the implementation.
        /// </summary>
        Task DeleteAsync(ConfluencePage page, bool recursive, bool purge);
        Task DeleteAsync(ConfluencePage page, bool recursive, bool purge, CancellationToken cancellationToken);
        Task<ConfluencePage> UploadAsync(ConfluencePage page, string content, ConfluenceAttachement[] attachements);
        Task<ConfluencePage> UploadAsync(ConfluencePage page, string content, ConfluenceAttachement[] attachements, CancellationToken cancellationToken);
        /// <summary>
        /// The only operation that has no overload without a token.
        /// </summary>
        Task MovePageAsync(ConfluencePage page, ConfluencePage relativePage, ConfluencePagePosition position, CancellationToken cancellationToken);
    }
}
