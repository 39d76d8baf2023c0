using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace ValteVik.Windows;

// Named elements of BrowserCaptureWindow.xaml, loaded at run time (see XamlMarkup). Loose XAML
// carries no event attributes, so the handlers are wired here.
public sealed partial class BrowserCaptureWindow
{
    /// <summary>
    /// These fields stay null until InitializeComponent fills them, so no handler may use them
    /// before that.
    /// </summary>
    private Grid BrowserRoot;
    private TextBlock BrowserRecordingHeading;
    private Button BrowserRecordButton;
    private FontIcon BrowserRecordGlyph;
    private TextBlock BrowserRecordLabel;
    private TextBlock BrowserRecordingStatus;
    private CheckBox BrowserKeepVideoToggle;
    private CheckBox BrowserTutorialMusicToggle;
    private TextBlock BrowserStepsCount;
    private TextBlock BrowserStepsHint;
    private StackPanel BrowserStepsRows;
    private StackPanel BrowserGuideActions;
    private Button BrowserPrimaryOutput;
    private FontIcon BrowserOutputGlyph;
    private TextBlock BrowserOutputLabel;
    private DropDownButton BrowserGuideMenu;
    private MenuFlyoutItem BrowserGenerateGuideItem;
    private MenuFlyoutItem BrowserGenerateVideoTutorialItem;
    private MenuFlyoutItem BrowserGuideWithoutRecordingItem;
    private MenuFlyoutItem BrowserSaveOriginalItem;
    private MenuFlyoutItem BrowserRepairItem;
    private MenuFlyoutItem BrowserUndoRepairItem;
    private MenuFlyoutItem BrowserDiscardItem;
    private Grid BrowserRightPane;
    private TabView BrowserTabs;
    private Button BrowserAddTabButton;
    private Button BrowserBack;
    private Button BrowserForward;
    private Button BrowserReload;
    private FontIcon ReloadIcon;
    private FontIcon BrowserSecurityIcon;
    private TextBox BrowserAddressBox;
    private DropDownButton BrowserViewportMenu;
    private TextBlock BrowserViewportLabel;
    private Canvas BrowserPageHost;
    private RectangleGeometry BrowserPageClip;
    private Grid BrowserStartPage;
    private TextBlock BrowserStartTitle;
    private TextBlock BrowserStartDetail;
    private Button BrowserDemoButton;
    private TextBlock BrowserStatus;
    private ContentDialog Dialog;

    /// <summary>
    /// Fields are filled before any handler is wired; a named element absent from the markup fails
    /// when its handler is wired here.
    /// </summary>
    private void InitializeComponent()
    {
        var root = (FrameworkElement)XamlMarkup.Load(this, "BrowserCaptureWindow.xaml");
        Content = root;
        XamlMarkup.FillNamedFields(this, root);
        BrowserAddressBox.TextChanged += Address_TextChanged;
        BrowserAddressBox.KeyDown += Address_KeyDown;
        BrowserBack.Click += Back_Click;
        BrowserForward.Click += Forward_Click;
        BrowserReload.Click += Reload_Click;
        BrowserDemoButton.Click += Demo_Click;
        BrowserRecordButton.Click += RecordSteps_Click;
        BrowserPrimaryOutput.Click += BrowserPrimaryOutput_Click;
        BrowserGenerateGuideItem.Click += GenerateGuide_Click;
        BrowserGenerateVideoTutorialItem.Click += GenerateBrowserVideoTutorial_Click;
        BrowserGuideWithoutRecordingItem.Click += SaveBrowserGuideWithoutRecording_Click;
        BrowserSaveOriginalItem.Click += SaveBrowserOriginal_Click;
        BrowserRepairItem.Click += RepairSteps_Click;
        BrowserUndoRepairItem.Click += UndoRepairs_Click;
        BrowserDiscardItem.Click += DiscardCapture_Click;
        BrowserRoot.SizeChanged += BrowserRoot_SizeChanged;
        BrowserPageHost.SizeChanged += BrowserPageHost_SizeChanged;
        BrowserTabs.SelectionChanged += Tab_SelectionChanged;
        BrowserTabs.TabCloseRequested += CloseTab_Requested;
        BrowserAddTabButton.Click += (_, _) => AddTab(focusAddress: true);
    }
}
