namespace ValmeRex.Services.DTOs;

/// <summary>
/// One leg of the external sign-in handshake. The client obtains
/// <see cref="Code"/> and its paired PKCE <see cref="CodeVerifier"/> from the
/// provider, then posts them here; the server redeems them for a verified
/// identity and runs it through the ordinary sign-in path.
/// </summary>
public sealed class ExternalLoginRequest
{
    /// <summary>The authorization code the provider handed back to the client.</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>The PKCE verifier that pairs with that code.</summary>
    public string CodeVerifier { get; set; } = string.Empty;

    /// <summary>A stable identifier for this browser installation, when one exists.</summary>
    public string? DeviceId { get; set; }
}

/// <summary>What the login screen may offer — so a button only appears when the
/// server can actually complete the handshake behind it.</summary>
public sealed class SignInOptionsResponse
{
    /// <summary>Whether Google sign-in is configured and available.</summary>
    public bool Google { get; set; }
}
