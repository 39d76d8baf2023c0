namespace ValteVik.Windows.Update;

/// <summary>The running build: package version when packaged, else the assembly version.</summary>
public sealed class AppBuildInformation
{
    private readonly Version? _assembly;

    public AppBuildInformation(Version? application, Version? assembly, bool development)
    {
        _assembly = assembly;
        Version = application ?? assembly ?? new Version(0, 0, 0, 0);
        IsDevelopment = development;
    }

    public string Name => IsDevelopment ? "ValteVik Dev" : "ValteVik";
    public Version Version { get; }
    public bool IsDevelopment { get; }
    public string BuildNumber => (_assembly ?? Version).ToString();
    /// <summary>Major.minor.patch, as a release is named.</summary>
    public string ReleaseVersion => Version.ToString(Version.Build < 0 ? 2 : 3);
    public string UpdateDisplayVersion => FormatUpdateVersion(Version);
    public string DisplayVersion => IsDevelopment ? UpdateDisplayVersion + " (development)" : UpdateDisplayVersion;

    /// <summary>1.4.0.0 shows as 1.4.0; a revision other than 0 is kept (1.4.0.2).</summary>
    public static string FormatUpdateVersion(Version version) =>
        version.Revision > 0 ? version.ToString(4) : version.ToString(version.Build < 0 ? 2 : 3);
}
