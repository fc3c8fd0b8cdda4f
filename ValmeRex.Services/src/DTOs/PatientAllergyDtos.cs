/*
 * Holds three shapes of a patient allergy. PatientAllergyDto is read back and gives severity and
 * status both as enums and as names. PatientAllergyCreateDto takes severity as a string, and
 * PatientAllergyCreateUpdateDto takes typed AllergySeverity, AllergyStatus and AllergyType values
 * plus an optional Id.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientAllergyDto
{
    public string? AllergenCategory { get; set; }
    public Guid? AllergenId { get; set; }
    public string AllergenName { get; set; } = string.Empty;
    public string AllergenType { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public string? Notes { get; set; }
    public DateTime? OnsetDate { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string Reaction { get; set; } = string.Empty;
    public DateTime? ResolvedDate { get; set; }
    public AllergySeverity Severity { get; set; }
    public AllergyStatus Status { get; set; }
    /// <summary>
    /// ToString gives the enum member's name, or its number when the value matches no member, as
    /// with a Severity cast from an unlisted integer; StatusName works the same way.
    /// </summary>
    public string SeverityName => Severity.ToString();
    public string StatusName => Status.ToString();
    /// <summary>
    /// Type is the AllergyType enum, while AllergenType above it is free text, and both are kept.
    /// </summary>
    public AllergyType Type { get; set; }
    public string VerifiedBy { get; set; } = string.Empty;
}

/// <summary>
/// Unlike the other two classes, this one has AllergenId and AllergenType but no Status or Type.
/// </summary>
public class PatientAllergyCreateDto
{
    public Guid? AllergenId { get; set; }
    public string AllergenName { get; set; } = string.Empty;
    public string AllergenType { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public DateTime? OnsetDate { get; set; }
    public Guid PatientId { get; set; }
    public string Reaction { get; set; } = string.Empty;
    /// <summary>
    /// Severity is a string here, not an AllergySeverity as on the other two classes.
    /// </summary>
    public string Severity { get; set; } = string.Empty;
}

public class PatientAllergyCreateUpdateDto
{
    public string AllergenName { get; set; } = string.Empty;
    public Guid? Id { get; set; }
    public string? Notes { get; set; }
    public DateTime? OnsetDate { get; set; }
    public Guid PatientId { get; set; }
    public string Reaction { get; set; } = string.Empty;
    public AllergySeverity Severity { get; set; }
    public AllergyStatus Status { get; set; }
    public AllergyType Type { get; set; }
}
