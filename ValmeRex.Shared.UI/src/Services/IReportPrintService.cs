using ValmeRex.Services;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Prints a rendered report straight to a printer (desktop) or through the browser's print
/// dialog (<see cref="BrowserReportPrintService"/>).
/// </summary>
public interface IReportPrintService
{
    Task<OperationResult> PrintAsync(string reportType, Guid entityId, CancellationToken cancellationToken = default);
}
