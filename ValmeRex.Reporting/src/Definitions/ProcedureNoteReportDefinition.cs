/*
 * Produces the operative note for one procedure, looked up by id through the procedure service. An
 * invalid or empty lookup returns the service's error message before branding is fetched.
 * Otherwise the pre-, intra- and post-operative notes, timing, room, anesthesia and outcome are
 * copied into a single row. That row is registered as Procedure beside Branding, and the procedure
 * id is the file token.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class ProcedureNoteReportDefinition : IReportDefinition
{
    private readonly IProcedureService _procedureService;
    private readonly IReportBrandingService _brandingService;

    public ProcedureNoteReportDefinition(
        IProcedureService procedureService,
        IReportBrandingService brandingService)
    {
        _procedureService = procedureService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.ProcedureNote;

    /// <summary>
    /// The display template name and the file prefix both say operative note, while the report type
    /// key for the same report is ProcedureNote.
    /// </summary>
    public string SystemTemplateName => "System Operative Note";

    public string TemplateResourceName => "ProcedureNote.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var result = await _procedureService.GetProcedureByIdAsync(entityId, cancellationToken);
        if (!result.Valid || result.Response == null)
        {
            return OperationResult<ReportRenderPayload>.Failure(result.GetErrorMessage());
        }

        var procedure = result.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // Status is copied straight into StatusName with no ToString conversion, unlike the
        // medication statement report.
        var renderRow = new ProcedureNoteRenderRow
        {
            ProcedureName = procedure.ProcedureName,
            ProcedureCode = procedure.ProcedureCode,
            PatientName = procedure.PatientName,
            PrimarySurgeonName = procedure.PrimarySurgeonName,
            RoomName = procedure.RoomName,
            StatusName = procedure.Status,
            ScheduledDate = procedure.ScheduledDate,
            StartTime = procedure.StartTime,
            EndTime = procedure.EndTime,
            AnesthesiaType = procedure.AnesthesiaType,
            PreOpNotes = procedure.PreOpNotes,
            IntraOpNotes = procedure.IntraOpNotes,
            PostOpNotes = procedure.PostOpNotes,
            Complications = procedure.Complications,
            Outcome = procedure.Outcome
        };

        var payload = new ReportRenderPayload()
            .WithFileName("operative_note_", procedure.Id.ToString())
            .AddSingle("Branding", branding)
            .AddSingle("Procedure", renderRow);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
