using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValteVik.App.Services;

namespace ValteVik.App.ViewModels;

/// <summary>Home screen: starts a capture session.</summary>
public sealed partial class HomeViewModel : ObservableObject
{
    private readonly ICaptureUiService _captureUiService;

    public HomeViewModel(ICaptureUiService captureUiService)
    {
        _captureUiService = captureUiService;
    }

    /// <summary>
    /// The toolkit generates StartCaptureCommand from this method, and the command runs until the
    /// engine has started.
    /// </summary>
    [RelayCommand]
    private Task StartCaptureAsync() => _captureUiService.StartCaptureAsync();
}
