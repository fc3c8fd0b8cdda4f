using System.Security.Claims;
using System.Text;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace ValmeRex.Server;

/// <summary>
/// Mints the client's access bearer (HMAC-SHA256 JWT) with the claims that the remote dispatcher,
/// RemoteAccessPolicies and the UI read. Onboarding tokens carry no tenant, so every
/// tenant-scoped route refuses them.
/// </summary>
public sealed class JwtClientAccessTokenIssuer(IOptions<JwtOptions> options, TimeProvider timeProvider) : IClientAccessTokenIssuer
{
    public const string OnboardingClaim = "valmerex/onboarding";

    public IssuedClientAccessToken Issue(UserDto user, TenantDto tenant, Guid sessionFamilyId)
    {
        var claims = UserClaims(user);
        claims.Add(new Claim("TenantId", tenant.Id.ToString()));
        if (!string.IsNullOrEmpty(tenant.Key))
            claims.Add(new Claim("TenantKey", tenant.Key));
        claims.Add(new Claim("SessionFamilyId", sessionFamilyId.ToString()));
        return Create(claims);
    }

    public IssuedClientAccessToken IssueOnboarding(UserDto user)
    {
        var claims = UserClaims(user);
        claims.Add(new Claim(OnboardingClaim, "true"));
        return Create(claims);
    }

    /// <summary>A platform administrator's bearer: no user, no tenant, only the platform-admin claims.</summary>
    internal IssuedClientAccessToken IssuePlatformAdmin(List<Claim> claims) => Create(claims);

    /// <summary>The user's identity, roles and permissions, as the cookie sign-in also uses them.</summary>
    internal static List<Claim> UserClaims(UserDto user)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, user.Username ?? string.Empty)
        };
        if (!string.IsNullOrEmpty(user.Email))
            claims.Add(new Claim(ClaimTypes.Email, user.Email));
        claims.AddRange(user.Roles.Select(role => new Claim(ClaimTypes.Role, role)));
        claims.AddRange(user.Permissions.Select(permission => new Claim("Permission", permission)));
        return claims;
    }

    private IssuedClientAccessToken Create(List<Claim> claims)
    {
        var settings = options.Value;
        var expires = timeProvider.GetUtcNow().UtcDateTime.AddMinutes(settings.AccessTokenMinutes);
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = settings.Issuer,
            Audience = settings.Audience,
            Subject = new ClaimsIdentity(claims),
            Expires = expires,
            SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings.SigningKey)), SecurityAlgorithms.HmacSha256)
        });
        return new IssuedClientAccessToken(token, expires);
    }
}
