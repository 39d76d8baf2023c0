using SOLVARIO.Core.Services;

namespace BelreVia.Metro
{
    /// <summary>
    /// Texts that the start page and the export/publish pages show for the licence state.
    /// </summary>
    public static class LicenseUIHelper
    {
        /// <summary>
        /// title is set in every state; info is empty when there is no end date or the state is not
        /// one of the four listed.
        /// </summary>
        public static void GetLicenseText(ILicenseService license, out string title, out string info)
        {
            var end = license.LicenseEndDate;
            switch (license.State)
            {
                case LicenseState.Activated:
                    title = "ValteVik is activated";
                    // {0:d} prints the short date in the current culture.
                    info = end.HasValue ? string.Format("Licensed until {0:d}.", end.Value) : string.Empty;
                    break;
                case LicenseState.Trial:
                    title = "Trial";
                    info = end.HasValue ? string.Format("Trial period will expire on {0:d}.", end.Value) : string.Empty;
                    break;
                case LicenseState.TrialExpired:
                    title = "Trial is over";
                    info = "Exports and publishes carry a watermark. Activate ValteVik to remove it.";
                    break;
                case LicenseState.Expired:
                    title = "License expired";
                    info = "Please renew your license.";
                    break;
                default:
                    title = "ValteVik is not activated";
                    info = string.Empty;
                    break;
            }
        }

        public static string GetFreeFeaturesCountLabelText(ILicenseService license, bool withUnlimitedHint = false)
        {
            // The label is shown only after the trial ends; every other state returns an empty
            // string.
            if (license.State != LicenseState.TrialExpired)
                return string.Empty;
            // With 2 left this reads "Trial is over. You have only 2 guides to publish left", with
            // the activation hint appended on request.
            var text = string.Format("Trial is over. You have only {0} guides to publish left", license.FreeFeaturesInfo.ExportPublishCount);
            return withUnlimitedHint ? text + ". Activate ValteVik for unlimited exports." : text;
        }
    }
}
