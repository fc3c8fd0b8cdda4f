/*
 * Condition severity, category, clinical status and verification, plus health goal status and
 * implantable device status.
 */
namespace ValmeRex.Data.Models;

public enum ConditionSeverity { Mild, Moderate, Severe }
public enum PatientConditionCategory { ProblemList, EncounterDiagnosis, HealthConcern }
public enum PatientConditionClinicalStatus { Active, Recurrence, Relapse, Inactive, Remission, Resolved }
/// <summary>
/// EnteredInError is the last value: 5 here, but 3 in ImplantableDeviceStatus.
/// </summary>
public enum PatientConditionVerification { Unconfirmed, Provisional, Differential, Confirmed, Refuted, EnteredInError }
public enum HealthGoalStatus { Active, Achieved, Paused, Abandoned }
public enum ImplantableDeviceStatus { Active, Inactive, Removed, EnteredInError }
