/*
 * Keeps a patient's dental chart: one soft-deletable tooth record per tooth, the procedures booked
 * on each tooth, and the step that turns completed, unbilled procedures into an issued invoice.
 * Reads skip rows flagged IsDeleted, and deletes set that flag and ModifiedAt instead of removing
 * rows. Each write edits tracked entities on the shared ServerDbContext and commits them with
 * SaveChangesAsync; results that carry procedures get performer names from one batched lookup in
 * DoctorNamesAsync and are built by MapToothRecord and MapProcedure. Billing creates an invoice
 * through the billing service with item ids chosen here, stamps those ids on the procedures, and
 * then issues the invoice, or cancels it if stamping fails. Every public method catches exceptions
 * and returns them as a failed OperationResult instead of throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// A new tooth record added during a procedure booking is saved by the same SaveChangesAsync as the
/// procedure, so the two are committed together.
/// </summary>
public class DentalChartService : IDentalChartService
{
    /// <summary>
    /// Shared by every method here; entities read through it are tracked and edited in place before
    /// saving.
    /// </summary>
    private readonly ServerDbContext _context;
    /// <summary>
    /// Used only by BillCompletedWorkAsync, to create, cancel and issue invoices.
    /// </summary>
    private readonly IBillingService _billing;

    public DentalChartService(ServerDbContext context, IBillingService billing)
    {
        _context = context;
        _billing = billing;
    }

    // ==================== CHART ====================

    public async Task<OperationResult<DentalChartSummaryDto>> GetChartSummaryAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // The patient is looked up first, so an unknown id gives "Patient not found." rather
            // than an empty summary.
            var patient = await _context.Set<Patient>().FirstOrDefaultAsync(p => p.Id == patientId, ct);
            if (patient == null)
                return OperationResult<DentalChartSummaryDto>.Failure("Patient not found.");

            // Loaded once into memory because the condition counts and the latest exam date are
            // all computed over this same list.
            var records = await _context.Set<ToothRecord>()
                .Where(t => t.PatientId == patientId && !t.IsDeleted)
                .ToListAsync(ct);

            // Counted in the database; procedures of a removed tooth drop out because
            // DeleteToothRecordAsync flags them as deleted too.
            var totalProcedures = await _context.Set<DentalProcedure>()
                .CountAsync(p => p.PatientId == patientId && !p.IsDeleted, ct);

            // TotalTeeth counts charted teeth only, and a condition outside the four buckets adds
            // to it alone; Missing also counts Extracted. The cast to DateTime? makes Max return
            // null on an empty list instead of throwing, so a patient with nothing charted gets
            // TotalTeeth 0 and LastExamDate null.
            var summary = new DentalChartSummaryDto
            {
                PatientId = patientId,
                PatientName = patient.Name,
                TotalTeeth = records.Count,
                HealthyTeeth = records.Count(r => r.Condition == ToothCondition.Healthy),
                DecayedTeeth = records.Count(r => r.Condition == ToothCondition.Decayed),
                MissingTeeth = records.Count(r => r.Condition is ToothCondition.Missing or ToothCondition.Extracted),
                FilledTeeth = records.Count(r => r.Condition == ToothCondition.Filled),
                TotalProcedures = totalProcedures,
                LastExamDate = records.Max(r => (DateTime?)r.LastExaminedDate),
            };

            return OperationResult<DentalChartSummaryDto>.Success(summary);
        }
        catch (Exception ex)
        {
            return OperationResult<DentalChartSummaryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<ToothRecordDto>>> GetToothRecordsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // The filtered Include brings only live procedures. ToothNumber is a string, so the
            // order is textual, with "18" before "21".
            var records = await _context.Set<ToothRecord>()
                .Include(t => t.Procedures.Where(p => !p.IsDeleted))
                .Where(t => t.PatientId == patientId && !t.IsDeleted)
                .OrderBy(t => t.ToothNumber)
                .ToListAsync(ct);

            // One query fetches performer names for every procedure on every tooth, instead of one
            // query per procedure.
            var doctors = await DoctorNamesAsync(records.SelectMany(r => r.Procedures), ct);

            // The projection runs over the list and dictionary already in memory, so no further
            // database call happens when it is enumerated.
            return OperationResult<IEnumerable<ToothRecordDto>>.Success(
                records.Select(r => MapToothRecord(r, doctors)));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ToothRecordDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ToothRecordDto>> GetToothRecordAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Live procedures are loaded with the tooth so the returned record lists them.
            var record = await _context.Set<ToothRecord>()
                .Include(t => t.Procedures.Where(p => !p.IsDeleted))
                .FirstOrDefaultAsync(t => t.Id == id && !t.IsDeleted, ct);

            if (record == null)
                return OperationResult<ToothRecordDto>.Failure("Tooth record not found.");

            var doctors = await DoctorNamesAsync(record.Procedures, ct);
            return OperationResult<ToothRecordDto>.Success(MapToothRecord(record, doctors));
        }
        catch (Exception ex)
        {
            return OperationResult<ToothRecordDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ToothRecordDto>> CreateOrUpdateToothRecordAsync(ToothRecordCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Both checks run before any database access, and the normalized surface string is
            // what gets stored, not the raw input.
            if (!Dental.DentalTeeth.IsValid(dto.ToothNumber))
                return OperationResult<ToothRecordDto>.Failure($"{dto.ToothNumber} is not an FDI tooth number.");
            if (!Dental.DentalSurfaces.TryNormalize(dto.AffectedSurfaces, out var surfaces))
                return OperationResult<ToothRecordDto>.Failure($"{dto.AffectedSurfaces} is not a list of tooth surfaces (M, O, I, D, B, L).");

            ToothRecord? record;
            // With an Id, that exact live record is edited, and a missing one is an error;
            // PatientId and ToothNumber from the input are then not applied to it.
            if (dto.Id.HasValue)
            {
                record = await _context.Set<ToothRecord>()
                    .Include(t => t.Procedures.Where(p => !p.IsDeleted))
                    .FirstOrDefaultAsync(t => t.Id == dto.Id.Value && !t.IsDeleted, ct);
                if (record == null)
                    return OperationResult<ToothRecordDto>.Failure("Tooth record not found.");
            }
            else
            {
                // One record per tooth — charting the same tooth again updates it
                record = await FindToothAsync(dto.PatientId, dto.ToothNumber, ct);
            }

            // Reached with null only when no Id was given and the patient has no live record for
            // this tooth number.
            if (record == null)
            {
                record = new ToothRecord { PatientId = dto.PatientId, ToothNumber = dto.ToothNumber };
                _context.Set<ToothRecord>().Add(record);
            }
            else
            {
                // ModifiedAt is stamped only on updates; a new record leaves it unset.
                record.ModifiedAt = DateTime.UtcNow;
            }

            // Condition, surfaces and notes are overwritten each time, and LastExaminedDate is
            // restamped, which feeds LastExamDate in the chart summary.
            record.Condition = dto.Condition;
            record.AffectedSurfaces = surfaces;
            record.Notes = dto.Notes;
            record.LastExaminedDate = DateTime.UtcNow;

            await _context.SaveChangesAsync(ct);

            // Procedures were loaded with the record, so the result lists the tooth's existing
            // work; MapToothRecord turns a null collection into an empty list.
            var doctors = await DoctorNamesAsync(record.Procedures, ct);
            return OperationResult<ToothRecordDto>.Success(MapToothRecord(record, doctors));
        }
        catch (Exception ex)
        {
            return OperationResult<ToothRecordDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteToothRecordAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // All procedures are loaded, deleted ones included, because the billed check and the
            // cascade below filter in memory.
            var record = await _context.Set<ToothRecord>()
                .Include(t => t.Procedures)
                .FirstOrDefaultAsync(t => t.Id == id && !t.IsDeleted, ct);
            if (record == null)
            {
                // A missing record is reported through AddNotFoundError rather than a message.
                var notFound = new OperationResult();
                notFound.AddNotFoundError("ToothRecord");
                return notFound;
            }

            // A billed procedure has an invoice line — it has to outlive the tooth
            if (record.Procedures.Any(p => !p.IsDeleted && p.InvoiceItemId != null))
                return OperationResult.Failure("This tooth has billed procedures and can't be removed.");

            // One timestamp is shared by the tooth and the procedures removed with it.
            var now = DateTime.UtcNow;
            record.IsDeleted = true;
            record.ModifiedAt = now;

            // The tooth's procedures are removed along with it
            foreach (var procedure in record.Procedures.Where(p => !p.IsDeleted))
            {
                procedure.IsDeleted = true;
                procedure.ModifiedAt = now;
            }

            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // ==================== PROCEDURES ====================

    public async Task<OperationResult<DentalProcedureDto>> CreateProcedureAsync(DentalProcedureCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Surfaces are checked before the tooth is resolved, so bad input fails without
            // touching the database.
            if (!Dental.DentalSurfaces.TryNormalize(dto.Surfaces, out var surfaces))
                return OperationResult<DentalProcedureDto>.Failure($"{dto.Surfaces} is not a list of tooth surfaces (M, O, I, D, B, L).");

            ToothRecord? toothRecord;
            // A given ToothRecordId takes precedence over ToothNumber; Guid.Empty means none was
            // given. A missing or deleted record by id falls through to "Tooth record not found."
            // below.
            if (dto.ToothRecordId != Guid.Empty)
            {
                toothRecord = await _context.Set<ToothRecord>()
                    .FirstOrDefaultAsync(t => t.Id == dto.ToothRecordId && !t.IsDeleted, ct);
            }
            else if (Dental.DentalTeeth.IsValid(dto.ToothNumber))
            {
                // Booking a procedure on a tooth never charted yet charts it
                toothRecord = await FindToothAsync(dto.PatientId, dto.ToothNumber, ct);
                if (toothRecord == null)
                {
                    // A tooth first charted through a booking starts as Healthy and is saved
                    // together with the procedure.
                    toothRecord = new ToothRecord
                    {
                        PatientId = dto.PatientId,
                        ToothNumber = dto.ToothNumber,
                        Condition = ToothCondition.Healthy,
                    };
                    _context.Set<ToothRecord>().Add(toothRecord);
                }
            }
            else
            {
                return OperationResult<DentalProcedureDto>.Failure("Choose a tooth for the procedure.");
            }

            if (toothRecord == null)
                return OperationResult<DentalProcedureDto>.Failure("Tooth record not found.");

            // Without an id the price list is skipped; an unknown or deleted id also gives null,
            // not a failure.
            MedicalService? service = dto.MedicalServiceId is Guid serviceId
                ? await _context.MedicalServices.FirstOrDefaultAsync(s => s.Id == serviceId && !s.IsDeleted, ct)
                : null;

            // A typed name wins over the price-list name and is trimmed; with neither, the booking
            // is refused.
            var name = !string.IsNullOrWhiteSpace(dto.ProcedureName)
                ? dto.ProcedureName.Trim()
                : service?.Name;
            if (string.IsNullOrWhiteSpace(name))
                return OperationResult<DentalProcedureDto>.Failure("Enter the procedure or choose it from the price list.");

            // Both the navigation and the key are set, so a tooth added just above is linked when
            // both are saved. Cost 0 means "use the list price": Cost 0 with a service priced 120
            // stores 120, Cost 50 stores 50 either way, and Cost 0 with no service stores 0.
            // CdtCode falls back to the service code the same way, and ProcedureDate to the
            // current local time.
            var procedure = new DentalProcedure
            {
                ToothRecordId = toothRecord.Id,
                ToothRecord = toothRecord,
                PatientId = dto.PatientId,
                MedicalServiceId = service?.Id,
                CdtCode = !string.IsNullOrWhiteSpace(dto.CdtCode) ? dto.CdtCode.Trim() : service?.Code,
                ProcedureName = name,
                Surfaces = surfaces,
                ProcedureDate = dto.ProcedureDate ?? DateTime.Now,
                PerformedByEmployeeId = dto.PerformedByEmployeeId,
                Notes = dto.Notes,
                Cost = dto.Cost == 0 && service != null ? service.Price : dto.Cost,
                Status = dto.Status,
                ExaminationId = dto.ExaminationId,
            };
            _context.Set<DentalProcedure>().Add(procedure);

            // Done procedures use up the materials their price list entry names
            if (procedure.Status == DentalProcedureStatus.Completed && procedure.MedicalServiceId is Guid usedServiceId)
                await ServiceMaterialService.DeductAsync(
                    _context, usedServiceId, procedure.PatientId,
                    $"Tooth {toothRecord.ToothNumber}: {procedure.ProcedureName}", ct);

            await _context.SaveChangesAsync(ct);

            // Names are looked up for the one new procedure only.
            var doctors = await DoctorNamesAsync([procedure], ct);
            return OperationResult<DentalProcedureDto>.Success(
                MapProcedure(procedure, toothRecord.ToothNumber, doctors));
        }
        catch (Exception ex)
        {
            return OperationResult<DentalProcedureDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<DentalProcedureDto>> UpdateProcedureStatusAsync(
        Guid id, DentalProcedureStatus status, CancellationToken ct = default)
    {
        try
        {
            var procedure = await _context.Set<DentalProcedure>()
                .Include(p => p.ToothRecord)
                .FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted, ct);
            if (procedure == null)
                return OperationResult<DentalProcedureDto>.Failure("Procedure not found.");

            // A billed procedure may only be set to Completed; any other status is refused.
            if (procedure.InvoiceItemId != null && status != DentalProcedureStatus.Completed)
                return OperationResult<DentalProcedureDto>.Failure("This procedure is already billed.");

            // Completing a procedure is the moment it was actually done
            if (status == DentalProcedureStatus.Completed && procedure.Status != DentalProcedureStatus.Completed)
            {
                procedure.ProcedureDate = DateTime.Now;
                if (procedure.MedicalServiceId is Guid doneServiceId)
                    await ServiceMaterialService.DeductAsync(
                        _context, doneServiceId, procedure.PatientId,
                        $"Tooth {procedure.ToothRecord?.ToothNumber}: {procedure.ProcedureName}", ct);
            }

            procedure.Status = status;
            procedure.ModifiedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync(ct);

            var doctors = await DoctorNamesAsync([procedure], ct);
            return OperationResult<DentalProcedureDto>.Success(
                MapProcedure(procedure, procedure.ToothRecord?.ToothNumber ?? "", doctors));
        }
        catch (Exception ex)
        {
            return OperationResult<DentalProcedureDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> LinkProceduresToExaminationAsync(
        Guid examinationId, IReadOnlyList<Guid> procedureIds, CancellationToken ct = default)
    {
        try
        {
            // An empty list returns success without querying.
            if (procedureIds.Count == 0)
                return OperationResult.Success();

            // Only live procedures not yet linked to an examination are taken; unknown ids and
            // procedures already linked elsewhere are skipped without error, and the call still
            // succeeds.
            var procedures = await _context.Set<DentalProcedure>()
                .Where(p => procedureIds.Contains(p.Id) && !p.IsDeleted && p.ExaminationId == null)
                .ToListAsync(ct);

            foreach (var procedure in procedures)
            {
                procedure.ExaminationId = examinationId;
                procedure.ModifiedAt = DateTime.UtcNow;
            }

            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteProcedureAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var procedure = await _context.Set<DentalProcedure>()
                .FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted, ct);
            if (procedure == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("DentalProcedure");
                return notFound;
            }
            // A billed procedure cannot be removed because its invoice line points at it.
            if (procedure.InvoiceItemId != null)
                return OperationResult.Failure("This procedure is already billed.");

            procedure.IsDeleted = true;
            procedure.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<DentalProcedureDto>>> GetProceduresByPatientAsync(
        Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Newest first; the tooth is loaded so each row shows its tooth number.
            var procedures = await _context.Set<DentalProcedure>()
                .Include(p => p.ToothRecord)
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .OrderByDescending(p => p.ProcedureDate)
                .ToListAsync(ct);

            var doctors = await DoctorNamesAsync(procedures, ct);

            return OperationResult<IEnumerable<DentalProcedureDto>>.Success(
                procedures.Select(p => MapProcedure(p, p.ToothRecord?.ToothNumber ?? "", doctors)));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DentalProcedureDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<Guid>> BillCompletedWorkAsync(
        Guid patientId, Guid? examinationId = null, CancellationToken ct = default)
    {
        try
        {
            // With no examinationId, all of the patient's completed, unbilled work is billed; with
            // one, only that visit's. Oldest work comes first on the invoice.
            var work = await _context.Set<DentalProcedure>()
                .Include(p => p.ToothRecord)
                .Where(p => p.PatientId == patientId && !p.IsDeleted
                         && p.Status == DentalProcedureStatus.Completed && p.InvoiceItemId == null
                         && (examinationId == null || p.ExaminationId == examinationId))
                .OrderBy(p => p.ProcedureDate)
                .ToListAsync(ct);

            if (work.Count == 0)
                return OperationResult<Guid>.Failure(examinationId == null
                    ? "There is no completed work left to bill."
                    : "There is no completed work from this visit left to bill.");

            // Each line gets its Id up front — it has to carry the back-link through creation
            var lines = work.Select(p => (Procedure: p, ItemId: Guid.NewGuid())).ToList();

            // Each procedure becomes one line with quantity 1 and its own cost; a description
            // reads like "Filling · 36 MO", or "Filling · 36" without surfaces. A tooth number
            // that does not parse as an integer is sent as null.
            var invoice = await _billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = patientId,
                ExaminationId = examinationId,
                Items = lines.Select(l => new InvoiceItemCreateDto
                {
                    Id = l.ItemId,
                    MedicalServiceId = l.Procedure.MedicalServiceId,
                    Description = l.Procedure.ToothRecord != null
                        ? $"{l.Procedure.ProcedureName} · {l.Procedure.ToothRecord.ToothNumber}" +
                          (string.IsNullOrEmpty(l.Procedure.Surfaces) ? string.Empty : $" {l.Procedure.Surfaces}")
                        : l.Procedure.ProcedureName,
                    Quantity = 1,
                    UnitPrice = l.Procedure.Cost,
                    ToothNumber = int.TryParse(l.Procedure.ToothRecord?.ToothNumber, out var tooth) ? tooth : null,
                    ToothSurface = l.Procedure.Surfaces,
                    ProcedureCode = l.Procedure.CdtCode,
                    ProviderEmployeeId = l.Procedure.PerformedByEmployeeId,
                }).ToList(),
            });

            // A null invoice stops before any procedure is marked billed.
            if (invoice == null)
                return OperationResult<Guid>.Failure("The invoice could not be created.");

            // If stamping the procedures fails, the invoice is cancelled and the exception is
            // rethrown to the outer handler, which turns it into a failed result.
            try
            {
                foreach (var (procedure, itemId) in lines)
                {
                    procedure.InvoiceItemId = itemId;
                    procedure.ModifiedAt = DateTime.UtcNow;
                }
                await _context.SaveChangesAsync(ct);
            }
            catch
            {
                // Don't leave a draft invoice carrying these procedure lines
                await _billing.CancelInvoiceAsync(invoice.Id);
                throw;
            }

            // The invoice is issued only after the procedures carry their line ids.
            await _billing.IssueInvoiceAsync(invoice.Id);
            return OperationResult<Guid>.Success(invoice.Id);
        }
        catch (Exception ex)
        {
            return OperationResult<Guid>.Failure(ex.Message);
        }
    }

    // ==================== HELPERS ====================

    // Only a live tooth is found; its live procedures come along with it.
    private Task<ToothRecord?> FindToothAsync(Guid patientId, string toothNumber, CancellationToken ct)
    {
        // Used by both create paths to keep one live record per patient and tooth number; the
        // match on ToothNumber is an exact string comparison.
        return _context.Set<ToothRecord>()
            .Include(t => t.Procedures.Where(p => !p.IsDeleted))
            .FirstOrDefaultAsync(t => t.PatientId == patientId && t.ToothNumber == toothNumber && !t.IsDeleted, ct);
    }

    private async Task<Dictionary<Guid, string>> DoctorNamesAsync(
        IEnumerable<DentalProcedure> procedures, CancellationToken ct)
    {
        // OfType<Guid> drops procedures with no performer, and Distinct queries each employee
        // once; with no ids, an empty dictionary is returned without a query.
        var ids = procedures.Select(p => p.PerformedByEmployeeId).OfType<Guid>().Distinct().ToList();
        if (ids.Count == 0)
            return [];

        // Ids with no matching employee are simply absent, and MapProcedure then leaves
        // PerformedByName null.
        return await _context.Employees
            .Where(e => ids.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, e => e.Name, ct);
    }

    /// <summary>
    /// Deleted procedures are filtered again here, so the result lists only live ones however the
    /// collection was loaded, and a null collection maps to an empty list.
    /// </summary>
    private static ToothRecordDto MapToothRecord(ToothRecord r, IReadOnlyDictionary<Guid, string> doctors) => new()
    {
        Id = r.Id,
        PatientId = r.PatientId,
        ToothNumber = r.ToothNumber,
        Condition = r.Condition,
        AffectedSurfaces = r.AffectedSurfaces,
        Notes = r.Notes,
        LastExaminedDate = r.LastExaminedDate,
        Procedures = r.Procedures?.Where(p => !p.IsDeleted)
            .Select(p => MapProcedure(p, r.ToothNumber, doctors)).ToList() ?? [],
    };

    /// <summary>
    /// The tooth number is passed in because callers may not have the procedure's ToothRecord
    /// loaded; PerformedByName is null when there is no performer or the name was not found.
    /// </summary>
    internal static DentalProcedureDto MapProcedure(
        DentalProcedure p, string toothNumber, IReadOnlyDictionary<Guid, string> doctors) => new()
    {
        Id = p.Id,
        ToothRecordId = p.ToothRecordId,
        PatientId = p.PatientId,
        ToothNumber = toothNumber,
        CdtCode = p.CdtCode,
        ProcedureName = p.ProcedureName,
        Surfaces = p.Surfaces,
        ProcedureDate = p.ProcedureDate,
        Notes = p.Notes,
        Cost = p.Cost,
        Status = p.Status,
        MedicalServiceId = p.MedicalServiceId,
        PerformedByEmployeeId = p.PerformedByEmployeeId,
        PerformedByName = p.PerformedByEmployeeId is Guid doctorId && doctors.TryGetValue(doctorId, out var name)
            ? name
            : null,
        InvoiceItemId = p.InvoiceItemId,
        ExaminationId = p.ExaminationId,
    };
}
