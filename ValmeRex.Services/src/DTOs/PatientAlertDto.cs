namespace ValmeRex.Services.DTOs;

public class PatientAlertDto
{
    public PatientAlertKind Kind { get; set; }
    public bool Critical { get; set; }
    public string? Detail { get; set; }
}

/// <summary>
/// The "Alert_" resource key of each kind is built from its name.
/// </summary>
public enum PatientAlertKind
{
    Allergy,
    MedicalCondition,
    Anticoagulants,
    Bisphosphonates,
    Pregnancy,
    Breastfeeding,
    Smoker,
    MinorWithGuardian
}
