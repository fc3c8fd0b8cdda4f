/*
 * Turns rows of a drug catalog into medication payloads: each commercial name gets a deterministic
 * Guid, a strength string pulled from the name, and a dosage-type key with a Guid. InferType picks
 * a technical key by ordered keyword and route checks, and ResolveTypeId maps that key onto the
 * fixed TypeIds table, falling back to "Other". Because ids come from hashing a normalized name,
 * mapping the same catalog again gives the same ids.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Medications;

/// <summary>
/// egy drug catalog one-shot tool — maps egyptian-drugs.csv rows to <see cref="MedicationDto"/> +
/// <see cref="MedicationTypeDto"/> payloads for POST api/Medications/create/bulk (PHY-313 proposal).
///
/// Stable IDs: MD5("valmerex-egypt-med:" + lowercase trim+collapsed spaces of CommercialNameEn), grouped N-format GUID.
/// Strength is parsed out of the commercial name (raw regex) and stored separately; it is NEVER
/// concatenated into CommercialName.
/// </summary>
public static class EgyptianDrugCatalogMapper
{
    /// <summary>
    /// Default source location of the catalog CSV; being const, its value is compiled into any
    /// calling assembly.
    /// </summary>
    public const string DefaultCsvUrl =
        "https://catalog-data.example/egyptian-drug-database/main/data/egyptian-drugs.csv";

    /// <summary>
    /// Fixed UTC value rather than the current time, so every read returns the same timestamp.
    /// </summary>
    public static readonly DateTime CatalogCreatedAt = new(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Only the first match is used, and a decimal comma is accepted, e.g. "Panadol 500 mg tab"
    /// gives val "500" and unit "mg".
    /// </summary>
    private static readonly Regex StrengthRegex = new(
        @"(?<val>\d+(?:[.,]\d+)?)\s*(?<unit>mg|mcg|µg|ug|g|ml|iu|i\.?u\.?|%)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Case-insensitive keys, so "TAB" and "Tab" find the same entry; the keys are the technical
    /// keys InferType returns.
    /// </summary>
    private static readonly Dictionary<string, Guid> TypeIds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Tab"] = Guid.Parse("416c69fb-df8d-42cf-a5f0-1882dcd662fe"),
        ["CAP"] = Guid.Parse("23064fe4-3cbc-40a7-a11e-6fc2e940ff34"),
        ["SYRUP"] = Guid.Parse("cf588e27-5f35-4ad7-b597-32e6e015e0e7"),
        ["SUSP"] = Guid.Parse("d56fb5e9-1082-45f2-97ef-9d42f4def2e8"),
        ["SOL"] = Guid.Parse("2e7c4363-92a4-4974-a0a6-f2328861c69d"),
        ["AMP"] = Guid.Parse("ba9a34ed-b3ea-4a63-8ce7-14d7caa173d5"),
        ["VIAL"] = Guid.Parse("0cd487c6-eff8-49b9-ad45-fe583860b277"),
        ["CREAM"] = Guid.Parse("fb867780-7aa5-40e9-8394-110d558c98ad"),
        ["OINT"] = Guid.Parse("17c723c0-5385-4500-b4ac-70ade6c2980b"),
        ["GEL"] = Guid.Parse("e2081619-8e49-41cd-b000-8926221c0e98"),
        ["LOTION"] = Guid.Parse("2f83d2c8-9e6c-4815-9280-e06f085e3f8b"),
        ["DROPS"] = Guid.Parse("751746af-e691-4c4e-937b-c9104cf27bb0"),
        ["SPRAY"] = Guid.Parse("12e4f780-4fc5-4886-bf92-6f8d6c29d024"),
        ["SUPP"] = Guid.Parse("82de836b-3b23-40e2-8872-2b80b7f4cc1e"),
        ["POWDER"] = Guid.Parse("e0b2c765-1ee2-4ce3-992a-42847ba78115"),
        ["SACHETS"] = Guid.Parse("e310bca6-5fb6-4527-9897-05277de7b471"),
        ["INHALER"] = Guid.Parse("9328ff2b-957e-4195-b257-503120d1c7ae"),
        ["EYE"] = Guid.Parse("a1b2c3d4-e5f6-7890-abcd-ef1234567890"),
        ["EAR"] = Guid.Parse("b2c3d4e5-f6a7-8901-bcde-f12345678901"),
        ["VAGINAL"] = Guid.Parse("c3d4e5f6-a7b8-9012-cdef-123456789012"),
        ["Other"] = Guid.Parse("e3724a31-c678-4b4d-99e6-5fd7410a060d"),
    };

    /// <summary>
    /// Returns the same dictionary instance typed as read-only, not a copy.
    /// </summary>
    public static IReadOnlyDictionary<string, Guid> MedicationTypeIds => TypeIds;

    public static Guid CreateStableId(string commercialNameEn)
    {
        // Case and spacing differences collapse here, so "  Panadol  Extra" and "panadol extra"
        // yield one id.
        var key = NormalizeNameKey(commercialNameEn);
        // MD5 gives 16 bytes, which is 32 hex characters, exactly the length the "N" format needs.
        var hash = MD5.HashData(System.Text.Encoding.UTF8.GetBytes("valmerex-egypt-med:" + key));
        // Parsing the hex text means the resulting Guid's "N" string equals the hash hex, unlike
        // building it from the raw bytes.
        return Guid.ParseExact(Convert.ToHexString(hash).ToLowerInvariant(), "N");
    }

    /// <summary>
    /// Null becomes empty, and \s+ also folds tabs and newlines, e.g. " A\tB " becomes "a b".
    /// </summary>
    public static string NormalizeNameKey(string commercialNameEn)
        => Regex.Replace((commercialNameEn ?? string.Empty).Trim().ToLowerInvariant(), @"\s+", " ");

    /// <summary>
    /// Returns null for blank or "." input; longer text keeps maxLength - 1 characters plus an
    /// ellipsis, e.g. Clip("abcdefgh", 5) gives "abcd…". maxLength must be at least 1.
    /// </summary>
    public static string? Clip(string? value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        var t = value.Trim();
        if (t == ".")
            return null;
        if (t.Length <= maxLength)
            return t;
        return t[..(maxLength - 1)].TrimEnd() + "…";
    }

    public static string? ParseStrength(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        var match = StrengthRegex.Match(name);
        if (!match.Success)
            return null;
        // Lowercasing happens before the unit rewrites, so "0,5 MG" becomes "0.5mg" and "10 µg"
        // becomes "10mcg".
        var raw = $"{match.Groups["val"].Value.Replace(',', '.')}{match.Groups["unit"].Value}"
            .ToLowerInvariant()
            .Replace("µg", "mcg", StringComparison.Ordinal)
            .Replace("ug", "mcg", StringComparison.Ordinal)
            .Replace("i.u.", "iu", StringComparison.Ordinal)
            .Replace("iu.", "iu", StringComparison.Ordinal);
        // Clip trims anything over 50 characters, though a lone number and unit rarely reach that.
        return Clip(raw, 50);
    }

    /// <summary>Maps catalog names onto existing MedicationType rows (keyword inference).</summary>
    public static (string TechnicalKey, string CommercialLabel) InferType(string? name, string? route)
    {
        // Lowercased once so every substring check below can use ordinal comparison.
        var n = (name ?? string.Empty).ToLowerInvariant();
        // Trimmed and uppercased for equality checks; the default label below still uses the
        // untrimmed route.
        var upperRoute = (route ?? string.Empty).Trim().ToUpperInvariant();

        // Order matters: the first hit wins, so "Tobradex eye drops" becomes EYE before the DROPS
        // check is reached. Padded tokens like " eye " need spaces on both sides.
        if (upperRoute == "EYE" || ContainsAny(n, " eye ", "ophthal", " ophth"))
            return ("EYE", "Eye");
        if (upperRoute == "EAR" || ContainsAny(n, " ear ", " otic"))
            return ("EAR", "Ear");
        if (upperRoute == "VAGINAL" || ContainsAny(n, "vaginal", " vag ", "pessary"))
            return ("VAGINAL", "Vaginal");
        if (upperRoute == "RECTAL" || ContainsAny(n, "supp", "suppositor", " rectal"))
            return ("SUPP", "Suppository");
        if (upperRoute == "SPRAY" || ContainsAny(n, "spray", "aerosol", "nasal spray"))
            return ("SPRAY", "Spray");
        if (ContainsAny(n, "inhaler", "inhalation", "accuhaler", "turbuhaler", "diskus", "evohaler"))
            return ("INHALER", "Inhaler");
        if (ContainsAny(n, "sachet"))
            return ("SACHETS", "Sachet");
        // Powders with an INJECTION route skip this branch and fall through to the vial, ampoule
        // or route checks.
        if (ContainsAny(n, "powder") && upperRoute != "INJECTION")
            return ("POWDER", "Powder");

        if (ContainsAny(n, "cream"))
            return ("CREAM", "Cream");
        if (ContainsAny(n, "oint", "ointment"))
            return ("OINT", "Ointment");
        // "softgel" is excluded here so it reaches the capsule branch.
        if (ContainsAny(n, "gel") && !ContainsAny(n, "softgel"))
            return ("GEL", "Gel");
        if (ContainsAny(n, "lotion"))
            return ("LOTION", "Lotion");
        if (ContainsAny(n, "drop"))
            return ("DROPS", "Drops");
        if (ContainsAny(n, "syrup"))
            return ("SYRUP", "Syrup");
        if (ContainsAny(n, "susp"))
            return ("SUSP", "Suspension");
        if (ContainsAny(n, "vial"))
            return ("VIAL", "Vial");
        // The lookarounds stop "amp" matching inside words such as "camphor".
        if (Regex.IsMatch(n, @"(?<![a-z])amps?(?![a-z])") || ContainsAny(n, "ampoule", "syringe", " pref", "prefilled", "pen "))
            return ("AMP", "Injection");
        if (ContainsAny(n, "cap ", "caps", "capsule", "softgel"))
            return ("CAP", "Capsule");
        // Checked late because "tab" is a loose substring.
        if (ContainsAny(n, "tab", "tablet", "f.c.", "fc tab", "f.c.tab"))
            return ("Tab", "Tablet");

        // Fallback by route alone; an unknown route becomes the label with dots turned to spaces,
        // e.g. "A.B" gives "A B".
        return upperRoute switch
        {
            "INJECTION" => ("AMP", "Injection"),
            "ORAL.LIQUID" => ("SYRUP", "Oral liquid"),
            "ORAL.SOLID" or "EFF" => ("Tab", "Oral solid"),
            "TOPICAL" => ("CREAM", "Topical"),
            "SOAP" => ("Other", "Soap"),
            "MOUTH" => ("Other", "Mouth"),
            _ => ("Other", string.IsNullOrWhiteSpace(route) ? "Other" : route.Replace('.', ' ')),
        };

        // Ordinal matching against already-lowercased text, so tokens must be written in
        // lowercase.
        static bool ContainsAny(string text, params string[] tokens)
            => tokens.Any(t => text.Contains(t, StringComparison.Ordinal));
    }

    /// <summary>
    /// Never returns null despite the nullable type; unknown keys map to "Other", while a null key
    /// throws from TryGetValue.
    /// </summary>
    public static Guid? ResolveTypeId(string typeName)
        => TypeIds.TryGetValue(typeName, out var id) ? id : TypeIds["Other"];
}
