/*
 * Manages imaging orders: listing them by patient or as a pending worklist, fetching one,
 * creating, changing status, recording a report and soft-deleting. The two list methods first run
 * the optional dispatcher so that orders it produces show up in the same query. Reads that take an
 * id, as well as updates and deletes, skip rows whose IsDeleted flag is set, and deleting only
 * sets that flag. Each public method catches any exception and returns a failed OperationResult
 * carrying the message, so callers get a result instead of an exception. New order numbers come
 * from a daily-prefixed counter computed by VisitOrderDispatcher.NextNumberAsync.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
namespace ValmeRex.Services.Implementations;
public class ImagingOrderService : IImagingOrderService
{
    private readonly ServerDbContext _context;
    /// <summary>
    /// Optional dependency; when it is null the list methods skip dispatching and only run their
    /// queries.
    /// </summary>
    private readonly VisitOrderDispatcher? _dispatcher;
    public ImagingOrderService(ServerDbContext context, VisitOrderDispatcher? dispatcher = null) { _context = context; _dispatcher = dispatcher; }

    /// <summary>
    /// Awaited before the patient and pending queries so that their results include whatever the
    /// dispatcher writes; GetOrderByIdAsync and the write methods do not call it.
    /// </summary>
    private async Task DispatchVisitOrdersAsync(CancellationToken ct)
    {
        if (_dispatcher != null)
            await _dispatcher.DispatchAsync(ct);
    }

    public async Task<OperationResult<IEnumerable<ImagingOrderDto>>> GetOrdersByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            await DispatchVisitOrdersAsync(ct);
            // Excludes soft-deleted rows and returns the newest first. Patient is included so that
            // MapOrder can fill PatientName.
            var items = await _context.Set<ImagingOrder>()
                .Include(o => o.Patient)
                .Where(o => !o.IsDeleted && o.PatientId == patientId)
                .OrderByDescending(o => o.OrderDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ImagingOrderDto>>.Success(items.Select(MapOrder));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ImagingOrderDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<ImagingOrderDto>>> GetPendingOrdersAsync(CancellationToken ct = default)
    {
        try
        {
            await DispatchVisitOrdersAsync(ct);
            // Pending means Ordered, Scheduled or InProgress, so Reported orders and any other
            // status drop out. Rows are sorted by ascending Priority, and ties go to the oldest
            // OrderDate first.
            var items = await _context.Set<ImagingOrder>()
                .Include(o => o.Patient)
                .Where(o => !o.IsDeleted && (o.Status == ImagingOrderStatus.Ordered || o.Status == ImagingOrderStatus.Scheduled || o.Status == ImagingOrderStatus.InProgress))
                .OrderBy(o => o.Priority)
                .ThenBy(o => o.OrderDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ImagingOrderDto>>.Success(items.Select(MapOrder));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ImagingOrderDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ImagingOrderDto>> GetOrderByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var order = await _context.Set<ImagingOrder>()
                .Include(o => o.Patient)
                .FirstOrDefaultAsync(o => o.Id == id && !o.IsDeleted, ct);
            // A missing id and a soft-deleted order both produce this same failure message.
            return order is null ? OperationResult<ImagingOrderDto>.Failure("Imaging order not found.") : OperationResult<ImagingOrderDto>.Success(MapOrder(order));
        }
        catch (Exception ex) { return OperationResult<ImagingOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ImagingOrderDto>> CreateOrderAsync(ImagingOrderCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            var orderNumber = await GenerateOrderNumberInternalAsync(ct);
            var order = new ImagingOrder
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                OrderNumber = orderNumber,
                OrderDate = DateTime.UtcNow,
                Modality = dto.Modality,
                BodyPart = dto.BodyPart,
                ClinicalIndication = dto.ClinicalIndication,
                SpecialInstructions = dto.SpecialInstructions,
                Priority = dto.Priority,
                Status = ImagingOrderStatus.Ordered
            };
            // SaveChangesAsync assigns the key, and the re-read below depends on it.
            _context.Set<ImagingOrder>().Add(order);
            await _context.SaveChangesAsync(ct);

            // Reloads the saved row with Patient included, because the new entity only carries
            // PatientId; without the reload PatientName could map to an empty string.
            var created = await _context.Set<ImagingOrder>()
                .Include(o => o.Patient)
                .FirstAsync(o => o.Id == order.Id, ct);
            return OperationResult<ImagingOrderDto>.Success(MapOrder(created));
        }
        catch (Exception ex) { return OperationResult<ImagingOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ImagingOrderDto>> UpdateOrderStatusAsync(Guid id, ImagingOrderStatus status, CancellationToken ct = default)
    {
        try
        {
            var order = await _context.Set<ImagingOrder>().Include(o => o.Patient).FirstOrDefaultAsync(o => o.Id == id && !o.IsDeleted, ct);
            if (order is null) return OperationResult<ImagingOrderDto>.Failure("Imaging order not found.");

            order.Status = status;
            // Stamped every time the status is set to InProgress, overwriting any earlier value;
            // other statuses leave PerformedDate unchanged.
            if (status == ImagingOrderStatus.InProgress) order.PerformedDate = DateTime.UtcNow;
            order.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);

            return OperationResult<ImagingOrderDto>.Success(MapOrder(order));
        }
        catch (Exception ex) { return OperationResult<ImagingOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ImagingOrderDto>> ReportResultAsync(ImagingResultUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            var order = await _context.Set<ImagingOrder>().Include(o => o.Patient).FirstOrDefaultAsync(o => o.Id == dto.OrderId && !o.IsDeleted, ct);
            if (order is null) return OperationResult<ImagingOrderDto>.Failure("Imaging order not found.");

            // Captured before Status is overwritten below. It is true unless the order was already
            // Reported, so a second report passes false to the visit hook.
            var firstReport = order.Status != ImagingOrderStatus.Reported;
            order.Findings = dto.Findings;
            order.Impression = dto.Impression;
            order.DicomStudyUid = dto.DicomStudyUid;
            order.AttachmentUrl = dto.AttachmentUrl;
            // Each report overwrites the findings, impression, study UID, attachment and
            // ReportedDate from the DTO, including with null values.
            order.ReportedDate = DateTime.UtcNow;
            order.Status = ImagingOrderStatus.Reported;
            order.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);

            // Runs after the save, so if this call throws, the report stays persisted but the
            // catch still returns a failure.
            await VisitOrderResults.ImagingReportedAsync(_context, order, firstReport, ct);

            return OperationResult<ImagingOrderDto>.Success(MapOrder(order));
        }
        catch (Exception ex) { return OperationResult<ImagingOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteOrderAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Patient is not loaded because only the flag and timestamp change.
            var order = await _context.Set<ImagingOrder>().FirstOrDefaultAsync(o => o.Id == id && !o.IsDeleted, ct);
            if (order is null)
            {
                // Unlike the other methods, a missing order is reported through AddNotFoundError
                // rather than a plain failure message.
                var notFound = new OperationResult();
                notFound.AddNotFoundError("ImagingOrder");
                return notFound;
            }
            order.IsDeleted = true;
            order.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<string>> GenerateOrderNumberAsync(CancellationToken ct = default)
    {
        // Returns a candidate number without creating or reserving an order.
        try { return OperationResult<string>.Success(await GenerateOrderNumberInternalAsync(ct)); }
        catch (Exception ex) { return OperationResult<string>.Failure(ex.Message); }
    }

    /// <summary>
    /// Order numbers are IMG-yyyyMMdd-NNNN. Uses IgnoreQueryFilters so a
    /// soft-deleted row from the same day doesn't collide on the unique index.
    /// </summary>
    private async Task<string> GenerateOrderNumberInternalAsync(CancellationToken ct)
    {
        // The prefix uses the UTC date, so numbering restarts at the UTC day boundary, not at
        // local midnight.
        var prefix = $"IMG-{DateTime.UtcNow:yyyyMMdd}-";
        // Passes every stored order number, deleted rows included, so that the helper can work out
        // the next sequence value for this prefix.
        var next = await VisitOrderDispatcher.NextNumberAsync(
            _context.Set<ImagingOrder>().IgnoreQueryFilters().Select(o => o.OrderNumber), prefix, ct);
        // D4 pads the sequence to four digits, so 7 becomes "0007"; values above 9999 print with
        // more digits.
        return $"{prefix}{next:D4}";
    }

    /// <summary>
    /// PatientName becomes an empty string when Patient is not loaded. StudyName is copied as
    /// stored, although CreateOrderAsync never sets it.
    /// </summary>
    private static ImagingOrderDto MapOrder(ImagingOrder o) => new()
    {
        Id = o.Id,
        PatientId = o.PatientId,
        PatientName = o.Patient?.Name ?? "",
        OrderNumber = o.OrderNumber,
        OrderDate = o.OrderDate,
        Modality = o.Modality,
        BodyPart = o.BodyPart,
        StudyName = o.StudyName,
        ExaminationId = o.ExaminationId,
        ClinicalIndication = o.ClinicalIndication,
        SpecialInstructions = o.SpecialInstructions,
        Priority = o.Priority,
        Status = o.Status,
        PerformedDate = o.PerformedDate,
        Findings = o.Findings,
        Impression = o.Impression,
        ReportedDate = o.ReportedDate,
        DicomStudyUid = o.DicomStudyUid,
        AttachmentUrl = o.AttachmentUrl
    };
}
