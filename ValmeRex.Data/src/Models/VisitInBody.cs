/*
 * A scan belongs to one examination through ExaminationId. Each measurement is a non-nullable
 * double, so an unset value reads as 0 rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// A body-composition scan taken during an examination.
/// </summary>
public class VisitInBody : BaseEntity
{
    public Guid ExaminationId { get; set; }
    public virtual Examination Examination { get; set; } = null!;

    public double BMI { get; set; }
    public double BasalMetabolicRate { get; set; }
    public double BodyFatMass { get; set; }
    public double DryLeanMass { get; set; }
    public double PercentBodyFat { get; set; }
    public double SkeletalMuscleMass { get; set; }
    public double TotalBodyWater { get; set; }
    public double VisceralFatLevel { get; set; }

    /// <summary>
    /// MaxLength(1000) caps Notes for validation and for the mapped column length.
    /// </summary>
    [MaxLength(1000)]
    public string? Notes { get; set; }
}
