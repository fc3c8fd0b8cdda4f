/*
 * Defines three outcomes only: Apply, AlreadyApplied and Reject, carrying no logic.
 */
namespace ValmeRex.Services.Implementations;

public enum ChatSyncOutcome
{
    Apply,
    AlreadyApplied,
    Reject
}
