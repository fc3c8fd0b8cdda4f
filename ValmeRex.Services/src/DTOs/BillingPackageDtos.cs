/*
 * A prepaid session package, in two shapes: the create and update input, and the read shape that
 * adds a clinic type name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BillingPackageCreateUpdateDto
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int SessionCount { get; set; }
    public decimal Price { get; set; }
    public int? ValidityDays { get; set; }
    public int? ClinicType { get; set; }
    /// <summary>
    /// IsActive defaults to true here, so a new package is active unless the caller clears it. Id
    /// is nullable, unlike in the read shape.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public Guid? Id { get; set; }
}

public class BillingPackageDto
{
    /// <summary>
    /// ClinicType is a nullable int, paired with ClinicTypeName, which defaults to an empty string.
    /// </summary>
    public int? ClinicType { get; set; }
    public string ClinicTypeName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int SessionCount { get; set; }
    public decimal Price { get; set; }
    public int? ValidityDays { get; set; }
}
