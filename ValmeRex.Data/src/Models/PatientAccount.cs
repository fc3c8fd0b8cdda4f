/*
 * Holds a patient's running account with number, balance, currency, status and totals of charges,
 * deposits and refunds, plus its transactions.
 */
namespace ValmeRex.Data.Models
{
    public class PatientAccount : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string AccountNumber { get; set; } = string.Empty;
        /// <summary>
        /// Balance and the three totals are stored fields; no code here recomputes them from
        /// Transactions.
        /// </summary>
        public decimal Balance { get; set; }
        public string Currency { get; set; } = string.Empty;
        public PatientAccountStatus Status { get; set; }
        public decimal TotalCharges { get; set; }
        public decimal TotalDeposits { get; set; }
        public decimal TotalRefunds { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public ICollection<AccountTransaction> Transactions { get; set; } = new List<AccountTransaction>();
    }
}
