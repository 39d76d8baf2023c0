/*
 * Holds everything one project export needs, including delegates that re-check the live license,
 * destination and sources just before output is written.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public sealed record ExportProject(
    SessionManifest Manifest,
    IReadOnlyDictionary<Guid, string> ScreenshotPaths,
    ProjectExportOptions? Options = null,
    ExportEntitlement Entitlement = ExportEntitlement.Free,
    IReadOnlySet<Guid>? StepIds = null)
{
    public Func<ExportEntitlement>? CurrentEntitlement { get; init; }
    public string? PresentationLanguage { get; init; }
    public IReadOnlyDictionary<Guid, ScreenshotReplyStyle>? ScreenshotStyles { get; init; }
    internal string? ScreenshotStyleDirectory { get; init; }
    internal Func<string, CancellationToken, Task<FileStream>>? OpenConfirmedArtwork { get; init; }
    internal Action? ValidateOutput { get; init; }
    internal Action? ValidateTransfer { get; init; }
    internal Func<CancellationToken, Task<IDisposable>>? OpenPublicationSourcesAsync { get; init; }
    internal TutorialExportDestination? LocalDestination { get; init; }
    public void RequireOutputCurrent() => ValidateOutput?.Invoke();
    /// <summary>
    /// Falls back to the output check when no separate transfer check is set.
    /// </summary>
    internal void RequireTransferSourcesCurrent() => (ValidateTransfer ?? ValidateOutput)?.Invoke();
    internal void AuthorizePublication()
    {
        LocalDestination?.RequireCurrent();
        RequireCurrentEntitlement();
        RequireOutputCurrent();
    }
    internal void AuthorizeStagedFile()
    {
        // When publication sources are opened separately, the transfer check takes the place of
        // the output check.
        if (OpenPublicationSourcesAsync is null) AuthorizePublication();
        else
        {
            RequireCurrentEntitlement();
            LocalDestination?.RequireCurrent();
            RequireTransferSourcesCurrent();
        }
    }
    internal void RequireCurrentEntitlement()
    {
        // Only a paid snapshot can be invalidated: a Free export never throws here, and without a
        // CurrentEntitlement delegate no check is made.
        if (Entitlement.AllowsBranding() && CurrentEntitlement is not null &&
            !CurrentEntitlement().AllowsBranding())
            throw new ExportEntitlementChangedException();
    }
}
