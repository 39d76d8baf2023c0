using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

// MainWindow.xaml is loaded at run time (see XamlMarkup); the named fields are declared in
// MainWindow.38.xaml.cs and their events are wired there.
public sealed partial class MainWindow
{
    private void InitializeComponent()
    {
        RootLayout = (Grid)XamlMarkup.Load(this, "MainWindow.xaml");
        Content = RootLayout;
        XamlMarkup.FillNamedFields(this, RootLayout);
        // The accelerators stand in MainWindow.xaml in ConnectShortcutEvents' parameter order.
        var keys = RootLayout.KeyboardAccelerators;
        ConnectShortcutEvents(keys[0], keys[1], keys[2], keys[3], keys[4], keys[5], keys[6],
            keys[7], keys[8], keys[9], keys[10], keys[11], keys[12], keys[13]);
        ConnectLayoutEvents();
    }
}
