using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// A clinic. Key is the unique, case-insensitive short name used at sign-in.
/// </summary>
public class Tenant : BaseEntity
{
    [MaxLength(100)]
    public string Key { get; set; } = string.Empty;

    [MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    [MaxLength(500)]
    public string? Description { get; set; }

    public bool IsActive { get; set; } = true;
}
