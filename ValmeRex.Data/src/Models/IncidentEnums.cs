/*
 * Incident and incident report statuses, severity and type, plus infection type and status.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// IncidentReportStatus is a separate scale; only Resolved and Closed appear in both, at 3 and 4 in
/// each.
/// </summary>
public enum IncidentStatus { Reported, UnderReview, Investigated, Resolved, Closed }
public enum IncidentReportStatus { Open, UnderInvestigation, ActionRequired, Resolved, Closed }
public enum IncidentSeverity { Low, Medium, High, Critical }
public enum IncidentType { NearMiss, MedicationError, PatientFall, EquipmentFailure, InfectionControl, AdverseReaction, SecurityBreach, Other = 99 }
public enum InfectionType { Surgical, Respiratory, Urinary, Bloodstream, Skin, Gastrointestinal, Other }
public enum InfectionStatus { Suspected, Confirmed, Resolved }
