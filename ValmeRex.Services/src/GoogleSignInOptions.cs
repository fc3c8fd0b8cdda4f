namespace ValmeRex.Services;

/// <summary>
/// Google sign-in settings for the browser exchange with PKCE.
/// </summary>
public sealed class GoogleSignInOptions
{
    public const string SectionName = "Authentication:Google";

    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }

    /// <summary>
    /// Both values must be non-blank. One without the other counts as not configured.
    /// </summary>
    public bool IsConfigured
        => !string.IsNullOrWhiteSpace(ClientId) &&
           !string.IsNullOrWhiteSpace(ClientSecret);
}
