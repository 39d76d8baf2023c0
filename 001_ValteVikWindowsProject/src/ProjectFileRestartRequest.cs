/*
 * Bundles a path, its open source and a hold-until-requested flag for restarting with a project
 * file.
 */
namespace ValteVik.Windows.Project;

public sealed record ProjectFileRestartRequest(
    string Path,
    ProjectFileOpenSource Source,
    bool HoldUntilRequested);
