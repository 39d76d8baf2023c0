// Stand-in for ScreenRecorderLib's option types (a native screen-capture engine, not served here): plain settings
// holders with the members ValteVik sets; the stand-in Recorder reads only the frame rate (for its frame timer).
namespace ScreenRecorderLib;

public enum RecorderMode { Video, Slideshow, Screenshot }
public enum StretchMode { None, Fill, Uniform, UniformToFill }
public enum ImageFormat { PNG, JPEG, TIFF, BMP }
public enum LogLevel { Trace, Debug, Info, Warn, Error }
public enum H264BitrateControlMode { CBR, Quality, UnconstrainedVBR }
public enum H265BitrateControlMode { CBR, Quality, UnconstrainedVBR }
public enum H264Profile { Baseline, Main, High }
public enum H265Profile { Main }

public sealed record ScreenSize(double Width, double Height);
public sealed record ScreenRect(double Left, double Top, double Width, double Height);

public sealed class RecorderOptions
{
    public SourceOptions SourceOptions { get; set; } = new();
    public OutputOptions OutputOptions { get; set; } = new();
    public AudioOptions AudioOptions { get; set; } = new();
    public SnapshotOptions SnapshotOptions { get; set; } = new();
    public VideoEncoderOptions VideoEncoderOptions { get; set; } = new();
    public MouseOptions MouseOptions { get; set; } = new();
    public LogOptions LogOptions { get; set; } = new();
}

public sealed class SourceOptions { public List<RecordingSourceBase> RecordingSources { get; set; } = []; }

public sealed class OutputOptions
{
    public RecorderMode RecorderMode { get; set; }
    public StretchMode Stretch { get; set; } = StretchMode.Uniform;
    public ScreenSize? OutputFrameSize { get; set; }
}

public sealed class AudioOptions
{
    public bool IsAudioEnabled { get; set; }
    public bool IsInputDeviceEnabled { get; set; }
    public bool IsOutputDeviceEnabled { get; set; }
    public string? AudioInputDevice { get; set; }
}

public sealed class SnapshotOptions
{
    public bool SnapshotsWithVideo { get; set; }
    public ImageFormat SnapshotFormat { get; set; }
}

public interface IVideoEncoder { }

public sealed class H264VideoEncoder : IVideoEncoder
{
    public H264BitrateControlMode BitrateMode { get; set; }
    public H264Profile EncoderProfile { get; set; } = H264Profile.High;
}

public sealed class H265VideoEncoder : IVideoEncoder
{
    public H265BitrateControlMode BitrateMode { get; set; }
    public H265Profile EncoderProfile { get; set; }
}

public sealed class VideoEncoderOptions
{
    public int Bitrate { get; set; }
    public int Framerate { get; set; } = 30;
    public IVideoEncoder Encoder { get; set; } = new H264VideoEncoder();
    public bool IsFixedFramerate { get; set; }
    public bool IsFragmentedMp4Enabled { get; set; }
    public bool IsHardwareEncodingEnabled { get; set; }
    public bool IsLowLatencyEnabled { get; set; }
    public bool IsThrottlingDisabled { get; set; }
}

public sealed class MouseOptions
{
    public bool IsMousePointerEnabled { get; set; } = true;
    public bool IsMouseClicksDetected { get; set; }
}

public sealed class LogOptions
{
    public bool IsLogEnabled { get; set; }
    public string? LogFilePath { get; set; }
    public LogLevel LogSeverityLevel { get; set; } = LogLevel.Info;
}

public abstract class RecordingSourceBase { public bool IsCursorCaptureEnabled { get; set; } = true; }

public sealed class DisplayRecordingSource(string deviceName) : RecordingSourceBase
{
    public string DeviceName { get; } = deviceName;
    public ScreenRect? SourceRect { get; set; }
}

public sealed class WindowRecordingSource(nint handle) : RecordingSourceBase { public nint Handle { get; } = handle; }
