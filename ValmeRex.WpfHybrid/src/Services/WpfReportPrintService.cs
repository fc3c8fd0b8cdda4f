using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Desktop <see cref="IReportPrintService"/>: renders the report as page images and sends them
/// straight to a printer without a dialog. The printer is the one named by "Printing:PrinterName",
/// or the Windows default printer when none is named.
/// </summary>
public sealed class WpfReportPrintService : IReportPrintService
{
    private readonly IReportRenderService _renderer;
    private readonly string? _printerName;

    public WpfReportPrintService(IReportRenderService renderer, string? printerName)
    {
        _renderer = renderer;
        _printerName = printerName;
    }

    public async Task<OperationResult> PrintAsync(string reportType, Guid entityId, CancellationToken cancellationToken = default)
    {
        var result = await _renderer.RenderPageImagesAsync(reportType, entityId, cancellationToken: cancellationToken);
        if (!result.Valid || result.Response is null)
        {
            return OperationResult.Failure(result.Errors.FirstOrDefault() ?? "The report could not be rendered.");
        }

        // Printing objects belong to the UI thread, so the job is built and sent there.
        return await Application.Current.Dispatcher.InvokeAsync(
            () => Print(result.Response),
            System.Windows.Threading.DispatcherPriority.Normal,
            cancellationToken);
    }

    private OperationResult Print(ReportPageImagesDto pages)
    {
        var dialog = new PrintDialog();
        if (!string.IsNullOrWhiteSpace(_printerName))
        {
            // Local and connected network printers are both listed, each under its full name
            // (e.g. "\\server\printer" for a connection).
            using var server = new LocalPrintServer();
            var queue = server
                .GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                .FirstOrDefault(item => string.Equals(item.FullName, _printerName, StringComparison.OrdinalIgnoreCase));
            if (queue is null)
            {
                return OperationResult.Failure($"The printer \"{_printerName}\" was not found.");
            }

            dialog.PrintQueue = queue;
        }

        // Each page image is scaled to fit the printable area, keeping its proportions.
        var pageSize = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
        var document = new FixedDocument();
        document.DocumentPaginator.PageSize = pageSize;
        foreach (var image in pages.PageImages)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(image);
            bitmap.EndInit();
            bitmap.Freeze();

            var page = new FixedPage { Width = pageSize.Width, Height = pageSize.Height };
            page.Children.Add(new Image
            {
                Source = bitmap,
                Width = pageSize.Width,
                Height = pageSize.Height,
                Stretch = Stretch.Uniform,
            });
            var content = new PageContent();
            ((IAddChild)content).AddChild(page);
            document.Pages.Add(content);
        }

        dialog.PrintDocument(document.DocumentPaginator, pages.FileNamePrefix);
        return OperationResult.Success();
    }
}
