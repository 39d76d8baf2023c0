/*
 * Declares small immutable records, nested privately in MainWindow, that hold project step edits,
 * background previews, drags, moves and pointer presses as plain values. The style and order edits
 * each pair an expected state with a target state and can build their inverse by swapping the two.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Capture;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Microsoft.Windows.Storage.Pickers;
using WinRT;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window {

    private sealed record ProjectStyleEdit(Guid StepId, ScreenshotReplyStyle Expected, ScreenshotReplyStyle Target)
    {
        /// <summary>
        /// Swaps Expected and Target under the same StepId, so an edit from style A to B becomes
        /// one from B back to A.
        /// </summary>
        public ProjectStyleEdit Reverse() => new(StepId, Target, Expected);
    }

    private sealed record ProjectBackgroundPreview(
        OpenedProject Project,
        Guid StepId,
        ScreenshotReplyStyle Style,
        int Version);

    private sealed record ProjectStepDrag(OpenedProject Project, IReadOnlySet<Guid> StepIds, Guid[] Order);

    private sealed record ProjectStepMove(IReadOnlySet<Guid> StepIds, Guid[] Order, Guid TargetId, bool AfterTarget);

    private sealed record ProjectStepOrderEdit(Guid[] Expected, Guid[] Target)
    {
        /// <summary>
        /// Swapping the two arrays gives the edit that turns the Target order back into the
        /// Expected order.
        /// </summary>
        public ProjectStepOrderEdit Reverse() => new(Target, Expected);
    }

    /// <summary>
    /// Holds which pointer pressed which step, at what point, and a StartedAt value of unsigned
    /// 64-bit type.
    /// </summary>
    private sealed record ProjectStepPress(OpenedProject Project, Guid StepId, uint PointerId, global::Windows.Foundation.Point Origin, ulong StartedAt);
}
