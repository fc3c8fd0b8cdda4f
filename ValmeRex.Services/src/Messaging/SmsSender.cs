namespace ValmeRex.Services.Messaging;

/// <param name="Error">Short, non-sensitive reason when <see cref="Success"/> is false (logged and shown on the message log).</param>
public sealed record SmsSendResult(bool Success, string? ExternalId = null, string? Error = null);

/// <summary>
/// GSM 7-bit / UCS-2 helpers for deciding the SMS encoding and counting the
/// parts a message occupies.
/// </summary>
public static class SmsText
{
    // GSM 7-bit default alphabet (GSM 03.38) and its two-septet extension.
    private const string Gsm7 =
        "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡" +
        "ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
    /// <summary>
    /// These characters cost two septets but keep the message in 7-bit.
    /// </summary>
    private const string Gsm7Extension = "^{}\\[~]|€\f";

    /// <summary>True when any character cannot be encoded in GSM 7-bit (Arabic -> UCS-2).</summary>
    public static bool NeedsUnicode(string? text)
        => !string.IsNullOrEmpty(text) && text.Any(c => !Gsm7.Contains(c) && !Gsm7Extension.Contains(c));

    /// <summary>
    /// SMS parts the body occupies: 160 chars fit one 7-bit part (70 for UCS-2),
    /// longer texts split into parts of 153 (67). Extension characters (`^{}\[~]|€`,
    /// form feed) count as two septets.
    /// </summary>
    public static int Segments(string? text)
    {
        if (string.IsNullOrEmpty(text)) return 1; // an empty body is still one message
        if (NeedsUnicode(text))
        {
            // UTF-16 code units, so an emoji outside the BMP counts as two.
            var units = text.Length;
            // For example, 71 units gives (71+66)/67 = 2 parts, 134 gives 2 and 135 gives 3.
            return units <= 70 ? 1 : (units + 66) / 67;
        }

        var septets = text.Sum(c => Gsm7Extension.Contains(c) ? 2 : 1);
        // For example, 159 letters plus € make 161 septets, giving (161+152)/153 = 2 parts.
        return septets <= 160 ? 1 : (septets + 152) / 153;
    }
}
