/*
 * Lets only one copy of the app run per user session, using a named mutex, before any window
 * opens. It also creates the local data folder, chooses where WebView2 keeps its data and installs
 * two crash handlers. Both handlers overwrite crash.log and show the error dialog. OnStartup tries
 * to take the mutex without waiting and shuts down when another process holds it. OnExit releases
 * the mutex only if this process took it, then disposes it.
 */
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;

namespace ValmeRex.WpfHybrid;

public partial class App : Application
{
    /// <summary>
    /// The "Local\" prefix limits the mutex to the current logon session, so other users' sessions
    /// can each run their own copy.
    /// </summary>
    private const string SingleInstanceMutexName = @"Local\ValmeRex.WpfHybrid";
    private Mutex? _singleInstanceMutex;
    private bool _ownsSingleInstanceMutex;

    internal static string DataDirectory { get; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ValmeRex");

    protected override void OnStartup(StartupEventArgs e)
    {
        _singleInstanceMutex = new Mutex(false, SingleInstanceMutexName);
        try
        {
            // A zero timeout only tests the mutex and returns at once; true means this process now
            // owns it.
            _ownsSingleInstanceMutex = _singleInstanceMutex.WaitOne(TimeSpan.Zero);
        }
        catch (AbandonedMutexException)
        {
            // The previous owner exited without releasing the mutex; the wait still grants
            // ownership, so startup continues.
            _ownsSingleInstanceMutex = true;
        }

        if (!_ownsSingleInstanceMutex)
        {
            MessageBox.Show(
                "ValmeRex is already running. Close the existing window before starting another instance.",
                "ValmeRex",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            _singleInstanceMutex.Dispose();
            _singleInstanceMutex = null;
            Shutdown();
            return;
        }

        Directory.CreateDirectory(DataDirectory);
        // An existing value is kept, so an outside setting wins over the data folder default.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER")))
            Environment.SetEnvironmentVariable(
                "WEBVIEW2_USER_DATA_FOLDER",
                Path.Combine(DataDirectory, "WebView2"));

        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
            var ex = args.ExceptionObject as Exception;
            var crashLog = ExceptionDisplay.BuildDetails("A fatal error occurred and the application must close.", ex);
            File.WriteAllText(Path.Combine(DataDirectory, "crash.log"), crashLog);
            // This event can fire on any thread, so the dialog is marshalled to the UI thread.
            Dispatcher.Invoke(() =>
                ExceptionDisplay.Show("ValmeRex Fatal Error", "A fatal error occurred and the application must close.", ex));
        };
        DispatcherUnhandledException += (s, args) =>
        {
            var crashLog = ExceptionDisplay.BuildDetails("An unhandled error occurred.", args.Exception);
            File.WriteAllText(Path.Combine(DataDirectory, "crash.log"), crashLog);
            ExceptionDisplay.Show("ValmeRex Error", "An unhandled error occurred.", args.Exception);
            // Marking the error handled keeps the app running after the dialog closes.
            args.Handled = true;
        };

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // ReleaseMutex throws when called by a thread that doesn't own the mutex, so it runs only
        // after a successful take.
        if (_ownsSingleInstanceMutex)
        {
            _singleInstanceMutex?.ReleaseMutex();
        }

        _singleInstanceMutex?.Dispose();
        base.OnExit(e);
    }
}
