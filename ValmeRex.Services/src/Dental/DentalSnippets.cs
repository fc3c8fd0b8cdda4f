namespace ValmeRex.Services.Dental;

/// <summary>
/// Default seed data for <see cref="Data.Models.DentalSnippet"/> — a stock
/// sentence inserted on typing <c>Trigger</c>.
/// </summary>
public static class DentalSnippets
{
    // Trigger convention: starts with ".".
    public static IReadOnlyList<(string Trigger, string Name)> Defaults { get; } = new[]
    {
        (".exam",   "Examination: medical history reviewed and updated. Extraoral and intraoral examination done; soft tissues within normal limits. Charting updated."),
        (".la",     "Local anaesthesia: lidocaine 2% with adrenaline 1:100,000, 1 cartridge, infiltration. Aspirated, no adverse reaction."),
        (".comp",   "Composite restoration: LA given, caries removed, isolation, etch and bond, composite placed in increments and light-cured. Occlusion checked, finished and polished."),
        (".rct1",   "Root canal treatment, visit 1: LA, access opening, canals located, working length taken, cleaned and shaped, calcium hydroxide dressing, temporary filling."),
        (".rct2",   "Root canal treatment, final visit: canals irrigated and dried, obturated with gutta-percha and sealer, coronal seal placed, post-op X-ray taken."),
        (".ext",    "Extraction: LA given, tooth luxated and extracted, socket checked, haemostasis with gauze pressure. Post-op instructions given."),
        (".scale",  "Scaling and polishing: supra- and subgingival calculus removed, teeth polished, oral hygiene instructions given."),
        (".prep",   "Crown preparation: LA, tooth prepared, retraction cord, impression taken, shade selected, temporary crown cemented."),
        (".fit",    "Crown fit: temporary removed, fit, contacts and occlusion checked, crown cemented, excess cement removed."),
        (".poi",    "Post-operative instructions given verbally and in writing; analgesics as needed. Review if pain or swelling worsens."),
    };
}
