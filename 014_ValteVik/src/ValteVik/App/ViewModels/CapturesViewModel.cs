/*
 * Shows the local capture library as a searchable, guide-filtered, sorted list and runs actions on
 * the selected capture. RefreshAsync loads all assets and guides from the library. ApplyFilters
 * then rebuilds Captures in memory from that cached set whenever the search text, guide or sort
 * changes, so filter changes never query the library again. The selection is carried across
 * rebuilds by Id, and the command states follow SelectedCapture. A finished capture session starts
 * a refresh.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using ValteVik.App.Services;
using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.App.ViewModels;

/// <summary>
/// A null GuideId means no guide filter. RefreshAsync always puts such an "All captures" entry
/// first.
/// </summary>
public sealed record CaptureGuideFilter(string Title, Guid? GuideId);

public sealed record CaptureSortOption(string Title, CaptureSortOrder SortOrder);

public sealed partial class CapturesViewModel : ObservableObject
{
    private readonly ICaptureLibraryQueryService _library;
    private readonly IFileShellService _fileShell;
    private readonly IStorageLocationService _storageLocations;
    private readonly IClipboardImageService _clipboard;
    private readonly HomeViewModel _home;
    private readonly TemporaryCaptureImageService _temporaryImages;
    /// <summary>
    /// Holds the unfiltered result of the last successful query. It starts empty so that
    /// ApplyFilters can run before the first load.
    /// </summary>
    private IReadOnlyList<CaptureAsset> _allAssets = Array.Empty<CaptureAsset>();

    public CapturesViewModel(
        ICaptureLibraryQueryService library,
        IFileShellService fileShell,
        IStorageLocationService storageLocations,
        IClipboardImageService clipboard,
        HomeViewModel home,
        ICaptureUiService captureUiService,
        TemporaryCaptureImageService temporaryImages)
    {
        _library = library;
        _fileShell = fileShell;
        _storageLocations = storageLocations;
        _clipboard = clipboard;
        _home = home;
        _temporaryImages = temporaryImages;
        SortOptions =
        [
            new CaptureSortOption("Newest first", CaptureSortOrder.NewestFirst),
            new CaptureSortOption("Oldest first", CaptureSortOrder.OldestFirst)
        ];
        // The generated setter runs OnSelectedSortChanged, so ApplyFilters already runs here on
        // the empty asset set and leaves Captures empty.
        SelectedSort = SortOptions[0];
        // The returned task is discarded, so the event handler does not wait for the reload.
        captureUiService.SessionCompleted += (_, _) => _ = RefreshAsync();
    }

    public ObservableCollection<CaptureAssetItemViewModel> Captures { get; } = new();
    public ObservableCollection<CaptureGuideFilter> Guides { get; } = new();
    public IReadOnlyList<CaptureSortOption> SortOptions { get; }
    public IAsyncRelayCommand StartCaptureCommand => _home.StartCaptureCommand;
    public bool HasCaptures => Captures.Count > 0;
    /// <summary>
    /// Changing IsLoading does not raise this property by itself. The finally block in RefreshAsync
    /// and ApplyFilters raise it explicitly.
    /// </summary>
    public bool IsEmpty => !IsLoading && Captures.Count == 0;

    [ObservableProperty] private string searchText = string.Empty;
    [ObservableProperty] private CaptureGuideFilter? selectedGuide;
    [ObservableProperty] private CaptureSortOption? selectedSort;

    /// <summary>
    /// Each selection change re-evaluates CanExecute for all four commands that act on the selected
    /// capture.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(OpenCaptureCommand))] [NotifyCanExecuteChangedFor(nameof(RevealCaptureCommand))]
    [NotifyCanExecuteChangedFor(nameof(CopyImageCommand))] [NotifyCanExecuteChangedFor(nameof(OpenGuideCommand))]
    private CaptureAssetItemViewModel? selectedCapture;

    [ObservableProperty] private bool isLoading;
    [ObservableProperty] private string? statusMessage;

    /// <summary>
    /// Only read when opening or copying an image, so toggling it does not rebuild the list.
    /// </summary>
    [ObservableProperty]
    private bool showMarker = true;

    public event EventHandler<GuideNavigationEventArgs>? OpenGuideRequested;

    public async Task InitializeAsync() => await RefreshAsync();

    [RelayCommand]
    private async Task RefreshAsync()
    {
        IsLoading = true;
        StatusMessage = null;
        try
        {
            // The library is queried without filters. The newest-first order asked for here is
            // replaced by the sort in ApplyFilters.
            _allAssets = await _library.QueryAsync(new CaptureLibraryQuery(null, null, CaptureSortOrder.NewestFirst));
            var guides = await _library.GetGuidesAsync();
            // The guide id is saved before Guides is cleared so that the same guide stays selected
            // if it still exists. If that guide is gone, FirstOrDefault returns null and
            // Guides[0], "All captures", is chosen.
            var selectedId = SelectedGuide?.GuideId;
            Guides.Clear();
            Guides.Add(new CaptureGuideFilter("All captures", null));
            foreach (var guide in guides) Guides.Add(new CaptureGuideFilter(guide.Title, guide.Id));
            // The records compare by value, so reselecting an equal filter does not fire
            // OnSelectedGuideChanged. The explicit ApplyFilters call below rebuilds the list in
            // that case.
            SelectedGuide = Guides.FirstOrDefault(guide => guide.GuideId == selectedId) ?? Guides[0];
            ApplyFilters();
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            // Only IOException and InvalidOperationException are caught here. Other exceptions
            // propagate out of the command.
            StatusMessage = "The local capture library could not be loaded. Try Refresh.";
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(IsEmpty));
        }
    }

    [RelayCommand(CanExecute = nameof(CanOpenCapture))]
    private async Task OpenCaptureAsync()
    {
        if (SelectedCapture is null) return;
        try
        {
            // The image comes from TemporaryCaptureImageService for the current ShowMarker value,
            // not from the capture's FilePath. A false return and a caught exception both give the
            // same message.
            var path = await _temporaryImages.GetImagePathAsync(SelectedCapture.Asset, ShowMarker);
            if (!_fileShell.OpenFile(path)) StatusMessage = "The screenshot could not be opened.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            Log.Error(ex, "Capture presentation image could not be opened");
            StatusMessage = "The screenshot could not be opened.";
        }
    }

    /// <summary>
    /// Open and copy need the file on disk. Reveal and OpenGuide need only a selection.
    /// </summary>
    private bool CanOpenCapture() => SelectedCapture?.IsAvailableOnDisk == true;

    [RelayCommand(CanExecute = nameof(CanRevealCapture))]
    private void RevealCapture()
    {
        if (SelectedCapture is not null && !_fileShell.RevealInExplorer(SelectedCapture.FilePath))
            StatusMessage = "The containing folder is no longer available.";
    }

    private bool CanRevealCapture() => SelectedCapture is not null;

    /// <summary>
    /// Reuses CanRevealCapture, so the command stays enabled for a capture whose file is missing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRevealCapture))]
    private void OpenGuide()
    {
        if (SelectedCapture is not null)
            OpenGuideRequested?.Invoke(this, new GuideNavigationEventArgs(SelectedCapture.GuideId, SelectedCapture.GuideStepId));
    }

    [RelayCommand(CanExecute = nameof(CanOpenCapture))]
    private async Task CopyImageAsync()
    {
        if (SelectedCapture is null) return;
        try
        {
            var path = await _temporaryImages.GetImagePathAsync(SelectedCapture.Asset, ShowMarker);
            await _clipboard.CopyImageAsync(path);
            StatusMessage = "Image copied to clipboard.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
        {
            StatusMessage = "The screenshot could not be copied.";
        }
    }

    [RelayCommand]
    private void OpenCapturesFolder()
    {
        // The directories are created first so that the captures folder exists before it is
        // opened.
        _storageLocations.EnsureDirectoriesExist();
        if (!_fileShell.OpenFolder(_storageLocations.GetLocations().CapturesDirectory))
            StatusMessage = "The captures folder could not be opened.";
    }

    private void ApplyFilters()
    {
        IEnumerable<CaptureAsset> filtered = _allAssets;
        // Whitespace-only input counts as no search. For example, "  chrome " becomes "chrome" and
        // matches a ProcessName of "Chrome.exe" regardless of case.
        var term = SearchText.Trim();
        if (term.Length > 0)
        {
            filtered = filtered.Where(asset =>
                asset.GuideTitle.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
                asset.StepTitle.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
                asset.WindowTitle.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
                asset.ProcessName.Contains(term, StringComparison.CurrentCultureIgnoreCase));
        }
        if (SelectedGuide?.GuideId is { } guideId) filtered = filtered.Where(asset => asset.GuideId == guideId);
        // Any value other than OldestFirst, including a null SelectedSort, sorts newest first.
        filtered = SelectedSort?.SortOrder == CaptureSortOrder.OldestFirst
            ? filtered.OrderBy(asset => asset.CapturedAtUtc)
            : filtered.OrderByDescending(asset => asset.CapturedAtUtc);

        // If the previously selected capture survives the filter it stays selected. Otherwise the
        // first item is selected, or null when the list is empty.
        var selectedId = SelectedCapture?.Id;
        Captures.Clear();
        foreach (var asset in filtered) Captures.Add(new CaptureAssetItemViewModel(asset));
        SelectedCapture = Captures.FirstOrDefault(item => item.Id == selectedId) ?? Captures.FirstOrDefault();
        OnPropertyChanged(nameof(HasCaptures));
        OnPropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// A change to any of the three filter inputs rebuilds the visible list at once.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilters();
    partial void OnSelectedGuideChanged(CaptureGuideFilter? value) => ApplyFilters();
    partial void OnSelectedSortChanged(CaptureSortOption? value) => ApplyFilters();
}
