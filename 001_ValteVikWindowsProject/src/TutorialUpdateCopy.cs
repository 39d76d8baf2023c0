/*
 * Record pairing a session manifest with the file path it is stored at.
 */
namespace ValteVik.Windows.Project;

public sealed record TutorialUpdateCopy(
    ValteVik.Contracts.SessionManifest Manifest,
    string ManifestPath);
