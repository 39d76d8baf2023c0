using System.Diagnostics;
using Microsoft.UI.Xaml;
using ValteVik.Windows.Export;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task EditBrandLogoAsync(bool removing)
    {
        // Ignores clicks while an edit or a settings save is running, or while settings input is
        // unavailable.
        if (_brandLogoEditInProgress || _settingsSaveInProgress
            || !SettingsInputAvailable || _windowClosed)
        {
            return;
        }
        _brandLogoEditInProgress = true;
        bool previousChooseEnabled = ChooseBrandLogoButton.IsEnabled;
        bool previousRemoveEnabled = RemoveBrandLogoButton.IsEnabled;
        ChooseBrandLogoButton.IsEnabled = false;
        RemoveBrandLogoButton.IsEnabled = false;
        try
        {
            // The entitlement is checked before the picker opens and again after it closes,
            // because the licence can change while the picker is open.
            RequireBranding();
            string? replacement = null;
            if (!removing)
            {
                var picker = new FileOpenPicker
                {
                    SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                    FileTypeFilter = { ".jpg", ".jpeg", ".png" }
                };
                picker.ViewMode = PickerViewMode.Thumbnail;
                IntPtr parent = WindowNative.GetWindowHandle(this);
                // The file picker in a desktop app needs an owner window handle; without one it
                // cannot be shown.
                if (parent == IntPtr.Zero)
                {
                    throw new InvalidOperationException();
                }
                InitializeWithWindow.Initialize(picker, parent);
                StorageFile? file = await picker.PickSingleFileAsync();
                if (file is null || _windowClosed)
                {
                    return;
                }
                replacement = await BrandLogoImage.ReadEncodedAsync(file);
            }
            RequireBranding();
            if (replacement is not null)
            {
                // Decoding is a check only. An unreadable file raises an error here and leaves the
                // preference unchanged.
                using var validation = BrandLogoImage.Decode(replacement);
                _ = validation;
            }
            // Removing stores null. The change is only marked dirty; it is written when settings
            // are saved.
            _preferences = _preferences with { BrandLogoBase64 = replacement };
            _settingsAreDirty = true;
            SetBrandLogoMessage(string.Empty);
            ApplyBrandLogoPresentation(CurrentExportEntitlement());
        }
        catch (BrandLogoLicenseRequiredException)
        {
            SetBrandLogoMessage(LicenseText("BrandLogoUnlockRequired"));
            ApplyBrandLogoPresentation(CurrentExportEntitlement());
            // Refreshes the entitlement in the background, since the stored one may be out of
            // date.
            _ = LoadExportEntitlementAsync(forceRefresh: false);
        }
        catch (Exception error) when (IsBrandLogoError(error))
        {
            Trace.TraceWarning("Brand logo was not updated ({0}).", error.GetType().Name);
            SetBrandLogoMessage(LicenseText("BrandLogoError"));
            BrandLogoPreview.Source = null;
            BrandLogoPreview.Visibility = Visibility.Collapsed;
            BrandLogoStatusText.Visibility = Visibility.Visible;
        }
        finally
        {
            _brandLogoEditInProgress = false;
            bool editingAvailable = SettingsInputAvailable;
            // Restores the earlier enabled state, but only if settings input is still available
            // and no save has started.
            ChooseBrandLogoButton.IsEnabled = editingAvailable
                && !_settingsSaveInProgress
                && previousChooseEnabled;
            RemoveBrandLogoButton.IsEnabled = editingAvailable
                && !_settingsSaveInProgress
                && previousRemoveEnabled;
        }
    }
}
