using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Drawing = System.Drawing;

namespace ValteVik.Windows.Services;

/// <summary>One still of a window for the capture setup preview, as PNG.</summary>
public sealed record WindowPreviewFrame(byte[] Png, int SourceWidth, int SourceHeight);

/// <summary>Reads a still of a window with PrintWindow (full DWM content); null when the window gives none.</summary>
public static class WindowPreviewCapture
{
    public static Task<WindowPreviewFrame?> ReadAsync(RecordableWindowInfo window, CancellationToken token) =>
        Task.Run(() =>
        {
            if (window.VisibleBounds is not { } bounds || bounds.Width < 1 || bounds.Height < 1) return null;
            using var bitmap = new Drawing.Bitmap((int)bounds.Width, (int)bounds.Height);
            bool printed;
            using (var graphics = Drawing.Graphics.FromImage(bitmap))
            {
                var context = graphics.GetHdc();
                try { printed = PrintWindow(window.Handle, context, 2); }
                finally { graphics.ReleaseHdc(context); }
            }
            token.ThrowIfCancellationRequested();
            if (!printed) return null;
            using var png = new MemoryStream();
            bitmap.Save(png, Drawing.Imaging.ImageFormat.Png);
            return new WindowPreviewFrame(png.ToArray(), bitmap.Width, bitmap.Height);
        }, token);

    [DllImport("user32.dll")] private static extern bool PrintWindow(nint window, nint context, uint flags);
}
