/*
 * Holds a fixed catalogue of six bilingual dental consent templates, built once into a read-only
 * list. Each template pairs a stable Key and a ConsentType with English and Arabic display names
 * and bodies. Every body has three paragraphs separated by blank lines: an opening statement, the
 * risks and alternatives, and the shared closing paragraph. Not every body uses every placeholder:
 * Orthodontics and Whitening omit {Teeth}, and LocalAnaesthesia omits both {Teeth} and {Doctor},
 * so whatever fills the placeholders must cope with absent ones. ConsentType comes from the data
 * models.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.Dental;

/// <summary>
/// Default consent texts, in English and Arabic, for dental treatments that
/// carry real harm as a normal possibility (pain, swelling, infection, nerve
/// involvement, failure, allergic reaction). The bodies use the placeholders
/// {PatientName}, {Teeth}, {Doctor} and {Date}.
/// </summary>
public static class DentalConsentTemplates
{
    // One closing paragraph shared by every treatment — it covers the same
    // three things for each: the right to question, the warning that no
    // result is guaranteed, and the consent itself.
    private const string ClosingEn = "I have had the chance to ask questions and all of them were answered. I understand that no result can be guaranteed, and I consent to the treatment described above.";
    /// <summary>
    /// Arabic counterpart of ClosingEn, appended as the last paragraph of every BodyAr just as
    /// ClosingEn ends every BodyEn. Each body is built by concatenating this constant, so changing
    /// it changes the Arabic text of all six templates at once. The same holds for ClosingEn, which
    /// means editing only one of the pair leaves the two languages saying different things.
    /// </summary>
    private const string ClosingAr = "أُتيحت لي فرصة طرح الأسئلة وتمت الإجابة عنها جميعاً. أفهم أنه لا يمكن ضمان نتيجة العلاج، وأوافق على العلاج الموضح أعلاه.";

    /// <summary>
    /// Positional record, so its six properties are init-only and two templates compare equal when
    /// all fields match. Key is a fixed English identifier kept apart from the localized names.
    /// NameEn and NameAr are display titles, and BodyEn and BodyAr are the texts with placeholders
    /// still in braces. Type picks the ConsentType category: Extraction and Implant use Procedure,
    /// LocalAnaesthesia uses Anesthesia, and the other three use GeneralTreatment.
    /// </summary>
    public record Template(
        string Key,
        ConsentType Type,
        string NameEn,
        string NameAr,
        string BodyEn,
        string BodyAr);

    /// <summary>
    /// Built once by the static initializer and exposed only through IReadOnlyList, so callers can
    /// read and index it but the interface offers no add or remove. Entries keep declaration order:
    /// Extraction, RootCanal, Implant, Orthodontics, Whitening, LocalAnaesthesia. Keys are distinct
    /// among these six, but nothing here checks that, so a lookup by Key that expects one match
    /// relies on new entries keeping their Key unique. For example, searching All for Key "Implant"
    /// finds the third entry, whose Type is Procedure and whose bodies use all four placeholders.
    /// </summary>
    public static IReadOnlyList<Template> All { get; } = new[]
    {
        new Template(
            Key: "Extraction",
            Type: ConsentType.Procedure,
            NameEn: "Tooth extraction",
            NameAr: "خلع الأسنان",
            BodyEn: "I, {PatientName}, agree to the extraction of tooth/teeth {Teeth} by Dr {Doctor} on {Date}.\n\n"
                  + "The risks were explained to me: pain, swelling and bruising; bleeding; infection or dry socket; damage to nearby "
                  + "teeth or fillings; a fractured root that may be left or need surgery; numbness of the lip, chin or tongue that is "
                  + "usually temporary; for upper back teeth, an opening into the sinus. The alternatives, including leaving the tooth or "
                  + "saving it with root canal treatment, were discussed.\n\n"
                  + ClosingEn,
            BodyAr: "أنا {PatientName} أوافق على خلع السن/الأسنان {Teeth} على يد الطبيب {Doctor} بتاريخ {Date}.\n\n"
                  + "شُرحت لي المخاطر: الألم والتورم والكدمات، النزيف، الالتهاب أو جفاف السنخ، تضرر الأسنان أو الحشوات المجاورة، "
                  + "انكسار جزء من الجذر قد يُترك أو يحتاج إلى جراحة، تنميل في الشفة أو الذقن أو اللسان يكون مؤقتاً في الغالب، "
                  + "وفي الأضراس العلوية احتمال حدوث اتصال بالجيب الأنفي. ونوقشت البدائل ومنها ترك السن أو علاجه بحشو العصب.\n\n"
                  + ClosingAr),

        new Template(
            Key: "RootCanal",
            Type: ConsentType.GeneralTreatment,
            NameEn: "Root canal treatment",
            NameAr: "علاج العصب (حشو الجذور)",
            BodyEn: "I, {PatientName}, agree to root canal treatment of tooth/teeth {Teeth} by Dr {Doctor} on {Date}.\n\n"
                  + "The risks were explained to me: discomfort or a flare-up between visits; a broken instrument left in the canal; a "
                  + "perforation or a canal that cannot be fully cleaned; the tooth may still need retreatment, surgery or extraction; a "
                  + "root-treated tooth is brittle and usually needs a crown. The alternatives, including extraction, were discussed.\n\n"
                  + ClosingEn,
            BodyAr: "أنا {PatientName} أوافق على علاج عصب السن/الأسنان {Teeth} على يد الطبيب {Doctor} بتاريخ {Date}.\n\n"
                  + "شُرحت لي المخاطر: ألم أو التهاب بين الجلسات، انكسار أداة داخل القناة، ثقب أو قناة يتعذر تنظيفها بالكامل، واحتمال "
                  + "حاجة السن لاحقاً إلى إعادة علاج أو جراحة أو خلع، كما أن السن المعالج يصبح هشاً ويحتاج غالباً إلى تاج. ونوقشت "
                  + "البدائل ومنها الخلع.\n\n"
                  + ClosingAr),

        new Template(
            Key: "Implant",
            Type: ConsentType.Procedure,
            NameEn: "Dental implant surgery",
            NameAr: "جراحة زراعة الأسنان",
            BodyEn: "I, {PatientName}, agree to the placement of dental implant(s) at {Teeth} by Dr {Doctor} on {Date}.\n\n"
                  + "The risks were explained to me: pain, swelling and bruising; infection; the implant may fail to integrate and need "
                  + "removal; injury to nerves causing numbness that may be lasting; involvement of the sinus; bone grafting may be needed. "
                  + "Smoking, diabetes and some medicines (including bisphosphonates) raise the risk of failure, and I have told the dentist "
                  + "about my medical history. The alternatives, including a bridge, a denture or no treatment, were discussed.\n\n"
                  + ClosingEn,
            BodyAr: "أنا {PatientName} أوافق على زراعة سن/أسنان في موضع {Teeth} على يد الطبيب {Doctor} بتاريخ {Date}.\n\n"
                  + "شُرحت لي المخاطر: الألم والتورم والكدمات، الالتهاب، احتمال عدم التحام الزرعة والحاجة إلى إزالتها، إصابة "
                  + "الأعصاب وما قد يسببه من تنميل قد يستمر، إصابة الجيب الأنفي، واحتمال الحاجة إلى ترقيع العظم. يزيد التدخين والسكري "
                  + "وبعض الأدوية من احتمال الفشل، وقد أبلغت الطبيب بتاريخي الطبي. ونوقشت البدائل ومنها الجسر أو الطقم أو عدم العلاج.\n\n"
                  + ClosingAr),

        new Template(
            Key: "Orthodontics",
            Type: ConsentType.GeneralTreatment,
            NameEn: "Orthodontic treatment",
            NameAr: "علاج تقويم الأسنان",
            BodyEn: "I, {PatientName}, agree to orthodontic treatment by Dr {Doctor}, starting on {Date}.\n\n"
                  + "I understand that treatment takes months to years and needs regular visits and good cleaning at home. The risks were "
                  + "explained to me: decalcification marks and decay around brackets; gum inflammation; root shortening; discomfort; teeth may "
                  + "move back after treatment unless retainers are worn as instructed; treatment may take longer than estimated.\n\n"
                  + ClosingEn,
            BodyAr: "أنا {PatientName} أوافق على علاج تقويم الأسنان على يد الطبيب {Doctor} ابتداءً من {Date}.\n\n"
                  + "أفهم أن العلاج يستغرق شهوراً أو سنوات ويحتاج إلى زيارات منتظمة وعناية جيدة بالتنظيف في المنزل. وشُرحت "
                  + "لي المخاطر: بقع بيضاء أو تسوس حول الحاصرات، التهاب اللثة، قِصر الجذور، الانزعاج، وعودة الأسنان إلى وضعها السابق ما "
                  + "لم يُلتزم بالمثبتات كما هو موصوف، واحتمال أن يطول العلاج عن المدة المتوقعة.\n\n"
                  + ClosingAr),

        new Template(
            Key: "Whitening",
            Type: ConsentType.GeneralTreatment,
            NameEn: "Teeth whitening",
            NameAr: "تبييض الأسنان",
            BodyEn: "I, {PatientName}, agree to teeth whitening by Dr {Doctor} on {Date}.\n\n"
                  + "The risks were explained to me: temporary tooth sensitivity and gum irritation; the result varies and is not permanent; "
                  + "existing fillings, crowns and veneers will not change colour and may need replacing to match.\n\n"
                  + ClosingEn,
            BodyAr: "أنا {PatientName} أوافق على تبييض الأسنان على يد الطبيب {Doctor} بتاريخ {Date}.\n\n"
                  + "شُرحت لي المخاطر: حساسية مؤقتة في الأسنان وتهيج اللثة، تفاوت النتيجة وعدم دوامها، وعدم تغير لون الحشوات والتيجان "
                  + "والقشور الموجودة مما قد يستدعي استبدالها لتتناسب مع اللون الجديد.\n\n"
                  + ClosingAr),

        new Template(
            Key: "LocalAnaesthesia",
            Type: ConsentType.Anesthesia,
            NameEn: "Local anaesthesia",
            NameAr: "التخدير الموضعي",
            BodyEn: "I, {PatientName}, agree to receive local anaesthesia for my dental treatment on {Date}.\n\n"
                  + "The risks were explained to me: numbness lasting a few hours, so I should not eat hot food or bite my lip or cheek until it wears "
                  + "off; bruising or a sore jaw at the injection site; rarely, lasting numbness, a fast heartbeat or an allergic reaction. I have told "
                  + "the dentist about my medicines, allergies, heart conditions and any pregnancy.\n\n"
                  + ClosingEn,
            BodyAr: "أنا {PatientName} أوافق على التخدير الموضعي لعلاج أسناني بتاريخ {Date}.\n\n"
                  + "شُرحت لي المخاطر: تنميل يستمر بضع ساعات، فلا أتناول طعاماً ساخناً ولا أعض شفتي أو خدي حتى يزول، كدمة أو ألم في الفك "
                  + "مكان الحقن، ونادراً تنميل مستمر أو تسارع ضربات القلب أو تحسس. وقد أبلغت الطبيب بأدويتي وأي حساسية أو أمراض قلب أو حمل.\n\n"
                  + ClosingAr),
    };
}
