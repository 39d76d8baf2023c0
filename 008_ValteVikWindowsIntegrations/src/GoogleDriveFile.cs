namespace ValteVik.Windows.Integrations;

/// <summary>A file confirmed on Google Drive; a document opens in Google Docs, any other file in Drive.</summary>
public sealed record GoogleDriveFile(string Id, string Name, string ContentType, bool IsDocument)
{
    public Uri Url => new(IsDocument
        ? $"https://docs.google.com/document/d/{Id}/edit"
        : $"https://drive.google.com/file/d/{Id}/view");
}

/// <summary>One upload report: Attempt counts the bodies sent, starting at 0.</summary>
public sealed record GoogleDriveUploadProgress(GoogleDriveUploadPhase Phase, long BytesSent, long TotalBytes, int Attempt);

/// <summary>
/// Speed and stall figures for the upload dialog. A new attempt, or fewer bytes than before,
/// starts the measurement again, so a resumed body is not averaged with the one before it.
/// </summary>
public sealed class GoogleDriveTransferMetrics
{
    private DateTimeOffset _started;
    private DateTimeOffset _lastBytes;
    private long _startBytes;

    public GoogleDriveTransferMetrics(GoogleDriveUploadProgress first, DateTimeOffset now)
    {
        Current = first;
        Restart(now);
    }

    public GoogleDriveUploadProgress Current { get; private set; }

    public double Fraction => Current.TotalBytes <= 0 ? 0 : Math.Clamp((double)Current.BytesSent / Current.TotalBytes, 0, 1);

    public void Update(GoogleDriveUploadProgress next, DateTimeOffset now)
    {
        var restart = next.Attempt != Current.Attempt || next.BytesSent < Current.BytesSent;
        var moved = next.BytesSent > Current.BytesSent;
        Current = next;
        if (restart)
            Restart(now);
        else if (moved)
            _lastBytes = now;
    }

    public long AverageBytesPerSecond(DateTimeOffset now)
    {
        var seconds = (now - _started).TotalSeconds;
        return seconds <= 0 ? 0 : (long)((Current.BytesSent - _startBytes) / seconds);
    }

    /// <summary>Time since bytes last moved; null once the body is complete or no longer uploading.</summary>
    public TimeSpan? IdleTime(DateTimeOffset now) =>
        Current.Phase == GoogleDriveUploadPhase.Uploading && Current.BytesSent < Current.TotalBytes ? now - _lastBytes : null;

    private void Restart(DateTimeOffset now)
    {
        _started = _lastBytes = now;
        _startBytes = Current.BytesSent;
    }
}
