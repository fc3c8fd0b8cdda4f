/*
 * Fixed string keys naming report types, each value spelled exactly like its constant's name.
 * Definition classes return one of these as their ReportType, separate from the human-readable
 * system template name each one also exposes.
 */
namespace ValmeRex.Reporting;

/// <summary>
/// Canonical report keys.
/// </summary>
public static class ReportTypes
{
    /// <summary>
    /// MonthlyStats goes with a parameter-driven definition, while keys such as this one go with
    /// definitions built from a single entity id.
    /// </summary>
    public const string Prescription = "Prescription";
    public const string Invoice = "Invoice";
    public const string Referral = "Referral";
    public const string MedicalCertificate = "MedicalCertificate";
    public const string PatientStatement = "PatientStatement";
    public const string LabRequisition = "LabRequisition";
    public const string LabResult = "LabResult";
    public const string VisitSummary = "VisitSummary";
    public const string ImmunizationRecord = "ImmunizationRecord";
    public const string PatientVisitSummary = "PatientVisitSummary";
    public const string DailyBookings = "DailyBookings";
    public const string MonthlyStats = "MonthlyStats";
    public const string EPrescription = "EPrescription";
    public const string InsuranceClaim = "InsuranceClaim";
    public const string PriorAuthorization = "PriorAuthorization";
    public const string CarePlan = "CarePlan";
    public const string ConsentForm = "ConsentForm";
    public const string ProcedureNote = "ProcedureNote";
    public const string GrowthChart = "GrowthChart";
    public const string MedicationStatement = "MedicationStatement";
    public const string TreatmentPlan = "TreatmentPlan";
}
