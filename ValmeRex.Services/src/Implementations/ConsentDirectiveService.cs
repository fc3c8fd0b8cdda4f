/*
 * Reads, creates, updates and revokes a patient's consent directives through one repository, and
 * turns each entity into a ConsentDirectiveDto with MapToDto. The read paths eager-load the
 * patient and each actor's employee so that the mapper can fill in display names. Create and
 * update copy fields from the DTO and use the same fallback for a blank scope. Every public method
 * catches any exception and returns it as a failed OperationResult that carries only the message.
 * An unknown id gives a not-found error rather than an exception.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Manages patient consent directives and their actors.
/// </summary>
public class ConsentDirectiveService : IConsentDirectiveService
{
    private readonly IRepository<ConsentDirective> _repository;

    public ConsentDirectiveService(IRepository<ConsentDirective> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<ConsentDirectiveDto>>> GetPatientConsentsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Actors are loaded with their Employee so that MapToDto can set EmployeeName. Results
            // come back with the newest ProvisionStart first, and a patient with no directives
            // gets a successful empty sequence.
            var compiled = await _repository.Query()
                .Include(e => e.Patient)
                .Include(e => e.Actors).ThenInclude(a => a.Employee)
                .Where(e => e.PatientId == patientId)
                .OrderByDescending(e => e.ProvisionStart)
                .ToListAsync(ct);

            // Select is deferred, so MapToDto runs when the caller enumerates the result, after
            // this try block has already returned.
            return OperationResult<IEnumerable<ConsentDirectiveDto>>.Success(compiled.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ConsentDirectiveDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ConsentDirectiveDto>> GetConsentByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.Query()
                .Include(x => x.Patient)
                .Include(x => x.Actors).ThenInclude(a => a.Employee)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            // An unknown id is reported as a not-found result, not as an exception.
            if (entity == null)
            {
                var notFound = new OperationResult<ConsentDirectiveDto>();
                notFound.AddNotFoundError("ConsentDirective");
                return notFound;
            }

            return OperationResult<ConsentDirectiveDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentDirectiveDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ConsentDirectiveDto>> CreateConsentAsync(ConsentDirectiveDto dto, CancellationToken ct = default)
    {
        try
        {
            // A new directive always starts as Active, whatever dto.Status holds. A blank or
            // whitespace Scope falls back to "patient-privacy". A ProvisionStart left at
            // default(DateTime) is replaced by the current UTC time. A null Actors list becomes an
            // empty list, and actor Ids are not copied from the DTO.
            var entity = new ConsentDirective
            {
                PatientId = dto.PatientId,
                Status = ConsentDirectiveStatus.Active,
                ConsentType = dto.ConsentType,
                Scope = string.IsNullOrWhiteSpace(dto.Scope) ? "patient-privacy" : dto.Scope,
                PolicyUri = dto.PolicyUri,
                ProvisionStart = dto.ProvisionStart == default ? DateTime.UtcNow : dto.ProvisionStart,
                ProvisionEnd = dto.ProvisionEnd,
                IsPermit = dto.IsPermit,
                DataCategory = dto.DataCategory,
                Purpose = dto.Purpose,
                Notes = dto.Notes,
                Actors = dto.Actors?.Select(a => new ConsentDirectiveActor
                {
                    EmployeeId = a.EmployeeId,
                    RoleName = a.RoleName,
                    OrganizationName = a.OrganizationName
                }).ToList() ?? new List<ConsentDirectiveActor>()
            };

            var saved = await _repository.AddAsync(entity, ct);
            // The DTO is mapped from the saved entity, so PatientName and EmployeeName stay null
            // unless those navigations are populated on it.
            return OperationResult<ConsentDirectiveDto>.Success(MapToDto(saved));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentDirectiveDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ConsentDirectiveDto>> UpdateConsentAsync(Guid id, ConsentDirectiveDto dto, CancellationToken ct = default)
    {
        try
        {
            // This load does not use the Include calls that the getters use, so the returned DTO
            // carries names only if the repository populates those navigations.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<ConsentDirectiveDto>();
                notFound.AddNotFoundError("ConsentDirective");
                return notFound;
            }

            // PatientId, ConsentType, ProvisionStart and Actors stay unchanged. Status is copied
            // from the DTO as given.
            entity.Status = dto.Status;
            // This is the same blank-scope fallback as on create, so clearing Scope resets it to
            // "patient-privacy" instead of storing an empty value.
            entity.Scope = string.IsNullOrWhiteSpace(dto.Scope) ? "patient-privacy" : dto.Scope;
            entity.PolicyUri = dto.PolicyUri;
            entity.ProvisionEnd = dto.ProvisionEnd;
            entity.IsPermit = dto.IsPermit;
            entity.DataCategory = dto.DataCategory;
            entity.Purpose = dto.Purpose;
            entity.Notes = dto.Notes;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, ct);
            return OperationResult<ConsentDirectiveDto>.Success(MapToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentDirectiveDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> RevokeConsentAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("ConsentDirective");
                return notFound;
            }

            // Revocation keeps the record and changes only its status, so the directive still
            // appears in GetPatientConsentsAsync.
            entity.Status = ConsentDirectiveStatus.Revoked;
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Null navigations map to null names, and a null Actors collection maps to an empty list, so
    /// callers never receive null Actors.
    /// </summary>
    private static ConsentDirectiveDto MapToDto(ConsentDirective e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        Status = e.Status,
        ConsentType = e.ConsentType,
        Scope = e.Scope,
        PolicyUri = e.PolicyUri,
        ProvisionStart = e.ProvisionStart,
        ProvisionEnd = e.ProvisionEnd,
        IsPermit = e.IsPermit,
        DataCategory = e.DataCategory,
        Purpose = e.Purpose,
        Notes = e.Notes,
        Actors = e.Actors?.Select(a => new ConsentDirectiveActorDto
        {
            Id = a.Id,
            ConsentDirectiveId = a.ConsentDirectiveId,
            EmployeeId = a.EmployeeId,
            EmployeeName = a.Employee?.Name,
            RoleName = a.RoleName,
            OrganizationName = a.OrganizationName
        }).ToList() ?? new List<ConsentDirectiveActorDto>()
    };
}
