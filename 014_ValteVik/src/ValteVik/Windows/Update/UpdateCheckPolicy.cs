namespace ValteVik.Windows.Update;

public static class UpdateCheckPolicy
{
    public static TimeSpan DefaultInterval { get; } = TimeSpan.FromHours(24);

    /// <summary>
    /// Time left until the next check is due; zero when due. A check stamped in the future (clock
    /// set back) is due at once.
    /// </summary>
    public static TimeSpan DelayUntilDue(UpdateCheckState state, DateTimeOffset now)
    {
        var elapsed = now - state.LastCheckedAt;
        return elapsed < TimeSpan.Zero || elapsed >= DefaultInterval ? TimeSpan.Zero : DefaultInterval - elapsed;
    }
}
