/*
 * Builds order-status and result-history views by reading visit orders, lab results and imaging
 * orders through the injected database context. GetVisitOrdersAsync loads an examination's visit
 * orders, then their linked lab results and imaging orders in two more queries, and merges them in
 * memory into one status row per visit order. GetPatientResultsAsync reads a patient's finished
 * lab and imaging results separately, then merges them newest first under a shared row cap. Both
 * methods report any exception as a failed OperationResult rather than throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Stateless apart from the context, so each call re-reads everything it needs.
/// </summary>
public class OrderResultService : IOrderResultService
{
    /// <summary>Maximum history rows per request.</summary>
    internal const int PatientResultLimit = 300;

    /// <summary>
    /// Besides queries, the context supplies CurrentTenantId, which the lab query in
    /// GetVisitOrdersAsync applies by hand.
    /// </summary>
    private readonly ServerDbContext _context;

    public OrderResultService(ServerDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Returns one entry per live visit order of the examination, in the order the first query
    /// returns them.
    /// </summary>
    public async Task<OperationResult<List<VisitOrderStatusDto>>> GetVisitOrdersAsync(
        Guid examinationId, CancellationToken cancellationToken = default)
    {
        try
        {
            // When the investigation link is missing, Kind falls back to Lab; a linked lab or
            // imaging row below can still override it.
            var visitOrders = await _context.VisitMedicalInvestigations
                .Where(v => v.ExaminationId == examinationId && !v.IsDeleted)
                .Select(v => new
                {
                    v.Id,
                    v.InvestigationId,
                    v.Result,
                    Kind = v.Investigation != null ? v.Investigation.Kind : InvestigationKind.Lab
                })
                .ToListAsync(cancellationToken);

            // Nothing to match, so the two follow-up queries are skipped and an empty success is
            // returned.
            if (visitOrders.Count == 0)
                return OperationResult<List<VisitOrderStatusDto>>.Success(new List<VisitOrderStatusDto>());

            // Ids are widened to Guid? for the Contains comparisons in both queries below.
            var ids = visitOrders.Select(v => (Guid?)v.Id).ToList();

            // IgnoreQueryFilters drops every global filter, so the tenant condition is added back
            // by hand, and deleted lab rows are returned on purpose so they can be mapped to
            // Cancelled below.
            var labResults = await _context.LabResults
                .IgnoreQueryFilters()
                .Where(r => ids.Contains(r.VisitMedicalInvestigationId)
                         && r.TenantId == _context.CurrentTenantId)
                .Select(r => new
                {
                    r.VisitMedicalInvestigationId,
                    r.LabOrderId,
                    r.IsDeleted,
                    r.Status,
                    r.ResultValue,
                    r.Unit,
                    r.ReferenceRange,
                    r.IsAbnormal,
                    r.AbnormalFlag,
                    r.VerifiedAt,
                    r.LabOrder.OrderNumber,
                    OrderStatus = r.LabOrder.Status
                })
                .ToListAsync(cancellationToken);

            // Unlike lab results, deleted imaging orders are left out here, so they never affect a
            // row's stage.
            var imagingOrders = await _context.ImagingOrders
                .Where(o => ids.Contains(o.VisitMedicalInvestigationId) && !o.IsDeleted)
                .Select(o => new
                {
                    o.Id,
                    o.VisitMedicalInvestigationId,
                    o.OrderNumber,
                    o.Status,
                    o.Impression,
                    o.Findings,
                    o.ReportedDate
                })
                .ToListAsync(cancellationToken);

            // Sized for exactly one DTO per visit order.
            var result = new List<VisitOrderStatusDto>(visitOrders.Count);
            foreach (var visitOrder in visitOrders)
            {
                // Starts at Requested with the visit order's own Result; the lab or imaging branch
                // may override both.
                var dto = new VisitOrderStatusDto
                {
                    VisitOrderId = visitOrder.Id,
                    InvestigationId = visitOrder.InvestigationId,
                    Kind = visitOrder.Kind,
                    Stage = VisitOrderStage.Requested,
                    Result = visitOrder.Result
                };

                // With several rows linked to one visit order, a live lab result is preferred over a
                // deleted one; otherwise the first returned is used, as neither query is ordered.
                var lab = labResults.Where(r => r.VisitMedicalInvestigationId == visitOrder.Id)
                    .OrderBy(r => r.IsDeleted)
                    .FirstOrDefault();
                // If a visit order has both a lab result and an imaging order, the lab branch wins
                // and the imaging order is ignored.
                var imaging = imagingOrders.FirstOrDefault(o => o.VisitMedicalInvestigationId == visitOrder.Id);

                if (lab != null)
                {
                    // Kind follows the linked row actually found, not the investigation's declared
                    // kind.
                    dto.Kind = InvestigationKind.Lab;
                    dto.LabOrderId = lab.LabOrderId;
                    dto.OrderNumber = lab.OrderNumber;
                    dto.Unit = lab.Unit;
                    dto.ReferenceRange = lab.ReferenceRange;
                    // Deletion or a cancelled lab order gives Cancelled first; otherwise a value
                    // present or an order past Pending gives InProgress. Example: not verified,
                    // ResultValue null, order Pending gives Requested; the same with ResultValue
                    // "5.2" gives InProgress.
                    dto.Stage = lab.IsDeleted || lab.OrderStatus == LabOrderStatus.Cancelled
                        ? VisitOrderStage.Cancelled
                        : lab.Status switch
                        {
                            LabResultStatus.Verified or LabResultStatus.Verified => VisitOrderStage.Ready,
                            _ => lab.ResultValue is not null || lab.OrderStatus != LabOrderStatus.Pending
                                ? VisitOrderStage.InProgress : VisitOrderStage.Requested
                        };
                    // Result values and flags are exposed only once Ready; before that, Result
                    // keeps the visit order's own text.
                    if (dto.Stage == VisitOrderStage.Ready)
                    {
                        dto.Result = lab.ResultValue;
                        dto.IsAbnormal = lab.IsAbnormal;
                        dto.AbnormalFlag = lab.AbnormalFlag;
                        dto.ResultDate = lab.VerifiedAt;
                    }
                }
                else if (imaging != null)
                {
                    // Reached only when no lab result is linked.
                    dto.Kind = InvestigationKind.Imaging;
                    dto.ImagingOrderId = imaging.Id;
                    dto.OrderNumber = imaging.OrderNumber;
                    // Unlisted statuses fall back to Requested.
                    dto.Stage = imaging.Status switch
                    {
                        ImagingOrderStatus.Scheduled => VisitOrderStage.Scheduled,
                        ImagingOrderStatus.InProgress or ImagingOrderStatus.InProgress
                            => VisitOrderStage.InProgress,
                        ImagingOrderStatus.Completed => VisitOrderStage.Ready,
                        ImagingOrderStatus.Cancelled => VisitOrderStage.Cancelled,
                        _ => VisitOrderStage.Requested
                    };
                    if (dto.Stage == VisitOrderStage.Ready)
                    {
                        // A blank or whitespace impression falls back to the findings text.
                        dto.Result = string.IsNullOrWhiteSpace(imaging.Impression) ? imaging.Findings : imaging.Impression;
                        dto.ResultDate = imaging.ReportedDate;
                    }
                }

                // Every visit order gets a row, even with no linked lab or imaging record.
                result.Add(dto);
            }

            return OperationResult<List<VisitOrderStatusDto>>.Success(result);
        }
        catch (Exception ex)
        {
            // Cancellation through the token is caught here too and becomes a failure carrying its
            // message.
            return OperationResult<List<VisitOrderStatusDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns up to PatientResultLimit finished results for the patient, lab and imaging mixed,
    /// newest first.
    /// </summary>
    public async Task<OperationResult<List<PatientResultDto>>> GetPatientResultsAsync(
        Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Sorting and Take run in the database, so at most PatientResultLimit lab rows are
            // loaded; the date falls back from VerifiedAt to ModifiedAt to CreatedAt, matching the
            // Date projected below.
            var labs = await _context.LabResults
                .Where(r => !r.IsDeleted && r.LabOrder.PatientId == patientId && !r.LabOrder.IsDeleted
                         && (r.Status == LabResultStatus.Verified || r.Status == LabResultStatus.Verified))
                .OrderByDescending(r => r.VerifiedAt ?? r.ModifiedAt ?? r.CreatedAt)
                .Take(PatientResultLimit)
                .Select(r => new PatientResultDto
                {
                    Kind = InvestigationKind.Lab,
                    Name = r.TestName,
                    Category = r.Category,
                    OrderNumber = r.LabOrder.OrderNumber,
                    LabOrderId = r.LabOrderId,
                    Result = r.ResultValue,
                    Unit = r.Unit,
                    ReferenceRange = r.ReferenceRange,
                    IsAbnormal = r.IsAbnormal,
                    AbnormalFlag = r.AbnormalFlag,
                    Details = r.Interpretation,
                    Date = r.VerifiedAt ?? r.ModifiedAt ?? r.CreatedAt
                })
                .ToListAsync(cancellationToken);

            // Only completed, non-deleted imaging orders count, capped the same way with a
            // ReportedDate-first date.
            var imaging = await _context.ImagingOrders
                .Where(o => o.PatientId == patientId && !o.IsDeleted
                         && o.Status == ImagingOrderStatus.Completed)
                .OrderByDescending(o => o.ReportedDate ?? o.ModifiedAt ?? o.CreatedAt)
                .Take(PatientResultLimit)
                .Select(o => new
                {
                    o.Id,
                    o.StudyName,
                    o.Modality,
                    o.BodyPart,
                    o.OrderNumber,
                    o.Impression,
                    o.Findings,
                    Date = o.ReportedDate ?? o.ModifiedAt ?? o.CreatedAt
                })
                .ToListAsync(cancellationToken);

            // Each source may give up to PatientResultLimit rows, so the merge is sorted again and
            // trimmed. Example: 250 labs and 200 imaging make 450 rows, of which the newest 300
            // are kept.
            var results = labs.Concat(imaging.Select(o => new PatientResultDto
            {
                Kind = InvestigationKind.Imaging,
                Name = string.IsNullOrWhiteSpace(o.StudyName) ? o.Modality.ToString() : o.StudyName,
                Category = o.BodyPart,
                OrderNumber = o.OrderNumber,
                ImagingOrderId = o.Id,
                Result = string.IsNullOrWhiteSpace(o.Impression) ? o.Findings : o.Impression,
                Details = string.IsNullOrWhiteSpace(o.Impression) ? null : o.Findings,
                Date = o.Date
            }))
            .OrderByDescending(r => r.Date)
            .Take(PatientResultLimit)
            .ToList();

            // An empty list is still a success.
            return OperationResult<List<PatientResultDto>>.Success(results);
        }
        catch (Exception ex)
        {
            // Any query or mapping exception becomes a failure carrying its message.
            return OperationResult<List<PatientResultDto>>.Failure(ex.Message);
        }
    }
}
