/*
 * Reads and creates clinical document records for patients through a generic repository, and maps
 * each entity to a DTO. Every public method catches any exception and returns a failed
 * OperationResult that carries the exception message instead of throwing. Both reads include
 * Patient and GeneratedByEmployee so that MapToDto can fill in the patient and employee names.
 */
using System.Linq.Expressions;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using Microsoft.EntityFrameworkCore;
namespace ValmeRex.Services.Implementations;
public class CcdaDocumentService : ICcdaDocumentService
{
    private readonly IRepository<CcdaDocument> _repository;
    public CcdaDocumentService(IRepository<CcdaDocument> repository)
    {
        _repository = repository;
    }
    public async Task<OperationResult<IEnumerable<CcdaDocumentDto>>> GetPatientDocumentsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // An empty patientId turns the filter off, so this returns documents for every
            // patient, ordered newest GeneratedDate first.
            var entities = await _repository.Query()
                .Include(e => e.Patient).Include(e => e.GeneratedByEmployee)
                .Where(e => patientId == Guid.Empty || e.PatientId == patientId)
                .OrderByDescending(e => e.GeneratedDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CcdaDocumentDto>>.Success(entities.Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CcdaDocumentDto>>.Failure(ex.Message); }
    }
    public async Task<OperationResult<CcdaDocumentDto>> GetDocumentByIdAsync(Guid id, CancellationToken ct = default)
    {
        try 
        {
            var entity = await _repository.Query()
                .Include(x => x.Patient).Include(x => x.GeneratedByEmployee)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
            // A missing id gives a result with a not-found error rather than Failure, so callers
            // can tell an absent document from an exception.
            if (entity is null) { var r = new OperationResult<CcdaDocumentDto>(); r.AddNotFoundError("CcdaDocument"); return r; }
            
            return OperationResult<CcdaDocumentDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<CcdaDocumentDto>.Failure(ex.Message); }
    }
    public async Task<OperationResult<CcdaDocumentDto>> GenerateDocumentAsync(CcdaDocumentDto dto, CancellationToken ct = default)
    {
        try
        {
            // GeneratedDate is always stamped with the current UTC time, whatever the DTO holds.
            // FileSizeBytes, WasTransmitted and TransmittedDate are not copied, so a new row keeps
            // the entity's defaults for them.
            var entity = new CcdaDocument 
            { 
                PatientId = dto.PatientId, 
                GeneratedByEmployeeId = dto.GeneratedByEmployeeId, 
                DocumentType = dto.DocumentType,
                DocumentId = dto.DocumentId ?? Guid.NewGuid().ToString("N")[..12],
                Purpose = dto.Purpose,
                GeneratedDate = DateTime.UtcNow,
                RecipientName = dto.RecipientName,
                RecipientOrganization = dto.RecipientOrganization,
                StoragePath = dto.StoragePath,
                Notes = dto.Notes
            };
            // The returned DTO is built from the entity that AddAsync hands back, not from the
            // input DTO.
            return OperationResult<CcdaDocumentDto>.Success(MapToDto(await _repository.AddAsync(entity, ct)));
        }
        catch (Exception ex) { return OperationResult<CcdaDocumentDto>.Failure(ex.Message); }
    }
    public async Task<OperationResult> DeleteDocumentAsync(Guid id, CancellationToken ct = default)
    {
        try { await _repository.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
    /// <summary>
    /// The names use null-conditional access, so an entity loaded without its navigation properties
    /// maps with null names instead of throwing.
    /// </summary>
    private static CcdaDocumentDto MapToDto(CcdaDocument e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
        GeneratedByEmployeeId = e.GeneratedByEmployeeId, GeneratedByName = e.GeneratedByEmployee?.Name,
        DocumentType = e.DocumentType, DocumentId = e.DocumentId, Purpose = e.Purpose,
        GeneratedDate = e.GeneratedDate, RecipientName = e.RecipientName,
        RecipientOrganization = e.RecipientOrganization, StoragePath = e.StoragePath,
        FileSizeBytes = e.FileSizeBytes, WasTransmitted = e.WasTransmitted,
        TransmittedDate = e.TransmittedDate, Notes = e.Notes
    };
}
