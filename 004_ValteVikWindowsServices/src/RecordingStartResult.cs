using System;
using System.Threading.Tasks;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Services;

/// <summary>Describes where a started recording is being written.</summary>
/// <param name="SessionID">The current recording session ID.</param>
/// <param name="ProjectDirectory">The Project directory receiving the Canonical contract.</param>
/// <param name="Storage">Optional snapshot explaining a secondary data-root choice.</param>
/// <param name="NativeCompletion">The native recorder completion task.</param>
public sealed record RecordingStartResult(
    Guid SessionID,
    string ProjectDirectory,
    RecordingStorageDecision Storage,
    Task NativeCompletion)
{ public RecordingCanvasSize? ReducedSize { get; init; } }
