/*
 * Builds a localized clinic-invitation email with a subject, a plain-text body and an HTML body.
 * Create picks Arabic or English wording from the culture and formats the expiry date in that
 * culture. The HTML body escapes every inserted value. The plain-text body carries only the intro,
 * the instructions, the link and the ignore line.
 */
using System.Net;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The one place the invitation's wording lives, for both the HTML and the plain-text body.
/// Both bodies are built from the same <see cref="EmailText"/>.
/// </summary>
internal static class TenantInvitationEmail
{
    public static EmailMessage Create(
        string to,
        string clinicName,
        string inviterName,
        string? roleName,
        string link,
        DateTime expiresAt,
        string? culture)
    {
        // Any culture starting with "ar", in any case, selects Arabic: "ar" and "AR-sa" both do.
        // Null or anything else falls back to English.
        var isArabic = culture?.StartsWith("ar", StringComparison.OrdinalIgnoreCase) == true;
        var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(isArabic ? "ar-EG" : "en-US");
        // The expiry is formatted with the chosen culture, so month names follow the email's
        // language.
        string expires = expiresAt.ToString("d MMMM yyyy", cultureInfo);

        EmailText text = isArabic
            ? Arabic(clinicName, inviterName, roleName, expires)
            : English(clinicName, inviterName, roleName, expires);

        // Plain text has no button, so the raw link stands in its place and the button and
        // fallback lines are left out. The parts are separated by blank lines.
        var body = string.Join("\n\n", text.Intro, text.Instructions, link, text.Ignore);

        // Direction is set on both the html element and the card div. The raw-link paragraph
        // overrides it to ltr so the URL is not reordered inside right-to-left text.
        string dir = isArabic ? "rtl" : "ltr";
        string html = $"""
<!DOCTYPE html>
<html lang="{(isArabic ? "ar" : "en")}" dir="{dir}">
<body style="margin:0;padding:24px;background:#f5f5f4;font-family:Segoe UI,Tahoma,Arial,sans-serif;color:#1c1917;">
  <div style="max-width:520px;margin:0 auto;background:#ffffff;border:1px solid #e7e5e4;border-radius:12px;padding:32px;" dir="{dir}">
    <p style="margin:0 0 16px;font-size:16px;line-height:1.5;">{Encode(text.Intro)}</p>
    <p style="margin:0 0 24px;font-size:14px;line-height:1.5;color:#57534e;">{Encode(text.Instructions)}</p>
    <p style="margin:0 0 24px;">
      <a href="{Encode(link)}" style="display:inline-block;background:#0f766e;color:#ffffff;text-decoration:none;font-weight:600;padding:12px 20px;border-radius:8px;">{Encode(text.Button)}</a>
    </p>
    <p style="margin:0 0 8px;font-size:12px;color:#78716c;">{Encode(text.Fallback)}</p>
    <p style="margin:0 0 24px;font-size:12px;word-break:break-all;" dir="ltr"><a href="{Encode(link)}" style="color:#0f766e;">{Encode(link)}</a></p>
    <p style="margin:0;font-size:12px;color:#78716c;">{Encode(text.Ignore)}</p>
  </div>
</body>
</html>
""";

        // Line breaks in the clinic or inviter name are collapsed so the subject stays on one
        // header line: "A\r\nB" becomes "A B".
        string subject = string.Join(' ', text.Subject.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries));

        return new EmailMessage(to, subject, body, html);
    }

    /// <summary>
    /// When role is null the intro leaves out the role clause; otherwise the role text is inserted
    /// as given.
    /// </summary>
    private static EmailText English(string clinic, string inviter, string? role, string expires)
    {
        return new EmailText(
            Subject: $"{inviter} invited you to join {clinic}",
            Intro: role is null
                ? $"{inviter} invited you to join {clinic} on ValmeRex."
                : $"{inviter} invited you to join {clinic} on ValmeRex as {role}.",
            Instructions: $"Open the link, then sign in or create an account to accept. The link works once and expires on {expires}.",
            Button: $"Join {clinic}",
            Fallback: "If the button doesn't work, copy this link into your browser:",
            Ignore: "If you weren't expecting this invitation, you can ignore this email.");
    }

    private static EmailText Arabic(string clinic, string inviter, string? role, string expires)
    {
        return new EmailText(
            Subject: $"{inviter} يدعوك للانضمام إلى {clinic}",
            Intro: role is null
                ? $"دعاك {inviter} للانضمام إلى {clinic} على ValmeRex."
                : $"دعاك {inviter} للانضمام إلى {clinic} على ValmeRex بدور {role}.",
            Instructions: $"افتح الرابط، ثم سجّل الدخول أو أنشئ حساباً لقبول الدعوة. يعمل الرابط مرة واحدة وتنتهي صلاحيته في {expires}.",
            Button: $"الانضمام إلى {clinic}",
            Fallback: "إذا لم يعمل الزر، انسخ هذا الرابط في المتصفح:",
            Ignore: "إذا لم تكن تتوقع هذه الدعوة، يمكنك تجاهل هذه الرسالة.");
    }

    /// <summary>
    /// Escapes characters such as &lt;, &amp; and quotes, which matters inside the href attribute
    /// as well as in text.
    /// </summary>
    private static string Encode(string value)
    {
        return WebUtility.HtmlEncode(value);
    }

    /// <summary>
    /// Carries the six localized strings. Subject is used only for the message subject, and Button
    /// and Fallback appear only in the HTML.
    /// </summary>
    private sealed record EmailText(
        string Subject,
        string Intro,
        string Instructions,
        string Button,
        string Fallback,
        string Ignore);
}
