using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

// Named elements of LiveDocumentWindow.xaml, loaded at run time (see XamlMarkup).
public sealed partial class LiveDocumentWindow
{
    /// <summary>
    /// XamlMarkup.FillNamedFields assigns these by name, so each must match an x:Name in
    /// LiveDocumentWindow.xaml.
    /// </summary>
    private ListView DocumentSteps;
    private StackPanel EmptyDocument;
    private TextBlock EmptyDocumentTitle;
    private TextBlock EmptyDocumentMessage;
    private TextBlock DocumentError;
    private TextBlock DocumentStatus;
    private FontIcon DocumentStatusIcon;
    private PathIcon DocumentPlanningSparkles;
    private TextBlock DocumentName;
    private TextBlock DocumentStepCount;

    private void InitializeComponent()
    {
        var root = (FrameworkElement)XamlMarkup.Load(this, "LiveDocumentWindow.xaml");
        Content = root;
        XamlMarkup.FillNamedFields(this, root);
    }
}
