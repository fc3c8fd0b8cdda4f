/*
 * Builds the bilingual renewal email. Create formats the period end in each culture and fills an
 * Arabic and an English Text with the clinic and plan names. Section turns each Text into an HTML
 * block: right-to-left first, then left-to-right. The plain-text body repeats both sections, with
 * the link after each. Text reaches the HTML only through Encode, and the subject goes through
 * Clean.
 */
using System.Globalization;
using System.Net;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The subscription renewal email. It has one subject, an Arabic section and an English section,
/// and each section holds the same renewal link.
/// </summary>
internal static class SubscriptionRenewalEmail
{
    private sealed record Text(string Intro, string Instructions, string Button);

    public static EmailMessage Create(string to, string clinicName, string planName, DateTime periodEnd, string link)
    {
        // The same pattern gives Arabic month names here and English ones on the next line. Both
        // use the DateTime as given, with no time-zone conversion.
        var arabicDate = periodEnd.ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("ar-EG"));
        var englishDate = periodEnd.ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("en-US"));

        var arabic = new Text(
            $"ينتهي اشتراك {clinicName} في باقة {planName} يوم {arabicDate}.",
            "ادفع الفترة التالية قبل هذا التاريخ ليستمر فريقك في استخدام العيادة دون انقطاع. يمكنك الدفع بالبطاقة أو المحفظة الإلكترونية أو فوري.",
            "تجديد الاشتراك");

        var english = new Text(
            $"{clinicName}'s {planName} subscription ends on {englishDate}.",
            "Pay for the next period before then so your team can keep using the clinic. You can pay by card, mobile wallet or Fawry.",
            "Renew subscription");

        var subject = Clean($"تجديد اشتراك {clinicName} | Renew {clinicName}'s subscription");
        // Blank lines separate paragraphs, and a lone dash divides the Arabic half from the
        // English half.
        var text = string.Join("\n\n",
            arabic.Intro, arabic.Instructions, link, "—", english.Intro, english.Instructions, link);

        var html = $"""
            <!DOCTYPE html>
            <html lang="ar" dir="rtl">
            <body style="margin:0;padding:24px;background:#f5f5f4;font-family:Segoe UI,Tahoma,Arial,sans-serif;color:#1c1917;">
              <div style="max-width:520px;margin:0 auto;background:#ffffff;border:1px solid #e7e5e4;border-radius:12px;padding:32px;">
                {Section(arabic, link, "rtl")}
                <hr style="border:none;border-top:1px solid #e7e5e4;margin:24px 0;" />
                {Section(english, link, "ltr")}
              </div>
            </body>
            </html>
            """;

        return new EmailMessage(to, subject, text, html);
    }

    /// <summary>
    /// The direction goes on a wrapper div, so each language lays out correctly inside the
    /// page-wide rtl.
    /// </summary>
    private static string Section(Text text, string link, string direction) => $"""
        <div dir="{direction}">
          <p style="margin:0 0 16px;font-size:16px;line-height:1.5;">{Encode(text.Intro)}</p>
          <p style="margin:0 0 24px;font-size:14px;line-height:1.5;color:#57534e;">{Encode(text.Instructions)}</p>
          <p style="margin:0;">
            <a href="{Encode(link)}" style="display:inline-block;background:#0f766e;color:#ffffff;text-decoration:none;font-weight:600;padding:12px 20px;border-radius:8px;">{Encode(text.Button)}</a>
          </p>
        </div>
        """;

    /// <summary>
    /// Splitting on CR and LF and dropping empty pieces keeps a name with line breaks on one
    /// subject line: "A\r\nB" becomes "A B".
    /// </summary>
    private static string Clean(string subject) =>
        string.Join(' ', subject.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// HtmlEncode escapes angle brackets, ampersands and quotes, so names and the link cannot add
    /// markup or break out of the href attribute.
    /// </summary>
    private static string Encode(string value) => WebUtility.HtmlEncode(value);
}
