/*
 * Carries growth measurements and chart data. The read shape adds age in months, BMI and
 * percentiles. The create shape does not accept those values, so a caller cannot set them through
 * it. Chart data is an array of label strings and named series of doubles, plus the latest value
 * and its percentile.
 */
namespace ValmeRex.Services.DTOs;

public class GrowthMeasurementDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime MeasurementDate { get; set; }
    public int AgeMonths { get; set; }
    /// <summary>
    /// Each measurement is nullable, so a record can leave out weight, height or head
    /// circumference.
    /// </summary>
    public double? WeightKg { get; set; }
    public double? HeightCm { get; set; }
    public double? HeadCircumferenceCm { get; set; }
    public double? Bmi { get; set; }
    public double? WeightPercentile { get; set; }
    public double? HeightPercentile { get; set; }
    public double? BmiPercentile { get; set; }
    public double? HeadCircumferencePercentile { get; set; }
    public string? Notes { get; set; }
}

public class GrowthMeasurementCreateDto
{
    public Guid PatientId { get; set; }
    public double? WeightKg { get; set; }
    public double? HeightCm { get; set; }
    public Guid? ExaminationId { get; set; }
    public double? HeadCircumferenceCm { get; set; }
    public string? Notes { get; set; }
}

public class GrowthChartDataDto
{
    /// <summary>
    /// Starts as an empty array rather than null; each series' Data below also starts empty.
    /// </summary>
    public string[] Labels { get; set; } = Array.Empty<string>();
    public List<GrowthChartSeriesDto> Series { get; set; } = new();
    public double? LatestValue { get; set; }
    public double? LatestPercentile { get; set; }
}

public class GrowthChartSeriesDto
{
    public string Name { get; set; } = string.Empty;
    public double[] Data { get; set; } = Array.Empty<double>();
}
