namespace ValmeRex.Data.Models;

/// <summary>
/// PresentedToPatient is the UI's name for Presented.
/// </summary>
public enum TreatmentPlanStatus
{
    Draft,
    Presented,
    Accepted,
    Declined,
    Completed,
    PresentedToPatient = Presented
}
