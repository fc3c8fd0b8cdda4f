/*
 * Reads and writes eye prescriptions and the lens orders placed against them through one EF Core
 * context, and returns each outcome as an OperationResult rather than throwing. Reads filter and
 * sort entity sets, then convert the rows with two static mappers. MapPrescription nests
 * MapLensOrder, so a prescription DTO carries its orders in the same shape the lens order methods
 * return. Each create, update or delete saves at once with SaveChangesAsync before the method
 * returns. The returned DTO is mapped from the entity the context still tracks, or from one
 * reloaded after the save.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class OpticalShopService : IOpticalShopService
{
    /// <summary>
    /// The one context behind every method, so entities loaded or added in one call stay tracked in
    /// it for later calls on the same instance.
    /// </summary>
    private readonly ServerDbContext _context;

    public OpticalShopService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<EyePrescriptionDto>>> GetPrescriptionsByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        // Every method catches all exceptions, cancellation included, and returns a failure
        // carrying the message, so callers only see results.
        try
        {
            // Newest prescription first. An unknown patient gives an empty list, not a failure.
            var items = await _context.Set<EyePrescription>()
                .Include(p => p.Patient)
                .Include(p => p.LensOrders)
                .Where(p => p.PatientId == patientId)
                .OrderByDescending(p => p.PrescriptionDate)
                .ToListAsync(ct);

            // Select is deferred, so MapPrescription runs when the caller enumerates the result,
            // on rows already in memory.
            return OperationResult<IEnumerable<EyePrescriptionDto>>.Success(items.Select(MapPrescription));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<EyePrescriptionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EyePrescriptionDto>> GetPrescriptionByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var item = await _context.Set<EyePrescription>()
                .Include(p => p.Patient)
                .Include(p => p.LensOrders)
                .FirstOrDefaultAsync(p => p.Id == id, ct);

            // An unknown id gives a failure message here, while the delete methods report a
            // missing row through AddNotFoundError instead.
            if (item is null) return OperationResult<EyePrescriptionDto>.Failure("Prescription not found.");
            return OperationResult<EyePrescriptionDto>.Success(MapPrescription(item));
        }
        catch (Exception ex) { return OperationResult<EyePrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EyePrescriptionDto>> CreatePrescriptionAsync(EyePrescriptionCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The date comes from the server clock in UTC, not from the DTO, and dto.Id is not
            // copied. All eye measurements are taken as given, with no range checks here.
            var rx = new EyePrescription
            {
                PatientId = dto.PatientId, ExaminationId = dto.ExaminationId,
                PrescriptionDate = DateTime.UtcNow,
                OdSphere = dto.OdSphere, OdCylinder = dto.OdCylinder, OdAxis = dto.OdAxis,
                OdAdd = dto.OdAdd, OdVa = dto.OdVa,
                OsSphere = dto.OsSphere, OsCylinder = dto.OsCylinder, OsAxis = dto.OsAxis,
                OsAdd = dto.OsAdd, OsVa = dto.OsVa,
                PdRight = dto.PdRight, PdLeft = dto.PdLeft,
                IopRight = dto.IopRight, IopLeft = dto.IopLeft,
                Notes = dto.Notes
            };
            _context.Set<EyePrescription>().Add(rx);
            // When SaveChangesAsync returns, rx.Id holds the key that the reload below looks for.
            // If the save throws, the catch returns its message and no reload happens.
            await _context.SaveChangesAsync(ct);
            // Reload after saving so Patient is populated and PatientName is not empty. LensOrders
            // is not included, and MapPrescription turns a null collection into an empty list.
            var created = await _context.Set<EyePrescription>().Include(p => p.Patient).FirstAsync(p => p.Id == rx.Id, ct);
            return OperationResult<EyePrescriptionDto>.Success(MapPrescription(created));
        }
        catch (Exception ex) { return OperationResult<EyePrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EyePrescriptionDto>> UpdatePrescriptionAsync(EyePrescriptionCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The DTO is shared with create, where Id is absent. Update cannot proceed without it.
            if (!dto.Id.HasValue) return OperationResult<EyePrescriptionDto>.Failure("Prescription ID required.");
            // Both navigations are included so that the DTO built after the save matches what
            // GetPrescriptionByIdAsync returns for the same row.
            var rx = await _context.Set<EyePrescription>()
                .Include(p => p.Patient)
                .Include(p => p.LensOrders)
                .FirstOrDefaultAsync(p => p.Id == dto.Id.Value, ct);
            if (rx is null) return OperationResult<EyePrescriptionDto>.Failure("Prescription not found.");

            // Only measurements and notes change. PatientId, ExaminationId and PrescriptionDate
            // keep the values set at creation.
            rx.OdSphere = dto.OdSphere; rx.OdCylinder = dto.OdCylinder; rx.OdAxis = dto.OdAxis;
            rx.OdAdd = dto.OdAdd; rx.OdVa = dto.OdVa;
            rx.OsSphere = dto.OsSphere; rx.OsCylinder = dto.OsCylinder; rx.OsAxis = dto.OsAxis;
            rx.OsAdd = dto.OsAdd; rx.OsVa = dto.OsVa;
            rx.PdRight = dto.PdRight; rx.PdLeft = dto.PdLeft;
            rx.IopRight = dto.IopRight; rx.IopLeft = dto.IopLeft;
            rx.Notes = dto.Notes;
            // Stamped on every update, even when no value in the DTO differs from the stored one.
            rx.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            // rx already has Patient and LensOrders loaded, so the result has the same shape as
            // GetPrescriptionByIdAsync.
            return OperationResult<EyePrescriptionDto>.Success(MapPrescription(rx));
        }
        catch (Exception ex) { return OperationResult<EyePrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeletePrescriptionAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync returns an entity the context already tracks without going to the
            // database, and queries only when it finds none.
            var item = await _context.Set<EyePrescription>().FindAsync([id], ct);
            // A missing row yields a not-found error result rather than a failure message. This
            // differs from the get methods.
            if (item is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("EyePrescription");
                return notFound;
            }
            // The row is only marked for removal here. Nothing is deleted until SaveChangesAsync
            // below completes.
            _context.Set<EyePrescription>().Remove(item);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<LensOrderDto>>> GetLensOrdersByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // No Include is needed because MapLensOrder reads only scalar columns.
            var items = await _context.Set<LensOrder>()
                .Where(o => o.PatientId == patientId)
                .OrderByDescending(o => o.OrderDate)
                .ToListAsync(ct);

            // As in GetPrescriptionsByPatientAsync, the mapping is deferred until the caller
            // enumerates. A patient with no orders gives an empty sequence.
            return OperationResult<IEnumerable<LensOrderDto>>.Success(items.Select(MapLensOrder));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<LensOrderDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<LensOrderDto>>> GetPendingLensOrdersAsync(CancellationToken ct = default)
    {
        try
        {
            // Pending means Ordered, InProgress or Ready, so Delivered and any other status are
            // left out. Earliest expected delivery comes first.
            var items = await _context.Set<LensOrder>()
                .Where(o => o.Status == LensOrderStatus.Ordered || o.Status == LensOrderStatus.InProduction || o.Status == LensOrderStatus.Ready)
                .OrderBy(o => o.ExpectedDeliveryDate)
                .ToListAsync(ct);

            // Orders that share an expected delivery date come back in no order that the query
            // fixes.
            return OperationResult<IEnumerable<LensOrderDto>>.Success(items.Select(MapLensOrder));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<LensOrderDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<LensOrderDto>> CreateLensOrderAsync(LensOrderCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The total is computed once, at creation. For example, LensPrice 120.00 and
            // FramePrice 80.00 store a TotalPrice of 200.00. No method in this class changes the
            // prices later, so the sum stays as stored. A new order always starts as Ordered with
            // OrderDate set to now, and DeliveredDate is left unset until a status change to
            // Delivered.
            var order = new LensOrder
            {
                EyePrescriptionId = dto.EyePrescriptionId, PatientId = dto.PatientId,
                LensType = dto.LensType, LensMaterial = dto.LensMaterial, LensCoating = dto.LensCoating,
                FrameBrand = dto.FrameBrand, FrameModel = dto.FrameModel,
                LensPrice = dto.LensPrice, FramePrice = dto.FramePrice,
                TotalPrice = dto.LensPrice + dto.FramePrice,
                Status = LensOrderStatus.Ordered,
                OrderDate = DateTime.UtcNow, ExpectedDeliveryDate = dto.ExpectedDeliveryDate,
                Notes = dto.Notes
            };
            _context.Set<LensOrder>().Add(order);
            await _context.SaveChangesAsync(ct);
            // The in-memory order is mapped without a reload, because MapLensOrder reads only
            // scalar properties, and those are already set.
            return OperationResult<LensOrderDto>.Success(MapLensOrder(order));
        }
        catch (Exception ex) { return OperationResult<LensOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<LensOrderDto>> UpdateLensOrderStatusAsync(Guid id, LensOrderStatus status, CancellationToken ct = default)
    {
        try
        {
            // The lookup is by primary key only. No check ties the order to a patient or a
            // prescription.
            var order = await _context.Set<LensOrder>().FindAsync([id], ct);
            // A missing order is reported as a failure message, unlike DeleteLensOrderAsync, which
            // adds a not-found error.
            if (order is null) return OperationResult<LensOrderDto>.Failure("Lens order not found.");
            order.Status = status;
            // DeliveredDate is set only when moving to Delivered and is never cleared. Setting
            // Delivered again overwrites it, and moving to another status keeps the old value. Any
            // status is accepted from any current status.
            if (status == LensOrderStatus.Delivered) order.DeliveredDate = DateTime.UtcNow;
            // Stamped on every call, even when the new status equals the current one.
            order.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult<LensOrderDto>.Success(MapLensOrder(order));
        }
        catch (Exception ex) { return OperationResult<LensOrderDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteLensOrderAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // As in DeletePrescriptionAsync, a tracked entity is found without a query, and a
            // missing key is reported as a not-found error rather than a failure message.
            var item = await _context.Set<LensOrder>().FindAsync([id], ct);
            if (item is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("LensOrder");
                return notFound;
            }
            // Removal is marked here and takes effect only when SaveChangesAsync below completes.
            _context.Set<LensOrder>().Remove(item);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// PatientName falls back to an empty string when Patient was not loaded.
    /// </summary>
    private static EyePrescriptionDto MapPrescription(EyePrescription rx) => new()
    {
        Id = rx.Id, PatientId = rx.PatientId, PatientName = rx.Patient?.Name ?? "",
        PrescriptionDate = rx.PrescriptionDate,
        OdSphere = rx.OdSphere, OdCylinder = rx.OdCylinder, OdAxis = rx.OdAxis, OdAdd = rx.OdAdd, OdVa = rx.OdVa,
        OsSphere = rx.OsSphere, OsCylinder = rx.OsCylinder, OsAxis = rx.OsAxis, OsAdd = rx.OsAdd, OsVa = rx.OsVa,
        PdRight = rx.PdRight, PdLeft = rx.PdLeft,
        IopRight = rx.IopRight, IopLeft = rx.IopLeft,
        Notes = rx.Notes,
        LensOrders = rx.LensOrders?.Select(MapLensOrder).ToList() ?? []
    };

    /// <summary>
    /// Copies each scalar field one to one and touches no navigation property, so it works on
    /// entities loaded without Include. The list, create, status-update and nested prescription
    /// paths all use it, so every LensOrderDto has the same shape. DeliveredDate is copied as
    /// stored, which means it stays unset until the first change to Delivered and keeps its value
    /// after later changes.
    /// </summary>
    private static LensOrderDto MapLensOrder(LensOrder o) => new()
    {
        Id = o.Id, EyePrescriptionId = o.EyePrescriptionId, PatientId = o.PatientId,
        LensType = o.LensType, LensMaterial = o.LensMaterial, LensCoating = o.LensCoating,
        FrameBrand = o.FrameBrand, FrameModel = o.FrameModel,
        LensPrice = o.LensPrice, FramePrice = o.FramePrice, TotalPrice = o.TotalPrice,
        Status = o.Status, OrderDate = o.OrderDate, ExpectedDeliveryDate = o.ExpectedDeliveryDate,
        DeliveredDate = o.DeliveredDate, Notes = o.Notes
    };
}
