/*
 * Stores one measured value for an analytics dashboard with its name, optional category, unit and
 * sample size; the cohort key is nullable, so a metric can stand without a cohort.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Population metrics for analytics dashboards
/// </summary>
public class PopulationMetric : BaseEntity
{
    public Guid? PopulationCohortId { get; set; }
    
    [MaxLength(200)]
    public string MetricName { get; set; } = string.Empty;
    
    [MaxLength(50)]
    public string? MetricCategory { get; set; }
    
    public decimal MetricValue { get; set; }
    
    [MaxLength(20)]
    public string? Unit { get; set; }
    
    /// <summary>
    /// Defaults to the UTC time at which the object is constructed.
    /// </summary>
    public DateTime MeasuredDate { get; set; } = DateTime.UtcNow;
    
    public int? SampleSize { get; set; }
    
    [MaxLength(500)]
    public string? Notes { get; set; }

    public virtual PopulationCohort? PopulationCohort { get; set; }
}
