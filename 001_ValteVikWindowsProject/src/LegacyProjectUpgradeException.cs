/*
 * Wraps a failed backup-and-upgrade in an IOException saying the original project still exists.
 */
namespace ValteVik.Windows.Project;

public sealed class LegacyProjectUpgradeException(Exception inner)
    : IOException("The original project is still available. The project folder must allow a backup and upgrade.", inner);
