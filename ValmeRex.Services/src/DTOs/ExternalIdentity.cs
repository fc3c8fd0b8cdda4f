namespace ValmeRex.Services.DTOs;

/// <summary>
/// A verified identity asserted by an external sign-in provider. The provider
/// service returns this after validating the authorization code; the auth
/// service then links it to an <c>ExternalLogin</c> row.
/// </summary>
/// <param name="Provider">The <see cref="Data.Models.ExternalLoginProvider"/> name, e.g. "Google".</param>
/// <param name="Subject">The provider's stable user id (OIDC <c>sub</c>).</param>
/// <param name="Email">The email the provider vouches for.</param>
/// <param name="EmailVerified">Whether that email is verified.</param>
/// <param name="DisplayName">The provider's display name, if any.</param>
public sealed record ExternalIdentity(
    string Provider,
    string Subject,
    string? Email,
    bool EmailVerified,
    string? DisplayName);
