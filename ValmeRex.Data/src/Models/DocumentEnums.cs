/*
 * Document categories and the processing state of a scanned document.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// Numbering starts at LabResult = 1, so 0 has no name; Encounter is 11 and Other 99.
/// </summary>
public enum DocumentCategory { LabResult = 1, Imaging, Prescription, Referral, Insurance, Consent, MedicalHistory, Report, Photo, ID, Encounter, Other = 99 }
public enum DocumentScanStatus { Uploaded, Processing, Indexed, Failed }
