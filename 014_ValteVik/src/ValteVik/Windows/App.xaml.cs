/*
 * Starts the WinUI application and keeps it to a single instance. The constructor applies the
 * saved interface language before App.xaml loads, then sets the UI culture from the loaded
 * strings. OnLaunched either forwards the activation to an already running instance and exits, or
 * builds MainWindow and opens project files taken from file activation, launch arguments or the
 * command line. Failures go to LaunchDiagnostics until the window is shown, while a
 * LaunchIncidentTracker records unhandled exceptions and the terminating phase.
 */
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.Windows.Globalization;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.UI.ViewManagement;

namespace ValteVik.Windows;

public partial class App : Application
{
    /// <summary>
    /// Created on the first accent lookup and reused; its HighContrast value is read again on each
    /// lookup.
    /// </summary>
    AccessibilitySettings? _accessibility;

    internal static SolidColorBrush AccentBrush => AccentResource("ValteVikAccentBrush");
    internal static SolidColorBrush AccentTextBrush => AccentResource("ValteVikAccentTextBrush");
    internal static SolidColorBrush AccentTintBrush => AccentResource("ValteVikAccentTintBrush");
    internal static SolidColorBrush AccentSelectionBrush => AccentResource("ValteVikAccentSelectionBrush");

    /// <summary>
    /// Picks the "HighContrast" or "Default" theme dictionary from the App resources and returns
    /// the brush stored under key there. The casts throw if Current is not an App or an entry has
    /// another type.
    /// </summary>
    static SolidColorBrush AccentResource(string key)
    {
        var app = (App)Current;
        var theme = (app._accessibility ??= new AccessibilitySettings())
            .HighContrast ? "HighContrast" : "Default";
        return (SolidColorBrush)((ResourceDictionary)app.Resources.ThemeDictionaries[theme])[key];
    }

    MainWindow? _window;
    /// <summary>
    /// One tracker serves the whole launch: BeginLaunchDiagnostics starts it, MainWindow receives
    /// it, and the window's Closed handler marks it terminating and finishes it.
    /// </summary>
    readonly LaunchIncidentTracker _incidentTracker = new();

    internal static string LaunchInterfaceLanguage { get; private set; } = "system";

    public App()
    {
        // Subscribed first so unhandled exceptions raised before launch completes reach
        // LaunchDiagnostics.Fail. Once LaunchDiagnostics.Complete has run, this handler does
        // nothing.
        UnhandledException += (_, args) =>
        {
            if (!LaunchDiagnostics.Completed)
            {
                LaunchDiagnostics.Fail(args.Exception);
            }
        };
        LaunchDiagnostics.Mark("Configure interface language");
        // A null from the store, meaning no saved choice, falls back to
        // ApplicationLanguage.System.
        LaunchInterfaceLanguage = new AppPreferencesStore().ReadInterfaceLanguageForLaunch() ?? ApplicationLanguage.System;
        var resourceLanguage = ApplicationLanguage.ResourceLanguage(LaunchInterfaceLanguage);
        // The override is written only when it differs. It is set before InitializeComponent and
        // before the ResourceLoader below is created.
        if (ApplicationLanguages.PrimaryLanguageOverride != resourceLanguage)
        {
            ApplicationLanguages.PrimaryLanguageOverride = resourceLanguage;
        }

        LaunchDiagnostics.Mark("Load App.xaml");
        InitializeComponent();

        LaunchDiagnostics.Mark("Load localized strings");
        // The culture comes from the CaptureStepLanguage string as the loader resolves it, mapped
        // through ResourceLanguage, not from the raw preference. The default thread UI culture is
        // set too, so threads started later pick it up.
        var culture = CultureInfo.GetCultureInfo(ApplicationLanguage.ResourceLanguage(
            new ResourceLoader().GetString("CaptureStepLanguage")));
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    /// <summary>
    /// Nothing awaits this async void method. Any exception from OpenOrRedirectAsync is caught
    /// here, reported, and turned into exit code 1 before the app exits.
    /// </summary>
    protected override async void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
    {
        try
        {
            await OpenOrRedirectAsync();
        }
        catch (Exception error)
        {
            LaunchDiagnostics.Fail(error);
            Environment.ExitCode = 1;
            Exit();
        }
    }

    /// <summary>
    /// The first process to register the key "ValteVik.MainWindow" owns it and shows the window; a
    /// later process forwards its activation to that owner and exits.
    /// </summary>
    async Task OpenOrRedirectAsync()
    {
        LaunchDiagnostics.Mark("Register application activation");
        AppInstance? instance = null;
        AppActivationArguments? activation = null;

        try
        {
            // If either call throws one of the filtered exceptions, instance stays null. The app
            // then runs standalone, with no redirection and no follower activations.
            activation = AppInstance.GetCurrent().GetActivatedEventArgs();
            instance = AppInstance.FindOrRegisterForKey("ValteVik.MainWindow");
        }
        catch (Exception error) when (error is InvalidOperationException or ExternalException)
        {
            Trace.TraceWarning("Activation registration unavailable ({0}).", error.GetType().Name);
        }

        if (instance is not null && !instance.IsCurrent)
        {
            LaunchDiagnostics.Mark("Redirect to running ValteVik");
            try
            {
                if (activation is not null)
                {
                    await instance.RedirectActivationToAsync(activation);
                }
            }
            catch (Exception error) when (error is InvalidOperationException or ExternalException or
                OperationCanceledException)
            {
                Trace.TraceWarning("Activation redirection ended ({0}).", error.GetType().Name);
            }
            // Exit runs whether or not redirection succeeded or there was an activation to
            // forward, so a second process returns here without building a window.
            Exit();
            return;
        }

        // Window work triggered by Activated is enqueued onto this UI-thread queue rather than run
        // on the thread that raises the event.
        var dispatcher = DispatcherQueue.GetForCurrentThread();
        void OnFollowerActivated(object? sender, AppActivationArguments activation)
        {
            // Paths are extracted before enqueueing. An activation with no project files only
            // brings the window forward, and a closed window (null _window) makes the queued work
            // a no-op.
            var paths = ActivatedProjectFiles(activation);
            dispatcher.TryEnqueue(() =>
            {
                if (paths.Length == 0)
                {
                    _window?.ShowMainWindow();
                }
                else
                {
                    _window?.OpenActivatedProjectFiles(paths);
                }
            });
        }
        if (instance is not null)
        {
            instance.Activated += OnFollowerActivated;
        }

        var diagnostics = BeginLaunchDiagnostics();
        LaunchDiagnostics.Mark("Build main window");
        var window = new MainWindow(_incidentTracker, diagnostics);
        _window = window;
        // On close, the follower handler is removed and the key unregistered, so this process no
        // longer holds the key for later launches.
        window.Closed += (_, _) =>
        {
            _window = null;
            _incidentTracker.Update(LaunchPhase.Terminating);
            _incidentTracker.FinishLaunch();
            if (instance is not null)
            {
                instance.Activated -= OnFollowerActivated;
                instance.UnregisterKey();
            }
        };
        LaunchDiagnostics.Mark("Show main window");
        window.Activate();
        // After this call the constructor's UnhandledException handler stops reporting to
        // LaunchDiagnostics.Fail.
        LaunchDiagnostics.Complete();

        // Activation data wins. Only when it yields nothing are command-line arguments used,
        // skipping index 0 (the program) and dropping any that are neither restart requests nor
        // qualifying project paths.
        var projectPaths = ActivatedProjectFiles(activation);
        if (projectPaths.Length == 0)
        {
            projectPaths = Environment.GetCommandLineArgs().Skip(1)
                .Select(ProjectFileFromArgument)
                .OfType<ProjectFileActivation>()
                .ToArray();
        }
        if (projectPaths.Length != 0)
        {
            window.OpenActivatedProjectFiles(projectPaths);
        }
    }

    /// <summary>
    /// A null activation makes Kind null and falls to the empty case. File activations keep
    /// StorageFile paths that pass IsProjectFileActivation; launch activations with non-blank
    /// Arguments are split like a command line.
    /// </summary>
    static ProjectFileActivation[] ActivatedProjectFiles(AppActivationArguments? activation) =>
        activation?.Kind switch
        {
            ExtendedActivationKind.File
                when activation.Data is IFileActivatedEventArgs files =>
                    files.Files.OfType<StorageFile>().Select(file => file.Path)
                        .Where(IsProjectFileActivation)
                        .Select(path => new ProjectFileActivation(path))
                        .ToArray(),
            ExtendedActivationKind.Launch
                when activation.Data is ILaunchActivatedEventArgs launch &&
                    !string.IsNullOrWhiteSpace(launch.Arguments) =>
                    ReadProjectArguments(launch.Arguments),
            _ => [],
        };

    static bool IsProjectFileActivation(string path) =>
        Path.IsPathFullyQualified(path) &&
        ProjectFileOpenSource.IsSupportedProjectFile(path);

    /// <summary>
    /// A restart request takes precedence. Otherwise the argument must be a fully qualified
    /// supported path, so a relative docs\tour is rejected whatever its extension.
    /// </summary>
    static ProjectFileActivation? ProjectFileFromArgument(string argument)
    {
        var restart = ProjectFileOpenSource.ReadRestartRequest(argument);
        return restart is null ? IsProjectFileActivation(argument)
            ? new ProjectFileActivation(argument)
            : null : ProjectFileActivation.FromRestart(restart);
    }

    static ProjectFileActivation[] ReadProjectArguments(string arguments)
    {
        // CommandLineToArgvW parses the first token by program-name rules, so a dummy name is
        // prepended and skipped. For "C:\My Docs\a.x" b, count is 3 and indices 1 and 2 are read.
        var raw = CommandLineToArgvW("ValteVik.exe " + arguments, out var count);
        // A zero pointer means parsing failed and is treated as no files.
        if (raw == nint.Zero)
        {
            return [];
        }

        try
        {
            var paths = new List<ProjectFileActivation>();
            for (var index = 1; index < count; index++)
            {
                // The block starts with count string pointers, so element index sits at byte
                // offset index times pointer size, for example 8 for index 1 in a 64-bit process.
                var value = Marshal.PtrToStringUni(
                    Marshal.ReadIntPtr(raw, index * nint.Size));
                var projectFile = value is null ? null : ProjectFileFromArgument(value);
                if (projectFile is not null)
                {
                    paths.Add(projectFile);
                }
            }
            return paths.ToArray();
        }
        finally
        {
            // The argv block is one allocation, freed in finally even if a lookup throws;
            // PtrToStringUni has already copied each string into managed memory.
            LocalFree(raw);
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    static extern nint CommandLineToArgvW(string commandLine, out int argumentCount);

    [DllImport("kernel32.dll", ExactSpelling = true)]
    static extern nint LocalFree(nint memory);

    /// <summary>
    /// Any failure reading the installed build or starting the tracker leaves the report null
    /// instead of aborting launch. Both crash handlers are attached either way, tagged "winui" or
    /// "app-domain".
    /// </summary>
    UnexpectedTerminationReport? BeginLaunchDiagnostics()
    {
        UnexpectedTerminationReport? diagnostics;
        try
        {
            var build = InstalledAppBuild.Current;
            diagnostics = _incidentTracker.BeginLaunch(build.Version.ToString(),
                build.BuildNumber);
        }
        catch (Exception) { diagnostics = null; }
        UnhandledException += (_, error) =>
            _incidentTracker.RecordUnhandledException(error.Exception, "winui");
        AppDomain.CurrentDomain.UnhandledException += (_, error) =>
        {
            // AppDomain exceptions arrive as object; throwables that are not Exception are
            // ignored.
            if (error.ExceptionObject is Exception exception)
            {
                _incidentTracker.RecordUnhandledException(exception, "app-domain");
            }
        };
        return diagnostics;
    }
}
