/*
 * Turns an exception into a plain-text report and shows it in a modal ExceptionDialog. The app's
 * crash handlers use BuildDetails for crash.log and Show for the on-screen dialog, so both contain
 * the same text.
 */
using System.Text;
using System.Windows;

namespace ValmeRex.WpfHybrid;

internal static class ExceptionDisplay
{
    public static void Show(string title, string summary, Exception? exception)
    {
        var details = BuildDetails(summary, exception);
        var dialog = new ExceptionDialog(title, summary, details);

        // The owner is the active window if there is one, otherwise the main window. If there is
        // neither, the dialog opens without an owner.
        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive)
            ?? Application.Current?.MainWindow;
        // A newly built window can already appear in Windows, so this check stops the dialog from
        // becoming its own owner.
        if (owner is not null && !ReferenceEquals(owner, dialog))
            dialog.Owner = owner;

        dialog.ShowDialog();
    }

    public static string BuildDetails(string summary, Exception? exception)
    {
        var sb = new StringBuilder();
        sb.AppendLine(summary);
        // A null exception produces only the summary line.
        if (exception is null) return sb.ToString();

        sb.AppendLine();
        sb.AppendLine($"Type: {exception.GetType().FullName}");
        sb.AppendLine($"Message: {exception.Message}");
        if (!string.IsNullOrWhiteSpace(exception.InnerException?.Message))
            sb.AppendLine($"Inner: {exception.InnerException.Message}");
        if (!string.IsNullOrWhiteSpace(exception.StackTrace))
        {
            sb.AppendLine();
            sb.AppendLine("Stack:");
            sb.AppendLine(exception.StackTrace);
        }
        // The inner exception's ToString adds its stack trace and any deeper inner exceptions.
        if (exception.InnerException is not null)
        {
            sb.AppendLine();
            sb.AppendLine("Inner exception:");
            sb.AppendLine(exception.InnerException.ToString());
        }

        return sb.ToString();
    }
}
