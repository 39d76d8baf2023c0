using Microsoft.Extensions.Logging;
using ValteVik.App.ViewModels;
using ValteVik.Core.Services;

namespace ValteVik.App.Services;

/// <summary>Starts the engine, holds the controller for the running session and relays its completion.</summary>
public sealed class CaptureUiService : ICaptureUiService
{
    private readonly ICaptureEngine _captureEngine;
    private readonly ILogger<CaptureControllerViewModel> _logger;

    public CaptureUiService(ICaptureEngine captureEngine, ILogger<CaptureControllerViewModel> logger)
    {
        _captureEngine = captureEngine;
        _logger = logger;
    }

    public CaptureControllerViewModel? Controller { get; private set; }

    public event EventHandler<CaptureSessionCompletedEventArgs>? SessionCompleted;

    public async Task StartCaptureAsync()
    {
        // A start while the engine is capturing does nothing, and the existing Controller stays.
        if (_captureEngine.IsCapturing) return;
        await _captureEngine.StartAsync();
        var controller = new CaptureControllerViewModel(_captureEngine, _logger);
        // The controller is disposed and Controller is cleared before the event is relayed, so
        // subscribers already see no controller.
        controller.SessionCompleted += (_, e) =>
        {
            controller.Dispose();
            Controller = null;
            SessionCompleted?.Invoke(this, e);
        };
        // This is assigned only after StartAsync succeeds; if it throws, Controller keeps its
        // earlier value.
        Controller = controller;
    }
}
