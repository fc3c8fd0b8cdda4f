/*
 * Holds two shapes of a medication entry. MedicationDto is read back and adds the type's display
 * name and an IsShared flag. MedicationCreateUpdateDto is the shape a caller fills in and has no
 * IsShared field.
 */
namespace ValmeRex.Services.DTOs;

public class MedicationDto
{
    public string DosageForm { get; set; } = string.Empty;
    public string GenericName { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public bool IsShared { get; set; }
    public string Manufacturer { get; set; } = string.Empty;
    public Guid? MedicationTypeId { get; set; }
    /// <summary>
    /// MedicationTypeName defaults to an empty string, so it is never null even when
    /// MedicationTypeId is null.
    /// </summary>
    public string MedicationTypeName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string Strength { get; set; } = string.Empty;
}

public class MedicationCreateUpdateDto
{
    public string DosageForm { get; set; } = string.Empty;
    public string GenericName { get; set; } = string.Empty;
    /// <summary>
    /// Id is nullable here but not on MedicationDto, so an instance may carry no id at all.
    /// </summary>
    public Guid? Id { get; set; }
    /// <summary>
    /// IsActive starts as true, so a caller that never sets it sends an active medication.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string Manufacturer { get; set; } = string.Empty;
    public Guid? MedicationTypeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string Strength { get; set; } = string.Empty;
}
