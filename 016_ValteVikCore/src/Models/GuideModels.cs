/*
 * Declares the three guide sort orders and the two guide statuses, Draft and Ready.
 */
namespace ValteVik.Core.Models;

public enum GuideSortOrder
{
    RecentlyUpdated,
    NewestCreated,
    OldestCreated,
}

public enum GuideStatus
{
    Draft,
    Ready,
}
