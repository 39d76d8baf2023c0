using ValteVik.Windows.Export;

namespace ValteVik.Windows.Integrations;

public sealed partial class NotionConnectionClient
{
    /// <summary>
    /// Confirms that a page listed or created under this account still exists as a live page,
    /// under parent when one is given. A page Notion no longer shows to the integration, or one
    /// that moved, was archived or trashed, reports unavailable.
    /// </summary>
    private async Task<NotionPage> ResolvePageAsync(NotionPage page, ApiAccount account,
        NotionConnectionError unavailable, CancellationToken token, Guid? parent = null)
    {
        if (page.Access != new NotionPageAccess(this, account.Credentials.Identity, account.Generation))
            throw new NotionConnectionException(NotionConnectionError.AccountChanged);
        PublishedPage remote;
        try
        {
            remote = await RequestApiAsync<PublishedPage>(HttpMethod.Get,
                NotionUri($"/v1/pages/{page.Id:D}"), () => null!, account, token).ConfigureAwait(false);
        }
        catch (NotionConnectionException failure)
            when (failure is { Error: NotionConnectionError.Http, StatusCode: 403 or 404 })
        {
            throw new NotionConnectionException(unavailable);
        }
        if (remote is not { Object: "page", Archived: not true, InTrash: not true } || remote.Id != page.Id
            || parent is not null && (remote.Parent?.Type != "page_id" || remote.Parent.PageId != parent))
            throw new NotionConnectionException(unavailable);
        return page;
    }

    public sealed partial class TutorialPublishJob
    {
        /// <summary>
        /// Uploads one screenshot and returns its upload id. An upload created by a try that failed
        /// while sending is sent again rather than left behind, unless Notion refused it.
        /// </summary>
        private async Task<Guid> PrepareImageAsync(NotionTutorialImage image, CancellationToken token)
        {
            if (_pendingUpload is not { } id)
            {
                id = await _client.CreateImageUploadAsync(image.FileName, _account, token, RequireAccess)
                    .ConfigureAwait(false);
                _pendingUpload = id;
                _firstUploadAt ??= _client._clock.GetTimestamp();
            }
            try
            {
                await _client.SendImageUploadAsync(id, image.FileName, image.Length, image.WriteAsync,
                    _account, token, RequireAccess).ConfigureAwait(false);
            }
            catch (NotionConnectionException failure) when (failure.Error == NotionConnectionError.Http)
            {
                _pendingUpload = null;
                throw;
            }
            return id;
        }
    }
}
