/*
 * Manages patient loyalty accounts, records point transactions that change an account's balances
 * and tier, and maintains the tier thresholds. AddTransactionAsync checks the request against the
 * account, stores the transaction, adjusts the points and then picks a new tier from the tier
 * configs by lifetime total. The tier configs that GetTierConfigsAsync and the create, update and
 * delete methods manage are read back on every transaction. Every public method catches any
 * exception and returns it as a failed OperationResult carrying the exception message instead of
 * throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class LoyaltyService : ILoyaltyService
{
    private readonly IRepository<LoyaltyAccount> _accountRepo;
    private readonly IRepository<LoyaltyTransaction> _transactionRepo;
    private readonly IRepository<LoyaltyTierConfig> _tierRepo;
    private readonly ClinicDbContext _context;

    public LoyaltyService(
        IRepository<LoyaltyAccount> accountRepo,
        IRepository<LoyaltyTransaction> transactionRepo,
        IRepository<LoyaltyTierConfig> tierRepo,
        ClinicDbContext context)
    {
        _accountRepo = accountRepo;
        _transactionRepo = transactionRepo;
        _tierRepo = tierRepo;
        _context = context;
    }

    public async Task<OperationResult<LoyaltyAccountDto>> GetAccountByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The filtered Include loads only the ten newest transactions, so RecentTransactions
            // in the result is capped at ten. GetTransactionsAsync returns the full history.
            var account = await _accountRepo.Query().Include(a => a.Patient)
                .Include(a => a.Transactions.OrderByDescending(t => t.TransactionDate).Take(10))
                .FirstOrDefaultAsync(a => a.PatientId == patientId, cancellationToken);
            if (account == null) return OperationResult<LoyaltyAccountDto>.Failure("Loyalty account not found");
            return OperationResult<LoyaltyAccountDto>.Success(MapAccountToDto(account));
        }
        catch (Exception ex) { return OperationResult<LoyaltyAccountDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<LoyaltyAccountDto>> EnrollPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Enrolling a patient a second time is refused with a failure result rather than
            // creating a second account.
            var exists = await _accountRepo.Query().AnyAsync(a => a.PatientId == patientId, cancellationToken);
            if (exists) return OperationResult<LoyaltyAccountDto>.Failure("Patient already enrolled");
            var account = new LoyaltyAccount
            {
                PatientId = patientId,
                EnrolledDate = DateTime.Today,
                IsActive = true
            };
            await _accountRepo.AddAsync(account, cancellationToken);
            // The new account is read again with Patient included so the mapped DTO can carry the
            // patient's name. The null-forgiving operator assumes the row just added is found.
            account = await _accountRepo.Query().Include(a => a.Patient).FirstOrDefaultAsync(a => a.Id == account.Id, cancellationToken);
            return OperationResult<LoyaltyAccountDto>.Success(MapAccountToDto(account!));
        }
        catch (Exception ex) { return OperationResult<LoyaltyAccountDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<LoyaltyTransactionDto>> AddTransactionAsync(LoyaltyTransactionCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var account = await _accountRepo.Query().FirstOrDefaultAsync(a => a.Id == dto.LoyaltyAccountId, cancellationToken);
            if (account == null) return OperationResult<LoyaltyTransactionDto>.Failure("Account not found");

            // A missing or unrecognised type name, such as null or a misspelling, silently becomes
            // Earn. The match is case-sensitive.
            var txType = Enum.TryParse<LoyaltyTransactionType>(dto.Type, out var type) ? type : LoyaltyTransactionType.Earn;

            // Only Adjustment may carry negative points. For example, an Adjustment of -50 lowers
            // both TotalPoints and AvailablePoints by 50.
            if (txType != LoyaltyTransactionType.Adjustment && dto.Points < 0)
                return OperationResult<LoyaltyTransactionDto>.Failure("Points must not be negative");
            // Redeem and Expiry cannot exceed the current balance. With 120 available, a Redeem of
            // 150 fails and an Expiry of 120 leaves 0.
            if (txType is LoyaltyTransactionType.Redeem or LoyaltyTransactionType.Expiry && dto.Points > account.AvailablePoints)
                return OperationResult<LoyaltyTransactionDto>.Failure("Insufficient available points");

            var tx = new LoyaltyTransaction
            {
                LoyaltyAccountId = dto.LoyaltyAccountId,
                Type = txType,
                Points = dto.Points,
                Description = dto.Description?.Trim(),
                InvoiceId = dto.InvoiceId,
                BookingId = dto.BookingId,
                TransactionDate = DateTime.Now
            };

            await _transactionRepo.AddAsync(tx, cancellationToken);

            // Update account points
            if (txType is LoyaltyTransactionType.Earn or LoyaltyTransactionType.Referral or LoyaltyTransactionType.Bonus or LoyaltyTransactionType.Adjustment)
            {
                // Earning types raise the lifetime TotalPoints as well as the spendable
                // AvailablePoints. Redeem and Expiry lower only AvailablePoints, so the tier,
                // which is based on TotalPoints, does not fall when points are spent.
                account.TotalPoints += dto.Points;
                account.AvailablePoints += dto.Points;
            }
            else if (txType is LoyaltyTransactionType.Redeem or LoyaltyTransactionType.Expiry)
            {
                // A type in neither list leaves both balances unchanged, but it still updates
                // LastActivityDate and runs the tier check.
                account.AvailablePoints -= dto.Points;
            }
            account.LastActivityDate = DateTime.Now;

            // Check tier upgrade
            var tierConfigs = await _tierRepo.Query().OrderByDescending(tc => tc.MinPoints).ToListAsync(cancellationToken);
            // Configs are sorted by highest threshold first, so the first one met is the highest
            // tier earned. With thresholds 0, 500 and 1000 and a total of 750, 1000 fails and 500
            // matches. If no threshold is met, or there are no configs, Tier keeps its previous
            // value.
            foreach (var tier in tierConfigs)
            {
                if (account.TotalPoints >= tier.MinPoints) { account.Tier = tier.Tier; break; }
            }

            await _accountRepo.UpdateAsync(account, cancellationToken);
            // Unlike GetTransactionsAsync, this result does not fill in ReferenceCode.
            return OperationResult<LoyaltyTransactionDto>.Success(new LoyaltyTransactionDto
            {
                Id = tx.Id, LoyaltyAccountId = tx.LoyaltyAccountId, Type = tx.Type.ToString(),
                Points = tx.Points, Description = tx.Description, TransactionDate = tx.TransactionDate
            });
        }
        catch (Exception ex) { return OperationResult<LoyaltyTransactionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<LoyaltyTransactionDto>>> GetTransactionsAsync(Guid accountId, CancellationToken cancellationToken = default)
    {
        try
        {
            // All transactions are returned newest first with no paging. An unknown account id
            // gives an empty, successful list.
            var txs = await _transactionRepo.Query()
                .Where(t => t.LoyaltyAccountId == accountId)
                .OrderByDescending(t => t.TransactionDate).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<LoyaltyTransactionDto>>.Success(txs.Select(t => new LoyaltyTransactionDto
            {
                Id = t.Id, LoyaltyAccountId = t.LoyaltyAccountId, Type = t.Type.ToString(),
                Points = t.Points, Description = t.Description, ReferenceCode = t.ReferenceCode,
                TransactionDate = t.TransactionDate
            }));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<LoyaltyTransactionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<LoyaltyTierConfigDto>>> GetTierConfigsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Configs are listed in ascending threshold order here, the reverse of the order used
            // for the tier check in AddTransactionAsync.
            var configs = await _tierRepo.Query().OrderBy(t => t.MinPoints).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<LoyaltyTierConfigDto>>.Success(configs.Select(MapTierToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<LoyaltyTierConfigDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<LoyaltyTierConfigDto>> CreateTierConfigAsync(LoyaltyTierConfigDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // An unrecognised tier name falls back to Bronze. Nothing here stops two configs from
            // having the same tier or threshold.
            var entity = new LoyaltyTierConfig
            {
                Tier = Enum.TryParse<LoyaltyTier>(dto.Tier, out var t) ? t : LoyaltyTier.Bronze,
                MinPoints = dto.MinPoints,
                DiscountPercentage = dto.DiscountPercentage,
                PointsMultiplier = dto.PointsMultiplier,
                Benefits = dto.Benefits,
                Description = dto.Description?.Trim()
            };
            await _tierRepo.AddAsync(entity, cancellationToken);
            return OperationResult<LoyaltyTierConfigDto>.Success(MapTierToDto(entity));
        }
        catch (Exception ex) { return OperationResult<LoyaltyTierConfigDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<LoyaltyTierConfigDto>> UpdateTierConfigAsync(LoyaltyTierConfigDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _tierRepo.Query().FirstOrDefaultAsync(t => t.Id == dto.Id, cancellationToken);
            if (entity == null) return OperationResult<LoyaltyTierConfigDto>.Failure("Tier config not found");
            // The tier itself is never changed by an update, only its threshold and benefits.
            // Changing a threshold does not re-tier existing accounts until each one records its
            // next transaction.
            entity.MinPoints = dto.MinPoints;
            entity.DiscountPercentage = dto.DiscountPercentage;
            entity.PointsMultiplier = dto.PointsMultiplier;
            entity.Benefits = dto.Benefits;
            entity.Description = dto.Description?.Trim();
            await _tierRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult<LoyaltyTierConfigDto>.Success(MapTierToDto(entity));
        }
        catch (Exception ex) { return OperationResult<LoyaltyTierConfigDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteTierConfigAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Whatever DeleteAsync throws, for example for an id that does not exist, is returned as a
        // failure message.
        try { await _tierRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// PatientName is null when Patient was not loaded, and RecentTransactions becomes an empty
    /// list when Transactions is null.
    /// </summary>
    private static LoyaltyAccountDto MapAccountToDto(LoyaltyAccount a) => new()
    {
        Id = a.Id, PatientId = a.PatientId, PatientName = a.Patient?.Name,
        TotalPoints = a.TotalPoints, AvailablePoints = a.AvailablePoints, Tier = a.Tier.ToString(),
        EnrolledDate = a.EnrolledDate, LastActivityDate = a.LastActivityDate, IsActive = a.IsActive,
        RecentTransactions = a.Transactions?.Select(t => new LoyaltyTransactionDto
        {
            Id = t.Id, LoyaltyAccountId = t.LoyaltyAccountId, Type = t.Type.ToString(),
            Points = t.Points, Description = t.Description, TransactionDate = t.TransactionDate
        }).ToList() ?? new()
    };

    /// <summary>
    /// The tier enum is returned as its name, the same form that CreateTierConfigAsync parses back.
    /// </summary>
    private static LoyaltyTierConfigDto MapTierToDto(LoyaltyTierConfig t) => new()
    {
        Id = t.Id, Tier = t.Tier.ToString(), MinPoints = t.MinPoints,
        DiscountPercentage = t.DiscountPercentage, PointsMultiplier = t.PointsMultiplier,
        Benefits = t.Benefits, Description = t.Description
    };
}
