/*
 * PatientStatementDto reads back a billing statement for a period, with its totals, balance due
 * and StatementStatus. PatientStatementCreateDto asks for a statement by patient, period and
 * number.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientStatementDto
{
    /// <summary>
    /// BalanceDue is stored beside TotalCharges and TotalPayments and is not computed from them
    /// here.
    /// </summary>
    public decimal BalanceDue { get; set; }
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime PeriodEnd { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime? SentDate { get; set; }
    public DateTime StatementDate { get; set; }
    public string StatementNumber { get; set; } = string.Empty;
    public StatementStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public decimal TotalCharges { get; set; }
    public decimal TotalPayments { get; set; }
}

public class PatientStatementCreateDto
{
    public Guid PatientId { get; set; }
    public DateTime PeriodEnd { get; set; }
    public DateTime PeriodStart { get; set; }
    public string StatementNumber { get; set; } = string.Empty;
    /// <summary>
    /// Notes appears only on the create side.
    /// </summary>
    public string? Notes { get; set; }
}
