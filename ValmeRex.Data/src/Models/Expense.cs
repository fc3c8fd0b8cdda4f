/*
 * Records one expense with its title, amount, date, category, vendor and payment details. It also
 * holds an optional recurrence, a status and the approving employee.
 */
namespace ValmeRex.Data.Models;

public class Expense : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Amount { get; set; }
    public DateTime ExpenseDate { get; set; }
    /// <summary>
    /// CategoryId is non-nullable, while the Category navigation is nullable.
    /// </summary>
    public Guid CategoryId { get; set; }
    public string? Vendor { get; set; }
    public string? PaymentMethod { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? ReceiptUrl { get; set; }
    /// <summary>
    /// RecurrencePattern is nullable and sits beside the IsRecurring flag.
    /// </summary>
    public bool IsRecurring { get; set; }
    public RecurrencePattern? RecurrencePattern { get; set; }
    public ExpenseStatus Status { get; set; }
    public Guid? ApprovedByEmployeeId { get; set; }
    public string? Notes { get; set; }

    public virtual ExpenseCategory? Category { get; set; }
    public virtual Employee? ApprovedByEmployee { get; set; }
}
