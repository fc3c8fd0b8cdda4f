/*
 * Holds a fixed, bilingual catalogue of common lab tests and imaging studies as ready-made Entry
 * records. Two private factory methods build the records: Lab fills in the lab-only fields and
 * Scan fills in the imaging-only fields. Entries is built once, when the class is first
 * initialised, by calling those factories over shared English/Arabic label constants. Callers read
 * the list directly. Nothing in this class changes it after it is built.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Part J.15 — the common investigations an approver can offer in one click
/// instead of typing each test. English and Arabic names are <i>data</i>, so
/// we name the language we were handed rather than pretending a single string
/// can carry both.
/// </summary>
internal static class InvestigationStarterList
{
    /// <summary>
    /// Blood/BloodAr is not a category. It is the default sample pair that Lab uses when a caller
    /// does not override sampleEn/sampleAr.
    /// </summary>
    private const string Blood = "Blood", BloodAr = "دم";
    /// <summary>
    /// Each category is an English/Arabic pair of constants shared by many entries, so renaming a
    /// category here changes every entry in it. Edit both halves together, or the two languages
    /// will disagree.
    /// </summary>
    private const string Hem = "Hematology", HemAr = "أمراض الدم";
    private const string Chem = "Chemistry", ChemAr = "كيمياء";
    private const string Horm = "Hormones", HormAr = "هرمونات";
    private const string Sero = "Serology", SeroAr = "أمصال ومناعة";
    private const string Excr = "Urine and stool", ExcrAr = "بول وبراز";
    private const string Xr = "X-ray", XrAr = "أشعة سينية";
    private const string Us = "Ultrasound", UsAr = "سونار";
    private const string Ct = "CT", CtAr = "أشعة مقطعية";
    private const string Mr = "MRI", MrAr = "رنين مغناطيسي";
    private const string Other = "Other imaging", OtherAr = "أشعة أخرى";

    /// <summary>
    /// Builds a lab entry with Kind set to Lab. It never sets Modality or the body-part fields, so
    /// those stay null. Unit and ReferenceRange are free text and stay null when omitted: CBC, for
    /// example, gets neither. The sample defaults to blood, so only non-blood tests need to pass
    /// sampleEn/sampleAr.
    /// </summary>
    private static Entry Lab(
        string en, string ar, string catEn, string catAr,
        string? unit = null, string? range = null,
        string sampleEn = Blood, string sampleAr = BloodAr) =>
        new(InvestigationKind.Lab, en, ar, catEn, catAr,
            Unit: unit, ReferenceRange: range, SampleEn: sampleEn, SampleAr: sampleAr);

    /// <summary>
    /// Builds an imaging entry with Kind set to Imaging and the modality and body part filled in.
    /// It never sets Unit, ReferenceRange or the sample fields, so they stay null. This keeps
    /// lab-only and imaging-only fields apart for every entry made through these two helpers.
    /// </summary>
    private static Entry Scan(
        string en, string ar, string catEn, string catAr,
        ImagingModality modality, string bodyEn, string bodyAr) =>
        new(InvestigationKind.Imaging, en, ar, catEn, catAr,
            Modality: modality, BodyPartEn: bodyEn, BodyPartAr: bodyAr);

    /// <summary>
    /// Entries are grouped by category and appear in the order written here; nothing sorts them.
    /// Each ReferenceRange is a display string rather than a parsed interval. For example, ESR
    /// carries "Men 0–15, women 0–20", which holds two ranges in one value, and some ranges are
    /// one-sided, such as "&lt;140". Code that compares a result against a range cannot rely on a
    /// fixed numeric format. The list has no identifiers, and nothing here prevents duplicate
    /// names. A new entry should go through Lab or Scan so that its Kind matches the fields it
    /// fills.
    /// </summary>
    public static readonly IReadOnlyList<Entry> Entries =
    [
        // ── Laboratory (Q37a) ────────────────────────────────────────────
        Lab("CBC (complete blood count)", "صورة دم كاملة (CBC)", Hem, HemAr),
        Lab("ESR", "سرعة الترسيب (ESR)", Hem, HemAr, unit: "mm/hr", range: "Men 0–15, women 0–20"),
        Lab("Prothrombin time (PT/INR)", "زمن البروثرومبين (PT/INR)", Hem, HemAr, unit: "INR", range: "0.8–1.2"),
        Lab("Blood group and Rh", "فصيلة الدم وعامل Rh", Hem, HemAr),

        Lab("Fasting blood sugar", "سكر صائم", Chem, ChemAr, unit: "mg/dL", range: "70–100"),
        Lab("Random blood sugar", "سكر عشوائي", Chem, ChemAr, unit: "mg/dL", range: "<140"),
        Lab("HbA1c", "السكر التراكمي (HbA1c)", Chem, ChemAr, unit: "%", range: "4–5.6"),
        Lab("Urea", "يوريا", Chem, ChemAr, unit: "mg/dL", range: "15–45"),
        Lab("Creatinine", "كرياتينين", Chem, ChemAr, unit: "mg/dL", range: "0.6–1.3"),
        Lab("Uric acid", "حمض اليوريك", Chem, ChemAr, unit: "mg/dL", range: "3.5–7.2"),
        Lab("ALT (SGPT)", "إنزيم الكبد ALT (SGPT)", Chem, ChemAr, unit: "U/L", range: "7–56"),
        Lab("AST (SGOT)", "إنزيم الكبد AST (SGOT)", Chem, ChemAr, unit: "U/L", range: "10–40"),
        Lab("Total bilirubin", "البيليروبين الكلي", Chem, ChemAr, unit: "mg/dL", range: "0.1–1.2"),
        Lab("Albumin", "الألبومين", Chem, ChemAr, unit: "g/dL", range: "3.5–5"),
        Lab("Lipid profile", "دهون الدم الكاملة", Chem, ChemAr),
        Lab("Total cholesterol", "الكوليسترول الكلي", Chem, ChemAr, unit: "mg/dL", range: "<200"),
        Lab("Triglycerides", "الدهون الثلاثية", Chem, ChemAr, unit: "mg/dL", range: "<150"),
        Lab("Calcium", "الكالسيوم", Chem, ChemAr, unit: "mg/dL", range: "8.5–10.5"),
        Lab("Sodium and potassium", "الصوديوم والبوتاسيوم", Chem, ChemAr),
        Lab("Serum iron", "الحديد في الدم", Chem, ChemAr, unit: "µg/dL", range: "60–170"),
        Lab("Ferritin", "الفيريتين", Chem, ChemAr, unit: "ng/mL", range: "20–250"),
        Lab("Vitamin D", "فيتامين د", Chem, ChemAr, unit: "ng/mL", range: "30–100"),
        Lab("Vitamin B12", "فيتامين ب12", Chem, ChemAr, unit: "pg/mL", range: "200–900"),

        Lab("TSH", "هرمون الغدة الدرقية (TSH)", Horm, HormAr, unit: "mIU/L", range: "0.4–4"),
        Lab("Free T4", "هرمون T4 الحر", Horm, HormAr, unit: "ng/dL", range: "0.8–1.8"),

        Lab("CRP", "بروتين سي التفاعلي (CRP)", Sero, SeroAr, unit: "mg/L", range: "<5"),
        Lab("Hepatitis B surface antigen (HBsAg)", "فيروس B (HBsAg)", Sero, SeroAr),
        Lab("Hepatitis C antibody", "أجسام مضادة لفيروس C", Sero, SeroAr),
        Lab("Pregnancy test (β-hCG)", "اختبار حمل (β-hCG)", Sero, SeroAr),

        Lab("Urine analysis", "تحليل بول كامل", Excr, ExcrAr,
            sampleEn: "Urine", sampleAr: "بول"),
        Lab("Stool analysis", "تحليل براز", Excr, ExcrAr,
            sampleEn: "Stool", sampleAr: "براز"),

        // ── Imaging (Q37b) ────────────────────────────────────────────────
        Scan("Chest X-ray", "أشعة سينية على الصدر", Xr, XrAr, ImagingModality.XRay, "Chest", "الصدر"),
        Scan("X-ray of a limb", "أشعة سينية على طرف", Xr, XrAr, ImagingModality.XRay, "Limb", "طرف"),
        Scan("X-ray of the spine", "أشعة سينية على العمود الفقري", Xr, XrAr, ImagingModality.XRay, "Spine", "العمود الفقري"),

        Scan("Abdominal ultrasound", "سونار على البطن", Us, UsAr, ImagingModality.Ultrasound, "Abdomen", "البطن"),
        Scan("Pelvic ultrasound", "سونار على الحوض", Us, UsAr, ImagingModality.Ultrasound, "Pelvis", "الحوض"),
        Scan("Thyroid ultrasound", "سونار على الغدة الدرقية", Us, UsAr, ImagingModality.Ultrasound, "Neck", "الرقبة"),
        Scan("Obstetric ultrasound", "سونار حمل", Us, UsAr, ImagingModality.Ultrasound, "Uterus", "الرحم"),

        Scan("CT of the brain", "أشعة مقطعية على المخ", Ct, CtAr, ImagingModality.CT, "Brain", "المخ"),
        Scan("CT of the chest", "أشعة مقطعية على الصدر", Ct, CtAr, ImagingModality.CT, "Chest", "الصدر"),

        Scan("MRI of the brain", "رنين مغناطيسي على المخ", Mr, MrAr, ImagingModality.MRI, "Brain", "المخ"),
        Scan("MRI of the lumbar spine", "رنين مغناطيسي على الفقرات القطنية", Mr, MrAr, ImagingModality.MRI, "Lumbar spine", "الفقرات القطنية"),

        Scan("Mammography", "ماموجرام (أشعة على الثدي)", Other, OtherAr, ImagingModality.Mammography, "Breast", "الثدي"),
        Scan("Bone density (DXA)", "قياس كثافة العظام (DXA)", Other, OtherAr, ImagingModality.DXA, "Hip and spine", "الحوض والعمود الفقري"),
    ];

    /// <summary>
    /// One orderable investigation. Exactly one of <see cref="Unit"/> /
    /// <see cref="Modality"/> is meaningful, decided by <see cref="Kind"/>.
    /// </summary>
    internal sealed record Entry(
        InvestigationKind Kind,
        string NameEn,
        string NameAr,
        string CategoryEn,
        string CategoryAr,
        string? Unit = null,
        string? ReferenceRange = null,
        string? SampleEn = null,
        string? SampleAr = null,
        ImagingModality? Modality = null,
        string? BodyPartEn = null,
        string? BodyPartAr = null);
}
