/*
 * Accepts only two kinds of sign-in redirect: the app's fixed custom-scheme address, or a
 * plain-http IPv4 loopback address on the fixed path.
 */
namespace ValmeRex.Services;

/// <summary>Exact redirect comparison is a security boundary, including for loopback.</summary>
public static class ExternalSignInRedirects
{
    public const string MobileRedirectUri = "com.calnoto.clinic://google-signin";
    public const string LoopbackPath = "/google-signin/";

    public static bool IsAppRedirectUri(string value)
    {
        if (value == MobileRedirectUri) return true;
        return Uri.TryCreate(value, UriKind.Absolute, out var uri) &&
               uri.Scheme == Uri.UriSchemeHttp &&
               uri.Host == "127.0.0.1" && !uri.IsDefaultPort &&
               uri.AbsolutePath == LoopbackPath && uri.Query.Length == 0 &&
               uri.Fragment.Length == 0 && uri.UserInfo.Length == 0;
    }
}
