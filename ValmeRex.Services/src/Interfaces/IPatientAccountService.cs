/*
 * Contract for patient financial accounts, marked for Billing remote access: fetch by patient,
 * list all, create, and add or list transactions. Transactions are listed by the patient account
 * id, not the patient id.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Billing)]
public interface IPatientAccountService
{
    Task<OperationResult<PatientAccountDto>> GetPatientAccountAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<PatientAccountDto>>> GetAccountsAsync(CancellationToken ct = default);
    Task<OperationResult<PatientAccountDto>> CreateAccountAsync(PatientAccountDto dto, CancellationToken ct = default);
    Task<OperationResult<AccountTransactionDto>> AddTransactionAsync(AccountTransactionDto dto, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<AccountTransactionDto>>> GetTransactionsAsync(Guid patientAccountId, CancellationToken ct = default);
}
