namespace ValmeRex.Services.DTOs;

public class PerioSummaryDto
{
    public Guid ExamId { get; set; }
    public DateTime ExamDate { get; set; }
    public string? ExaminerName { get; set; }
    public int SitesAtLeast4 { get; set; }
    public int SitesAtLeast6 { get; set; }
    public double BleedingPercent { get; set; }
    public double PlaquePercent { get; set; }
    public double MeanDepth { get; set; }

    /// <summary>
    /// Totals over the teeth that are present: missing teeth are left out. Each present tooth
    /// counts six sites for the bleeding and plaque percentages; the mean depth is taken over the
    /// recorded depths only.
    /// </summary>
    public static PerioSummaryDto From(Guid examId, DateTime examDate, string? examinerName, IEnumerable<PerioToothDto> teeth)
    {
        var present = teeth.Where(t => !t.IsMissing).ToList();
        var depths = present.SelectMany(t => t.Depths).Where(d => d.HasValue).Select(d => d!.Value).ToList();
        var sites = present.Sum(t => t.Bleeding.Length);
        return new PerioSummaryDto
        {
            ExamId = examId,
            ExamDate = examDate,
            ExaminerName = examinerName,
            SitesAtLeast4 = depths.Count(d => d >= 4),
            SitesAtLeast6 = depths.Count(d => d >= 6),
            BleedingPercent = sites == 0 ? 0 : present.Sum(t => t.Bleeding.Count(b => b)) * 100.0 / sites,
            PlaquePercent = sites == 0 ? 0 : present.Sum(t => t.Plaque.Count(p => p)) * 100.0 / sites,
            MeanDepth = depths.Count == 0 ? 0 : depths.Average()
        };
    }
}
