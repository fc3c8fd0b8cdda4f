/*
 * Holds a procedure code with an optional description, category and standard fee.
 */
namespace ValmeRex.Data.Models;

public class CptCode : BaseEntity
{
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    /// <summary>
    /// StandardFee is nullable, so a code can exist without a price.
    /// </summary>
    public decimal? StandardFee { get; set; }
    public bool IsActive { get; set; } = true;
}
