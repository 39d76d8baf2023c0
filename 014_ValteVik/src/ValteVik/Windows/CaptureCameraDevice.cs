using Windows.Devices.Enumeration;
using Windows.Media.Devices;

namespace ValteVik.Windows;

/// <param name="IsDefault">Kennzeichnung für die Windows-Standardkamera.</param>
internal sealed record CaptureCameraDevice(string ID, string Name, bool IsDefault);
