/*
 * Keeps a clinic's electronic prescriptions and its list of pharmacies. Every public method
 * catches any exception and returns a failed OperationResult carrying the exception message, so
 * callers get a result object instead of an exception. Prescriptions are read through the
 * repository query, with the patient, the prescriber and each item's medication loaded. They are
 * written with the repository's Add and Update calls, and every prescription result is built by
 * MapPrescriptionToDto. A prescription starts as Draft with a sequenced number, can then be sent
 * to a pharmacy or cancelled, and is deleted only by setting IsDeleted, which the reads, update,
 * send and cancel all treat as not found.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class EPrescribingService : IEPrescribingService
{
    private readonly IRepository<EPrescription> _prescriptionRepo;
    private readonly IRepository<Pharmacy> _pharmacyRepo;
    private readonly IEnumerationFactoryRepository _enumFactory;
    private readonly ClinicDbContext _context;

    public EPrescribingService(
        IRepository<EPrescription> prescriptionRepo,
        IRepository<Pharmacy> pharmacyRepo,
        IEnumerationFactoryRepository enumFactory,
        ClinicDbContext context)
    {
        _prescriptionRepo = prescriptionRepo;
        _pharmacyRepo = pharmacyRepo;
        _enumFactory = enumFactory;
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<EPrescriptionDto>>> GetPatientPrescriptionsAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The Include chain loads the patient, the prescriber and each item's medication, so
            // the mapper can fill in their names. Soft-deleted rows are filtered out, and the
            // newest PrescribedDate comes first.
            var items = await _prescriptionRepo.Query()
                .Include(p => p.Patient)
                .Include(p => p.PrescribedByEmployee)
                .Include(p => p.Items).ThenInclude(i => i.Medication)
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .OrderByDescending(p => p.PrescribedDate)
                .ToListAsync(cancellationToken);
            // A patient with no prescriptions gets a success with an empty sequence, not a
            // not-found error. The list is already loaded, but the mapping through Select runs
            // only when the caller enumerates the result.
            return OperationResult<IEnumerable<EPrescriptionDto>>.Success(items.Select(MapPrescriptionToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<EPrescriptionDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<EPrescriptionDto>> GetPrescriptionByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var item = await _prescriptionRepo.Query()
                .Include(x => x.Patient)
                .Include(x => x.PrescribedByEmployee)
                .Include(x => x.Items).ThenInclude(i => i.Medication)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, cancellationToken);
            // Both a missing id and a soft-deleted record produce a not-found error rather than a
            // failure with a message.
            if (item is null) { var nf = new OperationResult<EPrescriptionDto>(); nf.AddNotFoundError(nameof(EPrescription)); return nf; }
            return OperationResult<EPrescriptionDto>.Success(MapPrescriptionToDto(item));
        }
        catch (Exception ex) { return OperationResult<EPrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EPrescriptionDto>> CreatePrescriptionAsync(EPrescriptionDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The number comes from the enumeration factory under the "EPrescription" key. If the
            // next value is 42, the new prescription is numbered "ERX-42".
            var seq = await _enumFactory.GetNextValueAsync("EPrescription", cancellationToken);
            // Status is always Draft here, whatever the DTO carries. DurationUnit is stored as the
            // enum's name text, or null when the DTO has none. If dto.Items is null, the Select
            // throws, and the catch turns that into a failure.
            var entity = new EPrescription
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                PrescribedByEmployeeId = dto.PrescribedByEmployeeId,
                PrescriptionNumber = $"ERX-{seq}",
                Status = EPrescriptionStatus.Draft,
                IsControlledSubstance = dto.IsControlledSubstance,
                Notes = dto.Notes,
                PharmacyId = dto.PharmacyId,
                PharmacyName = dto.PharmacyName,
                MedicationName = dto.MedicationName,
                GenericName = dto.GenericName,
                Strength = dto.Strength,
                DosageForm = dto.DosageForm,
                Dosage = dto.Dosage,
                Frequency = dto.Frequency,
                Duration = dto.Duration,
                DurationUnit = dto.DurationUnit?.ToString(),
                Quantity = dto.Quantity,
                Refills = dto.Refills,
                Instructions = dto.Instructions,
                Items = dto.Items.Select(i => new EPrescriptionItem
                {
                    MedicationId = i.MedicationId,
                    Dosage = i.Dosage,
                    Frequency = i.Frequency,
                    DurationDays = i.DurationDays,
                    Quantity = i.Quantity,
                    Refills = i.Refills,
                    Instructions = i.Instructions,
                    SubstitutionAllowed = i.SubstitutionAllowed,
                }).ToList(),
            };
            
            // The result is mapped from the entity that AddAsync returns. This method loads no
            // navigations itself, so patient, prescriber and medication names appear only if the
            // returned entity carries them.
            var created = await _prescriptionRepo.AddAsync(entity, cancellationToken);
            
            return OperationResult<EPrescriptionDto>.Success(MapPrescriptionToDto(created));
        }
        catch (Exception ex) { return OperationResult<EPrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EPrescriptionDto>> UpdatePrescriptionAsync(EPrescriptionDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The record is fetched by id without the Include chain, and a soft-deleted record
            // counts as not found.
            var entity = await _prescriptionRepo.GetByIdAsync(dto.Id, cancellationToken);
            if (entity is null || entity.IsDeleted) { var nf = new OperationResult<EPrescriptionDto>(); nf.AddNotFoundError(nameof(EPrescription)); return nf; }

            // Only the header fields are copied. PatientId, PrescriptionNumber, Status and the
            // Items collection keep their stored values, so item changes in the DTO are ignored.
            entity.ExaminationId = dto.ExaminationId;
            entity.PrescribedByEmployeeId = dto.PrescribedByEmployeeId;
            entity.Notes = dto.Notes;
            entity.IsControlledSubstance = dto.IsControlledSubstance;
            entity.PharmacyId = dto.PharmacyId;
            entity.PharmacyName = dto.PharmacyName;
            entity.MedicationName = dto.MedicationName;
            entity.GenericName = dto.GenericName;
            entity.Strength = dto.Strength;
            entity.DosageForm = dto.DosageForm;
            entity.Dosage = dto.Dosage;
            entity.Frequency = dto.Frequency;
            entity.Duration = dto.Duration;
            entity.DurationUnit = dto.DurationUnit?.ToString();
            entity.Quantity = dto.Quantity;
            entity.Refills = dto.Refills;
            entity.Instructions = dto.Instructions;
            // ModifiedAt is taken in UTC, as in every other write in this class.
            entity.ModifiedAt = DateTime.UtcNow;

            await _prescriptionRepo.UpdateAsync(entity, cancellationToken);
            // The result is mapped from the entity as GetByIdAsync loaded it, so name fields
            // depend on what that call loads.
            return OperationResult<EPrescriptionDto>.Success(MapPrescriptionToDto(entity));
        }
        catch (Exception ex) { return OperationResult<EPrescriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EPrescriptionDto>> SendToPharmacyAsync(Guid id, Guid pharmacyId, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _prescriptionRepo.GetByIdAsync(id, cancellationToken);
            if (entity is null || entity.IsDeleted) { var nf = new OperationResult<EPrescriptionDto>(); nf.AddNotFoundError(nameof(EPrescription)); return nf; }
            // If no pharmacy has this id, PharmacyId is still set to it and the stored
            // PharmacyName is kept. When one is found, its Name is copied onto the prescription as
            // text.
            var pharmacy = await _pharmacyRepo.GetByIdAsync(pharmacyId, cancellationToken);
            entity.PharmacyId = pharmacyId;
            entity.PharmacyName = pharmacy?.Name ?? entity.PharmacyName;
            // No status check comes first, so any non-deleted prescription moves to Sent, whatever
            // its current status.
            entity.Status = EPrescriptionStatus.Sent;
            // SentDate and ModifiedAt come from two separate UtcNow reads, so they can differ by a
            // tick.
            entity.SentDate = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;
            await _prescriptionRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<EPrescriptionDto>.Success(MapPrescriptionToDto(entity));
        }
        catch (Exception ex) { return OperationResult<EPrescriptionDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Cancelling also has no status check: any non-deleted prescription becomes Cancelled, and
    /// nothing is returned beyond success.
    /// </summary>
    public async Task<OperationResult> CancelPrescriptionAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _prescriptionRepo.GetByIdAsync(id, cancellationToken);
            if (entity is null || entity.IsDeleted) { var nf = new OperationResult(); nf.AddNotFoundError(nameof(EPrescription)); return nf; }
            entity.Status = EPrescriptionStatus.Cancelled;
            entity.ModifiedAt = DateTime.UtcNow;
            await _prescriptionRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Deletion is soft. The row stays with IsDeleted set, and the other prescription methods then
    /// report it as not found.
    /// </summary>
    public async Task<OperationResult> DeletePrescriptionAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _prescriptionRepo.GetByIdAsync(id, cancellationToken);
            // Unlike the other methods, this one does not reject an already-deleted record.
            // Deleting twice succeeds again and only refreshes ModifiedAt.
            if (entity is null) { var nf = new OperationResult(); nf.AddNotFoundError(nameof(EPrescription)); return nf; }
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _prescriptionRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PharmacyDto>>> GetPharmaciesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active pharmacies are listed, sorted by name. Inactive ones are left out rather
            // than flagged.
            var items = await _pharmacyRepo.Query().Where(p => p.IsActive).OrderBy(p => p.Name).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<PharmacyDto>>.Success(items.Select(p => new PharmacyDto
            {
                Id = p.Id,
                Name = p.Name,
                Phone = p.Phone,
                Fax = p.Fax,
                Email = p.Email,
                Address = p.Address,
                LicenseNumber = p.LicenseNumber,
                SupportsElectronic = p.SupportsElectronic,
                IsActive = p.IsActive,
            }));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PharmacyDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PharmacyDto>> CreatePharmacyAsync(PharmacyDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // IsActive is not set on the new entity here; it keeps whatever default the Pharmacy
            // type gives it.
            var entity = new Pharmacy
            {
                Name = dto.Name,
                Phone = dto.Phone,
                Fax = dto.Fax,
                Email = dto.Email,
                Address = dto.Address,
                LicenseNumber = dto.LicenseNumber,
                SupportsElectronic = dto.SupportsElectronic,
            };
            var created = await _pharmacyRepo.AddAsync(entity, cancellationToken);
            // The returned DTO carries only Id, Name and Phone from the created entity. IsActive
            // is the literal true, and Fax, Email, Address, LicenseNumber and SupportsElectronic
            // stay at their DTO defaults.
            return OperationResult<PharmacyDto>.Success(new PharmacyDto { Id = created.Id, Name = created.Name, Phone = created.Phone, IsActive = true });
        }
        catch (Exception ex) { return OperationResult<PharmacyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeletePharmacyAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Removal is handed to the repository's DeleteAsync. What happens for an unknown id
        // depends on that call, and any exception it throws becomes a failure.
        try { await _pharmacyRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Shared by every prescription result in this class and visible across the assembly. Missing
    /// navigations give null names. Status becomes its enum name, while DurationUnit text that is
    /// null or does not parse becomes null. A null Refills becomes 0, and a null Items collection
    /// becomes an empty list.
    /// </summary>
    internal static EPrescriptionDto MapPrescriptionToDto(EPrescription p) => new()
    {
        Id = p.Id,
        PatientId = p.PatientId,
        PatientName = p.Patient?.Name,
        ExaminationId = p.ExaminationId,
        PrescribedByEmployeeId = p.PrescribedByEmployeeId,
        PrescribedByName = p.PrescribedByEmployee?.Name,
        PrescriptionNumber = p.PrescriptionNumber,
        Status = p.Status.ToString(),
        PrescribedDate = p.PrescribedDate,
        SentDate = p.SentDate,
        PharmacyId = p.PharmacyId,
        PharmacyName = p.PharmacyName,
        Notes = p.Notes,
        IsControlledSubstance = p.IsControlledSubstance,
        MedicationName = p.MedicationName,
        GenericName = p.GenericName,
        Strength = p.Strength,
        DosageForm = p.DosageForm,
        Dosage = p.Dosage,
        Frequency = p.Frequency,
        Duration = p.Duration,
        DurationUnit = Enum.TryParse(p.DurationUnit, out DurationUnit unit) ? unit : null,
        Quantity = p.Quantity,
        Refills = p.Refills ?? 0,
        Instructions = p.Instructions,
        Items = p.Items?.Select(i => new EPrescriptionItemDto
        {
            Id = i.Id,
            MedicationId = i.MedicationId,
            MedicationName = i.Medication?.Name,
            Dosage = i.Dosage,
            Frequency = i.Frequency,
            DurationDays = i.DurationDays,
            Quantity = i.Quantity,
            Refills = i.Refills,
            Instructions = i.Instructions,
            SubstitutionAllowed = i.SubstitutionAllowed,
        }).ToList() ?? [],
    };
}
