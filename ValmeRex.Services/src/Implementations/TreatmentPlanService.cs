/*
 * Stores and moves dental treatment plans for a patient, keeping them in step with the patient's
 * dental chart through IDentalChartService. Plans are built either from a posted form or from the
 * chart's open procedures. Both paths go through SavePlanAsync, which validates every line before
 * it writes. A plan then moves from editable to Presented, and finally to Accepted or Declined,
 * after which no further change is allowed. Acceptance writes chart procedures for the accepted
 * lines and can attach a drawn signature. Every public method catches exceptions and returns them
 * as a failed OperationResult, and each write is committed with one SaveChangesAsync call.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Dental;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>Treatment plans, their acceptance in the clinic, and their link to the chart.</summary>
public class TreatmentPlanService : ITreatmentPlanService
{
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Used both to read the patient's chart procedures and to create new ones when a plan is
    /// accepted.
    /// </summary>
    private readonly IDentalChartService _dentalCharts;

    public TreatmentPlanService(ClinicDbContext context, IDentalChartService chart)
    {
        _context = context;
        _dentalCharts = chart;
    }

    public async Task<OperationResult<List<TreatmentPlanDto>>> GetPatientPlansAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var plans = await _context.TreatmentPlans
                .AsNoTracking()
                .Include(p => p.Patient)
                .Include(p => p.Items.Where(i => !i.IsDeleted))
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .OrderByDescending(p => p.CreatedAt)
                .ToListAsync(cancellationToken);

            // Doctor names are fetched in one query for all plans, not once per plan.
            var doctors = await DoctorNamesAsync(plans, cancellationToken);

            return OperationResult<List<TreatmentPlanDto>>.Success(plans.Select(p => MapToDto(p, doctors)).ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<List<TreatmentPlanDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentPlanDto>> GetPlanAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var plan = await LoadAsync(id, tracked: false, cancellationToken);
            // A plan that is missing or soft-deleted yields the same NotFound result.
            return plan is null ? NotFound() : await SuccessAsync(plan, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentPlanDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentPlanDto>> SavePlanAsync(TreatmentPlanSaveDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // All validation runs before any database read or write, and the first bad row ends
            // the call with its own message.
            if (string.IsNullOrWhiteSpace(dto.Title))
                return OperationResult<TreatmentPlanDto>.Failure("Give the treatment plan a title.");

            foreach (var item in dto.Items)
            {
                if (string.IsNullOrWhiteSpace(item.Description))
                    return OperationResult<TreatmentPlanDto>.Failure("Every line of the plan needs a description.");
                // An empty or absent tooth number is allowed, for work that is not tied to one
                // tooth; only a non-empty value must be a valid FDI number.
                if (item.ToothNumber is { Length: > 0 } tooth && !DentalTeeth.IsValid(tooth))
                    return OperationResult<TreatmentPlanDto>.Failure($"{tooth} is not an FDI tooth number.");
                // The normalized surfaces are discarded here and recomputed in the write loop,
                // which relies on this check having passed for every row.
                if (!DentalSurfaces.TryNormalize(item.Surfaces, out var normalizedSurfaces))
                    return OperationResult<TreatmentPlanDto>.Failure($"{item.Surfaces} is not a list of tooth surfaces (M, O, I, D, B, L).");
                if (item.Price < 0 || item.Discount < 0)
                    return OperationResult<TreatmentPlanDto>.Failure("Prices and discounts can't be negative.");
            }

            TreatmentPlan plan;
            if (dto.Id is { } existingId)
            {
                var existing = await LoadAsync(existingId, tracked: true, cancellationToken);
                if (existing is null) return NotFound();
                // Draft and Presented plans can still be edited, but Accepted and Declined plans
                // are frozen.
                if (existing.Status is TreatmentPlanStatus.Accepted or TreatmentPlanStatus.Declined)
                    return OperationResult<TreatmentPlanDto>.Failure("An accepted or declined plan can't be changed; start a new one.");

                plan = existing;
                plan.ModifiedAt = DateTime.UtcNow;

                // Live items whose Id is not sent back are soft-deleted. Because LoadAsync
                // includes only non-deleted items, earlier deletions are not touched again.
                var keep = dto.Items.Where(i => i.Id != null).Select(i => i.Id).ToHashSet();
                foreach (var removed in plan.Items.Where(i => !keep.Contains(i.Id)))
                {
                    removed.IsDeleted = true;
                    removed.ModifiedAt = DateTime.UtcNow;
                }
            }
            else
            {
                // A new plan needs an existing patient that has not been soft-deleted; otherwise a
                // Patient not-found error is returned instead of a failure message.
                if (!await _context.Patients.AnyAsync(p => p.Id == dto.PatientId && !p.IsDeleted, cancellationToken))
                {
                    var missingPatient = new OperationResult<TreatmentPlanDto>();
                    missingPatient.AddNotFoundError("Patient");
                    return missingPatient;
                }

                plan = new TreatmentPlan { PatientId = dto.PatientId };
                _context.TreatmentPlans.Add(plan);
            }

            plan.Title = dto.Title.Trim();
            plan.Notes = string.IsNullOrWhiteSpace(dto.Notes) ? null : dto.Notes.Trim();
            plan.DoctorEmployeeId = dto.DoctorEmployeeId;

            // SortOrder follows the row order of the request, from 0. For example, three rows get
            // 0, 1 and 2.
            var order = 0;
            foreach (var row in dto.Items)
            {
                // A row whose Id matches no live item of this plan, such as a foreign or
                // already-removed Id, is added as a new item rather than rejected.
                var item = row.Id is { } itemId
                    ? plan.Items.FirstOrDefault(i => i.Id == itemId && !i.IsDeleted)
                    : null;
                if (item is null)
                {
                    item = new TreatmentPlanItem();
                    plan.Items.Add(item);
                }
                else
                {
                    item.ModifiedAt = DateTime.UtcNow;
                }

                DentalSurfaces.TryNormalize(row.Surfaces, out var surfaces);

                // Phases below 1 are raised to 1. For example, 0 and -2 both become phase 1.
                item.Phase = Math.Max(1, row.Phase);
                // Option labels are stored trimmed and upper-case, so " a" and "A" name the same
                // alternative; AcceptAsync normalizes its input the same way.
                item.Option = string.IsNullOrWhiteSpace(row.Option) ? null : row.Option.Trim().ToUpperInvariant();
                item.SortOrder = order++;
                item.ToothNumber = string.IsNullOrWhiteSpace(row.ToothNumber) ? null : row.ToothNumber.Trim();
                item.Surfaces = surfaces;
                item.MedicalServiceId = row.MedicalServiceId;
                item.Code = string.IsNullOrWhiteSpace(row.Code) ? null : row.Code.Trim();
                item.Description = row.Description.Trim();
                item.Price = row.Price;
                // The discount is capped at the price, so the net of a line is never negative. For
                // example, price 100 with discount 150 stores a discount of 100 and a net of 0.
                item.Discount = Math.Min(row.Discount, row.Price);
                item.DentalProcedureId = row.DentalProcedureId;
            }

            // The plan, its new items, its edits and the soft deletions are all committed together
            // here.
            await _context.SaveChangesAsync(cancellationToken);
            return await SuccessAsync(plan, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentPlanDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentPlanDto>> CreateFromChartAsync(Guid patientId, Guid? doctorEmployeeId, CancellationToken cancellationToken = default)
    {
        try
        {
            // A failure to read the chart is passed on with the chart service's message.
            var procedures = await _dentalCharts.GetProceduresByPatientAsync(patientId, cancellationToken);
            if (!procedures.Valid)
                return OperationResult<TreatmentPlanDto>.Failure(procedures.GetErrorMessage());

            // Work already sitting in a plan is not planned twice; completed work is history, not a plan.
            var covered = await _context.TreatmentPlanItems
                .AsNoTracking()
                .Where(i => !i.IsDeleted && i.DentalProcedureId != null
                         && i.TreatmentPlan.PatientId == patientId && !i.TreatmentPlan.IsDeleted
                         && i.TreatmentPlan.Status != TreatmentPlanStatus.Declined)
                .Select(i => i.DentalProcedureId!.Value)
                .ToListAsync(cancellationToken);

            // Only Planned or InProgress procedures that no live, non-declined plan already links
            // are used. Ordering by ToothNumber is a string order, so "11" comes before "21".
            var planned = (procedures.Response ?? [])
                .Where(p => p.Status is DentalProcedureStatus.Planned or DentalProcedureStatus.InProgress && !covered.Contains(p.Id))
                .OrderBy(p => p.ToothNumber)
                .ToList();

            // If nothing is left to plan, the call fails and no empty plan is written.
            if (planned.Count == 0)
                return OperationResult<TreatmentPlanDto>.Failure("The chart has no planned work that isn't in a plan yet.");

            // Chart rows become plan lines with no option and with phase defaulted, so the new
            // plan has no alternatives. Each line keeps its DentalProcedureId, which stops
            // AcceptAsync from creating the procedure again.
            var dto = new TreatmentPlanSaveDto
            {
                PatientId = patientId,
                DoctorEmployeeId = doctorEmployeeId,
                Title = $"Treatment plan {DateTime.Today:dd/MM/yyyy}",
                Items = planned.Select(p => new TreatmentPlanItemDto
                {
                    ToothNumber = p.ToothNumber,
                    Surfaces = p.Surfaces,
                    MedicalServiceId = p.MedicalServiceId,
                    Code = p.CdtCode,
                    Description = p.ProcedureName,
                    Price = p.Cost,
                    DentalProcedureId = p.Id
                }).ToList()
            };

            // Going through SavePlanAsync means chart data gets the same tooth, surface, price and
            // patient checks as a hand-made plan.
            return await SavePlanAsync(dto, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentPlanDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Presenting again keeps the first PresentedAt, because ??= only fills an empty value.
    /// </summary>
    public Task<OperationResult<TreatmentPlanDto>> MarkPresentedAsync(Guid id, CancellationToken cancellationToken = default) =>
        ChangeStatusAsync(id, TreatmentPlanStatus.Presented,
            plan => plan.PresentedAt ??= DateTime.UtcNow, cancellationToken);

    public Task<OperationResult<TreatmentPlanDto>> DeclineAsync(Guid id, CancellationToken cancellationToken = default) =>
        ChangeStatusAsync(id, TreatmentPlanStatus.Declined, _ => { }, cancellationToken);

    public async Task<OperationResult<TreatmentPlanDto>> AcceptAsync(Guid id, string? option,
        string? signatureData = null, string? signedByName = null, Guid? capturedByUserId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var plan = await LoadAsync(id, tracked: true, cancellationToken);
            if (plan is null) return NotFound();
            if (plan.Status is TreatmentPlanStatus.Accepted or TreatmentPlanStatus.Declined)
                return OperationResult<TreatmentPlanDto>.Failure("This plan was already accepted or declined.");

            // These are the distinct alternative labels among live items; lines with no option
            // belong to every alternative.
            var options = plan.Items.Where(i => !i.IsDeleted).Select(i => i.Option).OfType<string>().Distinct().ToList();
            option = string.IsNullOrWhiteSpace(option) ? null : option.Trim().ToUpperInvariant();
            // When the plan has alternatives, the caller must name one of them. For example, with
            // options A and B, "b" is accepted as B but "C" or an empty value fails. When no line
            // has an option, the given value is not checked.
            if (options.Count > 0 && (option is null || !options.Contains(option)))
                return OperationResult<TreatmentPlanDto>.Failure("Choose which alternative the patient accepted.");

            // A signature is accepted only as a data URI whose type starts with image/.
            if (signatureData is { Length: > 0 } && !signatureData.StartsWith("data:image/", StringComparison.Ordinal))
                return OperationResult<TreatmentPlanDto>.Failure("The signature could not be read. Clear the pad and sign again.");

            // Chart procedures are created only for lines in the accepted scope that are not
            // linked yet. Lines that came from the chart already carry a link and are skipped.
            foreach (var item in plan.Items.Where(i => !i.IsDeleted && i.DentalProcedureId is null
                                                    && (i.Option is null || i.Option == option)))
            {
                // Lines whose tooth number DentalTeeth.IsValid rejects stay in the plan but get no
                // chart procedure.
                if (!DentalTeeth.IsValid(item.ToothNumber))
                    continue;

                // Each procedure is created through the chart service as Planned, with the net
                // price of the line as its cost. For example, 200 less 20 gives a cost of 180.
                var done = await _dentalCharts.CreateProcedureAsync(new DentalProcedureCreateDto
                {
                    PatientId = plan.PatientId,
                    ToothNumber = item.ToothNumber,
                    MedicalServiceId = item.MedicalServiceId,
                    CdtCode = item.Code,
                    ProcedureName = item.Description,
                    Surfaces = item.Surfaces,
                    Cost = item.Price - item.Discount,
                    PerformedByEmployeeId = plan.DoctorEmployeeId,
                    Status = DentalProcedureStatus.Planned
                }, cancellationToken);

                // The first failing line stops acceptance with the chart service's message, and
                // the plan's own changes are not saved.
                if (!done.Valid)
                    return OperationResult<TreatmentPlanDto>.Failure(done.GetErrorMessage());

                // The stored link makes CreateFromChartAsync count this procedure as already
                // covered.
                item.DentalProcedureId = done.Response!.Id;
            }

            plan.Status = TreatmentPlanStatus.Accepted;
            plan.ChosenOption = option;
            plan.AcceptedAt = DateTime.UtcNow;
            // A plan accepted without ever being presented gets PresentedAt equal to AcceptedAt.
            plan.PresentedAt ??= plan.AcceptedAt;

            // A signature record is written only when there is both drawn data and the id of the
            // user who captured it.
            if (signatureData is { Length: > 0 } && capturedByUserId is { } uid)
            {
                // The signed total covers the shared lines plus the chosen alternative. For
                // example, a shared line of 100 less 10, option A of 200 and option B of 300 with
                // A chosen gives 90 + 200 = 290.
                var chosen = plan.Items.Where(i => !i.IsDeleted && (i.Option is null || i.Option == option))
                                       .Sum(i => i.Price - i.Discount);
                var sig = new ElectronicSignature
                {
                    SignedByUserId = uid,
                    SignerName = string.IsNullOrWhiteSpace(signedByName) ? plan.Patient?.Name ?? "" : signedByName.Trim(),
                    PatientId = plan.PatientId,
                    EntityType = SignatureEntityType.TreatmentPlan,
                    EntityId = plan.Id,
                    SignatureData = signatureData,
                    Method = SignatureMethod.Drawn,
                    SignedAt = DateTime.UtcNow,
                    HashValue = ConsentService.Hash($"{plan.Title}|{option}|{chosen}", signatureData, plan.PatientId)
                };
                _context.ElectronicSignatures.Add(sig);
                plan.AcceptanceSignatureId = sig.Id;
            }

            plan.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return await SuccessAsync(plan, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentPlanDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeletePlanAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var plan = await LoadAsync(id, tracked: true, cancellationToken);
            if (plan is null)
            {
                var missing = new OperationResult();
                missing.AddNotFoundError("TreatmentPlan");
                return missing;
            }
            // Declined and draft plans can be soft-deleted, but accepted plans cannot.
            if (plan.Status == TreatmentPlanStatus.Accepted)
                return OperationResult.Failure("An accepted plan can't be deleted.");

            plan.IsDeleted = true;
            plan.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Shared by MarkPresentedAsync and DeclineAsync. The status is set first, then the caller's
    /// extra change runs, and the result is saved with a fresh ModifiedAt.
    /// </summary>
    private async Task<OperationResult<TreatmentPlanDto>> ChangeStatusAsync(Guid id, TreatmentPlanStatus status, Action<TreatmentPlan> apply, CancellationToken cancellationToken)
    {
        try
        {
            var plan = await LoadAsync(id, tracked: true, cancellationToken);
            if (plan is null) return NotFound();
            if (plan.Status is TreatmentPlanStatus.Accepted or TreatmentPlanStatus.Declined)
                return OperationResult<TreatmentPlanDto>.Failure("This plan was already accepted or declined.");

            plan.Status = status;
            apply(plan);
            plan.ModifiedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync(cancellationToken);
            return await SuccessAsync(plan, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentPlanDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A tracked load is used by every method that writes, so that changes to the plan and its
    /// items are saved. The filtered Include leaves soft-deleted items out of plan.Items.
    /// </summary>
    private Task<TreatmentPlan?> LoadAsync(Guid id, bool tracked, CancellationToken cancellationToken)
    {
        IQueryable<TreatmentPlan> query = _context.TreatmentPlans
            .Include(p => p.Patient)
            .Include(p => p.Items.Where(i => !i.IsDeleted));

        if (!tracked)
            query = query.AsNoTracking();

        // Soft-deleted plans are treated as if they did not exist.
        return query.FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted, cancellationToken);
    }

    private async Task<OperationResult<TreatmentPlanDto>> SuccessAsync(TreatmentPlan plan, CancellationToken cancellationToken)
    {
        // Looks up the plan's doctor name so the returned DTO matches what the list query gives.
        var doctors = await DoctorNamesAsync([plan], cancellationToken);
        return OperationResult<TreatmentPlanDto>.Success(MapToDto(plan, doctors));
    }

    private static OperationResult<TreatmentPlanDto> NotFound()
    {
        var result = new OperationResult<TreatmentPlanDto>();
        result.AddNotFoundError("TreatmentPlan");
        return result;
    }

    private async Task<Dictionary<Guid, string>> DoctorNamesAsync(IEnumerable<TreatmentPlan> plans, CancellationToken cancellationToken)
    {
        // Plans without a doctor are skipped, and duplicate doctor ids are queried only once.
        var ids = plans.Select(p => p.DoctorEmployeeId).OfType<Guid>().Distinct().ToList();
        // With no ids, the empty map is returned without a database query.
        if (ids.Count == 0) return [];

        return await _context.Employees.AsNoTracking()
            .Where(e => ids.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);
    }

    private static TreatmentPlanDto MapToDto(TreatmentPlan p, IReadOnlyDictionary<Guid, string> doctors) => new()
    {
        Id = p.Id,
        PatientId = p.PatientId,
        PatientName = p.Patient?.Name,
        DoctorEmployeeId = p.DoctorEmployeeId,
        DoctorName = p.DoctorEmployeeId is { } doctorId && doctors.TryGetValue(doctorId, out var name) ? name : null,
        Title = p.Title,
        Status = p.Status,
        Notes = p.Notes,
        CreatedAt = p.CreatedAt,
        PresentedAt = p.PresentedAt,
        AcceptedAt = p.AcceptedAt,
        ChosenOption = p.ChosenOption,
        Items = p.Items.Where(i => !i.IsDeleted)
            .OrderBy(i => i.Phase).ThenBy(i => i.Option).ThenBy(i => i.SortOrder)
            .Select(i => new TreatmentPlanItemDto
            {
                Id = i.Id,
                Phase = i.Phase,
                Option = i.Option,
                ToothNumber = i.ToothNumber,
                Surfaces = i.Surfaces,
                MedicalServiceId = i.MedicalServiceId,
                Code = i.Code,
                Description = i.Description,
                Price = i.Price,
                Discount = i.Discount,
                DentalProcedureId = i.DentalProcedureId
            }).ToList()
    };
}
