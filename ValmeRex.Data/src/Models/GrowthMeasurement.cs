/*
 * Records one growth check for a patient: date, age in months, weight, height, head circumference,
 * Bmi and a percentile for each.
 */
namespace ValmeRex.Data.Models;

public class GrowthMeasurement : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime MeasurementDate { get; set; }
    /// <summary>
    /// AgeMonths is a required whole number, while every measurement is nullable.
    /// </summary>
    public int AgeMonths { get; set; }
    public double? WeightKg { get; set; }
    public double? HeightCm { get; set; }
    public double? HeadCircumferenceCm { get; set; }
    /// <summary>
    /// Bmi is stored as a value here and is not computed from weight and height.
    /// </summary>
    public double? Bmi { get; set; }
    public double? WeightPercentile { get; set; }
    public double? HeightPercentile { get; set; }
    public double? HeadCircumferencePercentile { get; set; }
    public double? BmiPercentile { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
}
