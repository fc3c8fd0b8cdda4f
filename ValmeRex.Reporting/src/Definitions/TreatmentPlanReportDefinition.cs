/*
 * Builds a treatment plan document with a header row, one line row per plan item and a totals
 * section. The plan comes from the plan service by id, and an invalid or empty result returns its
 * error. Totals depend on whether the plan has named options. With none there is a single
 * plan-wide total; with options there is one total per option, each taken from the plan's
 * TotalFor.
 */
using System.Linq;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class TreatmentPlanReportDefinition : IReportDefinition
{
    private readonly ITreatmentPlanService _plans;
    private readonly IReportBrandingService _brandingService;

    public TreatmentPlanReportDefinition(
        ITreatmentPlanService plans,
        IReportBrandingService brandingService)
    {
        _plans = plans;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.TreatmentPlan;

    public string SystemTemplateName => "System Treatment Plan";

    public string TemplateResourceName => "TreatmentPlan.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var planResult = await _plans.GetPlanAsync(entityId, cancellationToken);
        if (!planResult.Valid || planResult.Response == null)
        {
            return OperationResult<ReportRenderPayload>.Failure(planResult.GetErrorMessage());
        }

        var plan = planResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // The plan date is the presentation time when set, otherwise the creation time, converted
        // to local time for printing.
        var planRow = new TreatmentPlanRenderRow
        {
            Title = plan.Title,
            PatientName = plan.PatientName,
            DoctorName = plan.DoctorName,
            PlanDate = (plan.PresentedAt ?? plan.CreatedAt).ToLocalTime(),
            StatusName = plan.Status.ToString(),
            Notes = plan.Notes
        };

        // Tooth number and surfaces are joined with a space, skipping null or empty parts. "14"
        // and "MO" give "14 MO", "14" with no surfaces gives "14", and neither part gives an empty
        // string.
        var lines = plan.Items.Select(i => new TreatmentPlanLineRow
        {
            Phase = i.Phase,
            Option = i.Option,
            Tooth = string.Join(" ", new[] { i.ToothNumber, i.Surfaces }.Where(s => !string.IsNullOrEmpty(s))),
            Description = i.Description,
            Price = i.Price,
            Discount = i.Discount,
            Total = i.Total
        }).ToList();

        // An empty option list is turned into null so the single-row branch runs. That row leaves
        // Option unset and asks TotalFor(null) for the plan-wide figure.
        var options = plan.Options.Count > 0 ? plan.Options : null;
        var totals = options == null
            ? new System.Collections.Generic.List<TreatmentPlanTotalRow> { new() { Total = plan.TotalFor(null) } }
            : options.Select(o => new TreatmentPlanTotalRow { Option = o, Total = plan.TotalFor(o) }).ToList();

        var payload = new ReportRenderPayload()
            .WithFileName("treatment_plan_", plan.Id.ToString())
            .AddSingle("Branding", branding)
            .AddSingle("Plan", planRow)
            .Add("Lines", lines)
            .Add("Totals", totals);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
