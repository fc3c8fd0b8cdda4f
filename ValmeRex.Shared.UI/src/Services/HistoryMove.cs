namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Describes a URL transition.
/// </summary>
/// <param name="IsHistoryMove">True for moves inside the session's back/forward list.</param>
/// <param name="ViewportWidth">The measured viewport width at the moment of the transition.</param>
public sealed record HistoryMove(bool IsHistoryMove, double ViewportWidth);
