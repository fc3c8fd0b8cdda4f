namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// The two letters shown as a badge for a name.
///
/// A name is split on spaces, dots and slashes, leading titles are set aside while there is anything
/// after them, and the first letters of the first and last remaining parts are what the badge shows.
/// A single-part name gives its first two letters, and an empty name the fallback.
///
/// When both letters are Arabic, a zero-width non-joiner is placed between them so that they do not
/// join into one shape.
/// </summary>
public static class NameInitials
{
    private const char NonJoiner = '\u200C';

    /// <summary>
    /// Titles that may stand in front of a name and are skipped when reading the initials.
    /// </summary>
    private static readonly HashSet<string> Titles = new(StringComparer.OrdinalIgnoreCase)
    {
        "Dr", "Prof", "Mr", "Mrs", "Ms", "Miss", "Eng", "Sir",
        "د", "دكتور", "دكتورة", "الدكتور", "الدكتورة",
        "أ", "ا", "أستاذ", "أستاذة", "الأستاذ", "الأستاذة",
        "م", "مهندس", "مهندسة", "المهندس", "المهندسة",
        "السيد", "السيدة",
    };

    public static string From(string? name, string fallback = "·")
    {
        if (string.IsNullOrWhiteSpace(name))
            return fallback;

        // Dots split too, so "Dr.Ali Hassan" gives "Dr", "Ali" and "Hassan", and the badge reads
        // "AH".
        var parts = name.Split(new[] { ' ', '.', '/' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .ToList();
        // The last part is never dropped, so a name made only of a title, like "Dr", gives "DR".
        while (parts.Count > 1 && Titles.Contains(parts[0]))
            parts.RemoveAt(0);

        // A name made only of separators, like "./", leaves no parts.
        if (parts.Count == 0)
            return fallback;

        // A one-letter single part gives one letter, which never gets a non-joiner.
        var pair = parts.Count == 1
            ? parts[0][..Math.Min(2, parts[0].Length)]
            : $"{parts[0][0]}{parts[^1][0]}";

        pair = pair.ToUpperInvariant();

        // Two characters from the Arabic block in a row are kept apart; any other pair is returned as is.
        return pair.Length == 2 && IsArabic(pair[0]) && IsArabic(pair[1])
            ? $"{pair[0]}{NonJoiner}{pair[1]}"
            : pair;
    }

    /// <summary>
    /// Only the basic Arabic block counts; letters from other Arabic ranges are not separated.
    /// </summary>
    private static bool IsArabic(char letter) => letter is >= '\u0600' and <= '\u06FF';
}
