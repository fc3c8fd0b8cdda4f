/*
 * Rewrites a report and its data for one UI language using two static, read-only tables keyed by
 * two-letter language name. Apply first stamps culture, text direction and currency format onto
 * the report, then, only when Translations has an entry for the language, replaces the report
 * title, band titles and field texts. TranslateValues walks every row object of the given data
 * sources and uses reflection to overwrite string properties found in ValueTranslations. The two
 * tables differ in reach: captions exist only for ar and match ignoring case, while values fall
 * back to en and match exactly.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using FastReport;
using ValmeRex.Reporting.Definitions;

namespace ValmeRex.Reporting.Localization;

/// <summary>
/// Localizes a loaded report template before data is registered: the culture used for dates and
/// numbers, right-to-left layout, the clinic's currency format, and the captions translated into
/// the UI language. TranslateValues translates fixed status words inside the data rows.
/// Captions and values with no translation stay as written (English).
/// </summary>
internal static class ReportLocalizer
{
    /// <summary>
    /// Values come from CultureInfo.CurrentCulture, captions and direction from uiCulture. A null
    /// currencyFormat prints amounts plain, with no currency sign. HTML output gets the
    /// direction as a dir attribute and lets the browser order the text; the paged outputs (PDF,
    /// page images) mirror the layout themselves.
    /// </summary>
    public static void Apply(Report report, CultureInfo uiCulture, NumberFormatInfo? currencyFormat, bool forHtml)
    {
        // Formatting culture and UI language are taken separately and can differ: UI ar-EG with a
        // current culture of en-US gives Arabic captions and a right-to-left layout, but en-US
        // formatted dates and numbers.
        report.Culture = CultureInfo.CurrentCulture;
        // For example ar-EG reports IsRightToLeft true, while en-US and fr-FR report false.
        report.RightToLeft = uiCulture.TextInfo.IsRightToLeft;
        // Stored as passed, null included, with no check against the culture set just above.
        report.CurrencyFormat = currencyFormat;

        // Looked up by TwoLetterISOLanguageName in a case-insensitive outer table, so ar, ar-EG
        // and ar-SA all share the one Arabic table, while any other language gets null.
        var translations = TranslationsFor(uiCulture);
        // The three settings above are written before this return, so a language without captions
        // still gets its culture, direction and currency; only the text changes are skipped,
        // leaving titles and field texts as the template had them.
        if (translations is null)
            return;

        // The Arabic caption table ignores case and Translate keeps unmatched text: a title of
        // Invoice or INVOICE becomes its Arabic word, while a title of Clinic invoice stays as
        // written.
        report.Title = Translate(translations, report.Title);
        // Every band is visited and, within it, every field; the report object itself is changed
        // and nothing is returned.
        foreach (var band in report.Bands)
        {
            // A null title is kept null rather than looked up, because Dictionary.TryGetValue
            // throws ArgumentNullException for a null key.
            band.Title = band.Title is null ? null : Translate(translations, band.Title);
            // The shown text is rebuilt from Caption, not from the current Text, so a second Apply
            // for the same language yields the same text instead of looking up an already
            // translated string; a caption with no entry is copied into Text unchanged, replacing
            // whatever Text held.
            foreach (var field in band.Fields)
                field.Text = Translate(translations, field.Caption);
        }
    }

    /// <summary>
    /// Replaces, in place, every writable string property of the rows whose whole value is a
    /// known word (a status such as "Pending", "GRANTED"), so the rows print in the UI language.
    /// </summary>
    public static void TranslateValues(IEnumerable<ReportDataSource> dataSources, CultureInfo uiCulture)
    {
        // Unlike Apply, an unknown language does not skip the work: it falls back to the en table,
        // so fr-FR still turns SickLeave into Sick leave. The en entry has to stay in
        // ValueTranslations, because this indexer throws KeyNotFoundException when the key is
        // missing.
        var translations = ValueTranslations.TryGetValue(uiCulture.TwoLetterISOLanguageName, out var table) ? table : ValueTranslations["en"];

        // The caller's row objects are the ones changed. Once a value is in Arabic it no longer
        // matches any key, so rows already translated for one language stay in that language if
        // passed again for another.
        foreach (var source in dataSources)
        {
            // Each row is handled through its own runtime type, so rows of different classes can
            // sit in one source.
            foreach (var row in source.Data)
            {
                // Null rows are skipped, since calling GetType on one would throw
                // NullReferenceException.
                if (row is null)
                    continue;
                // Only public instance properties are read, and they are fetched anew for every
                // row with no cache, so the work grows with rows times properties: 200 rows of 10
                // properties mean 2,000 property checks.
                foreach (var property in row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // A property qualifies only if its declared type is exactly string, it can be
                    // read, it has a public setter and it is not an indexer. A string? property
                    // counts too, since nullable annotations share typeof(string). Indexers are
                    // left out because GetValue without index arguments throws
                    // TargetParameterCountException for them. Get-only, private-set and
                    // object-typed properties are never touched, even when they hold a string.
                    if (property.PropertyType != typeof(string) || !property.CanRead || property.SetMethod is not { IsPublic: true }
                        || property.GetIndexParameters().Length > 0)
                        continue;
                    // Matching is ordinal and on the whole value: Pending and GRANTED match, but
                    // pending, Granted or Pending review do not, and null values fail the pattern
                    // and stay null. Under the en fallback only SickLeave, FitToWork and
                    // MedicalReport change; every other value keeps its English form.
                    if (property.GetValue(row) is string value && translations.TryGetValue(value, out var translated))
                        property.SetValue(row, translated);
                }
            }
        }
    }

    /// <summary>
    /// With the table as written, yields a table only for ar of any region; every other language
    /// gives null, which Apply reads as keeping the template's English captions.
    /// </summary>
    private static IReadOnlyDictionary<string, string>? TranslationsFor(CultureInfo culture)
        => Translations.TryGetValue(culture.TwoLetterISOLanguageName, out var table) ? table : null;

    /// <summary>
    /// Lookup case follows the table's comparer, which for captions ignores case; a caption missing
    /// from the table prints in English next to translated ones, so a new template caption needs
    /// its own entry to be translated.
    /// </summary>
    private static string Translate(IReadOnlyDictionary<string, string> translations, string text)
        => translations.TryGetValue(text, out var translated) ? translated : text;

    /// <summary>Template captions and titles, by language.</summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Translations =
        new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ar"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // Report titles
                ["Prescription"] = "روشتة",
                ["Invoice"] = "فاتورة",
                ["Referral"] = "إحالة",
                ["Medical Certificate"] = "شهادة طبية",
                ["Patient Statement"] = "كشف حساب المريض",
                ["Lab Requisition"] = "طلب تحاليل",
                ["Lab Results"] = "نتائج التحاليل",
                ["Visit Summary"] = "ملخص الزيارة",
                ["Immunization Card"] = "بطاقة التطعيمات",
                ["Visit History"] = "سجل الزيارات",
                ["Daily Bookings"] = "حجوزات اليوم",
                ["Monthly Statistics"] = "الإحصائيات الشهرية",
                ["E-Prescription"] = "روشتة إلكترونية",
                ["Insurance Claim"] = "مطالبة تأمين",
                ["Prior Authorization"] = "موافقة مسبقة",
                ["Care Plan"] = "خطة رعاية",
                ["Consent Form"] = "نموذج موافقة",
                ["Operative Note"] = "تقرير العملية",
                ["Growth Chart"] = "منحنى النمو",
                ["Medication Statement"] = "بيان الأدوية",
                ["Treatment Plan"] = "خطة العلاج",
                // Section titles and captions
                ["Absent"] = "غائب",
                ["Activities"] = "الأنشطة",
                ["Address"] = "العنوان",
                ["Age"] = "السن",
                ["Age (months)"] = "السن (شهور)",
                ["Anesthesia"] = "التخدير",
                ["Appointment date"] = "تاريخ الموعد",
                ["Approved"] = "تمت الموافقة",
                ["Approved amount"] = "المبلغ المعتمد",
                ["Approved units"] = "الوحدات المعتمدة",
                ["Assessment"] = "التقييم",
                ["Assigned by"] = "بواسطة",
                ["Assigned to"] = "مسند إلى",
                ["Authorization"] = "الموافقة",
                ["Authorization number"] = "رقم الموافقة",
                ["BMI"] = "مؤشر كتلة الجسم",
                ["BMI percentile"] = "مئين مؤشر كتلة الجسم",
                ["Balance"] = "المتبقي",
                ["Balance due"] = "الرصيد المستحق",
                ["Batch"] = "رقم التشغيلة",
                ["Birth date"] = "تاريخ الميلاد",
                ["Blood pressure (high)"] = "ضغط الدم (الانقباضي)",
                ["Blood pressure (low)"] = "ضغط الدم (الانبساطي)",
                ["Bookings"] = "الحجوزات",
                ["Care plan"] = "خطة الرعاية",
                ["Category"] = "الفئة",
                ["Certificate"] = "الشهادة",
                ["Certificate number"] = "رقم الشهادة",
                ["Chronic conditions"] = "الأمراض المزمنة",
                ["Claim"] = "المطالبة",
                ["Claim number"] = "رقم المطالبة",
                ["Claimed amount"] = "المبلغ المطالب به",
                ["Clinic"] = "العيادة",
                ["Clinical notes"] = "ملاحظات إكلينيكية",
                ["Code"] = "الكود",
                ["Collection date"] = "تاريخ سحب العينة",
                ["Completed"] = "مكتمل",
                ["Completed tests"] = "التحاليل المكتملة",
                ["Complications"] = "المضاعفات",
                ["Consent"] = "الموافقة",
                ["Contact"] = "جهة الاتصال",
                ["Content"] = "المحتوى",
                ["Controlled substance"] = "مادة خاضعة للرقابة",
                ["Count"] = "العدد",
                ["Daily statistics"] = "الإحصائيات اليومية",
                ["Date"] = "التاريخ",
                ["Decision"] = "القرار",
                ["Denial reason"] = "سبب الرفض",
                ["Dental work"] = "أعمال الأسنان",
                ["Description"] = "الوصف",
                ["Diagnoses"] = "التشخيصات",
                ["Diagnosis"] = "التشخيص",
                ["Diagnosis codes"] = "أكواد التشخيص",
                ["Direction"] = "الاتجاه",
                ["Discount"] = "الخصم",
                ["Doctor"] = "الطبيب",
                ["Dosage"] = "الجرعة",
                ["Dose"] = "الجرعة",
                ["Doses"] = "الجرعات",
                ["Due date"] = "تاريخ الاستحقاق",
                ["Duration (days)"] = "المدة (أيام)",
                ["End"] = "النهاية",
                ["Examinations"] = "الكشوفات",
                ["Expires"] = "تنتهي في",
                ["Expiry date"] = "تاريخ الانتهاء",
                ["External clinic"] = "العيادة الخارجية",
                ["External doctor"] = "الطبيب الخارجي",
                ["External lab reference"] = "مرجع المعمل الخارجي",
                ["Flag"] = "علامة",
                ["Follow-up (days)"] = "المتابعة (أيام)",
                ["Follow-up date"] = "تاريخ المتابعة",
                ["Footer"] = "التذييل",
                ["Frequency"] = "التكرار",
                ["From"] = "من",
                ["Gender"] = "النوع",
                ["Given by"] = "بواسطة",
                ["Goals"] = "الأهداف",
                ["Head circumference (cm)"] = "محيط الرأس (سم)",
                ["Header"] = "الترويسة",
                ["Heart rate"] = "معدل النبض",
                ["Height (cm)"] = "الطول (سم)",
                ["Height percentile"] = "مئين الطول",
                ["ICD code"] = "كود ICD",
                ["Instructions"] = "التعليمات",
                ["Insurance provider"] = "شركة التأمين",
                ["Intra-operative notes"] = "ملاحظات أثناء العملية",
                ["Investigation"] = "الفحص",
                ["Investigations"] = "الفحوصات",
                ["Invoice number"] = "رقم الفاتورة",
                ["Issue date"] = "تاريخ الإصدار",
                ["Issued by"] = "صادرة من",
                ["Items"] = "البنود",
                ["Measurements"] = "القياسات",
                ["Medication"] = "الدواء",
                ["Medications"] = "الأدوية",
                ["Month"] = "الشهر",
                ["New patients"] = "مرضى جدد",
                ["Next dose"] = "الجرعة التالية",
                ["Notes"] = "ملاحظات",
                ["Number of days"] = "عدد الأيام",
                ["Objective"] = "الموضوعي",
                ["Obtained by"] = "حصل عليها",
                ["Option"] = "الخيار",
                ["Order"] = "الطلب",
                ["Order number"] = "رقم الطلب",
                ["Ordered by"] = "طلب بواسطة",
                ["Outcome"] = "النتيجة",
                ["Paid"] = "مدفوع",
                ["Patient"] = "المريض",
                ["Patient responsibility"] = "حصة المريض",
                ["Payment date"] = "تاريخ الدفع",
                ["Pending"] = "قيد الانتظار",
                ["Pharmacy"] = "الصيدلية",
                ["Pharmacy phone"] = "هاتف الصيدلية",
                ["Phase"] = "المرحلة",
                ["Phone"] = "الهاتف",
                ["Plan"] = "الخطة",
                ["Policy number"] = "رقم الوثيقة",
                ["Post-operative notes"] = "ملاحظات بعد العملية",
                ["Pre-operative notes"] = "ملاحظات قبل العملية",
                ["Prescribed by"] = "وصفها",
                ["Prescription number"] = "رقم الروشتة",
                ["Price"] = "السعر",
                ["Priority"] = "الأولوية",
                ["Procedure"] = "الإجراء",
                ["Procedure codes"] = "أكواد الإجراءات",
                ["Processed date"] = "تاريخ المعالجة",
                ["Quantity"] = "الكمية",
                ["Queue number"] = "رقم الدور",
                ["Reason"] = "السبب",
                ["Reason for use"] = "سبب الاستخدام",
                ["Recommendations"] = "التوصيات",
                ["Recorded by"] = "سجلها",
                ["Recorded on"] = "تاريخ التسجيل",
                ["Reference range"] = "المعدل الطبيعي",
                ["Referral number"] = "رقم الإحالة",
                ["Referring doctor"] = "الطبيب المحيل",
                ["Refills"] = "مرات الصرف",
                ["Relationship"] = "صلة القرابة",
                ["Respiratory rate"] = "معدل التنفس",
                ["Result"] = "النتيجة",
                ["Result date"] = "تاريخ النتيجة",
                ["Results"] = "النتائج",
                ["Revoked"] = "ملغاة",
                ["Room"] = "الغرفة",
                ["Route"] = "طريقة الإعطاء",
                ["Scheduled"] = "مجدول",
                ["Sent"] = "أرسلت",
                ["Service"] = "الخدمة",
                ["Service code"] = "كود الخدمة",
                ["Service date"] = "تاريخ الخدمة",
                ["Signature"] = "التوقيع",
                ["Signed by"] = "وقعها",
                ["Site"] = "الموضع",
                ["Source"] = "المصدر",
                ["SpO2"] = "تشبع الأكسجين",
                ["Specialty"] = "التخصص",
                ["Start"] = "البداية",
                ["Statement"] = "الكشف",
                ["Statement number"] = "رقم الكشف",
                ["Status"] = "الحالة",
                ["Subjective"] = "الشكوى",
                ["Submission date"] = "تاريخ التقديم",
                ["Submitted"] = "مقدمة",
                ["Subtotal"] = "الإجمالي الفرعي",
                ["Summary"] = "الملخص",
                ["Surgeon"] = "الجراح",
                ["Symptoms"] = "الأعراض",
                ["Tax"] = "الضريبة",
                ["Temperature"] = "درجة الحرارة",
                ["Template"] = "القالب",
                ["Test"] = "التحليل",
                ["Tests"] = "التحاليل",
                ["Title"] = "العنوان",
                ["To"] = "إلى",
                ["Tooth"] = "السن",
                ["Top diagnoses"] = "أكثر التشخيصات",
                ["Top medications"] = "أكثر الأدوية",
                ["Total"] = "الإجمالي",
                ["Total bookings"] = "إجمالي الحجوزات",
                ["Total charges"] = "إجمالي المستحقات",
                ["Total examinations"] = "إجمالي الكشوفات",
                ["Total patients"] = "إجمالي المرضى",
                ["Total payments"] = "إجمالي المدفوعات",
                ["Total tests"] = "إجمالي التحاليل",
                ["Totals"] = "الإجماليات",
                ["Treatments"] = "العلاجات",
                ["Type"] = "النوع",
                ["Unit"] = "الوحدة",
                ["Unit price"] = "سعر الوحدة",
                ["Usage"] = "طريقة الاستخدام",
                ["Used units"] = "الوحدات المستخدمة",
                ["Vaccine"] = "التطعيم",
                ["Visit"] = "الزيارة",
                ["Visits"] = "الزيارات",
                ["Weight"] = "الوزن",
                ["Weight (kg)"] = "الوزن (كجم)",
                ["Weight percentile"] = "مئين الوزن",
                ["Witness"] = "الشاهد",
                ["Year"] = "السنة",
            }
        };

    /// <summary>
    /// Whole values translated inside the data rows: status and other fixed words that the
    /// services and definitions write in English.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> ValueTranslations =
        new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ar"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Absent"] = "غائب",
                ["Approved"] = "تمت الموافقة",
                ["Completed"] = "مكتمل",
                ["Paid"] = "مدفوع",
                ["Pending"] = "قيد الانتظار",
                ["Scheduled"] = "مجدول",
                ["Sent"] = "أرسلت",
                ["Submitted"] = "مقدمة",
                ["GRANTED"] = "موافق",
                ["DECLINED"] = "مرفوض",
                ["Male"] = "ذكر",
                ["Female"] = "أنثى",
                ["Active"] = "نشط",
                ["Inactive"] = "غير نشط",
                ["Draft"] = "مسودة",
                ["Cancelled"] = "ملغي",
                ["Confirmed"] = "مؤكد",
                ["InProgress"] = "قيد التنفيذ",
                ["Unpaid"] = "غير مدفوع",
                ["PartiallyPaid"] = "مدفوع جزئيا",
                ["Overdue"] = "متأخر",
                ["Refunded"] = "مسترد",
                ["Denied"] = "مرفوض",
                ["Rejected"] = "مرفوض",
                ["Expired"] = "منتهي",
                ["Issued"] = "صادرة",
                ["Accepted"] = "مقبول",
                ["Presented"] = "معروض",
                ["Dispensed"] = "تم الصرف",
                ["OnHold"] = "معلق",
                ["Stopped"] = "متوقف",
                ["Routine"] = "عادي",
                ["Urgent"] = "عاجل",
                ["Stat"] = "فوري",
                ["Normal"] = "طبيعي",
                ["High"] = "مرتفع",
                ["Low"] = "منخفض",
                ["Abnormal"] = "غير طبيعي",
                ["Outgoing"] = "صادرة",
                ["Incoming"] = "واردة",
                ["Revoked"] = "ملغاة",
                ["SickLeave"] = "إجازة مرضية",
                ["FitToWork"] = "لائق للعمل",
                ["MedicalReport"] = "تقرير طبي",
                ["Referral"] = "إحالة",
                ["Custom"] = "مخصص",
            },
            // Every other language: the enum member names written as English words.
            ["en"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["SickLeave"] = "Sick leave",
                ["FitToWork"] = "Fit to work",
                ["MedicalReport"] = "Medical report",
            }
        };
}
