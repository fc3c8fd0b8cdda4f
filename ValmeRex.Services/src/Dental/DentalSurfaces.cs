namespace ValmeRex.Services.Dental;

/// <summary>
/// Tooth surface codes, stored in the fixed M,O,I,D,B,L charting order.
/// </summary>
public static class DentalSurfaces
{
    public const char Mesial = 'M';
    public const char Occlusal = 'O';
    public const char Incisal = 'I';
    public const char Distal = 'D';
    public const char Buccal = 'B';
    public const char Lingual = 'L';
    /// <summary>
    /// Output is built by filtering this string, so duplicates and input order vanish. For example,
    /// "d/o m" becomes "MOD".
    /// </summary>
    public const string Order = "MOIDBL";

    /// <summary>
    /// Normalizes a surface input — a subset of MOIDBL in any case, optionally
    /// separated by spaces, "+", ",", "-", "/" or ";" — into stored form: unique
    /// characters, ordered by the fixed order. Legacy codes are accepted on
    /// input and collapsed to the MOIDBL vocabulary:
    /// F (Facial) -> B, P (Palatal) -> L, V (Vestibular) -> B. Whitespace and
    /// empty input normalize to null. Returns false when a non-blank input
    /// contains characters outside MOIDBL.
    /// </summary>
    public static bool TryNormalize(string? input, out string? surfaces)
    {
        surfaces = null;

        if (string.IsNullOrWhiteSpace(input))
        {
            return true;
        }

        var found = new HashSet<char>();

        foreach (var c in input.ToUpperInvariant())
        {
            if (c is ' ' or '+' or ',' or '-' or '/' or ';')
            {
                continue;
            }

            // Legacy codes are mapped before the Order check, so F, P and V pass.
            var normalized = c is 'F' ? Buccal : c is 'P' or 'V' ? (c is 'P' ? Lingual : Buccal) : c;

            // Any other letter, such as 'X', fails the whole input, and surfaces stays null.
            if (!Order.Contains(normalized))
            {
                return false;
            }

            found.Add(normalized);
        }

        // Input made only of separators, such as "+ /", returns true with null.
        surfaces = found.Count == 0
            ? null
            : new string(Order.Where(found.Contains).ToArray());

        return true;
    }

    /// <summary>
    /// Matching is case-sensitive, and null holds no surfaces.
    /// </summary>
    public static bool Contains(string? surfaces, char surface) =>
        surfaces is not null && surfaces.Contains(surface);

    /// <summary>
    /// Adds the surface if absent, removes it if present, returns the new
    /// stored form (null when empty).
    /// </summary>
    public static string? Toggle(string? surfaces, char surface)
    {
        // Neither argument is checked. Characters outside Order, including a surface like 'm',
        // drop out of the result because the result is rebuilt from Order.
        var found = new HashSet<char>(surfaces ?? string.Empty);

        if (!found.Remove(surface))
        {
            found.Add(surface);
        }

        return found.Count == 0 ? null : new string(Order.Where(found.Contains).ToArray());
    }
}
