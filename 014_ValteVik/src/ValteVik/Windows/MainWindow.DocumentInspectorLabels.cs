/*
 * Fills the project document inspector's fixed text when it is initialized, with every string
 * looked up by key through LicenseText. It first sets the step inspector's headings, then the
 * tutorial preview button, the page and object tab captions, the empty object state, the
 * click-highlight controls, and the accessible names and help text for buttons and the two resize
 * dividers.
 */
using System.Text.Json;
using System.Security;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.VideoCompositing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Windows.System;
using RectStruct = Windows.Foundation.Rect;
using PointStruct = Windows.Foundation.Point;
using Windows.UI;
using Windows.Graphics.Imaging;

namespace ValteVik.Windows;
public sealed partial class MainWindow
{
    void InitializeProjectDocumentInspector()
    {
        // The step inspector's decision and capture headings are filled here too, so one call sets
        // up both parts of the inspector.
        InitializeDocumentStepInspector();
        // Tutorial preview button.
        TutorialPreviewButtonLabel.Text = LicenseText("TutorialPreviewAction");
        // Must run after the label text is assigned above; reading it earlier would give the
        // screen reader the label's old text.
        AutomationProperties.SetName(TutorialPreviewButton, TutorialPreviewButtonLabel.Text);
        ToolTipService.SetToolTip(TutorialPreviewButton, LicenseText("TutorialPreviewHelp"));

        ProjectPageInspectorButton.Content = LicenseText("ProjectInspectorPageTab");
        ProjectObjectInspectorButton.Content = LicenseText("ProjectInspectorObjectTab");
        ProjectObjectInspectorEmptyTitle.Text = LicenseText("ProjectInspectorObjectTitle");
        ProjectObjectInspectorEmptyDetail.Text = LicenseText("ProjectInspectorObjectEmpty");
        ClickHighlightVisibilityToggle.Content = LicenseText("ProjectPageClickHighlight");
        ProjectClickHighlightHeading.Text = LicenseText("ProjectInspectorClickTitle");
        SetAccessibleLabel(ProjectScreenshotBackgroundButton, "ScreenshotBackground");
        SetAccessibleLabel(ProjectRemoveClickHighlightButton, "ProjectInspectorDeleteMark");
        SetAccessibleLabel(ProjectDocumentStepsDivider, "ProjectResizeSteps");
        SetAccessibleLabel(ProjectDocumentInspectorDivider, "ProjectResizeInspector");
        // One help string is looked up once and shared by both resize dividers.
        var resizeHelp = LicenseText("ProjectResizeDividerHelp");
        AutomationProperties.SetHelpText(ProjectDocumentStepsDivider, resizeHelp);
        AutomationProperties.SetHelpText(ProjectDocumentInspectorDivider, resizeHelp);
    }
}
