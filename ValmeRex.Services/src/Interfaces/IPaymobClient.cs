/*
 * Declares one asynchronous call that sends an intention and returns its result directly, without
 * an OperationResult wrapper.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IPaymobClient
{
    Task<PaymobIntentionResult> CreateIntentionAsync(PaymobIntention intention, CancellationToken cancellationToken = default);
}
