/*
 * Summarises a patient's account. It holds the account number, currency, PatientAccountStatus,
 * balance, running totals of charges, deposits and refunds, and a list of recent transactions.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientAccountDto
{
    public string AccountNumber { get; set; } = string.Empty;
    /// <summary>
    /// Balance is stored beside the totals and is not computed from them here.
    /// </summary>
    public decimal Balance { get; set; }
    public string Currency { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public List<AccountTransactionDto> RecentTransactions { get; set; } = new();
    public PatientAccountStatus Status { get; set; }
    public decimal TotalCharges { get; set; }
    public decimal TotalDeposits { get; set; }
    public decimal TotalRefunds { get; set; }
}
