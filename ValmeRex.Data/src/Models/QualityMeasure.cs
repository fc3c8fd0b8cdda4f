using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Quality Measure definition (aligned with CMS quality measures/eCQMs)
/// </summary>
public class QualityMeasure : NamedEntity
{
    /// <summary>
    /// Measure code (NQF number, CMS ID, etc.)
    /// </summary>
    [Required]
    [MaxLength(50)]
    public string MeasureCode { get; set; } = string.Empty;
    
    [MaxLength(1000)]
    public string? Description { get; set; }
    
    [MaxLength(50)]
    public string? Category { get; set; } // Process, Outcome, Structure
    
    /// <summary>
    /// Numerator description (what counts as meeting the measure)
    /// </summary>
    [MaxLength(500)]
    public string? NumeratorDescription { get; set; }
    
    /// <summary>
    /// Denominator description (eligible population)
    /// </summary>
    [MaxLength(500)]
    public string? DenominatorDescription { get; set; }
    
    /// <summary>
    /// Exclusion criteria
    /// </summary>
    [MaxLength(500)]
    public string? ExclusionCriteria { get; set; }

    /// <summary>
    /// CQL/FHIR logic for automated calculation
    /// </summary>
    [MaxLength(8000)]
    public string? CqlExpression { get; set; }
    
    /// <summary>
    /// A flag rather than a delete, so existing QualityMeasureReport rows still resolve their
    /// QualityMeasureId.
    /// </summary>
    public bool IsActive { get; set; } = true;
    
    public decimal? TargetPercentage { get; set; }
    
    /// <summary>
    /// Either bound may be null; with both set, EffectiveFrom should not fall after EffectiveTo.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
}
