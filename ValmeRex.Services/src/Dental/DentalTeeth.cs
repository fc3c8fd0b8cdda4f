namespace ValmeRex.Services.Dental;

/// <summary>
/// FDI (two-digit) tooth numbers: quadrants 1-4 hold the permanent teeth 1-8 and quadrants 5-8
/// the primary teeth 1-5, e.g. 11 is the upper right central incisor and 85 the lower right
/// second primary molar. Each quadrant list runs in chart order, from the viewer's left to right.
/// </summary>
public static class DentalTeeth
{
    public static readonly IReadOnlyList<string> UpperRight = ["18", "17", "16", "15", "14", "13", "12", "11"];
    public static readonly IReadOnlyList<string> UpperLeft = ["21", "22", "23", "24", "25", "26", "27", "28"];
    public static readonly IReadOnlyList<string> LowerRight = ["48", "47", "46", "45", "44", "43", "42", "41"];
    public static readonly IReadOnlyList<string> LowerLeft = ["31", "32", "33", "34", "35", "36", "37", "38"];

    public static readonly IReadOnlyList<string> PrimaryUpperRight = ["55", "54", "53", "52", "51"];
    public static readonly IReadOnlyList<string> PrimaryUpperLeft = ["61", "62", "63", "64", "65"];
    public static readonly IReadOnlyList<string> PrimaryLowerRight = ["85", "84", "83", "82", "81"];
    public static readonly IReadOnlyList<string> PrimaryLowerLeft = ["71", "72", "73", "74", "75"];

    /// <summary>
    /// Whether the text is exactly one FDI tooth number, permanent or primary.
    /// </summary>
    public static bool IsValid(string? tooth)
    {
        if (tooth is not { Length: 2 } || !char.IsAsciiDigit(tooth[0]) || !char.IsAsciiDigit(tooth[1]))
            return false;
        var quadrant = tooth[0] - '0';
        var position = tooth[1] - '0';
        return quadrant switch
        {
            >= 1 and <= 4 => position is >= 1 and <= 8,
            >= 5 and <= 8 => position is >= 1 and <= 5,
            _ => false
        };
    }

    /// <summary>Quadrants 1, 2, 5 and 6 are in the upper jaw.</summary>
    public static bool IsUpper(string tooth) => IsValid(tooth) && tooth[0] is '1' or '2' or '5' or '6';

    /// <summary>Incisors and canines (positions 1-3), which have an incisal edge instead of an occlusal surface.</summary>
    public static bool IsAnterior(string tooth) => IsValid(tooth) && tooth[1] is '1' or '2' or '3';

    /// <summary>
    /// On the chart the patient's right side is drawn on the viewer's left, so in quadrants 1, 4,
    /// 5 and 8 the mesial surface (towards the midline) is on the right.
    /// </summary>
    public static bool MesialOnRight(string tooth) => IsValid(tooth) && tooth[0] is '1' or '4' or '5' or '8';

    /// <summary>
    /// The usual dentition for an age in years: primary teeth under 6, mixed from 6 to 12, and
    /// permanent from 13 or when the age is unknown.
    /// </summary>
    public static Dentition ForAge(int? age) => age switch
    {
        null => Dentition.Permanent,
        < 6 => Dentition.Primary,
        <= 12 => Dentition.Mixed,
        _ => Dentition.Permanent
    };
}
