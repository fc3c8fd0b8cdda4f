/*
 * Carries one patient-account transaction as plain settable properties with no logic. The
 * processing employee's id and name are null when unset, and Amount and BalanceAfter are decimals.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AccountTransactionDto
{
    public decimal Amount { get; set; }
    public Guid PatientAccountId { get; set; }
    public Guid? ProcessedByEmployeeId { get; set; }
    public AccountTransactionType TransactionType { get; set; }
    public string? Reference { get; set; }
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public string? ProcessedByName { get; set; }
    public decimal BalanceAfter { get; set; }
    public DateTime TransactionDate { get; set; }
}
