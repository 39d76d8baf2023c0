/*
 * Immutable record pairing a connected flag with a workspace name, compared by value.
 */
namespace ValteVik.Windows.Integrations;

public sealed record NotionConnectionState(bool Connected, string WorkspaceName);
