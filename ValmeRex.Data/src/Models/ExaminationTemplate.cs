namespace ValmeRex.Data.Models;

/// <summary>
/// Template for clinical examination sheet structure — varies by clinic type.
/// 90% of clinical features are shared; this controls the 10% that differ.
/// </summary>
public class ExaminationTemplate : NamedEntity
{
    public ClinicType ClinicType { get; set; }
    /// <summary>
    /// Raw JSON text whose structure is not checked here.
    /// </summary>
    public string? VitalSignsConfigJson { get; set; }
    public string? SectionsJson { get; set; }
    public CodingSystem DefaultCodingSystem { get; set; }
    public int DefaultFollowUpDays { get; set; }
    /// <summary>
    /// Inverse side of ClinicProfile.ExaminationTemplate; one template can serve many clinic
    /// profiles.
    /// </summary>
    public ICollection<ClinicProfile> ClinicProfiles { get; set; } = new List<ClinicProfile>();
}
