using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

namespace ValteVik.Windows;

// Named elements of RecordingHudWindow.xaml, loaded at run time (see XamlMarkup).
public sealed partial class RecordingHudWindow
{
    /// <summary>
    /// These fields are null until InitializeComponent fills them from the loaded markup.
    /// </summary>
    private Ellipse LiveDot;
    private TextBlock StateText;
    private Grid KeyHintSlot;
    private Border KeyHintBadge;
    private TextBlock KeyHintText;
    private Grid IntelligenceStateHost;
    private PathIcon IntelligenceIndicator;
    private FontIcon CloudPlanningStateIcon;
    private FontIcon MicrophoneIndicator;
    private FontIcon CameraIndicator;
    private TextBlock StepCountText;
    private Button PauseResumeButton;
    private FontIcon PauseResumeIcon;
    private Button StopRecordingButton;
    private Button MoreButton;
    private MenuFlyoutItem OpenLiveDocumentItem;
    private MenuFlyoutItem UndoLastStepItem;
    private MenuFlyoutItem PauseResumeItem;
    private MenuFlyoutItem StopRecordingItem;

    /// <summary>
    /// Content is set to the loaded root before the named fields are filled from that same root.
    /// </summary>
    private void InitializeComponent()
    {
        var root = (FrameworkElement)XamlMarkup.Load(this, "RecordingHudWindow.xaml");
        Content = root;
        XamlMarkup.FillNamedFields(this, root);
    }
}
