/*
 * Signature capture methods and the kinds of entity that can be signed.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// Biometric = 3 is the value it would get anyway, while SignatureEntityType puts Other at 99.
/// </summary>
public enum SignatureMethod { Drawn, Typed, Uploaded, Biometric = 3 }
public enum SignatureEntityType
{
    ConsentForm,
    MedicalCertificate,
    Prescription,
    LabOrder,
    ClinicalNote,
    CarePlan,
    Document,
    Invoice,
    TreatmentPlan,
    Other = 99,
}
