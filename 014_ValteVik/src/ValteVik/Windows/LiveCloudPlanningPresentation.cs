/*
 * Turns a live cloud planning state into the resource key for its status text and the icon glyph
 * shown beside it. Any state not listed falls back to a shared default in both mappings.
 */
using ValteVik.Intelligence;

namespace ValteVik.Windows;

internal static class LiveCloudPlanningPresentation
{
    /// <summary>
    /// Any state not listed here gets the local document status key.
    /// </summary>
    internal static string TextKey(LiveCloudPlanningState state) => state switch
    {
        LiveCloudPlanningState.Waiting => "LiveCloudWaiting",
        LiveCloudPlanningState.Planning => "LiveCloudPlanningStatus",
        LiveCloudPlanningState.Completed => "LiveCloudCompleted",
        LiveCloudPlanningState.Fallback => "LiveCloudFallback",
        _ => "LiveDocumentLocalStatus"
    };

    /// <summary>
    /// Planning has no glyph of its own and shares the default.
    /// </summary>
    internal static string StateGlyph(LiveCloudPlanningState state) => state switch
    {
        LiveCloudPlanningState.Waiting => "\uE712",
        LiveCloudPlanningState.Completed => "\uE73E",
        LiveCloudPlanningState.Fallback => "\uE7BA",
        _ => "\uE7F4"
    };
}
