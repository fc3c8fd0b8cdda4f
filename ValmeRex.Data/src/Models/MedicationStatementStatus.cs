/*
 * Status of a medication statement, including not-taken, entered-in-error and unknown.
 */
namespace ValmeRex.Data.Models;

public enum MedicationStatementStatus
{
    Active,
    Completed,
    OnHold,
    Stopped,
    NotTaken,
    EnteredInError,
    Unknown,
    Intended,
}
