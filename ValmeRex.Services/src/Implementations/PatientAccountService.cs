/*
 * Keeps prepaid patient accounts and their transaction ledger through two repositories, one for
 * accounts and one for transactions. Reads load accounts with their patient, and for a single
 * account its 20 newest transactions, then turn entities into DTOs with two static mappers.
 * CreateAccountAsync either saves again an account found by Id or inserts a new Active one with
 * every total at zero. AddTransactionAsync changes the account's balance and totals, saves the
 * account, then inserts a transaction row, so each row records the balance the account was left
 * with. Every public method turns any exception into a failed OperationResult carrying only its
 * message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Keeps one prepaid account per patient. Every transaction changes the balance and running totals
/// here and is also stored with the balance it left behind.
/// </summary>
public class PatientAccountService : IPatientAccountService
{
    private readonly IRepository<PatientAccount> _accountRepo;
    private readonly IRepository<AccountTransaction> _transRepo;

    /// <summary>
    /// Both repositories are injected, and every write goes through its own repository call:
    /// accounts through one, transaction rows through the other.
    /// </summary>
    public PatientAccountService(IRepository<PatientAccount> accountRepo, IRepository<AccountTransaction> transRepo)
    {
        _accountRepo = accountRepo;
        _transRepo = transRepo;
    }

    /// <summary>
    /// Returns the account profile and the 20 most recent transactions.
    /// </summary>
    public async Task<OperationResult<PatientAccountDto>> GetPatientAccountAsync(Guid patientId, CancellationToken ct = default)
    {
        // Any exception, a cancellation included, is caught below and returned as Failure with its
        // message instead of being thrown to the caller.
        try
        {
            // The filtered Include loads only the 20 newest transactions by TransactionDate.
            // Patient is included so that PatientName is filled.
            var account = await _accountRepo.Query()
                .Include(x => x.Patient)
                .Include(x => x.Transactions.OrderByDescending(t => t.TransactionDate).Take(20))
                .FirstOrDefaultAsync(x => x.PatientId == patientId, ct);
            // No account with this PatientId gives a NotFound result rather than a null payload.
            if (account == null)
            {
                var notFound = new OperationResult<PatientAccountDto>();
                notFound.AddNotFoundError("PatientAccount");
                return notFound;
            }
            return OperationResult<PatientAccountDto>.Success(MapAccountToDto(account));
        }
        catch (Exception ex) { return OperationResult<PatientAccountDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PatientAccountDto>>> GetAccountsAsync(CancellationToken ct = default)
    {
        try
        {
            // Lists every account by AccountNumber with its patient. Transactions are not included
            // here, so RecentTransactions holds whatever the collection already has, or an empty
            // list when it is null.
            var accounts = await _accountRepo.Query().Include(x => x.Patient).OrderBy(x => x.AccountNumber).ToListAsync(ct);
            return OperationResult<IEnumerable<PatientAccountDto>>.Success(accounts.Select(MapAccountToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientAccountDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientAccountDto>> CreateAccountAsync(PatientAccountDto dto, CancellationToken ct = default)
    {
        try
        {
            // A stored account's Id, as the edit form sends it, saves that account again; its totals
            // stay as they are.
            if (dto.Id != Guid.Empty && await _accountRepo.GetByIdAsync(dto.Id, ct) is { } stored)
            {
                stored.PatientId = dto.PatientId;
                stored.AccountNumber = dto.AccountNumber;
                // Status is taken from the DTO on this path, while a new account is always forced
                // to Active.
                stored.Status = dto.Status;
                stored.Currency = dto.Currency;
                stored.Notes = dto.Notes;
                stored.ModifiedAt = DateTime.UtcNow;
                await _accountRepo.UpdateAsync(stored, ct);
                return OperationResult<PatientAccountDto>.Success(MapAccountToDto(stored));
            }
            // New accounts always start Active with every total at zero. In this class the totals
            // change only through AddTransactionAsync.
            var entity = new PatientAccount
            {
                PatientId = dto.PatientId,
                AccountNumber = dto.AccountNumber,
                Status = PatientAccountStatus.Active,
                Balance = 0,
                TotalDeposits = 0,
                TotalCharges = 0,
                TotalRefunds = 0,
                Currency = dto.Currency,
                Notes = dto.Notes
            };
            // Only the fields set above reach the store, so dto.Status and any totals in the DTO
            // are not used for a new account. Patient is not set on the entity, so PatientName may
            // be null in the returned DTO.
            var result = await _accountRepo.AddAsync(entity, ct);
            return OperationResult<PatientAccountDto>.Success(MapAccountToDto(result));
        }
        catch (Exception ex) { return OperationResult<PatientAccountDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<AccountTransactionDto>> AddTransactionAsync(AccountTransactionDto dto, CancellationToken ct = default)
    {
        try
        {
            // The account is looked up by the DTO's PatientAccountId, and an unknown id returns
            // NotFound before any balance changes.
            var account = await _accountRepo.GetByIdAsync(dto.PatientAccountId, ct);
            if (account == null)
            {
                var notFound = new OperationResult<AccountTransactionDto>();
                notFound.AddNotFoundError("PatientAccount");
                return notFound;
            }

            // Deposit and Refund raise Balance, and Charge lowers it; each also adds the amount to
            // its own total. Adjustment touches only Balance, so a negative amount lowers it.
            // Example: balance 50, charge 20 gives Balance 30, TotalCharges +20 and BalanceAfter
            // 30. A type not listed leaves the account unchanged but is still recorded.
            switch (dto.TransactionType)
            {
                case AccountTransactionType.Deposit:
                    account.Balance += dto.Amount;
                    account.TotalDeposits += dto.Amount;
                    break;
                case AccountTransactionType.Charge:
                    account.Balance -= dto.Amount;
                    account.TotalCharges += dto.Amount;
                    break;
                // Example: balance 30, refund 5 gives Balance 35 and TotalRefunds +5. A refund
                // raises the balance the same way a deposit does.
                case AccountTransactionType.Refund:
                    account.Balance += dto.Amount;
                    account.TotalRefunds += dto.Amount;
                    break;
                // Example: balance 30, adjustment -10 gives Balance 20 and leaves all three totals
                // unchanged.
                case AccountTransactionType.Adjustment:
                    account.Balance += dto.Amount;
                    break;
            }
            account.ModifiedAt = DateTime.UtcNow;
            // The account is updated before the transaction row is built, so BalanceAfter carries
            // the balance as just changed.
            await _accountRepo.UpdateAsync(account, ct);

            // TransactionDate is stamped here in UTC, so no date from the DTO is used. If the
            // account update above throws, the catch returns Failure and no row is added.
            var entity = new AccountTransaction
            {
                PatientAccountId = dto.PatientAccountId,
                ProcessedByEmployeeId = dto.ProcessedByEmployeeId,
                TransactionType = dto.TransactionType,
                Amount = dto.Amount,
                BalanceAfter = account.Balance,
                Reference = dto.Reference,
                Description = dto.Description,
                TransactionDate = DateTime.UtcNow
            };
            var result = await _transRepo.AddAsync(entity, ct);
            return OperationResult<AccountTransactionDto>.Success(MapTransactionToDto(result));
        }
        catch (Exception ex) { return OperationResult<AccountTransactionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<AccountTransactionDto>>> GetTransactionsAsync(Guid patientAccountId, CancellationToken ct = default)
    {
        try
        {
            // Returns all of the account's transactions, newest first, with the processing
            // employee loaded for ProcessedByName. An unknown account id yields an empty
            // successful list, not NotFound.
            var transactions = await _transRepo.Query()
                .Include(e => e.ProcessedByEmployee)
                .Where(e => e.PatientAccountId == patientAccountId)
                .OrderByDescending(e => e.TransactionDate)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<AccountTransactionDto>>.Success(transactions.Select(MapTransactionToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<AccountTransactionDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// The null-conditional reads mean a navigation that was not loaded maps to a null PatientName
    /// and an empty RecentTransactions list instead of throwing.
    /// </summary>
    private static PatientAccountDto MapAccountToDto(PatientAccount e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
        AccountNumber = e.AccountNumber, Status = e.Status,
        Balance = e.Balance, TotalDeposits = e.TotalDeposits, TotalCharges = e.TotalCharges,
        TotalRefunds = e.TotalRefunds, Currency = e.Currency, Notes = e.Notes,
        RecentTransactions = e.Transactions?.Select(MapTransactionToDto).ToList() ?? new()
    };

    /// <summary>
    /// ProcessedByName stays null whenever ProcessedByEmployee is not loaded, which may be the case
    /// for the AddAsync result mapped in AddTransactionAsync.
    /// </summary>
    private static AccountTransactionDto MapTransactionToDto(AccountTransaction e) => new()
    {
        Id = e.Id, PatientAccountId = e.PatientAccountId,
        ProcessedByEmployeeId = e.ProcessedByEmployeeId, ProcessedByName = e.ProcessedByEmployee?.Name,
        TransactionType = e.TransactionType, Amount = e.Amount, BalanceAfter = e.BalanceAfter,
        Reference = e.Reference, Description = e.Description, TransactionDate = e.TransactionDate
    };
}
