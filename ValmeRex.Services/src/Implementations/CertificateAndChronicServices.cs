/*
 * Keeps medical certificates and chronic-disease registry entries for patients through Entity
 * Framework Core, offering reads, create-or-update, status changes and soft deletes. Each public
 * method runs one query or one change and reports through OperationResult: an exception is caught
 * and becomes a failure carrying its message, and a missing row gives a not-found error instead.
 * Deleting sets IsDeleted, and the list and by-id reads filter those rows out. After saving,
 * create-or-update reads the row back through GetByIdAsync, so the returned DTO carries the
 * patient's name.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class MedicalCertificateService : IMedicalCertificateService
{
    /// <summary>
    /// Set once by the constructor. This service works on ClinicDbContext, while the registry
    /// service below uses ServerDbContext.
    /// </summary>
    private readonly ClinicDbContext _context;
    public MedicalCertificateService(ClinicDbContext context) { _context = context; }

    /// <summary>
    /// Returns the patient's certificates that are not deleted, newest IssueDate first. A patient
    /// with none gets a successful empty list, not an error.
    /// </summary>
    public async Task<OperationResult<IEnumerable<MedicalCertificateDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try {
            var list = await _context.Set<MedicalCertificate>()
                .Include(c => c.Patient)
                .Where(c => c.PatientId == patientId && !c.IsDeleted)
                .OrderByDescending(c => c.IssueDate)
                .Select(c => MapCert(c))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<MedicalCertificateDto>>.Success(list);
        } catch (Exception ex) { return OperationResult<IEnumerable<MedicalCertificateDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<MedicalCertificateDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try {
            var c = await _context.Set<MedicalCertificate>()
                .Include(x => x.Patient)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            // A missing id and a soft-deleted row are both reported as a not-found error on the
            // result rather than thrown.
            if (c is null) { var r = new OperationResult<MedicalCertificateDto>(); r.AddNotFoundError("Certificate"); return r; }
            return OperationResult<MedicalCertificateDto>.Success(MapCert(c));
        } catch (Exception ex) { return OperationResult<MedicalCertificateDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// With dto.Id set, the existing certificate is loaded and changed; without it, a new draft is
    /// added. Either way the same block of fields is then copied from the DTO.
    /// </summary>
    public async Task<OperationResult<MedicalCertificateDto>> CreateOrUpdateAsync(MedicalCertificateCreateUpdateDto dto, CancellationToken ct = default)
    {
        try {
            MedicalCertificate entity;
            if (dto.Id.HasValue) {
                // The exception thrown for an unknown id is caught at the end of the method, so
                // the caller gets a failure whose message is "Certificate not found".
                entity = await _context.Set<MedicalCertificate>().FindAsync([dto.Id.Value], ct)
                    ?? throw new InvalidOperationException("Certificate not found");
                entity.ModifiedAt = DateTime.UtcNow;
            } else {
                // PatientId, IssueDate, CertificateNumber and Draft status are set only on
                // creation, so an update keeps them and ignores dto.PatientId. The number has the
                // form MC-yyyyMMdd-XXXXXX: the UTC date, then the first six hex digits of a new
                // GUID in "N" format, uppercased, giving 16^6 = 16,777,216 possible suffixes per
                // day.
                entity = new MedicalCertificate {
                    PatientId = dto.PatientId,
                    IssueDate = DateTime.UtcNow,
                    CertificateNumber = $"MC-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString("N")[..6].ToUpper()}",
                    Status = MedicalCertificateStatus.Draft
                };
                _context.Set<MedicalCertificate>().Add(entity);
            }
            // These assignments replace the stored values with whatever the DTO holds, including
            // nulls, for both new and existing certificates.
            entity.ExaminationId = dto.ExaminationId;
            entity.CertificateType = dto.CertificateType;
            entity.Diagnosis = dto.Diagnosis;
            entity.Recommendations = dto.Recommendations;
            entity.Notes = dto.Notes;
            entity.ValidFrom = dto.ValidFrom;
            entity.ValidTo = dto.ValidTo;
            entity.SickLeaveDays = dto.SickLeaveDays;
            await _context.SaveChangesAsync(ct);
            // SaveChangesAsync has given the new entity its Id by this point, and reading it back
            // includes Patient so PatientName is filled in.
            return await GetByIdAsync(entity.Id, ct);
        } catch (Exception ex) { return OperationResult<MedicalCertificateDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Sets Issued whatever the current status is, and records ModifiedAt.
    /// </summary>
    public async Task<OperationResult> IssueAsync(Guid id, CancellationToken ct = default)
    {
        try {
            var c = await _context.Set<MedicalCertificate>().FindAsync([id], ct);
            if (c is null) { var r = new OperationResult(); r.AddNotFoundError("Certificate"); return r; }
            c.Status = MedicalCertificateStatus.Issued;
            c.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        } catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Sets Revoked whatever the current status is, and records ModifiedAt.
    /// </summary>
    public async Task<OperationResult> RevokeAsync(Guid id, CancellationToken ct = default)
    {
        try {
            var c = await _context.Set<MedicalCertificate>().FindAsync([id], ct);
            if (c is null) { var r = new OperationResult(); r.AddNotFoundError("Certificate"); return r; }
            c.Status = MedicalCertificateStatus.Revoked;
            c.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        } catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Soft delete: the row stays in the table, but the read methods skip it from then on.
    /// </summary>
    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try {
            var c = await _context.Set<MedicalCertificate>().FindAsync([id], ct);
            if (c is null) { var r = new OperationResult(); r.AddNotFoundError("Certificate"); return r; }
            c.IsDeleted = true; c.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        } catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Copies the entity to its DTO. PatientName becomes an empty string when Patient was not
    /// loaded.
    /// </summary>
    private static MedicalCertificateDto MapCert(MedicalCertificate c) => new()
    {
        Id = c.Id, PatientId = c.PatientId, PatientName = c.Patient?.Name ?? "",
        CertificateType = c.CertificateType, Status = c.Status,
        CertificateNumber = c.CertificateNumber, IssueDate = c.IssueDate,
        ValidFrom = c.ValidFrom, ValidTo = c.ValidTo,
        Diagnosis = c.Diagnosis, Recommendations = c.Recommendations,
        Notes = c.Notes, SickLeaveDays = c.SickLeaveDays
    };
}

public class ChronicDiseaseRegistryService : IChronicDiseaseRegistryService
{
    /// <summary>
    /// Set once by the constructor and used for every query and save in this service.
    /// </summary>
    private readonly ServerDbContext _context;
    public ChronicDiseaseRegistryService(ServerDbContext context) { _context = context; }

    /// <summary>
    /// Returns the patient's entries that are not deleted, most recent DiagnosisDate first.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try {
            var list = await _context.Set<ChronicDiseaseRegistry>()
                .Include(r => r.Patient)
                .Where(r => r.PatientId == patientId && !r.IsDeleted)
                .OrderByDescending(r => r.DiagnosisDate)
                .Select(r => MapRegistry(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>.Success(list);
        } catch (Exception ex) { return OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Lists active, undeleted entries whose NextReviewDate is earlier than the current UTC time,
    /// earliest first so the longest overdue come first. For example, an entry due yesterday is
    /// listed, one due tomorrow is not, and one with no NextReviewDate never is.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>> GetOverdueReviewsAsync(CancellationToken ct = default)
    {
        try {
            var list = await _context.Set<ChronicDiseaseRegistry>()
                .Include(r => r.Patient)
                .Where(r => !r.IsDeleted && r.Status == RegistryStatus.Active
                         && r.NextReviewDate.HasValue && r.NextReviewDate.Value < DateTime.UtcNow)
                .OrderBy(r => r.NextReviewDate)
                .Select(r => MapRegistry(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>.Success(list);
        } catch (Exception ex) { return OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ChronicDiseaseRegistryDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try {
            var r = await _context.Set<ChronicDiseaseRegistry>()
                .Include(x => x.Patient)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            // Missing and soft-deleted entries both come back as a not-found error named
            // "Registry".
            if (r is null) { var res = new OperationResult<ChronicDiseaseRegistryDto>(); res.AddNotFoundError("Registry"); return res; }
            return OperationResult<ChronicDiseaseRegistryDto>.Success(MapRegistry(r));
        } catch (Exception ex) { return OperationResult<ChronicDiseaseRegistryDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ChronicDiseaseRegistryDto>> CreateOrUpdateAsync(ChronicDiseaseRegistryCreateUpdateDto dto, CancellationToken ct = default)
    {
        try {
            ChronicDiseaseRegistry entity;
            // An unknown dto.Id throws, and the catch below turns that into a failure with the
            // message "Not found".
            if (dto.Id.HasValue) {
                entity = await _context.Set<ChronicDiseaseRegistry>().FindAsync([dto.Id.Value], ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            } else {
                // New entries start Active. PatientId is set only here, so an update ignores
                // dto.PatientId. LastReviewDate is not set anywhere in this method.
                entity = new ChronicDiseaseRegistry { PatientId = dto.PatientId, Status = RegistryStatus.Active };
                _context.Set<ChronicDiseaseRegistry>().Add(entity);
            }
            // These fields are overwritten from the DTO on both create and update.
            entity.DiseaseName = dto.DiseaseName;
            entity.IcdCode = dto.IcdCode;
            entity.DiagnosisDate = dto.DiagnosisDate;
            entity.CurrentMedications = dto.CurrentMedications;
            entity.NextReviewDate = dto.NextReviewDate;
            entity.ControlLevel = dto.ControlLevel;
            entity.Notes = dto.Notes;
            await _context.SaveChangesAsync(ct);
            // Reads the saved entry back so the DTO includes the patient's name.
            return await GetByIdAsync(entity.Id, ct);
        } catch (Exception ex) { return OperationResult<ChronicDiseaseRegistryDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try {
            var r = await _context.Set<ChronicDiseaseRegistry>().FindAsync([id], ct);
            if (r is null) { var res = new OperationResult(); res.AddNotFoundError("Registry"); return res; }
            // Soft delete. The entry also drops out of GetOverdueReviewsAsync, which filters on
            // IsDeleted.
            r.IsDeleted = true; r.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        } catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Copies the entity to its DTO, including LastReviewDate. PatientName becomes an empty string
    /// when Patient was not loaded.
    /// </summary>
    private static ChronicDiseaseRegistryDto MapRegistry(ChronicDiseaseRegistry r) => new()
    {
        Id = r.Id, PatientId = r.PatientId, PatientName = r.Patient?.Name ?? "",
        DiseaseName = r.DiseaseName, IcdCode = r.IcdCode, DiagnosisDate = r.DiagnosisDate,
        Status = r.Status, CurrentMedications = r.CurrentMedications,
        LastReviewDate = r.LastReviewDate, NextReviewDate = r.NextReviewDate,
        ControlLevel = r.ControlLevel, Notes = r.Notes
    };
}
