/*
 * FHIR resource types and the status of a FHIR export.
 */
namespace ValmeRex.Data.Models;

public enum FhirResourceType
{
    Patient,
    Encounter,
    Observation,
    MedicationRequest,
    DiagnosticReport,
    AllergyIntolerance,
    Immunization,
    Condition,
    Procedure,
    Other = 99,
}
/// <summary>
/// Success and Completed are aliases of Succeeded, so all three are 2, and Retrying is 4.
/// </summary>
public enum FhirExportStatus
{ Pending, InProgress, Succeeded, Failed, Retrying, Success = Succeeded, Completed = Succeeded }
