/*
 * Describes a discount and the result of applying one. DiscountDto holds the code, value, optional
 * caps and minimums, a date window, usage counts and an optional patient. DiscountApplyResult
 * pairs a validity flag and an optional error message with the computed amount and the discount it
 * came from.
 */
namespace ValmeRex.Services.DTOs;

public class DiscountDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Type is free text rather than an enum, so nothing in this shape limits which values it
    /// holds.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    public decimal Value { get; set; }
    public decimal? MaxDiscountAmount { get; set; }
    public decimal? MinimumAmount { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? MaxUses { get; set; }
    public int CurrentUses { get; set; }
    public bool IsActive { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? ApplicableCategory { get; set; }
}

public class DiscountApplyResult
{
    public bool IsValid { get; set; }
    public string? ErrorMessage { get; set; }
    public decimal DiscountAmount { get; set; }
    public DiscountDto? Discount { get; set; }
}
