/*
 * Reads and writes family accounts and their patient members through the injected ServerDbContext,
 * and returns every outcome wrapped in an OperationResult instead of throwing. Reads load the
 * primary patient and each member's patient, skip soft-deleted accounts, and shape the data
 * through MapFamily, which also drops soft-deleted members. Writes stamp UTC times and save
 * straight away. Deletes only set flags, so rows stay in the table and later reads filter them
 * out.
 */
using System.ComponentModel.DataAnnotations;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class FamilyAccountService : IFamilyAccountService
{
    private readonly ServerDbContext _ctx;

    public FamilyAccountService(ServerDbContext context)
    {
        _ctx = context;
    }

    public async Task<OperationResult<IEnumerable<FamilyAccountDto>>> GetAllAsync(CancellationToken ct = default)
    {
        // Any exception is caught and turned into a Failure that carries only its message. This
        // includes cancellation through ct, and every method below follows the same pattern.
        try
        {
            // MapFamily runs in the final projection, after the includes, so it sees the loaded
            // patients. Results are sorted by AccountName, and an empty table gives a successful
            // empty list.
            IEnumerable<FamilyAccountDto> result = await _ctx
                .Set<FamilyAccount>()
                .Include(a => a.PrimaryPatient)
                .Include(a => a.Members)
                    .ThenInclude(m => m.Patient)
                .Where(a => !a.IsDeleted)
                .OrderBy(a => a.AccountName)
                .Select(a => MapFamily(a))
                .ToListAsync(ct);

            return OperationResult<IEnumerable<FamilyAccountDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<FamilyAccountDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FamilyAccountDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            FamilyAccount? entity = await _ctx
                .Set<FamilyAccount>()
                .Include(x => x.PrimaryPatient)
                .Include(x => x.Members)
                    .ThenInclude(m => m.Patient)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);

            // An unknown Id and a soft-deleted account both arrive here and get the same not-found
            // result.
            if (entity is null)
            {
                var r = new OperationResult<FamilyAccountDto>();
                r.AddNotFoundError("FamilyAccount");
                return r;
            }

            return OperationResult<FamilyAccountDto>.Success(MapFamily(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<FamilyAccountDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FamilyAccountDto>> CreateOrUpdateAsync(FamilyAccountCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            FamilyAccount entity;
            // A supplied Id means update. An unknown Id throws, and the catch below turns that
            // into a Failure with the message "Not found".
            if (dto.Id.HasValue)
            {
                entity = await _ctx.Set<FamilyAccount>().FindAsync([dto.Id.Value], ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                // New accounts always start Active, and Status is never taken from the dto.
                entity = new FamilyAccount { Status = FamilyAccountStatus.Active };
                _ctx.Set<FamilyAccount>().Add(entity);
            }

            // These four fields are copied on both paths, so an update overwrites all of them with
            // whatever the dto holds.
            entity.AccountName = dto.AccountName;
            entity.PrimaryPatientId = dto.PrimaryPatientId;
            entity.CreditLimit = dto.CreditLimit;
            entity.Notes = dto.Notes;

            await _ctx.SaveChangesAsync(ct);
            // Re-reading through GetByIdAsync reloads the navigation properties for the response.
            // If the account already carries IsDeleted, the changes are saved but the result
            // reports not found.
            return await GetByIdAsync(entity.Id, ct);
        }
        catch (Exception ex)
        {
            return OperationResult<FamilyAccountDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FamilyAccountMemberDto>> AddMemberAsync(FamilyAccountMemberCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Whether the account and patient exist is left to the database on save, and a
            // rejected save becomes a Failure.
            var entity = new FamilyAccountMember
            {
                FamilyAccountId = dto.FamilyAccountId,
                PatientId = dto.PatientId,
                JoinedDate = DateTime.UtcNow,
            };
            _ctx.Set<FamilyAccountMember>().Add(entity);
            await _ctx.SaveChangesAsync(ct);

            // The new row is reloaded with Patient so the name can be filled in. FirstAsync would
            // throw if the row were gone, and the catch absorbs that too.
            FamilyAccountMember member = await _ctx.Set<FamilyAccountMember>()
                .Include(m => m.Patient)
                .FirstAsync(m => m.Id == entity.Id, ct);

            return OperationResult<FamilyAccountMemberDto>.Success(new FamilyAccountMemberDto
            {
                Id = member.Id,
                PatientId = member.PatientId,
                PatientName = member.Patient?.Name ?? "",
                IsActive = member.IsActive,
                JoinedDate = member.JoinedDate,
            });
        }
        catch (Exception ex)
        {
            return OperationResult<FamilyAccountMemberDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> RemoveMemberAsync(Guid memberId, CancellationToken ct = default)
    {
        try
        {
            FamilyAccountMember? entity = await _ctx.Set<FamilyAccountMember>().FindAsync([memberId], ct);
            // FindAsync also returns a member that was already removed, so a second call succeeds
            // again and only moves ModifiedAt.
            if (entity is null)
            {
                var r = new OperationResult();
                r.AddNotFoundError("FamilyAccountMember");
                return r;
            }

            entity.IsActive = false;
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;

            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            FamilyAccount? entity = await _ctx.Set<FamilyAccount>().FindAsync([id], ct);
            if (entity is null)
            {
                var r = new OperationResult();
                r.AddNotFoundError("FamilyAccount");
                return r;
            }

            // Only the account is flagged. Its members keep their own flags but vanish from reads,
            // because the whole account is filtered out.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Works both inside the query projection and on a loaded entity. A missing PrimaryPatient or
    /// member Patient gives an empty name. Members that are inactive but not deleted stay in the
    /// list with IsActive false.
    /// </summary>
    private static FamilyAccountDto MapFamily(FamilyAccount a) => new()
    {
        Id = a.Id,
        AccountName = a.AccountName,
        PrimaryPatientId = a.PrimaryPatientId,
        PrimaryPatientName = a.PrimaryPatient?.Name ?? "",
        CreditLimit = a.CreditLimit,
        CurrentBalance = a.CurrentBalance,
        Status = a.Status,
        Members = a.Members
            .Where(m => !m.IsDeleted)
            .Select(m => new FamilyAccountMemberDto
            {
                Id = m.Id,
                PatientId = m.PatientId,
                PatientName = m.Patient?.Name ?? "",
                IsActive = m.IsActive,
                JoinedDate = m.JoinedDate,
            })
            .ToList(),
    };
}
