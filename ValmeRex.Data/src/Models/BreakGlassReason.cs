/*
 * Reasons that can be recorded for break-glass access, with Other as the catch-all.
 */
namespace ValmeRex.Data.Models;

public enum BreakGlassReason
{
    Emergency,
    PatientRequest,
    LegalOrder,
    Other
}
