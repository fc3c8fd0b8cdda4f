namespace ValmeRex.Data.Models;

/// <summary>
/// Presented and PresentedToPatient are one state under two names.
/// </summary>
public enum TreatmentPlanStatus { Draft, PresentedToPatient, Presented = PresentedToPatient, Accepted, Declined, Completed }
