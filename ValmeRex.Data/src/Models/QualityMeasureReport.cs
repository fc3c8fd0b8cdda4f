using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Quality Measure report result
/// </summary>
public class QualityMeasureReport : BaseEntity
{
    public Guid QualityMeasureId { get; set; }
    
    /// <summary>
    /// Start and end bound one reporting window; every count in the report refers to it.
    /// </summary>
    public DateTime ReportingPeriodStart { get; set; }
    
    public DateTime ReportingPeriodEnd { get; set; }
    
    /// <summary>
    /// Total patients in denominator
    /// </summary>
    public int DenominatorCount { get; set; }
    public int Denominator { get; set; }
    
    /// <summary>
    /// Patients meeting numerator criteria
    /// </summary>
    public int NumeratorCount { get; set; }
    public int Numerator { get; set; }
    
    /// <summary>
    /// Patients excluded from measure
    /// </summary>
    public int ExclusionCount { get; set; }
    /// <summary>
    /// The counts feed PerformanceRate: numerator 45, denominator 100 and 10 exclusions give 45 /
    /// 90 = 50 percent; exclusions equal to the denominator leave a zero divisor.
    /// </summary>
    public int Exclusions { get; set; }
    
    /// <summary>
    /// Calculated percentage (Numerator / (Denominator - Exclusions))
    /// </summary>
    public decimal PerformanceRate { get; set; }
    
    /// <summary>
    /// Whether target was met
    /// </summary>
    public bool MeetsTarget { get; set; }
    
    [MaxLength(2000)]
    public string? Notes { get; set; }
    
    public DateTime GeneratedDate { get; set; } = DateTime.UtcNow;
    public DateTime CalculatedDate { get; set; } = DateTime.UtcNow;

    public virtual QualityMeasure QualityMeasure { get; set; } = null!;
}
