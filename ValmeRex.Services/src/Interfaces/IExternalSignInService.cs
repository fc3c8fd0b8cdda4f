/*
 * Declares sign-in through an external identity that yields a user id, plus issuing an app code
 * for a user and redeeming it back to a user id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IExternalSignInService
{
    Task<OperationResult<Guid>> SignInAsync(ExternalIdentity identity, CancellationToken cancellationToken = default);
    /// <summary>
    /// The challenge given on issue and the verifier given on redeem are both nullable strings.
    /// </summary>
    Task<OperationResult<string>> IssueAppCodeAsync(Guid userId, string? codeChallenge, CancellationToken cancellationToken = default);
    Task<OperationResult<Guid>> RedeemAppCodeAsync(string code, string? codeVerifier, CancellationToken cancellationToken = default);
}
