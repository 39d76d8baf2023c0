/*
 * Watches the device list for one selector and calls a single callback whenever that list may have
 * changed. The callback runs once when the initial enumeration completes, then on each later add,
 * remove or update. TryStart returns null instead of throwing for exceptions
 * CaptureMediaPrivacy.IsDeviceException accepts, and Dispose unhooks the handlers and stops the
 * watcher.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Services;
using System;
using Windows.Devices.Enumeration;

namespace ValteVik.Windows;

internal sealed class DeviceListWatcher : IDisposable
{
    private readonly DeviceWatcher _watcher;
    private readonly Action _changed;

    private DeviceListWatcher(DeviceWatcher watcher, Action changed)
    {
        _watcher = watcher;
        _changed = changed;
    }

    internal static DeviceListWatcher? TryStart(Func<string> getSelector, Action changed)
    {
        DeviceListWatcher? observer = null;
        try
        {
            var watcher = DeviceInformation.CreateWatcher(getSelector());
            observer = new DeviceListWatcher(watcher, changed);
            watcher.Added += observer.DeviceAdded;
            // Removed shares the update handler because both events carry DeviceInformationUpdate.
            watcher.Removed += observer.DeviceUpdated;
            watcher.Updated += observer.DeviceUpdated;
            watcher.EnumerationCompleted += observer.EnumerationCompleted;
            watcher.Start();
            return observer;
        }
        catch (Exception exception) when (CaptureMediaPrivacy.IsDeviceException(exception))
        {
            // Observer is null if creating the watcher failed; if Start failed, Dispose still
            // unhooks the handlers.
            observer?.Dispose();
            return null;
        }
    }

    private void EnumerationCompleted(DeviceWatcher sender, object args)
    {
        _changed();
    }

    private void DeviceAdded(DeviceWatcher sender, DeviceInformation args)
    {
        // Added fires for each existing device during the first enumeration; those are skipped and
        // reported once by EnumerationCompleted.
        if (sender.Status == DeviceWatcherStatus.EnumerationCompleted)
        {
            _changed();
        }
    }

    private void DeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
    {
        if (sender.Status == DeviceWatcherStatus.EnumerationCompleted)
        {
            _changed();
        }
    }

    public void Dispose()
    {
        try
        {
            _watcher.Added -= DeviceAdded;
            _watcher.Removed -= DeviceUpdated;
            _watcher.Updated -= DeviceUpdated;
            _watcher.EnumerationCompleted -= EnumerationCompleted;
            // Stop is only called in the states where the watcher is running.
            if (_watcher.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
            {
                _watcher.Stop();
            }
        }
        catch (Exception exception) when (CaptureMediaPrivacy.IsDeviceException(exception))
        {
        }
    }
}
