/*
 * Declares private immutable records, nested in the screenshot reply window, that bundle preview,
 * text-edit, style-target and revision data into single values; being records, each compares by
 * value across all its fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Windows.Graphics;
using Windows.UI;
using WinRT.Interop;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    /// <summary>
    /// Equality includes Revision, so two previews with identical content but different revision
    /// numbers compare unequal.
    /// </summary>
    private sealed record ReplyGesturePreview(
        CaptureStep Step,
        string Source,
        ProjectFileFingerprint Fingerprint,
        ProjectFileFingerprint Background,
        LogicalRect Composition,
        ScreenshotReplyStyle Style,
        string Directory,
        int Revision);

    /// <summary>
    /// Keeps the saved and draft styles side by side, so the two can be compared or either
    /// restored.
    /// </summary>
    private sealed record ReplyBackgroundPreview(
        Guid Step,
        string File,
        string Path,
        ProjectFileFingerprint Fingerprint,
        ProjectFileFingerprint Background,
        ScreenshotReplyStyle Saved,
        ScreenshotReplyStyle Draft,
        int Revision);

    /// <summary>
    /// Pairs the gesture with the annotation as it stood before the edit.
    /// </summary>
    private sealed record ReplyTextEdit(
        ArtworkGesture Gesture,
        StepAnnotation Original,
        CanvasTextStyle Style);

    private sealed record ReplyStyleTarget(
        Guid Step,
        StepAnnotation Mark,
        ProjectFileFingerprint Fingerprint,
        bool Inline);

    /// <summary>
    /// Styling and Artwork default to null when omitted, so readers must handle null for both.
    /// </summary>
    private sealed record ReplyRevision(
        IReadOnlyList<CaptureStep> Steps,
        Guid? Step,
        Guid? Mark,
        StyleRevision Styling = null,
        IReadOnlyDictionary<string, ProjectFileFingerprint> Artwork = null);
}
