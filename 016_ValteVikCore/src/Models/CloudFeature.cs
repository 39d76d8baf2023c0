/*
 * Lists the cloud features an entitlement check can take; ShareLinks is the only one.
 */
namespace ValteVik.Core.Models;

public enum CloudFeature
{
    ShareLinks,
}
