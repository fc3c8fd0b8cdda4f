/*
 * Records one merge of two patient records. It holds the surviving and retired patient ids, who
 * merged them and when, and the migrated entities and field resolutions as JSON text.
 */
namespace ValmeRex.Services.DTOs;

public class PatientMergeLogDto
{
    public string EntitiesMigratedJson { get; set; } = string.Empty;
    public string FieldResolutionsJson { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public Guid? MergedByEmployeeId { get; set; }
    public string? Notes { get; set; }
    public string? MergedByName { get; set; }
    public DateTime MergedDate { get; set; }
    public Guid RetiredPatientId { get; set; }
    public Guid SurvivorPatientId { get; set; }
    public string SurvivorPatientName { get; set; } = string.Empty;
}
