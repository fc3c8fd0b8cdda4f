/*
 * Keeps a patient's pregnancy records together with their antenatal visits, under the rule that a
 * patient has at most one Active pregnancy, checked when a record is created. Reads load the
 * patient and the visits so that MapPregnancy can fill in the patient name, visit count and visit
 * list. Writes change tracked entities and save straight away. Recording a delivery moves a record
 * out of Active, and that is what lets a new record be created for the same patient. Lookups that
 * find nothing return a plain failure message, while the delete methods use AddNotFoundError.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Pregnancy records and their antenatal visits. Each operation saves immediately through the
/// shared context and reports the outcome as an OperationResult.
/// </summary>
public class PregnancyTrackingService : IPregnancyTrackingService
{
    /// <summary>
    /// The one context all methods share. Entities loaded through it stay tracked, so an update
    /// only has to set properties and call SaveChangesAsync.
    /// </summary>
    private readonly ServerDbContext _context;

    public PregnancyTrackingService(ServerDbContext context) => _context = context;

    public async Task<OperationResult<IEnumerable<PregnancyDto>>> GetPregnanciesByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        // Any exception, including cancellation, is returned as a failed result with its message
        // instead of being thrown.
        try
        {
            // Records are ordered by LMP, newest first; their visits are loaded but not sorted. A
            // patient with no records gives an empty successful list.
            var items = await _context.Set<Pregnancy>()
                .Include(p => p.Patient).Include(p => p.AntenatalVisits)
                .Where(p => p.PatientId == patientId)
                .OrderByDescending(p => p.Lmp)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PregnancyDto>>.Success(items.Select(MapPregnancy));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PregnancyDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PregnancyDto>> GetPregnancyByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // The filtered include sorts each record's visits newest first, and MapPregnancy keeps
            // that order.
            var p = await _context.Set<Pregnancy>()
                .Include(p => p.Patient).Include(p => p.AntenatalVisits.OrderByDescending(v => v.VisitDate))
                .FirstOrDefaultAsync(p => p.Id == id, ct);
            if (p == null) return OperationResult<PregnancyDto>.Failure("Pregnancy record not found.");
            return OperationResult<PregnancyDto>.Success(MapPregnancy(p));
        }
        catch (Exception ex) { return OperationResult<PregnancyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PregnancyDto>> GetActivePregnancyAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Relies on the one-Active rule kept by CreatePregnancyAsync; the query itself has no
            // ordering to choose between several Active rows.
            var p = await _context.Set<Pregnancy>()
                .Include(p => p.Patient).Include(p => p.AntenatalVisits.OrderByDescending(v => v.VisitDate))
                .FirstOrDefaultAsync(p => p.PatientId == patientId && p.Status == PregnancyStatus.Active, ct);
            if (p == null) return OperationResult<PregnancyDto>.Failure("No active pregnancy found.");
            return OperationResult<PregnancyDto>.Success(MapPregnancy(p));
        }
        catch (Exception ex) { return OperationResult<PregnancyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PregnancyDto>> CreatePregnancyAsync(PregnancyCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // At most one Active pregnancy per patient. This is enforced only on create; update
            // never changes Status.
            var exists = await _context.Set<Pregnancy>().AnyAsync(p => p.PatientId == dto.PatientId && p.Status == PregnancyStatus.Active, ct);
            if (exists) return OperationResult<PregnancyDto>.Failure("Patient already has an active pregnancy record.");

            // EDD is LMP plus 280 days, as in the update. Status always starts Active, and the
            // delivery fields stay empty until CompletePregnancyAsync.
            var pregnancy = new Pregnancy
            {
                PatientId = dto.PatientId,
                Lmp = dto.Lmp,
                Edd = dto.Lmp.AddDays(280),
                Gravida = dto.Gravida,
                Para = dto.Para,
                Abortions = dto.Abortions,
                BloodType = dto.BloodType,
                RhFactor = dto.RhFactor,
                Status = PregnancyStatus.Active,
                RiskFactors = dto.RiskFactors,
                Notes = dto.Notes
            };
            _context.Set<Pregnancy>().Add(pregnancy);
            await _context.SaveChangesAsync(ct);
            // The record is reloaded after saving so the returned DTO carries the patient name and
            // an initialised visit list.
            var created = await _context.Set<Pregnancy>().Include(p => p.Patient).Include(p => p.AntenatalVisits).FirstAsync(p => p.Id == pregnancy.Id, ct);
            return OperationResult<PregnancyDto>.Success(MapPregnancy(created));
        }
        catch (Exception ex) { return OperationResult<PregnancyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PregnancyDto>> UpdatePregnancyAsync(PregnancyCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Create and update share a DTO, so a missing Id is rejected here instead of inserting
            // a new record.
            if (dto.Id == null) return OperationResult<PregnancyDto>.Failure("Pregnancy ID required.");
            // PatientId and Status from the DTO are not applied here, so an update can neither
            // move a record to another patient nor change its status. Visits are loaded so that
            // the returned DTO lists them.
            var pregnancy = await _context.Set<Pregnancy>().Include(p => p.Patient).Include(p => p.AntenatalVisits).FirstOrDefaultAsync(p => p.Id == dto.Id.Value, ct);
            if (pregnancy == null) return OperationResult<PregnancyDto>.Failure("Pregnancy not found.");

            pregnancy.Lmp = dto.Lmp;
            // Due date is always recomputed from the LMP on update, so a changed LMP moves the EDD
            // with it. 280 days is 40 weeks.
            pregnancy.Edd = dto.Lmp.AddDays(280);
            pregnancy.Gravida = dto.Gravida;
            pregnancy.Para = dto.Para;
            pregnancy.Abortions = dto.Abortions;
            pregnancy.BloodType = dto.BloodType;
            pregnancy.RhFactor = dto.RhFactor;
            pregnancy.RiskFactors = dto.RiskFactors;
            pregnancy.Notes = dto.Notes;
            pregnancy.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult<PregnancyDto>.Success(MapPregnancy(pregnancy));
        }
        catch (Exception ex) { return OperationResult<PregnancyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PregnancyDto>> CompletePregnancyAsync(Guid id, DateTime deliveryDate, string deliveryType, string outcome, CancellationToken ct = default)
    {
        try
        {
            // No status check is made, so the delivery details of a record already marked
            // Delivered can be set again.
            var pregnancy = await _context.Set<Pregnancy>().Include(p => p.Patient).Include(p => p.AntenatalVisits).FirstOrDefaultAsync(p => p.Id == id, ct);
            if (pregnancy == null) return OperationResult<PregnancyDto>.Failure("Pregnancy not found.");
            // Once marked Completed, the record no longer counts for the create check, so a new
            // pregnancy can then be opened for the patient.
            pregnancy.Status = PregnancyStatus.Delivered;
            // Delivery date, type and outcome are stored exactly as given, with no validation.
            pregnancy.DeliveryDate = deliveryDate;
            pregnancy.DeliveryType = deliveryType;
            pregnancy.DeliveryOutcome = outcome;
            pregnancy.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult<PregnancyDto>.Success(MapPregnancy(pregnancy));
        }
        catch (Exception ex) { return OperationResult<PregnancyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeletePregnancyAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync returns an entity that is already tracked without querying; otherwise it
            // reads the row by primary key.
            var pregnancy = await _context.Set<Pregnancy>().FindAsync(new object[] { id }, ct);
            if (pregnancy == null)
            {
                // Not-found is reported through AddNotFoundError rather than a plain failure
                // message, unlike the lookups above.
                var result = new OperationResult();
                result.AddNotFoundError("Pregnancy");
                return result;
            }
            _context.Set<Pregnancy>().Remove(pregnancy);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<AntenatalVisitDto>>> GetVisitsByPregnancyAsync(Guid pregnancyId, CancellationToken ct = default)
    {
        try
        {
            // The pregnancy id itself is not checked, so an unknown id gives an empty successful
            // list rather than a failure.
            var visits = await _context.Set<AntenatalVisit>()
                .Where(v => v.PregnancyId == pregnancyId)
                .OrderByDescending(v => v.VisitDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<AntenatalVisitDto>>.Success(visits.Select(MapVisit));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<AntenatalVisitDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<AntenatalVisitDto>> CreateVisitAsync(AntenatalVisitCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Only existence is checked, so a visit can be attached to a pregnancy of any status.
            var pregnancy = await _context.Set<Pregnancy>().FindAsync(new object[] { dto.PregnancyId }, ct);
            if (pregnancy == null) return OperationResult<AntenatalVisitDto>.Failure("Pregnancy not found.");

            // VisitDate is always the server's UTC time at creation and never comes from the DTO.
            // GestationalWeeks is stored as sent, not derived from the pregnancy's LMP.
            var visit = new AntenatalVisit
            {
                PregnancyId = dto.PregnancyId,
                ExaminationId = dto.ExaminationId,
                VisitDate = DateTime.UtcNow,
                GestationalWeeks = dto.GestationalWeeks,
                Weight = dto.Weight,
                BloodPressureSys = dto.BloodPressureSys,
                BloodPressureDia = dto.BloodPressureDia,
                FundalHeight = dto.FundalHeight,
                FetalHeartRate = dto.FetalHeartRate,
                FetalPresentation = dto.FetalPresentation,
                UrineProtein = dto.UrineProtein,
                UrineGlucose = dto.UrineGlucose,
                Hemoglobin = dto.Hemoglobin,
                Notes = dto.Notes,
                NextVisitPlan = dto.NextVisitPlan
            };
            _context.Set<AntenatalVisit>().Add(visit);
            await _context.SaveChangesAsync(ct);
            // Mapped without reloading; ExaminationId is saved but is not part of the returned
            // DTO.
            return OperationResult<AntenatalVisitDto>.Success(MapVisit(visit));
        }
        catch (Exception ex) { return OperationResult<AntenatalVisitDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteVisitAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // An unknown id is reported through AddNotFoundError, the same way as in
            // DeletePregnancyAsync.
            var visit = await _context.Set<AntenatalVisit>().FindAsync(new object[] { id }, ct);
            if (visit == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("AntenatalVisit");
                return result;
            }
            _context.Set<AntenatalVisit>().Remove(visit);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// A missing Patient maps to an empty name. Unloaded visits map to a count of 0 and an empty
    /// list, and VisitCount is simply the number of visits loaded.
    /// </summary>
    private static PregnancyDto MapPregnancy(Pregnancy p) => new()
    {
        Id = p.Id, PatientId = p.PatientId, PatientName = p.Patient?.Name ?? "",
        Lmp = p.Lmp, Edd = p.Edd, Gravida = p.Gravida, Para = p.Para,
        Abortions = p.Abortions, BloodType = p.BloodType, RhFactor = p.RhFactor,
        Status = p.Status, RiskFactors = p.RiskFactors, Notes = p.Notes,
        DeliveryDate = p.DeliveryDate, DeliveryType = p.DeliveryType, DeliveryOutcome = p.DeliveryOutcome,
        VisitCount = p.AntenatalVisits?.Count ?? 0,
        AntenatalVisits = p.AntenatalVisits?.Select(MapVisit).ToList() ?? new()
    };

    /// <summary>
    /// Copies the recorded measurements one to one. ExaminationId and any link back to the
    /// pregnancy record are not included.
    /// </summary>
    private static AntenatalVisitDto MapVisit(AntenatalVisit v) => new()
    {
        Id = v.Id, PregnancyId = v.PregnancyId, VisitDate = v.VisitDate,
        GestationalWeeks = v.GestationalWeeks, Weight = v.Weight,
        BloodPressureSys = v.BloodPressureSys, BloodPressureDia = v.BloodPressureDia,
        FundalHeight = v.FundalHeight, FetalHeartRate = v.FetalHeartRate,
        FetalPresentation = v.FetalPresentation, UrineProtein = v.UrineProtein,
        UrineGlucose = v.UrineGlucose, Hemoglobin = v.Hemoglobin,
        Notes = v.Notes, NextVisitPlan = v.NextVisitPlan
    };
}
