namespace ValmeRex.Services.DTOs;

/// <summary>
/// One tooth of a periodontal chart. Each site array holds six entries, one per probing site.
/// </summary>
public class PerioToothDto
{
    public string ToothNumber { get; set; } = string.Empty;
    public int?[] Depths { get; set; } = new int?[6];
    public int?[] Recessions { get; set; } = new int?[6];
    public bool[] Bleeding { get; set; } = new bool[6];
    public bool[] Plaque { get; set; } = new bool[6];
    public int? Mobility { get; set; }
    public int? Furcation { get; set; }
    public bool IsMissing { get; set; }
    public bool IsImplant { get; set; }

    /// <summary>
    /// True once anything has been recorded for the tooth.
    /// </summary>
    public bool HasData =>
        IsMissing || IsImplant || Mobility.HasValue || Furcation.HasValue
        || Depths.Any(d => d.HasValue) || Recessions.Any(r => r.HasValue)
        || Bleeding.Any(b => b) || Plaque.Any(p => p);

    /// <summary>
    /// Clinical attachment loss at a site: probing depth plus recession. Null while the depth is
    /// not recorded; a missing recession counts as zero.
    /// </summary>
    public int? AttachmentLoss(int site) =>
        Depths[site] is { } depth ? depth + (Recessions[site] ?? 0) : null;
}
