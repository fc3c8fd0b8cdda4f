/*
 * Builds the localized account emails for password reset and email verification, each as one
 * message with a subject, a plain-text body and an HTML body. The two public builders pick Arabic
 * or English wording from the culture string. They pass that wording, the recipient and the link
 * to Create, which lays the same text pieces into both bodies. Arabic output is marked
 * right-to-left in the HTML.
 */
using System.Net;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

internal static class AccountEmailMessages
{
    /// <summary>
    /// The culture is tested twice, once for the layout direction passed to Create and once to
    /// choose the wording, so the two always agree. displayName goes into the intro unescaped here
    /// and is HTML-encoded later in Create.
    /// </summary>
    public static EmailMessage PasswordReset(string to, string displayName, string link, string culture) =>
        Create(to, link, IsArabic(culture), IsArabic(culture)
            ? new EmailText(
                "إعادة تعيين كلمة مرور ValmeRex",
                $"مرحباً {displayName}، طلب أحدهم إعادة تعيين كلمة مرور حسابك على ValmeRex.",
                "افتح الرابط لاختيار كلمة مرور جديدة. يعمل الرابط مرة واحدة لمدة ساعة، ويسجّل خروجك من كل الأجهزة.",
                "اختيار كلمة مرور جديدة",
                "إذا لم يعمل الزر، انسخ هذا الرابط في المتصفح:",
                "إذا لم تطلب ذلك، يمكنك تجاهل هذه الرسالة؛ لن تتغير كلمة مرورك.")
            : new EmailText(
                "Reset your ValmeRex password",
                $"Hi {displayName}, someone asked to reset the password of your ValmeRex account.",
                "Open the link to choose a new password. It works once, for one hour, and signs you out on every device.",
                "Choose a new password",
                "If the button doesn't work, copy this link into your browser:",
                "If you didn't ask for this, you can ignore this email; your password stays the same."));

    /// <summary>
    /// Same shape as PasswordReset; only the wording differs.
    /// </summary>
    public static EmailMessage Verification(string to, string displayName, string link, string culture) =>
        Create(to, link, IsArabic(culture), IsArabic(culture)
            ? new EmailText(
                "تأكيد بريدك الإلكتروني على ValmeRex",
                $"مرحباً {displayName}، أكّد أن هذا البريد الإلكتروني لك لتبدأ استخدام ValmeRex.",
                "افتح الرابط لتأكيد بريدك الإلكتروني. يعمل الرابط مرة واحدة لمدة ثلاثة أيام.",
                "تأكيد البريد الإلكتروني",
                "إذا لم يعمل الزر، انسخ هذا الرابط في المتصفح:",
                "إذا لم تنشئ حساباً، يمكنك تجاهل هذه الرسالة.")
            : new EmailText(
                "Confirm your email for ValmeRex",
                $"Hi {displayName}, confirm that this email is yours to start using ValmeRex.",
                "Open the link to confirm your email. It works once, for three days.",
                "Confirm email",
                "If the button doesn't work, copy this link into your browser:",
                "If you didn't create an account, you can ignore this email."));

    /// <summary>
    /// True only when the culture starts with "ar" in any letter case. "ar-SA" and "AR" give
    /// Arabic, while "en-US" and null give English.
    /// </summary>
    private static bool IsArabic(string? culture) =>
        culture?.StartsWith("ar", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// The plain body keeps only the intro, instructions, raw link and ignore note, separated by
    /// blank lines. The button label and fallback line appear only in the HTML, where the link
    /// shows up twice: once as the button and once as copyable text.
    /// </summary>
    private static EmailMessage Create(string to, string link, bool arabic, EmailText text)
    {
        const string blank = "\n\n";
        var plain = string.Join(blank, [text.Intro, text.Instructions, link, text.Ignore]);

        // dir is set on both the html element and the card div. The link paragraph overrides it
        // with ltr so a URL still reads left to right inside Arabic text.
        var dir = arabic ? "rtl" : "ltr";
        // The $$ raw string needs double braces for interpolation, so single braces can be written
        // literally. Every inserted value passes through Encode, including the link inside href
        // attributes.
        var html = $$"""
            <!DOCTYPE html>
            <html lang="{{(arabic ? "ar" : "en")}}" dir="{{dir}}">
            <body style="margin:0;padding:24px;background:#f5f5f4;font-family:Segoe UI,Tahoma,Arial,sans-serif;color:#1c1917;">
              <div style="max-width:520px;margin:0 auto;background:#ffffff;border:1px solid #e7e5e4;border-radius:12px;padding:32px;" dir="{{dir}}">
                <p style="margin:0 0 16px;font-size:16px;line-height:1.5;">{{Encode(text.Intro)}}</p>
                <p style="margin:0 0 24px;font-size:14px;line-height:1.5;color:#57534e;">{{Encode(text.Instructions)}}</p>
                <p style="margin:0 0 24px;">
                  <a href="{{Encode(link)}}" style="display:inline-block;background:#0f766e;color:#ffffff;text-decoration:none;font-weight:600;padding:12px 20px;border-radius:8px;">{{Encode(text.Button)}}</a>
                </p>
                <p style="margin:0 0 8px;font-size:12px;color:#78716c;">{{Encode(text.Fallback)}}</p>
                <p style="margin:0 0 24px;font-size:12px;word-break:break-all;" dir="ltr"><a href="{{Encode(link)}}" style="color:#0f766e;">{{Encode(link)}}</a></p>
                <p style="margin:0;font-size:12px;color:#78716c;">{{Encode(text.Ignore)}}</p>
              </div>
            </body>
            </html>
            """;
        return new EmailMessage(to, text.Subject, plain, html);
    }

    /// <summary>
    /// HtmlEncode escapes characters such as &lt;, &gt;, &amp; and quotes, so a display name or
    /// link cannot break out of the markup or an attribute value.
    /// </summary>
    private static string Encode(string value) => WebUtility.HtmlEncode(value);

    /// <summary>
    /// The builders fill these fields by position, so reordering the parameters would silently put
    /// text in the wrong place.
    /// </summary>
    private sealed record EmailText(
        string Subject, string Intro, string Instructions, string Button, string Fallback, string Ignore);
}
