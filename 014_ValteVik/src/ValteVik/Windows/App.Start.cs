namespace ValteVik.Windows;

public partial class App
{
    /// <summary>The main window while it is open.</summary>
    internal static MainWindow? MainWindow => (Current as App)?._window;
}
