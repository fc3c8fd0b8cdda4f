namespace ValmeRex.Services.Dental;

/// <summary>
/// Default seed data for <see cref="Data.Models.DentalPriceListItem"/>.
/// </summary>
public static class DentalPriceList
{
    // (Code, Name, Category, DefaultPrice)
    public static IReadOnlyList<(string Code, string Name, string Category, int Price)> Defaults { get; } = new[]
    {
        // Diagnostic
        ("EXM", "Examination and consultation",            "Diagnostic",   20),
        ("EMG", "Emergency visit",                          "Diagnostic",   30),
        ("XPA", "Periapical X-ray",                         "Diagnostic",   10),
        ("OPG", "Panoramic X-ray (OPG)",                    "Diagnostic",   15),
        // Preventive
        ("SCL", "Scaling and polishing",                    "Preventive",   45),
        ("SRP", "Deep scaling, per quadrant",               "Preventive",   45),
        ("FLR", "Fluoride application",                     "Preventive",   15),
        ("SLN", "Fissure sealant, per tooth",               "Preventive",   15),
        // Restorative
        ("CMP1", "Composite filling, 1 surface",            "Restorative", 30),
        ("CMP2", "Composite filling, 2 surfaces",           "Restorative", 45),
        ("CMP3", "Composite filling, 3 or more surfaces",   "Restorative", 60),
        ("AMG",  "Amalgam filling",                         "Restorative", 30),
        ("GIC",  "Glass ionomer filling",                   "Restorative", 30),
        ("TMP",  "Temporary filling",                       "Restorative", 20),
        // Endodontics
        ("RCT-A", "Root canal treatment, anterior",         "Endodontics",  60),
        ("RCT-P", "Root canal treatment, premolar",         "Endodontics",  75),
        ("RCT-M", "Root canal treatment, molar",            "Endodontics",  90),
        ("RCT-R", "Root canal re-treatment",                "Endodontics",  90),
        ("PLP",   "Pulpotomy",                              "Endodontics",  30),
        // Oral surgery
        ("EXT",   "Simple extraction",                      "Oral surgery", 30),
        ("EXT-S", "Surgical extraction",                    "Oral surgery", 60),
        ("EXT-W", "Wisdom tooth surgical extraction",       "Oral surgery", 60),
        // Prosthodontics
        ("PST",   "Post and core",                          "Prosthodontics", 45),
        ("CRN-PFM", "Crown, porcelain fused to metal",      "Prosthodontics", 60),
        ("CRN-ZR",  "Crown, zirconia",                      "Prosthodontics", 60),
        ("CRN-EM",  "Crown, E-max",                         "Prosthodontics", 60),
        ("BRG",   "Bridge, per unit",                       "Prosthodontics", 60),
        ("VNR",   "Veneer",                                 "Prosthodontics", 60),
        ("DNT-C", "Complete denture",                       "Prosthodontics", 45),
        ("DNT-P", "Partial denture",                        "Prosthodontics", 45),
        ("NGD",   "Night guard",                            "Prosthodontics", 30),
        // Implants
        ("IMP",   "Implant placement",                      "Implants",     90),
        ("IMP-C", "Implant crown",                          "Implants",     45),
        ("BGR",   "Bone graft",                             "Implants",     60),
        // Orthodontics
        ("ORT-C", "Orthodontic consultation",               "Orthodontics", 30),
        ("ORT-B", "Braces placement",                       "Orthodontics", 90),
        ("ORT-V", "Orthodontic adjustment visit",           "Orthodontics", 20),
        ("ORT-R", "Retainer",                               "Orthodontics", 30),
        // Cosmetic
        ("WHT",   "Teeth whitening",                        "Cosmetic",     60),
        // Pediatric
        ("SSC",   "Stainless steel crown (child)",          "Pediatric",    30),
        ("SPM",   "Space maintainer",                       "Pediatric",    30),
    };
}
