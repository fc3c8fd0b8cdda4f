/*
 * Dental procedure states, plus lab case status and lab case type.
 */
namespace ValmeRex.Data.Models;

public enum DentalProcedureStatus { Planned, InProgress, Completed, Cancelled, Existing, Refused }
public enum LabCaseStatus { Draft, Sent, InLab, Received, Fitted, Remake, Cancelled }
/// <summary>
/// Other is set to 10, the same value it would take anyway after Retainer (9).
/// </summary>
public enum LabCaseType { Crown, Bridge, Veneer, Inlay, Denture, PartialDenture, ImplantCrown, Aligner, NightGuard, Retainer, Other = 10 }
