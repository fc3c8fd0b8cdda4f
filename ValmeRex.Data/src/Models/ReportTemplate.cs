using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// A report layout stored as .frx text. System rows are seeded and read-only; a clinic edits a copy.
/// </summary>
public class ReportTemplate : BaseEntity
{
    [MaxLength(100)]
    public string ReportType { get; set; } = string.Empty;

    [MaxLength(200)]
    public string Name { get; set; } = string.Empty;

    public string FrxContent { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
    public bool IsSystem { get; set; }
}
