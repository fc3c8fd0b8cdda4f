/*
 * Refill rules in read and input shapes with the same fields; the input's Id is nullable and its
 * IsActive defaults to true.
 */
namespace ValmeRex.Services.DTOs;

/// <summary>
/// Refill limits for one medication name.
/// </summary>
public class RefillRuleDto
{
    public Guid Id { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    /// <summary>
    /// Plain ints with no range check in these types, so 0 or a negative value passes through.
    /// </summary>
    public int MaxRefills { get; set; }
    public int MinDaysBetweenRefills { get; set; }
    /// <summary>
    /// Independent flags; nothing here stops both from being true.
    /// </summary>
    public bool AllowAutoApproval { get; set; }
    public bool RequiresReview { get; set; }
    public bool IsActive { get; set; }
}

public class RefillRuleCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    public int MaxRefills { get; set; }
    public int MinDaysBetweenRefills { get; set; }
    public bool AllowAutoApproval { get; set; }
    public bool RequiresReview { get; set; }
    public bool IsActive { get; set; } = true;
}
