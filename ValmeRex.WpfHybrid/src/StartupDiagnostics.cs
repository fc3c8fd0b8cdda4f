/*
 * Records startup progress and startup exceptions in two log files under the local application
 * data folder. Every I/O error is swallowed, so logging cannot change how startup succeeds or
 * fails. Begin starts a fresh progress log, WriteStage adds one timestamped line per stage, and
 * Write appends full exception entries to a separate log.
 */
using System;
using System.IO;
using System.Text;

namespace ValmeRex.WpfHybrid;

internal static class StartupDiagnostics
{
    public static string LogPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ValmeRex", "Logs", "startup.log");
    public static string ProgressLogPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ValmeRex", "Logs", "startup-progress.log");

    public static void Begin()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProgressLogPath)!);
            // Overwrites the file, so the progress log only covers the latest start.
            File.WriteAllText(ProgressLogPath, $"[{DateTimeOffset.Now:O}] Startup began.{Environment.NewLine}", Encoding.UTF8);
        }
        catch
        {
            // Startup breadcrumbs must never become startup failures.
        }
    }

    public static void WriteStage(string stage)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProgressLogPath)!);
            File.AppendAllText(ProgressLogPath, $"[{DateTimeOffset.Now:O}] {stage}{Environment.NewLine}", Encoding.UTF8);
        }
        catch
        {
            // Startup breadcrumbs must never become startup failures.
        }
    }

    public static void Write(Exception exception)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
            // The blank line separates entries; the exception's text includes its stack trace and
            // inner exceptions.
            string entry = $"[{DateTimeOffset.Now:O}] {exception}\n\n";
            File.AppendAllText(LogPath, entry, Encoding.UTF8);
        }
        catch
        {
            // Diagnostics must not change the original startup failure path.
        }
    }
}
