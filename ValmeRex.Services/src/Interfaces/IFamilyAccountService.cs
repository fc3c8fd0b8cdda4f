/*
 * Declares the billing contract for family accounts and their members. Accounts are listed,
 * fetched, upserted or deleted, and members are added from a create DTO or removed by member id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Marked for remote access at the Billing level.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IFamilyAccountService
{
    Task<OperationResult<IEnumerable<FamilyAccountDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<FamilyAccountDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<FamilyAccountDto>> CreateOrUpdateAsync(FamilyAccountCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Adding a member takes no account id argument, so the account link can only come from the
    /// DTO.
    /// </summary>
    Task<OperationResult<FamilyAccountMemberDto>> AddMemberAsync(FamilyAccountMemberCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> RemoveMemberAsync(Guid memberId, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
