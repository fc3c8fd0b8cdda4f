/*
 * Describes expenses and their categories. The read shape holds Status as text, along with the
 * approver's id and name. The create shape has no status or approver and carries only what the
 * submitter supplies. Categories can nest through an optional parent category id.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ExpenseDto
{
    public Guid Id { get; set; }
    public Guid CategoryId { get; set; }
    public string? CategoryName { get; set; }
    public Guid? ApprovedByEmployeeId { get; set; }
    public string? ApprovedByName { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Amount { get; set; }
    public DateTime ExpenseDate { get; set; }
    public string? Vendor { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? ReceiptUrl { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? PaymentMethod { get; set; }
    public bool IsRecurring { get; set; }
    public string? RecurrencePattern { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Compares Status with the text from nameof(ExpenseStatus.Approved), so it is true only when
    /// Status holds exactly that name; a different casing or any other value reads as not approved.
    /// </summary>
    public bool IsApproved => Status == nameof(ExpenseStatus.Approved);
}

public class ExpenseCreateDto
{
    public Guid CategoryId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Evaluated each time an instance is built, so it holds that day's local date with the time at
    /// midnight.
    /// </summary>
    public DateTime ExpenseDate { get; set; } = DateTime.Today;
    public string? Vendor { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? ReceiptUrl { get; set; }
    public string? PaymentMethod { get; set; }
    public bool IsRecurring { get; set; }
    public string? Notes { get; set; }
    public string? RecurrencePattern { get; set; }
}

public class ExpenseCategoryDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Code { get; set; }
    public Guid? ParentCategoryId { get; set; }
    public string? ParentCategoryName { get; set; }
    /// <summary>
    /// New categories start active unless set otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string? Description { get; set; }
}
