/*
 * Defines an expense category with an optional code and description. ParentCategoryId lets
 * categories nest under one another.
 */
namespace ValmeRex.Data.Models;

public class ExpenseCategory : NamedEntity
{
    public string? Code { get; set; }
    public string? Description { get; set; }
    public Guid? ParentCategoryId { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual ExpenseCategory? ParentCategory { get; set; }
}
