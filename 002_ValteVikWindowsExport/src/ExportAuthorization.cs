/*
 * Asks for confirmation in the license center, then returns the current entitlement only if the
 * same project is still current and the entitlement allows the export; otherwise it returns null.
 */
namespace ValteVik.Windows.Export;

public static class ExportAuthorization
{
    public static async Task<ExportEntitlement?> RequestAsync(
        Func<Func<ExportEntitlement, bool>, Task<bool>> confirmInLicenseCenter,
        Func<bool> isCurrentProject,
        Func<ExportEntitlement> currentEntitlement,
        Func<ExportEntitlement, bool> allows)
    {
        if (!isCurrentProject()) return null;
        if (!await confirmInLicenseCenter(entitlement => isCurrentProject() && allows(entitlement))) return null;
        var entitlement = currentEntitlement();
        return isCurrentProject() && allows(entitlement) ? entitlement : null;
    }
}
