/*
 * Declares the contract for family groups and their members. Groups are listed, fetched by id or
 * by patient id, created, updated and deleted, and members are added, updated and removed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Carries no RemoteService attribute, unlike IFamilyAccountService.
/// </summary>
public interface IFamilyService
{
    Task<OperationResult<IEnumerable<FamilyGroupDto>>> GetAllGroupsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<FamilyGroupDto>> GetGroupByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lookup by patient id returns a single group DTO, not a list.
    /// </summary>
    Task<OperationResult<FamilyGroupDto>> GetGroupByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<FamilyGroupDto>> CreateGroupAsync(FamilyGroupCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<FamilyGroupDto>> UpdateGroupAsync(Guid id, FamilyGroupCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteGroupAsync(Guid id, CancellationToken cancellationToken = default);

    Task<OperationResult<FamilyMemberDto>> AddMemberAsync(FamilyMemberCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Member update and removal use the member's own id, not the group id.
    /// </summary>
    Task<OperationResult<FamilyMemberDto>> UpdateMemberAsync(Guid memberId, FamilyMemberCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> RemoveMemberAsync(Guid memberId, CancellationToken cancellationToken = default);
}
