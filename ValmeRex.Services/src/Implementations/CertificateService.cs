/*
 * Manages medical certificates and their templates over two repositories and returns each outcome
 * as an OperationResult. Certificate reads load the Patient and IssuedByEmployee links so that
 * MapToDto can fill in the display names. Creating a certificate draws a number from the
 * enumeration factory and may take its body text from a template. It then saves the certificate
 * and reads it back with those links loaded. Templates are deactivated rather than removed, and
 * only active ones are listed. Every public method except GenerateCertificateNumberAsync catches
 * any exception and returns Failure with the exception's message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class CertificateService : ICertificateService
{
    private readonly IRepository<MedicalCertificate> _certificateRepository;
    private readonly IRepository<CertificateTemplate> _templateRepository;
    /// <summary>
    /// Used only by GenerateCertificateNumberAsync, which asks it for the next value under the key
    /// "CertificateNumber".
    /// </summary>
    private readonly IEnumerationFactoryRepository _enumerationFactory;

    public CertificateService(
        IRepository<MedicalCertificate> certificateRepository,
        IRepository<CertificateTemplate> templateRepository,
        IEnumerationFactoryRepository enumerationFactory)
    {
        _certificateRepository = certificateRepository;
        _templateRepository = templateRepository;
        _enumerationFactory = enumerationFactory;
    }

    /// <summary>
    /// Returns the patient's certificates, newest IssueDate first. A patient with none still gets
    /// Success with an empty sequence.
    /// </summary>
    public async Task<OperationResult<IEnumerable<MedicalCertificateDto>>> GetCertificatesByPatientAsync(
        Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The Includes load Patient and IssuedByEmployee for MapToDto, which reads them with
            // ?. so that an unloaded link gives a null name instead of an exception.
            var certificates = await _certificateRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.IssuedByEmployee)
                .Where(c => c.PatientId == patientId)
                .OrderByDescending(c => c.IssueDate)
                .ToListAsync(cancellationToken);

            // Select is lazy over the list that was already loaded, so MapToDto runs when the
            // caller enumerates the result, outside this try block.
            return OperationResult<IEnumerable<MedicalCertificateDto>>.Success(
                certificates.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<MedicalCertificateDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicalCertificateDto>> GetCertificateByIdAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var certificate = await _certificateRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.IssuedByEmployee)
                .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

            // A missing id gives a result carrying a not-found error for "MedicalCertificate". It
            // does not go through Failure, so callers can tell not-found apart from an exception.
            if (certificate == null)
            {
                var notFound = new OperationResult<MedicalCertificateDto>();
                notFound.AddNotFoundError("MedicalCertificate");
                return notFound;
            }

            return OperationResult<MedicalCertificateDto>.Success(MapToDto(certificate));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicalCertificateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<MedicalCertificateDto>> CreateCertificateAsync(
        MedicalCertificateCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var content = dto.Content;
            // The template only fills the text when dto.Content is null, empty or whitespace. A
            // TemplateId that matches no template is ignored, and the dto content is kept as it
            // is.
            if (dto.TemplateId.HasValue)
            {
                var template = await _templateRepository.GetByIdAsync(dto.TemplateId.Value, cancellationToken);
                if (template != null && string.IsNullOrWhiteSpace(content))
                    content = template.BodyTemplate;
            }

            // The type string is parsed by enum name, case-sensitively. A null or unknown name
            // falls back to MedicalReport, while a numeric string parses even if no member has
            // that value. IssueDate always comes from the server clock in UTC, never from the dto.
            // Status is not set here and keeps the entity's default.
            var certificate = new MedicalCertificate
            {
                CertificateNumber = await GenerateCertificateNumberAsync(cancellationToken),
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                IssuedByEmployeeId = dto.IssuedByEmployeeId,
                CertificateType = Enum.TryParse<MedicalCertificateType>(dto.Type, out var et) ? et : MedicalCertificateType.MedicalReport,
                IssueDate = DateTime.UtcNow,
                ValidFrom = dto.StartDate,
                ValidTo = dto.EndDate,
                SickLeaveDays = dto.NumberOfDays,
                Diagnosis = dto.Diagnosis?.Trim(),
                Content = content,
                Notes = dto.Notes?.Trim()
            };

            // The returned entity is used only for its Id.
            var created = await _certificateRepository.AddAsync(certificate, cancellationToken);

            // Reads the row back with its links loaded so that the returned DTO has the patient
            // and issuer names. The ! assumes the row that was just added is found.
            var result = await _certificateRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.IssuedByEmployee)
                .FirstOrDefaultAsync(c => c.Id == created.Id, cancellationToken);

            return OperationResult<MedicalCertificateDto>.Success(MapToDto(result!));
        }
        catch (Exception ex)
        {
            return OperationResult<MedicalCertificateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteCertificateAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Checks that the row exists first, so a missing id gives not-found instead of
            // depending on how DeleteAsync behaves.
            var existing = await _certificateRepository.GetByIdAsync(id, cancellationToken);
            if (existing == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("MedicalCertificate");
                return notFound;
            }

            // Certificates are deleted through the repository, unlike templates, which
            // DeleteTemplateAsync only deactivates.
            await _certificateRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<CertificateTemplateDto>>> GetTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only active templates are listed, ordered by Name. Deactivated templates drop out of
            // this list but can still be loaded by id in UpdateTemplateAsync and
            // CreateCertificateAsync.
            var templates = await _templateRepository.Query()
                .Where(t => t.IsActive)
                .OrderBy(t => t.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<CertificateTemplateDto>>.Success(
                templates.Select(MapTemplateToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<CertificateTemplateDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CertificateTemplateDto>> CreateTemplateAsync(
        CertificateTemplateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null Name throws on Trim, and the catch turns that into a Failure result. An
            // unknown type name falls back to Custom. IsActive is always true on creation whatever
            // the dto says, and dto.Id is not copied.
            var template = new CertificateTemplate
            {
                Name = dto.Name.Trim(),
                Type = Enum.TryParse<CertificateType>(dto.Type, out var et) ? et : CertificateType.Custom,
                BodyTemplate = dto.BodyTemplate,
                Language = dto.Language,
                IsDefault = dto.IsDefault,
                IsActive = true
            };

            var created = await _templateRepository.AddAsync(template, cancellationToken);
            return OperationResult<CertificateTemplateDto>.Success(MapTemplateToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<CertificateTemplateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CertificateTemplateDto>> UpdateTemplateAsync(
        CertificateTemplateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The template is found by dto.Id, so the dto must carry the id of an existing
            // template.
            var existing = await _templateRepository.GetByIdAsync(dto.Id, cancellationToken);
            if (existing == null)
            {
                var notFound = new OperationResult<CertificateTemplateDto>();
                notFound.AddNotFoundError("CertificateTemplate");
                return notFound;
            }

            // Every editable field is overwritten from the dto. Because IsActive is taken from the
            // dto too, an update can reactivate a deactivated template or deactivate an active
            // one.
            existing.Name = dto.Name.Trim();
            existing.Type = Enum.TryParse<CertificateType>(dto.Type, out var et) ? et : CertificateType.Custom;
            existing.BodyTemplate = dto.BodyTemplate;
            existing.Language = dto.Language;
            existing.IsDefault = dto.IsDefault;
            existing.IsActive = dto.IsActive;
            existing.ModifiedAt = DateTime.UtcNow;

            await _templateRepository.UpdateAsync(existing, cancellationToken);
            return OperationResult<CertificateTemplateDto>.Success(MapTemplateToDto(existing));
        }
        catch (Exception ex)
        {
            return OperationResult<CertificateTemplateDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteTemplateAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var existing = await _templateRepository.GetByIdAsync(id, cancellationToken);
            if (existing == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("CertificateTemplate");
                return notFound;
            }

            // Soft delete: the row stays and only stops appearing in GetTemplatesAsync.
            // Certificates created earlier keep the text they copied from it.
            existing.IsActive = false;
            existing.ModifiedAt = DateTime.UtcNow;
            await _templateRepository.UpdateAsync(existing, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// This method has no try block, so its exceptions reach the caller. Inside
    /// CreateCertificateAsync they are caught there and returned as Failure.
    /// </summary>
    public async Task<string> GenerateCertificateNumberAsync(CancellationToken cancellationToken = default)
    {
        return await _enumerationFactory.GetNextValueAsync("CertificateNumber", cancellationToken);
    }

    /// <summary>
    /// The type is sent both as its enum name string and as the enum value. Recommendations is
    /// copied even though CreateCertificateAsync never sets it.
    /// </summary>
    private static MedicalCertificateDto MapToDto(MedicalCertificate c) => new()
    {
        Id = c.Id,
        CertificateNumber = c.CertificateNumber,
        PatientId = c.PatientId,
        PatientName = c.Patient?.Name,
        ExaminationId = c.ExaminationId,
        IssuedByEmployeeId = c.IssuedByEmployeeId,
        IssuedByName = c.IssuedByEmployee?.Name,
        Type = c.CertificateType.ToString(),
        CertificateType = c.CertificateType,
        Status = c.Status,
        IssueDate = c.IssueDate,
        StartDate = c.ValidFrom,
        EndDate = c.ValidTo,
        NumberOfDays = c.SickLeaveDays,
        Diagnosis = c.Diagnosis,
        Recommendations = c.Recommendations,
        Content = c.Content,
        Notes = c.Notes
    };

    /// <summary>
    /// ModifiedAt is not mapped, so callers cannot see when a template was last changed or
    /// deactivated.
    /// </summary>
    private static CertificateTemplateDto MapTemplateToDto(CertificateTemplate t) => new()
    {
        Id = t.Id,
        Name = t.Name,
        Type = t.Type.ToString(),
        BodyTemplate = t.BodyTemplate,
        Language = t.Language,
        IsDefault = t.IsDefault,
        IsActive = t.IsActive
    };
}
