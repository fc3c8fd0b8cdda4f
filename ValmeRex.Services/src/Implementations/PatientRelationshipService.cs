/*
 * Wraps relationship repository calls in OperationResult values for reading, creating, updating
 * and deleting links between two patients, and turns any exception into a failure result carrying
 * its message. Create and update check in a fixed order before writing: self-link, enum range,
 * existence of both patients (create only), then duplicates. When a saved link is flagged primary
 * guardian, the same patient's other guardian links lose that flag afterwards. The link is then
 * reloaded with its patients so the returned DTO can carry both names.
 */
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class PatientRelationshipService : IPatientRelationshipService
{
    /// <summary>
    /// Source of relationship rows, used by reads, writes and the primary-guardian clearing step.
    /// </summary>
    private readonly IPatientRelationshipRepository _relationshipRepository;
    /// <summary>
    /// Used only by CreateRelationshipAsync, to confirm that both patient ids exist.
    /// </summary>
    private readonly IPatientRepository _patientRepository;

    public PatientRelationshipService(
        IPatientRelationshipRepository relationshipRepository,
        IPatientRepository patientRepository)
    {
        _relationshipRepository = relationshipRepository;
        _patientRepository = patientRepository;
    }

    /// <summary>
    /// An empty set is a success with no items; Select is deferred, so MapToDto runs only when the
    /// caller enumerates the returned sequence.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientRelationshipDto>>> GetRelationshipsByPatientAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var items = await _relationshipRepository.GetRelationshipsByPatientAsync(patientId, cancellationToken);
            return OperationResult<IEnumerable<PatientRelationshipDto>>.Success(items.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientRelationshipDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Reads the guardian subset chosen by the repository; ClearOtherPrimaryGuardiansAsync relies
    /// on the same query.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientRelationshipDto>>> GetGuardianRelationshipsByPatientAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var items = await _relationshipRepository.GetGuardianRelationshipsByPatientAsync(patientId, cancellationToken);
            return OperationResult<IEnumerable<PatientRelationshipDto>>.Success(items.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientRelationshipDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientRelationshipDto>> GetRelationshipByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Loads the link with its patient navigations so MapToDto can fill both names.
            var relationship = await _relationshipRepository.GetRelationshipWithPatientsAsync(id, cancellationToken);
            if (relationship == null)
            {
                // A missing row is reported through AddNotFoundError instead of Failure with a
                // message.
                var notFound = new OperationResult<PatientRelationshipDto>();
                notFound.AddNotFoundError("PatientRelationship");
                return notFound;
            }

            return OperationResult<PatientRelationshipDto>.Success(MapToDto(relationship));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientRelationshipDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientRelationshipDto>> CreateRelationshipAsync(
        PatientRelationshipCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Rejects a self-link before any database call; when both ids are equal nothing is
            // read.
            if (dto.PatientId == dto.RelatedPatientId)
                return OperationResult<PatientRelationshipDto>.Failure("A patient cannot be related to themselves.");

            // dto.RelationshipType is an int, and the cast further down would accept any integer,
            // such as 999, as an enum value; IsDefined keeps only declared members.
            if (!Enum.IsDefined(typeof(Data.Models.RelationshipType), dto.RelationshipType))
                return OperationResult<PatientRelationshipDto>.Failure("Invalid relationship type.");

            // Both lookups run even when the first fails, and one message covers either missing
            // id.
            var patientExists = await _patientRepository.ExistsAsync(dto.PatientId, cancellationToken);
            var relatedPatientExists = await _patientRepository.ExistsAsync(dto.RelatedPatientId, cancellationToken);
            if (!patientExists || !relatedPatientExists)
                return OperationResult<PatientRelationshipDto>.Failure("Patient or related patient not found.");

            var relationshipType = (Data.Models.RelationshipType)dto.RelationshipType;

            // Update passes its own id in this slot; create has no row yet, so it passes null.
            var duplicate = await _relationshipRepository.RelationshipExistsAsync(
                dto.PatientId,
                dto.RelatedPatientId,
                relationshipType,
                null,
                cancellationToken);

            if (duplicate)
                return OperationResult<PatientRelationshipDto>.Failure("This relationship already exists.");

            // Notes are trimmed, and null notes stay null through the ?. operator.
            var entity = new Data.Models.PatientRelationship
            {
                PatientId = dto.PatientId,
                RelatedPatientId = dto.RelatedPatientId,
                RelationshipType = relationshipType,
                IsPrimaryGuardian = dto.IsPrimaryGuardian,
                Notes = dto.Notes?.Trim()
            };

            // After the add, entity.Id is used as the new row's id, both to exclude it when
            // clearing and to reload it.
            await _relationshipRepository.AddAsync(entity, cancellationToken);

            // Clearing runs after the add so the new row can be excluded by id; it keeps its flag
            // while the patient's other primary guardian links are set to false.
            if (entity.IsPrimaryGuardian)
                await ClearOtherPrimaryGuardiansAsync(entity.PatientId, entity.Id, cancellationToken);

            // If the reload returns null, the in-memory entity is mapped instead, and its patient
            // names may come out null.
            var created = await _relationshipRepository.GetRelationshipWithPatientsAsync(entity.Id, cancellationToken) ?? entity;
            return OperationResult<PatientRelationshipDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientRelationshipDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PatientRelationshipDto>> UpdateRelationshipAsync(
        PatientRelationshipCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The create/update DTO carries a nullable Id, which update requires.
            if (!dto.Id.HasValue)
                return OperationResult<PatientRelationshipDto>.Failure("Relationship ID is required for update.");

            if (dto.PatientId == dto.RelatedPatientId)
                return OperationResult<PatientRelationshipDto>.Failure("A patient cannot be related to themselves.");

            if (!Enum.IsDefined(typeof(Data.Models.RelationshipType), dto.RelationshipType))
                return OperationResult<PatientRelationshipDto>.Failure("Invalid relationship type.");

            // Loads the plain row, which is edited and saved here and then reloaded with its
            // patients for the response.
            var relationship = await _relationshipRepository.GetByIdAsync(dto.Id.Value, cancellationToken);
            if (relationship == null)
            {
                var notFound = new OperationResult<PatientRelationshipDto>();
                notFound.AddNotFoundError("PatientRelationship");
                return notFound;
            }

            var relationshipType = (Data.Models.RelationshipType)dto.RelationshipType;

            // Passing dto.Id keeps the row being edited from counting as its own duplicate when it
            // is saved unchanged.
            var duplicate = await _relationshipRepository.RelationshipExistsAsync(
                dto.PatientId,
                dto.RelatedPatientId,
                relationshipType,
                dto.Id,
                cancellationToken);

            if (duplicate)
                return OperationResult<PatientRelationshipDto>.Failure("This relationship already exists.");

            // Both patient ids may change, so a link can be moved to other patients.
            relationship.PatientId = dto.PatientId;
            relationship.RelatedPatientId = dto.RelatedPatientId;
            relationship.RelationshipType = relationshipType;
            relationship.IsPrimaryGuardian = dto.IsPrimaryGuardian;
            relationship.Notes = dto.Notes?.Trim();

            await _relationshipRepository.UpdateAsync(relationship, cancellationToken);

            // Uses the new PatientId, so when a link moves, the primaries cleared are those of the
            // new patient; the old patient's links stay as they are.
            if (relationship.IsPrimaryGuardian)
                await ClearOtherPrimaryGuardiansAsync(relationship.PatientId, relationship.Id, cancellationToken);

            var updated = await _relationshipRepository.GetRelationshipWithPatientsAsync(relationship.Id, cancellationToken) ?? relationship;
            return OperationResult<PatientRelationshipDto>.Success(MapToDto(updated));
        }
        catch (Exception ex)
        {
            return OperationResult<PatientRelationshipDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteRelationshipAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The existence check gives a not-found result before DeleteAsync is ever called.
            var exists = await _relationshipRepository.ExistsAsync(id, cancellationToken);
            if (!exists)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("PatientRelationship");
                return notFound;
            }

            await _relationshipRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sets IsPrimaryGuardian to false on each primary guardian link of the patient other than
    /// currentRelationshipId, saving each one separately; with links A (primary), B (primary) and
    /// C, and B current, only A is updated.
    /// </summary>
    private async Task ClearOtherPrimaryGuardiansAsync(Guid patientId, Guid currentRelationshipId, CancellationToken cancellationToken)
    {
        var relationships = await _relationshipRepository.GetGuardianRelationshipsByPatientAsync(patientId, cancellationToken);

        foreach (var relationship in relationships.Where(r => r.Id != currentRelationshipId && r.IsPrimaryGuardian))
        {
            relationship.IsPrimaryGuardian = false;
            await _relationshipRepository.UpdateAsync(relationship, cancellationToken);
        }
    }

    /// <summary>
    /// The names come from the Patient and RelatedPatient navigations and are null when these were
    /// not loaded; the type is sent both as its int value and as its enum name.
    /// </summary>
    private static PatientRelationshipDto MapToDto(Data.Models.PatientRelationship relationship)
    {
        return new PatientRelationshipDto
        {
            Id = relationship.Id,
            PatientId = relationship.PatientId,
            PatientName = relationship.Patient?.Name,
            RelatedPatientId = relationship.RelatedPatientId,
            RelatedPatientName = relationship.RelatedPatient?.Name,
            RelationshipType = (int)relationship.RelationshipType,
            RelationshipTypeName = relationship.RelationshipType.ToString(),
            IsPrimaryGuardian = relationship.IsPrimaryGuardian,
            Notes = relationship.Notes
        };
    }
}
