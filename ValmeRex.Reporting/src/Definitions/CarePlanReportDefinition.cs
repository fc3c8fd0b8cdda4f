/*
 * Turns one care plan, fetched by id, into a render payload for the CarePlan.frx template.
 * BuildAsync loads the plan through the care plan service and stops with that service's error
 * message if the lookup fails. Otherwise it fetches branding, copies the plan into a flat header
 * row and copies its activities into a list of rows. The payload holds three data sources in this
 * order: Branding and CarePlan, each wrapped as a one-row source, then Activities. The file name
 * is built from the plan's id.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class CarePlanReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly ICarePlanService _carePlanService;
    private readonly IReportBrandingService _brandingService;

    public CarePlanReportDefinition(ICarePlanService carePlanService, IReportBrandingService brandingService)
    {
        _carePlanService = carePlanService;
        _brandingService = brandingService;
    }

    public string ReportType => "CarePlan";
    public string SystemTemplateName => "System Care Plan";
    public string TemplateResourceName => "CarePlan.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var planResult = await _carePlanService.GetByIdAsync(entityId, cancellationToken);
        // Both checks are needed: a valid result with a null Response also counts as a failure, so
        // later lines can use plan without a null check.
        if (!planResult.Valid || planResult.Response == null)
            return Services.OperationResult<ReportRenderPayload>.Failure(planResult.GetErrorMessage());

        var plan = planResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var row = new CarePlanRenderRow
        {
            Title = plan.Title,
            PatientName = plan.PatientName,
            AssignedByName = plan.AssignedByName,
            TemplateName = plan.TemplateName,
            StatusName = plan.Status,
            StartDate = plan.StartDate,
            EndDate = plan.EndDate,
            Description = plan.Description,
            Goals = plan.Goals,
            Notes = plan.Notes
        };

        var activities = new List<CarePlanActivityRow>();
        // A null Activities collection still produces an Activities source, just with zero rows,
        // because the empty list is added either way.
        if (plan.Activities != null)
            foreach (var a in plan.Activities)
                activities.Add(new CarePlanActivityRow
                {
                    ActivityType = a.ActivityType,
                    Title = a.Title,
                    Description = a.Description,
                    ScheduledDate = a.ScheduledDate,
                    Status = a.Status,
                    AssignedToName = a.AssignedToName
                });

        // AddSingle wraps each single object in a one-element array, while Add binds the activity
        // list as it is.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("care_plan_", plan.Id.ToString())
            .AddSingle("Branding", branding)
            .AddSingle("CarePlan", row)
            .Add("Activities", activities));
    }
}
