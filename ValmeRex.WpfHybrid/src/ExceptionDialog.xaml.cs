/*
 * Modal window that shows an error summary and its full details, with buttons to copy the details
 * or close.
 */
using System.Windows;

namespace ValmeRex.WpfHybrid;

public partial class ExceptionDialog : Window
{
    private readonly string _details;

    public ExceptionDialog(string title, string summary, string details)
    {
        InitializeComponent();
        Title = title;
        SummaryTextBlock.Text = summary;
        DetailsTextBox.Text = details;
        _details = details;
    }

    private void CopyButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Clipboard access can fail, for example while another process holds the clipboard.
            // The error is shown in the status line instead of being thrown.
            Clipboard.SetText(_details);
            StatusTextBlock.Text = "Copied to clipboard.";
        }
        catch (Exception ex)
        {
            StatusTextBlock.Text = $"Copy failed: {ex.Message}";
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
