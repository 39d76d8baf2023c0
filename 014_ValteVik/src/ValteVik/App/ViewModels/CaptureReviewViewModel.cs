/*
 * View model for reviewing a finished capture session. It lists the session's steps with the first
 * one selected, and raises HomeRequested either directly or after deleting the session through the
 * persistence service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.App.ViewModels;

public sealed partial class CaptureReviewViewModel : ObservableObject
{
    private readonly CaptureSessionResult _session;
    private readonly ICaptureSessionPersistenceService _persistenceService;
    [ObservableProperty]
    private CapturedStep? selectedStep;

    public CaptureReviewViewModel(
        CaptureSessionResult session,
        ICaptureSessionPersistenceService persistenceService)
    {
        _session = session;
        _persistenceService = persistenceService;
        Steps = new ObservableCollection<CapturedStep>(session.Steps);
        // FirstOrDefault leaves the selection null when the session has no steps.
        SelectedStep = Steps.FirstOrDefault();
    }

    public ObservableCollection<CapturedStep> Steps { get; }

    public event EventHandler? HomeRequested;

    public int StepCount => Steps.Count;

    [RelayCommand]
    private void BackToHome()
    {
        HomeRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task DiscardSessionAsync()
    {
        // The delete is awaited first, so a failed delete throws before HomeRequested is raised
        // and no navigation happens.
        await _persistenceService.DeleteSessionAsync(_session.Id);
        HomeRequested?.Invoke(this, EventArgs.Empty);
    }
}
