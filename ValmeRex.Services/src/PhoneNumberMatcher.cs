using System.Text;

namespace ValmeRex.Services;

/// <summary>
/// Normalises and compares phone numbers so incoming caller IDs can be matched
/// against the phone field of patient / waitlist records. Records are free text and
/// may hold a local number, an international number or several numbers separated
/// by "/", so matching is done on a normalised form plus a trailing-digits
/// comparison with a minimum-length guard.
/// </summary>
public static class PhoneNumberMatcher
{
    /// <summary>
    /// The shortest normalised run treated as a meaningful trailing match.
    /// </summary>
    public const int MinimumSignificantDigits = 7;

    private static readonly char[] NumberSeparators = ['/', ',', ';', '|', '\\', '\n', '\r'];

    /// <summary>
    /// Strips a phone number down to its digits, converting any Unicode decimal digit
    /// to its ASCII form. A leading "+" (international form) is dropped and only
    /// prevents the prefix stripping applied to numbers written without it.
    /// </summary>
    public static string Normalize(string? phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
        {
            return string.Empty;
        }

        var builder = new StringBuilder(phoneNumber.Length);
        var hasCountryCode = false;

        foreach (var character in phoneNumber)
        {
            // A "+" counts only before the first digit; any later "+" is ignored like other
            // punctuation.
            if (character == '+' && builder.Length == 0)
            {
                hasCountryCode = true;
            }
            else if (char.IsDigit(character))
            {
                // char.IsDigit accepts only decimal digits, so the numeric value is always 0-9;
                // Arabic-Indic digits become their ASCII equivalents.
                builder.Append((char)('0' + (int)char.GetNumericValue(character)));
            }
        }

        var digits = builder.ToString();

        // With "+" no prefix is stripped, so "+20 100 123 4567" gives "201001234567".
        if (hasCountryCode)
        {
            return digits;
        }

        // International access prefix "00" -> country code + number.
        if (digits.StartsWith("00", StringComparison.Ordinal))
        {
            // "0020 100 123 4567" gives "201001234567", the same as the "+" form.
            return digits[2..];
        }

        // Trunk prefix "0" on local numbers -> national number.
        return digits.StartsWith('0') ? digits[1..] : digits;
    }

    /// <summary>
    /// Splits a free-text stored phone field into its individual normalised numbers.
    /// Stored fields often hold several numbers separated by "/".
    /// </summary>
    public static IReadOnlyList<string> NormalizeAll(string? phoneField)
    {
        if (string.IsNullOrWhiteSpace(phoneField))
        {
            return Array.Empty<string>();
        }

        return phoneField
            .Split(NumberSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(Normalize)
            .Where(number => number.Length >= MinimumSignificantDigits)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The trailing-digit key used to match stored fields against an incoming caller ID
    /// inside a query, where per-row normalisation is not available. Returns <c>null</c>
    /// when the number is too short to match safely.
    /// </summary>
    public static string? SearchKey(string? phoneNumber)
    {
        var normalized = Normalize(phoneNumber);
        // "0100 123 4567" normalises to "1001234567", so the key is "1234567".
        return normalized.Length >= MinimumSignificantDigits
            ? normalized[^MinimumSignificantDigits..]
            : null;
    }

    /// <summary>
    /// Compares a caller's number against a stored phone field, which may hold several
    /// numbers. An <see cref="PhoneNumberMatch.Exact"/> hit on any number beats a
    /// <see cref="PhoneNumberMatch.Suffix"/> hit, so ranking against several candidates
    /// is correct.
    /// </summary>
    public static PhoneNumberMatch Compare(string? callerNumber, string? phoneField)
    {
        var normalizedCaller = Normalize(callerNumber);
        // Empty or short caller numbers never match, even against an equally short stored number.
        if (normalizedCaller.Length < MinimumSignificantDigits)
        {
            return PhoneNumberMatch.None;
        }

        var suffixMatch = PhoneNumberMatch.None;

        foreach (var number in NormalizeAll(phoneField))
        {
            if (string.Equals(number, normalizedCaller, StringComparison.Ordinal))
            {
                // An exact hit returns at once; a suffix hit keeps scanning in case a later number
                // matches exactly.
                return PhoneNumberMatch.Exact;
            }

            // Both directions are checked because either side may carry a country code the other
            // lacks.
            if (number.EndsWith(normalizedCaller, StringComparison.Ordinal) ||
                normalizedCaller.EndsWith(number, StringComparison.Ordinal))
            {
                suffixMatch = PhoneNumberMatch.Suffix;
            }
        }

        return suffixMatch;
    }

    public static bool IsMatch(string? callerNumber, string? phoneField) =>
        Compare(callerNumber, phoneField) != PhoneNumberMatch.None;
}
