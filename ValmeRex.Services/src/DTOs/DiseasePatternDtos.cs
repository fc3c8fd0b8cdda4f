/*
 * Holds case counts, prevalence and trend per diagnosis, and the date range and result count used
 * to request them.
 */
namespace ValmeRex.Services.DTOs;

public class DiseasePatternDto
{
    public string DiagnosisName { get; set; } = string.Empty;
    public string DiagnosisCode { get; set; } = string.Empty;
    public int CaseCount { get; set; }
    public decimal Prevalence { get; set; }
    public string Trend { get; set; } = string.Empty;
    public string? AgeGroup { get; set; }
    public string? Gender { get; set; }
}

public class DiseasePatternFilterDto
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    /// <summary>
    /// Defaults to 10 when a caller leaves it unset.
    /// </summary>
    public int TopN { get; set; } = 10;
}
