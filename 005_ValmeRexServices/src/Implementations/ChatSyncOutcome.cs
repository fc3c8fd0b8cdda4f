namespace ValmeRex.Services.Implementations;

/// <summary>
/// Applied now, recognised as a redelivery of a mutation already stored, or rejected.
/// </summary>
internal enum ChatSyncOutcome
{
    Apply,
    AlreadyApplied,
    Reject
}
