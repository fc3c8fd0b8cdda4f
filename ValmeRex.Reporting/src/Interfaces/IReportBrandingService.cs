/*
 * Defines one asynchronous, cancellable call that returns the report branding data.
 */
using ValmeRex.Reporting.DTOs;

namespace ValmeRex.Reporting.Interfaces;

public interface IReportBrandingService
{
    Task<ReportBrandingDto> GetBrandingAsync(CancellationToken cancellationToken = default);
}
