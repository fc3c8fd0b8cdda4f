namespace ValmeRex.Services.Implementations;

/// <summary>
/// The fate of a chat mutation that a sync push has carried: applied now, recognised
/// as a redelivery of one already stored, or rejected.
/// </summary>
internal sealed record ChatSyncDecision(ChatSyncOutcome Outcome, string? Reason = null)
{
    /// <summary>
    /// Only rejections carry a reason; the shared Apply and AlreadyApplied instances leave Reason
    /// null.
    /// </summary>
    public static readonly ChatSyncDecision Apply = new(ChatSyncOutcome.Apply);

    public static readonly ChatSyncDecision AlreadyApplied = new(ChatSyncOutcome.AlreadyApplied);

    public static ChatSyncDecision Reject(string reason) => new(ChatSyncOutcome.Reject, reason);
}
