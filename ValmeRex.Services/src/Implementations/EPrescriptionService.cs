/*
 * Reads and writes e-prescriptions in the clinic database and returns every outcome wrapped in an
 * OperationResult instead of throwing. Both queries skip rows flagged IsDeleted, and the shared
 * MapEPrescription turns entities into DTOs for the patient list and for the single read.
 * CreateOrUpdateAsync saves the form fields and then reads the row back through GetByIdAsync.
 * SendAsync, CancelAsync and DeleteAsync each load by key, change one status or flag, stamp
 * ModifiedAt and save.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class EPrescriptionService : IEPrescriptionService
{
    private readonly ClinicDbContext _context;

    public EPrescriptionService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<EPrescriptionDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Only Patient is loaded here, unlike GetByIdAsync, so list entries are mapped without
            // the prescriber or items loaded; the newest PrescriptionDate comes first.
            var list = await _context.Set<EPrescription>()
                .Include(p => p.Patient)
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .OrderByDescending(p => p.PrescriptionDate)
                .Select(p => MapEPrescription(p))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<EPrescriptionDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<EPrescriptionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EPrescriptionDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Loads the prescriber and each item with its medication so the mapper sees the whole
            // prescription; a row flagged IsDeleted is treated as missing.
            var entity = await _context.Set<EPrescription>()
                .Include(x => x.Patient)
                .Include(x => x.PrescribedByEmployee)
                .Include(x => x.Items).ThenInclude(i => i.Medication)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            if (entity == null) { var result = new OperationResult<EPrescriptionDto>(); result.AddNotFoundError("EPrescription"); return result; }
            return OperationResult<EPrescriptionDto>.Success(MapEPrescription(entity));
        }
        catch (Exception ex) { return OperationResult<EPrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EPrescriptionDto>> CreateOrUpdateAsync(EPrescriptionCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            EPrescription entity;
            if (dto.Id.HasValue)
            {
                // On update a missing id throws, and the catch below turns that into a Failure
                // carrying the message rather than a not-found error; IsDeleted is not checked on
                // this path.
                entity = await _context.Set<EPrescription>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("EPrescription not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                // PatientId, PrescriptionDate and Draft status are set only here, so a later
                // update never moves a prescription to another patient or changes its date or
                // status.
                entity = new EPrescription
                {
                    PatientId = dto.PatientId,
                    PrescriptionDate = DateTime.UtcNow,
                    Status = EPrescriptionStatus.Draft
                };
                _context.Set<EPrescription>().Add(entity);
            }

            entity.ExaminationId = dto.ExaminationId;
            entity.MedicationName = dto.MedicationName;
            entity.GenericName = dto.GenericName;
            entity.Strength = dto.Strength;
            entity.DosageForm = dto.DosageForm;
            entity.Dosage = dto.Dosage;
            entity.Frequency = dto.Frequency;
            entity.Duration = dto.Duration;
            entity.DurationUnit = dto.DurationUnit;
            entity.Quantity = dto.Quantity;
            entity.Refills = dto.Refills;
            entity.Instructions = dto.Instructions;
            entity.PharmacyName = dto.PharmacyName;
            entity.PharmacyPhone = dto.PharmacyPhone;

            // Saving first lets GetByIdAsync reload the row with its related data, so the caller
            // gets the same DTO shape as a plain read; the new row's Id is set by this point.
            await _context.SaveChangesAsync(ct);
            return await GetByIdAsync(entity.Id, ct);
        }
        catch (Exception ex) { return OperationResult<EPrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> SendAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<EPrescription>().FindAsync(new object[] { id }, ct);
            if (entity == null || entity.IsDeleted) { var result = new OperationResult(); result.AddNotFoundError("EPrescription"); return result; }
            // The current status is not checked before it becomes Sent.
            entity.Status = EPrescriptionStatus.Sent;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> CancelAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<EPrescription>().FindAsync(new object[] { id }, ct);
            if (entity == null || entity.IsDeleted) { var result = new OperationResult(); result.AddNotFoundError("EPrescription"); return result; }
            // As in SendAsync, any current status is replaced, here by Cancelled.
            entity.Status = EPrescriptionStatus.Cancelled;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<EPrescription>().FindAsync(new object[] { id }, ct);
            // Unlike SendAsync and CancelAsync, an already deleted row is still found here, so
            // deleting twice succeeds and only refreshes ModifiedAt.
            if (entity == null) { var result = new OperationResult(); result.AddNotFoundError("EPrescription"); return result; }
            // The row stays in the table, and both queries above filter it out.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// The e-prescribing mapping, so the number, prescriber, dates and items an e-prescription made
    /// there holds are read here too. A missing Patient gives an empty name rather than null.
    /// </summary>
    private static EPrescriptionDto MapEPrescription(EPrescription p)
    {
        var dto = EPrescribingService.MapPrescriptionToDto(p);
        dto.PatientName ??= "";
        // PrescriptionDate and PharmacyPhone are copied from this entity after the shared mapping,
        // so they hold this row's values whatever that mapper set.
        dto.PrescriptionDate = p.PrescriptionDate;
        dto.PharmacyPhone = p.PharmacyPhone;
        return dto;
    }
}
