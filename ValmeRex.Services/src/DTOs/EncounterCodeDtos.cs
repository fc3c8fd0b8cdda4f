/*
 * Links an examination to an ICD code, a CPT code or both, each optional, with a modifier, a unit
 * count and notes; the read shape adds display text for each code.
 */
namespace ValmeRex.Services.DTOs;

public class EncounterCodeDto
{
    public Guid Id { get; set; }
    public Guid ExaminationId { get; set; }
    public Guid? IcdCodeId { get; set; }
    public string? IcdCodeDisplay { get; set; }
    public Guid? CptCodeId { get; set; }
    public string? CptCodeDisplay { get; set; }
    public string? Modifier { get; set; }
    public int Units { get; set; }
    public string? Notes { get; set; }
}

public class EncounterCodeCreateDto
{
    public Guid ExaminationId { get; set; }
    /// <summary>
    /// A plain int that reads 0 when the caller leaves it unset.
    /// </summary>
    public int Units { get; set; }
    public Guid? IcdCodeId { get; set; }
    public Guid? CptCodeId { get; set; }
    public string? Modifier { get; set; }
    public string? Notes { get; set; }
}
