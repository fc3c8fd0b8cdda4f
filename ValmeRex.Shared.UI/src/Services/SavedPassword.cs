namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// The login the operator chose to remember.
/// </summary>
public sealed record SavedPassword(string UserName, string Password);
