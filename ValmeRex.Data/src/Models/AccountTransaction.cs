/*
 * Records one money movement on a patient account, with its type, amount and the balance after it.
 */
namespace ValmeRex.Data.Models;

public class AccountTransaction : BaseEntity
{
    public Guid PatientAccountId { get; set; }
    public Guid? ProcessedByEmployeeId { get; set; }
    public AccountTransactionType TransactionType { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Held separately from Amount, and nothing in this class keeps it equal to a prior balance
    /// plus Amount.
    /// </summary>
    public decimal BalanceAfter { get; set; }
    public string? Reference { get; set; }
    public string? Description { get; set; }
    public DateTime TransactionDate { get; set; }
    public Employee? ProcessedByEmployee { get; set; }
}
