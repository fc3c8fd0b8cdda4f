namespace ValmeRex.Services;

/// <summary>
/// Friendly Google sign-in failures, fixed strings so the login page can
/// tell <em>this message</em> apart from other text and show it
/// verbatim.
/// </summary>
public static class ExternalSignInMessages
{
    /// <summary>
    /// These texts are compared exactly, so rewording one changes what IsKnown recognises. Every
    /// constant here must also be listed in Known.
    /// </summary>
    public const string Unavailable = "Google sign-in is not set up on this server yet";
    public const string NotFinished = "Google sign-in didn't finish. Try again";
    public const string NoSubject = "The sign-in did not say which account it was. Try again";
    public const string NoConfirmedEmail =
        "Your Google account has no confirmed email. Sign in with your email and password";
    public const string UnusableEmail =
        "This email can't be used to sign in. Sign in with your email and password";

    /// <summary>
    /// More than one account uses this email, so we will not guess which one
    /// they meant or move either of them onto a different email.
    /// </summary>
    public const string SharedEmail =
        "More than one account uses this email. Sign in with your email and password";
    public const string EmailInUse = "This email is already used by another account";
    public const string Disabled = "User account is disabled";
    public const string LinkedAccountGone =
        "The account linked to this Google account no longer exists";
    public const string InvalidAppRequest =
        "The app sent an invalid sign-in request. Update the app and try again";
    public const string Expired = "The sign-in has expired. Try again";
    public const string Cancelled = "Google sign-in was cancelled";

    /// <summary>True when the message is one of the fixed messages above.</summary>
    public static bool IsKnown(string? message)
        => message is not null && Known.Contains(message);

    /// <summary>
    /// The default string comparer is ordinal and case-sensitive. A constant missing here makes
    /// IsKnown return false for it.
    /// </summary>
    private static readonly HashSet<string> Known =
    [
        Unavailable,
        NotFinished,
        NoSubject,
        NoConfirmedEmail,
        UnusableEmail,
        SharedEmail,
        EmailInUse,
        Disabled,
        LinkedAccountGone,
        InvalidAppRequest,
        Expired,
        Cancelled,
    ];
}
