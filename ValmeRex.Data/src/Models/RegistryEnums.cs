/*
 * Disease enrollment status, registry status, risk factor categories and risk levels.
 */
namespace ValmeRex.Data.Models;

public enum DiseaseEnrollmentStatus { Active, Paused, Completed, Withdrawn }
public enum RegistryStatus { Active, InRemission, Resolved, Deceased }
/// <summary>
/// Other is 99, which leaves 6 to 98 unnamed after Allergy (5).
/// </summary>
public enum RiskFactorCategory { ChronicCondition, Age, Lifestyle, FamilyHistory, Medication, Allergy, Other = 99 }
public enum RiskLevel { Low, Moderate, High, Critical }
