namespace ValmeRex.Services.DTOs;

/// <summary>
/// The Paymob intention id and the unified-checkout URL the payer is sent to.
/// </summary>
public sealed record PaymobIntentionResult(string Id, string CheckoutUrl);
