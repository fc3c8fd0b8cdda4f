/*
 * Produces the daily bookings summary for DailyBookings.frx from a string parameter dictionary
 * rather than an entity id. BuildAsync picks the report date and asks the report service for that
 * day's figures. It packs the totals into a one-row Report source, followed by the Bookings list
 * as returned. There is no failure result here: every path returns Success unless a call throws.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class DailyBookingsReportDefinition : IParametricReportDefinition, IReportTemplateMetadata
{
    private readonly IReportService _reportService;
    private readonly IReportBrandingService _brandingService;

    public DailyBookingsReportDefinition(IReportService reportService, IReportBrandingService brandingService)
    {
        _reportService = reportService;
        _brandingService = brandingService;
    }

    public string ReportType => "DailyBookings";
    public string SystemTemplateName => "System Daily Bookings";
    public string TemplateResourceName => "DailyBookings.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(
        IReadOnlyDictionary<string, string> parameters,
        CancellationToken cancellationToken = default)
    {
        // Falls back to today's local date when the "date" key is missing, blank or unparsable.
        // Parsing uses the invariant culture, so an ISO year-month-day string reads the same on
        // any server locale, and any time of day it carries is kept.
        var date = DateTime.Today;
        if (parameters.TryGetValue("date", out var raw) && !string.IsNullOrWhiteSpace(raw)
            && DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            date = parsed;

        var report = await _reportService.GetDailyBookingReportAsync(date, cancellationToken);
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var row = new DailyBookingRenderRow
        {
            ReportDate = report.ReportDate,
            TotalBookings = report.TotalBookings,
            CompletedCount = report.CompletedCount,
            PendingCount = report.PendingCount,
            AbsentCount = report.AbsentCount
        };

        // The file name suffix is the chosen date as eight digits, year then month then day, so it
        // reflects either the parameter or the fallback to today.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("daily_bookings_", date.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
            .AddSingle("Branding", branding)
            .AddSingle("Report", row)
            .Add("Bookings", report.Bookings));
    }
}
