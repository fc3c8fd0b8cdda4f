/*
 * Import source formats and outcomes, plus statuses for detecting duplicate records and merging
 * them.
 */
namespace ValmeRex.Data.Models;

public enum ImportSourceType { HL7, CSV, FHIR, Manual }
public enum ImportStatus { Pending, Validated, Imported, Failed, PartialImport }
public enum DuplicateDetectionStatus { Pending, ConfirmedDuplicate, NotDuplicate, Merged }
public enum MergeStatus { Pending, Approved, Completed, Rejected }
