/*
 * Declares login for platform administrators and an operation that ensures a seed admin exists.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IPlatformAdminAuthService
{
    /// <summary>
    /// Returns a nullable response directly, with no OperationResult wrapper.
    /// </summary>
    Task<PlatformAdminLoginResponse?> LoginAsync(PlatformAdminLoginRequest request, CancellationToken cancellationToken = default);
    Task EnsureSeedAdminAsync(CancellationToken cancellationToken = default);
}
