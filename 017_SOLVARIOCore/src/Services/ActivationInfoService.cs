/*
 * Declares activation outcomes, license states and the license service contract covering sign-in,
 * activation codes and export or publish allowances.
 */
using GalaSoft.MvvmLight.Ioc;

using SOLVARIO.Common.Log;
using SOLVARIO.Core.PdService;
using SOLVARIO.Core.UI;

namespace SOLVARIO.Core.Services
{
    /// <summary>
    /// Uses ActivationResult's names but puts None first, so every shared name has a value one
    /// higher here (Success is 1, not 0). It also adds BadKeyEmailCodeCombo, OldKey and Unknown.
    /// </summary>
    public enum ActivationStatus
    {
        None,
        Success,
        ServerFailedToProcess,
        ActivationPeriodExpired,
        MaxActivationsExpired,
        NoKey,
        NoCustomer,
        WrongEmail,
        DatabaseError,
        BadKeyEmailCombo,
        BadKeyEmailCodeCombo,
        OldKey,
        Unknown
    }

    public interface ILicenseService
    {
        bool CanUseApp { get; }

        bool CanExportPublish { get; }

        bool IsValid { get; }

        ValteVikUser User { get; }

        FreeFeaturesInfo FreeFeaturesInfo { get; }

        LicenseState State { get; }

        System.DateTime? LicenseEndDate { get; }

        void DecrementExportPublishCount();

        bool ApplyActivationCode(string activationCode);

        /// <summary>
        /// Reports the outcome as a bool and passes an error text out through error.
        /// </summary>
        bool SignIn(string accountName, string email, string password, out string error);

        void SignOut();
    }

    public enum LicenseState
    {
        None,
        Activated,
        Trial,
        TrialExpired,
        Expired,
        Undefined,
        UnExpired,
        Missing
    }	
}
