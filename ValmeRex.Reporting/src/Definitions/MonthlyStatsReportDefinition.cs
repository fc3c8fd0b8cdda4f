/*
 * Builds the monthly statistics payload from query-style parameters rather than an entity id. Year
 * and month are read from the parameter dictionary, each falling back to today's value when absent
 * or unparsable, and passed to the report service. The returned figures become one summary row.
 * The diagnosis and medication count pairs are reshaped into name/count rows, and the daily
 * statistics are passed on unchanged. BuildAsync has no Failure branch.
 */
using System.Globalization;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class MonthlyStatsReportDefinition : IParametricReportDefinition
{
    private readonly IReportService _reportService;
    private readonly IReportBrandingService _brandingService;

    public MonthlyStatsReportDefinition(
        IReportService reportService,
        IReportBrandingService brandingService)
    {
        _reportService = reportService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.MonthlyStats;

    public string SystemTemplateName => "System Monthly Statistics";

    public string TemplateResourceName => "MonthlyStats.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(
        IReadOnlyDictionary<string, string> parameters,
        CancellationToken cancellationToken = default)
    {
        // Today is read once, so both fallbacks come from the same date.
        var now = DateTime.Today;
        var year = ReadInt(parameters, "year", now.Year);
        var month = ReadInt(parameters, "month", now.Month);

        var report = await _reportService.GetMonthlyStatsReportAsync(year, month, cancellationToken);
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var reportRow = new MonthlyStatsRenderRow
        {
            Year = report.Year,
            Month = report.Month,
            MonthName = report.MonthName,
            TotalPatients = report.TotalPatients,
            NewPatients = report.NewPatients,
            TotalBookings = report.TotalBookings,
            TotalExaminations = report.TotalExaminations,
            AbsentCount = report.AbsentCount
        };

        // Each key/value pair becomes a NameCountRow, in the order the report's collection
        // enumerates them.
        var topDiagnoses = new List<NameCountRow>();
        foreach (var pair in report.TopDiagnoses)
        {
            topDiagnoses.Add(new NameCountRow { Name = pair.Key, Count = pair.Value });
        }

        var topMedications = new List<NameCountRow>();
        foreach (var pair in report.TopMedications)
        {
            topMedications.Add(new NameCountRow { Name = pair.Key, Count = pair.Value });
        }

        // The file token is the year, an underscore and the month padded to two digits, so month 3
        // yields a token ending in "_03"; invariant culture keeps the digits culture-neutral.
        var payload = new ReportRenderPayload()
            .WithFileName("monthly_stats_", year.ToString(CultureInfo.InvariantCulture) + "_" + month.ToString("D2", CultureInfo.InvariantCulture))
            .AddSingle("Branding", branding)
            .AddSingle("Report", reportRow)
            .Add("DailyStats", report.DailyStats)
            .Add("TopDiagnoses", topDiagnoses)
            .Add("TopMedications", topMedications);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }

    /// <summary>
    /// Returns the parsed value only when the key exists, is not blank and parses as an
    /// invariant-culture integer. NumberStyles.Integer allows surrounding whitespace and a leading
    /// sign, so " 7" gives 7, while "abc" gives the fallback. No range check is made, so a month of
    /// 13 is passed on as is.
    /// </summary>
    private static int ReadInt(IReadOnlyDictionary<string, string> parameters, string key, int fallback)
    {
        if (parameters.TryGetValue(key, out var raw)
            && !string.IsNullOrWhiteSpace(raw)
            && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            return value;
        }

        return fallback;
    }
}
