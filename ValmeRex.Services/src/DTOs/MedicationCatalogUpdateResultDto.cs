namespace ValmeRex.Services.DTOs;

/// <summary>
/// Counts of one catalogue update, in the order the success message shows them.
/// </summary>
public class MedicationCatalogUpdateResultDto
{
    public int Added { get; set; }
    public int Updated { get; set; }
    public int TotalSource { get; set; }
    public string SourceMode { get; set; } = string.Empty;
}
