/*
 * Sends password reset and email verification requests and reports verification status. When the
 * host is hybrid, each call goes to client session or onboarding services; otherwise it goes to
 * the server account and auth services. Services are looked up from the provider on each call, so
 * only the services for the branch taken must be registered. Server results are mapped into the
 * same AccountEmailResponse that the hybrid calls return, so callers handle one result type either
 * way.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Session;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Shared.UI.Services;

public sealed class AccountEmailActions(
    IServiceProvider services,
    HostMode hostMode,
    AppSessionState session)
{
    public async Task<AccountEmailResponse> RequestPasswordResetAsync(
        string email,
        string culture)
    {
        if (hostMode.IsHybrid)
            return await services.GetRequiredService<IClientSessionManager>()
                .RequestPasswordResetAsync(email, culture);

        var result = await services.GetRequiredService<IAccountEmailService>()
            .RequestPasswordResetAsync(email, culture);
        return ToResponse(result);
    }

    public async Task<AccountEmailResponse> SendVerificationAsync(string culture)
    {
        if (hostMode.IsHybrid)
            return await services.GetRequiredService<IClientOnboarding>()
                .SendEmailVerificationAsync(culture);

        // Outside hybrid mode, the verification target is the signed-in user from the shared
        // session. With no user, a message-only response is returned and the email service is
        // never called.
        var user = session.CurrentUser;
        if (user is null)
            return new AccountEmailResponse { Message = "Sign in with an active account to continue" };

        var result = await services.GetRequiredService<IAccountEmailService>()
            .SendVerificationAsync(user.Id, culture);
        return ToResponse(result);
    }

    public async Task<bool> IsEmailVerifiedAsync()
    {
        if (hostMode.IsHybrid)
            return (await services.GetRequiredService<IClientOnboarding>().GetAccountAsync()).EmailVerified;

        // A missing session user, a missing account and an unverified account all give false.
        var userId = session.CurrentUser?.Id;
        if (userId is null) return false;

        var account = await services.GetRequiredService<IAuthService>().GetAccountByIdAsync(userId.Value);
        return account?.EmailVerified == true;
    }

    /// <summary>
    /// Success mirrors OperationResult.Valid, and Message is filled only on failure, so a
    /// successful result never carries text.
    /// </summary>
    private static AccountEmailResponse ToResponse(OperationResult result) => new()
    {
        Success = result.Valid,
        Message = result.Valid ? null : result.GetErrorMessage()
    };
}
