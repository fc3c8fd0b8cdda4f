namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Outcome of an atomic refresh-token rotation attempt.
/// </summary>
public enum RefreshTokenRotationStatus
{
    /// <summary>The token was active and has been rotated.</summary>
    Success = 0,
    /// <summary>No AuthSession matches the presented token hash.</summary>
    Invalid = 1,
    /// <summary>The token has reached its absolute expiry.</summary>
    Expired = 2,
    /// <summary>A refresh token that was already rotated was replayed; the whole family has been revoked.</summary>
    ReplayDetected = 3,
    /// <summary>The request's device identifier does not match the token's device.</summary>
    DeviceMismatch = 4,
    /// <summary>Same as <see cref="Success"/>: the credential was rotated and a new grant issued.</summary>
    Rotated = Success
}
