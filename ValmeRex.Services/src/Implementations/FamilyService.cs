/*
 * Manages family groups of clinic patients and their memberships, and wraps every outcome in an
 * OperationResult rather than letting exceptions escape. Reads go through the repositories'
 * Query() with eager loading of the primary contact and of each member's patient. Each create or
 * update reloads the saved row, either through GetGroupByIdAsync or a fresh member query, so
 * callers get the stored state mapped to DTOs. Any exception inside these methods becomes a
 * failure carrying only the exception message. Two private mappers flatten entities into DTOs and
 * tolerate navigation properties that were not loaded.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class FamilyService : IFamilyService
{
    private readonly IRepository<FamilyGroup> _groupRepo;
    private readonly IRepository<FamilyMember> _memberRepo;
    private readonly ClinicDbContext _context;

    public FamilyService(IRepository<FamilyGroup> groupRepo, IRepository<FamilyMember> memberRepo, ClinicDbContext context)
    {
        _groupRepo = groupRepo;
        _memberRepo = memberRepo;
        _context = context;
    }

    /// <summary>
    /// Loads every group sorted by FamilyName, with members' patients included so the mapper can
    /// fill PatientName for each member.
    /// </summary>
    public async Task<OperationResult<IEnumerable<FamilyGroupDto>>> GetAllGroupsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var groups = await _groupRepo.Query()
                .Include(g => g.PrimaryContactPatient)
                .Include(g => g.Members).ThenInclude(m => m.Patient)
                .OrderBy(g => g.FamilyName)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<FamilyGroupDto>>.Success(groups.Select(MapGroupToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<FamilyGroupDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FamilyGroupDto>> GetGroupByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var group = await _groupRepo.Query()
                .Include(g => g.PrimaryContactPatient)
                .Include(g => g.Members).ThenInclude(m => m.Patient)
                .FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
            // A missing id is reported as a failure result, not as an exception.
            if (group == null) return OperationResult<FamilyGroupDto>.Failure("Family group not found");
            return OperationResult<FamilyGroupDto>.Success(MapGroupToDto(group));
        }
        catch (Exception ex) { return OperationResult<FamilyGroupDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Finds the patient's membership row, then delegates to GetGroupByIdAsync so the returned
    /// group has the same includes as a direct lookup. If a patient has rows in several groups,
    /// FirstOrDefaultAsync has no ordering, so which group is returned is not fixed.
    /// </summary>
    public async Task<OperationResult<FamilyGroupDto>> GetGroupByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var member = await _memberRepo.Query()
                .Include(m => m.FamilyGroup)
                .FirstOrDefaultAsync(m => m.PatientId == patientId, cancellationToken);
            if (member == null) return OperationResult<FamilyGroupDto>.Failure("Patient not in any family group");
            return await GetGroupByIdAsync(member.FamilyGroupId, cancellationToken);
        }
        catch (Exception ex) { return OperationResult<FamilyGroupDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FamilyGroupDto>> CreateGroupAsync(FamilyGroupCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null FamilyName makes Trim() throw, and the catch below turns that into a failure
            // result. A null Notes stays null.
            var entity = new FamilyGroup
            {
                FamilyName = dto.FamilyName.Trim(),
                PrimaryContactPatientId = dto.PrimaryContactPatientId,
                Notes = dto.Notes?.Trim()
            };
            await _groupRepo.AddAsync(entity, cancellationToken);
            // Reloads by entity.Id after the add so the result carries the primary contact's name
            // and the member list, matching what GetGroupByIdAsync returns elsewhere.
            return await GetGroupByIdAsync(entity.Id, cancellationToken);
        }
        catch (Exception ex) { return OperationResult<FamilyGroupDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FamilyGroupDto>> UpdateGroupAsync(Guid id, FamilyGroupCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _groupRepo.Query().FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
            if (entity == null) return OperationResult<FamilyGroupDto>.Failure("Not found");
            // All three fields are overwritten from the DTO, so a null Notes clears any existing
            // notes.
            entity.FamilyName = dto.FamilyName.Trim();
            entity.PrimaryContactPatientId = dto.PrimaryContactPatientId;
            entity.Notes = dto.Notes?.Trim();
            await _groupRepo.UpdateAsync(entity, cancellationToken);
            return await GetGroupByIdAsync(id, cancellationToken);
        }
        catch (Exception ex) { return OperationResult<FamilyGroupDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteGroupAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Any exception the repository raises during the delete is returned as a failure with its
        // message.
        try { await _groupRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<FamilyMemberDto>> AddMemberAsync(FamilyMemberCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = new FamilyMember
            {
                FamilyGroupId = dto.FamilyGroupId,
                PatientId = dto.PatientId,
                Relationship = Enum.TryParse<FamilyRelationship>(dto.Relationship, out var rel) ? rel : FamilyRelationship.Other,
                IsEmergencyContact = dto.IsEmergencyContact,
                Notes = dto.Notes?.Trim()
            };
            await _memberRepo.AddAsync(entity, cancellationToken);
            // Re-queries with Patient included so PatientName can be mapped. The null-forgiving
            // operator assumes the row just added is found.
            var added = await _memberRepo.Query().Include(m => m.Patient).FirstOrDefaultAsync(m => m.Id == entity.Id, cancellationToken);
            return OperationResult<FamilyMemberDto>.Success(MapMemberToDto(added!));
        }
        catch (Exception ex) { return OperationResult<FamilyMemberDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FamilyMemberDto>> UpdateMemberAsync(Guid memberId, FamilyMemberCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _memberRepo.Query().FirstOrDefaultAsync(m => m.Id == memberId, cancellationToken);
            if (entity == null) return OperationResult<FamilyMemberDto>.Failure("Member not found");
            // Unlike AddMemberAsync, an unparseable relationship keeps the current value instead
            // of becoming Other. FamilyGroupId and PatientId in the DTO are not applied on update.
            entity.Relationship = Enum.TryParse<FamilyRelationship>(dto.Relationship, out var rel) ? rel : entity.Relationship;
            entity.IsEmergencyContact = dto.IsEmergencyContact;
            entity.Notes = dto.Notes?.Trim();
            await _memberRepo.UpdateAsync(entity, cancellationToken);
            var updated = await _memberRepo.Query().Include(m => m.Patient).FirstOrDefaultAsync(m => m.Id == memberId, cancellationToken);
            return OperationResult<FamilyMemberDto>.Success(MapMemberToDto(updated!));
        }
        catch (Exception ex) { return OperationResult<FamilyMemberDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> RemoveMemberAsync(Guid memberId, CancellationToken cancellationToken = default)
    {
        try { await _memberRepo.DeleteAsync(memberId, cancellationToken); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Members maps to an empty list when the collection is null. PrimaryContactName is null when
    /// there is no contact or it was not loaded.
    /// </summary>
    private static FamilyGroupDto MapGroupToDto(FamilyGroup g) => new()
    {
        Id = g.Id, FamilyName = g.FamilyName, PrimaryContactPatientId = g.PrimaryContactPatientId,
        PrimaryContactName = g.PrimaryContactPatient?.Name, Notes = g.Notes,
        Members = g.Members?.Select(MapMemberToDto).ToList() ?? new()
    };

    /// <summary>
    /// Relationship is written as the enum's ToString(). A numeric value accepted by TryParse that
    /// is not a defined member therefore comes out as its digits.
    /// </summary>
    private static FamilyMemberDto MapMemberToDto(FamilyMember m) => new()
    {
        Id = m.Id, FamilyGroupId = m.FamilyGroupId, PatientId = m.PatientId,
        PatientName = m.Patient?.Name, Relationship = m.Relationship.ToString(),
        IsEmergencyContact = m.IsEmergencyContact, Notes = m.Notes
    };
}
