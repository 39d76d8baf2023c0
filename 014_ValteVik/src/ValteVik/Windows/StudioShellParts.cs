/*
 * Immutable records holding display-ready values for studio shell lists: grouped project steps,
 * screenshot library cards and annotation editor rows, each pairing source data with preformatted
 * text or XAML visibility.
 */
using Microsoft.UI.Xaml;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed record ProjectStepGroup(
    ProjectStepItem[] Items,
    string Title,
    string Glyph,
    Visibility HeaderVisibility);

public sealed record ScreenshotLibraryCard(
    ProjectLibraryItem Item,
    string Title,
    string Count);

/// <summary>
/// RecordingTime, ScreenshotPath and SkipStatus may be null, and their visibility values are stored
/// separately from the strings.
/// </summary>
public sealed record ProjectStepItem(
    Guid Id,
    string Number,
    string Title,
    string Caption,
    string DisplayTitle,
    int TitleMaxLines,
    Visibility CaptionVisibility,
    string Detail,
    double? RecordingTime,
    string? ScreenshotPath,
    string? SkipStatus,
    Visibility SkipStatusVisibility);

public sealed record AnnotationEditorItem(
    StepAnnotation Annotation,
    string KindName,
    string Detail);
