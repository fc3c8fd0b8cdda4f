namespace ValmeRex.Services;

/// <summary>
/// Normalises the free-text booking phone field into the international-format number the
/// WhatsApp Cloud API addresses — no leading "+", country code included — and the wa.me
/// deep link built around it. Non-ASCII digits are folded to ASCII first: the booking
/// form stores whatever was typed.
/// </summary>
public static class WhatsAppPhoneNumbers
{
    // Characters that separate several numbers stored in one phone field.
    private static readonly char[] NumberSeparators = ['/', ',', ';', '|', '\\', '\n', '\r'];

    /// <summary>
    /// Null when nothing usable is there — and, specifically, null for a number with no
    /// leading country code and no country to resolve one against: guessing
    /// a nearby country and sending would reach the wrong person.
    /// </summary>
    /// <param name="countryCode">
    /// Country whose calling code is applied — see ClinicCountries. Only consulted when the
    /// number has no + and no 00 of its own.
    /// </param>
    public static string? ToInternational(string? phoneField, string? countryCode)
    {
        var first = FirstNumber(phoneField);
        if (first == null)
            return null;

        var digits = new System.Text.StringBuilder(first.Length);
        var hasPlus = false;
        // A '+' counts only before the first digit. Any Unicode decimal digit is folded to ASCII,
        // e.g. Arabic-Indic zero-one-two becomes 012.
        foreach (var c in first)
        {
            if (c == '+' && digits.Length == 0)
                hasPlus = true;
            else if (char.IsDigit(c))
                digits.Append((char)('0' + (int)char.GetNumericValue(c)));
        }

        var number = digits.ToString();

        // A leading 00 is treated like '+', so 0020... becomes 20....
        if (!hasPlus && number.StartsWith("00", StringComparison.Ordinal))
        {
            number = number[2..];
            hasPlus = true;
        }

        if (!hasPlus)
        {
            var calling = ClinicCountries.CallingCode(countryCode);
            if (calling == null)
                return null;

            // A trunk 0 is swapped for the calling code: with code 20, 01012345678 becomes
            // 201012345678. A number of 11 or more digits already starting with the code is kept
            // as is.
            if (number.StartsWith('0'))
                number = calling + number.TrimStart('0');
            else if (number.Length < 11 || !number.StartsWith(calling, StringComparison.Ordinal))
                number = calling + number;
        }

        // E.164: country code + subscriber number, max 15 digits; anything under 8 digits
        // cannot be a complete international number.
        if (number.Length is < 8 or > 15)
            return null;

        return number;
    }

    /// <summary>First non-empty, digit-bearing slot of a possibly multi-number field.</summary>
    public static string? FirstNumber(string? phoneField)
    {
        // Only the first digit-bearing slot is used. Later numbers in the same field are ignored.
        if (string.IsNullOrWhiteSpace(phoneField))
            return null;

        return phoneField
            .Split(NumberSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault(part => part.Any(char.IsDigit));
    }

    /// <summary>wa.me deep link to a chat, prefilled with text when given.</summary>
    public static string ChatLink(string internationalNumber, string? text)
    {
        var link = $"https://wa.me/{internationalNumber}";
        // EscapeDataString percent-encodes spaces, '&' and '#', so the whole text stays one query
        // value.
        if (!string.IsNullOrWhiteSpace(text))
            link += "?text=" + Uri.EscapeDataString(text);

        return link;
    }
}
