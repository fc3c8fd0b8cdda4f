/*
 * Reads, creates, updates and deletes imaging studies through the generic ImagingStudy repository,
 * and returns each outcome as an OperationResult instead of throwing. The read methods eager-load
 * the patient, employee and attachment data with Include, so the shared MapStudyToDto can fill in
 * display names and the attachment count. Create and update build or change the entity from a DTO,
 * save it through the repository, and map that same entity back. Every public method catches
 * exceptions and turns the exception message into a failure result.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class MedicalImagingService : IMedicalImagingService
{
    private readonly IRepository<ImagingStudy> _repository;
    private readonly ClinicDbContext _context;

    public MedicalImagingService(
        IRepository<ImagingStudy> repository,
        ClinicDbContext context)
    {
        _repository = repository;
        _context = context;
    }

    /// <summary>
    /// Returns the patient's studies newest first by OrderedDate. ReportedByEmployee is not
    /// included here, unlike in GetStudyByIdAsync, so MapStudyToDto's ?. gives a null
    /// ReportedByName when that navigation is not loaded.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ImagingStudyDto>>> GetPatientStudiesAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var studies = await _repository.Query()
                .Include(s => s.Patient)
                .Include(s => s.OrderedByEmployee)
                .Include(s => s.Attachments)
                .Where(s => s.PatientId == patientId)
                .OrderByDescending(s => s.OrderedDate)
                .ToListAsync(cancellationToken);

            // ToListAsync has already materialized the list, so the deferred Select only does
            // in-memory mapping, and that mapping runs when the caller enumerates the result.
            return OperationResult<IEnumerable<ImagingStudyDto>>.Success(
                studies.Select(MapStudyToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ImagingStudyDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ImagingStudyDto>> GetStudyByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var study = await _repository.Query()
                .Include(s => s.Patient)
                .Include(s => s.OrderedByEmployee)
                .Include(s => s.ReportedByEmployee)
                .Include(s => s.Attachments)
                .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

            // A missing id is reported through AddNotFoundError on an empty result rather than
            // through Failure with a message.
            if (study == null)
            {
                var result = new OperationResult<ImagingStudyDto>();
                result.AddNotFoundError("ImagingStudy");
                return result;
            }

            return OperationResult<ImagingStudyDto>.Success(MapStudyToDto(study));
        }
        catch (Exception ex)
        {
            return OperationResult<ImagingStudyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ImagingStudyDto>> CreateStudyAsync(ImagingStudyDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null or unparseable Status, such as "xyz", falls back to Ordered. An OrderedDate
            // left at default(DateTime) becomes the current UTC time. Findings, Impression and the
            // reporting fields are not copied here; only UpdateStudyAsync writes them.
            var entity = new ImagingStudy
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                OrderedByEmployeeId = dto.OrderedByEmployeeId,
                StudyType = dto.StudyType,
                Modality = dto.Modality,
                BodyPart = dto.BodyPart,
                Description = dto.Description,
                Status = Enum.TryParse<ImagingStudyStatus>(dto.Status, out var s) ? s : ImagingStudyStatus.Ordered,
                OrderedDate = dto.OrderedDate == default ? DateTime.UtcNow : dto.OrderedDate,
                Notes = dto.Notes
            };

            await _repository.AddAsync(entity, cancellationToken);
            // The DTO is mapped from the entity just added. Its navigation properties were not
            // loaded by this method, so the name fields come from MapStudyToDto's null-conditional
            // reads.
            return OperationResult<ImagingStudyDto>.Success(MapStudyToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ImagingStudyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ImagingStudyDto>> UpdateStudyAsync(Guid id, ImagingStudyDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // GetByIdAsync is called without Include, so the returned DTO's name fields and
            // AttachmentCount reflect only what the repository loads.
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var result = new OperationResult<ImagingStudyDto>();
                result.AddNotFoundError("ImagingStudy");
                return result;
            }

            // PatientId, ExaminationId, OrderedByEmployeeId and OrderedDate stay unchanged. Every
            // field assigned below is overwritten with the DTO value as given, so a null in the
            // DTO replaces the stored value.
            entity.StudyType = dto.StudyType;
            entity.Modality = dto.Modality;
            entity.BodyPart = dto.BodyPart;
            entity.Description = dto.Description;
            entity.Findings = dto.Findings;
            entity.Impression = dto.Impression;
            // Unlike creation, an unparseable Status keeps the entity's current status instead of
            // resetting it to Ordered.
            entity.Status = Enum.TryParse<ImagingStudyStatus>(dto.Status, out var s) ? s : entity.Status;
            entity.PerformedDate = dto.PerformedDate;
            entity.ReportedByEmployeeId = dto.ReportedByEmployeeId;
            entity.ReportedDate = dto.ReportedDate;
            entity.Notes = dto.Notes;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<ImagingStudyDto>.Success(MapStudyToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ImagingStudyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteStudyAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // No existence check is made here. How a missing id is handled is up to the
            // repository's DeleteAsync, and any exception it throws becomes a failure result.
            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Shared by all read and write paths. Fields taken from navigations use ?., so an unloaded
    /// Patient, employee or Attachments collection gives null names and an AttachmentCount of 0
    /// instead of throwing. Status is written as the enum member name, which is the same text form
    /// that the create and update paths parse back.
    /// </summary>
    private static ImagingStudyDto MapStudyToDto(ImagingStudy s) => new()
    {
        Id = s.Id,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name,
        ExaminationId = s.ExaminationId,
        OrderedByEmployeeId = s.OrderedByEmployeeId,
        OrderedByName = s.OrderedByEmployee?.Name,
        StudyType = s.StudyType,
        Modality = s.Modality,
        BodyPart = s.BodyPart,
        Description = s.Description,
        Status = s.Status.ToString(),
        OrderedDate = s.OrderedDate,
        PerformedDate = s.PerformedDate,
        AccessionNumber = s.AccessionNumber,
        Findings = s.Findings,
        Impression = s.Impression,
        ReportedByEmployeeId = s.ReportedByEmployeeId,
        ReportedByName = s.ReportedByEmployee?.Name,
        ReportedDate = s.ReportedDate,
        Notes = s.Notes,
        ImageCount = s.ImageCount,
        AttachmentCount = s.Attachments?.Count ?? 0
    };
}
