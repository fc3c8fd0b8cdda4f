using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Social determinant category definition
/// </summary>
public class SocialDeterminant : NamedEntity
{
    [MaxLength(50)]
    public string? Category { get; set; } // Economic, Education, SocialContext, etc.
    
    [MaxLength(1000)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Optional SNOMED CT concept code for this determinant.
    /// </summary>
    [MaxLength(50)]
    public string? SnomedCode { get; set; }
    
    public bool IsActive { get; set; } = true;
}
