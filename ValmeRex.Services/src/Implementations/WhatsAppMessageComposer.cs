/*
 * Chooses a WhatsApp template for a category and patient language, builds named placeholder values
 * from the patient, clinic and booking, and turns those values into JSON and back for storage.
 * Language codes are reduced to a lowercase base code by NormalizeLanguage. Template ranking and
 * the choice of culture for date and time text both use that code. BookingValues starts from
 * PatientValues and adds appointment fields, while SampleValues fills the same keys with fixed
 * example text for previews.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Builds WhatsApp message content: template choice by the patient's language and
/// named placeholder values.
/// </summary>
public sealed class WhatsAppMessageComposer
{
    /// <summary>
    /// Unlike the display-formatted date and time values, this key holds a culture-independent
    /// sortable timestamp.
    /// </summary>
    public const string AppointmentAtKey = "AppointmentAt";
    private readonly ValmeRex.Data.DbContext.ClinicDbContext _context;

    public WhatsAppMessageComposer(ValmeRex.Data.DbContext.ClinicDbContext context) => _context = context;

    /// <summary>
    /// The template to send in the patient's language: exact language match first, then the
    /// default template, then the oldest active template of the category. With
    /// <paramref name="requireApproved"/> only a template with a provider name and an approved
    /// provider status qualifies.
    /// </summary>
    public async Task<CommunicationTemplate?> FindTemplateAsync(TemplateCategory category, CommunicationType type, string? language, bool requireApproved, CancellationToken cancellationToken = default)
    {
        // All matching templates are loaded first; the approval filter and the language ranking
        // run in memory afterwards.
        var candidates = await _context.CommunicationTemplates
            .Where(t => !t.IsDeleted && t.IsActive && t.Type == type && t.Category == category)
            .ToListAsync(cancellationToken);

        if (requireApproved)
        {
            candidates = candidates.Where(IsApproved).ToList();
        }

        var wanted = NormalizeLanguage(language);
        // Example: language "ar-EG" becomes "ar", so a template with Language "AR" sorts first.
        // With no language given, every template ranks equal here, and the default flag, then the
        // earliest CreatedAt, decides. Returns null when no template is left.
        return candidates
            .OrderBy(t => wanted is not null && NormalizeLanguage(t.Language) == wanted ? 0 : 1)
            .ThenBy(t => t.IsDefault ? 0 : 1)
            .ThenBy(t => t.CreatedAt)
            .FirstOrDefault();
    }

    /// <summary>
    /// The status check ignores case. A blank provider template name disqualifies the template
    /// whatever its status.
    /// </summary>
    public static bool IsApproved(CommunicationTemplate template)
        => !string.IsNullOrWhiteSpace(template.ProviderTemplateName)
           && string.Equals(template.ProviderStatus, "APPROVED", StringComparison.OrdinalIgnoreCase);

    /// <summary>The patient's language preference, if recorded.</summary>
    public Task<string?> GetPreferredLanguageAsync(Guid patientId, CancellationToken cancellationToken = default)
        => _context.PatientCommunicationPreferences
            .Where(p => p.PatientId == patientId && !p.IsDeleted)
            .Select(p => p.PreferredLanguage)
            .FirstOrDefaultAsync(cancellationToken);

    /// <summary>
    /// The first name is the first space-separated token of the trimmed name, so "  Sara  Ali "
    /// gives "Sara". The fallback only applies to an empty name.
    /// </summary>
    public static Dictionary<string, string> PatientValues(Patient patient, WhatsAppClinicInfo clinic)
    {
        var name = patient.Name.Trim();
        return new(StringComparer.Ordinal)
        {
            ["PatientName"] = name,
            ["PatientFirstName"] = name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name,
            ["ClinicName"] = clinic.Name,
        };
    }

    public static Dictionary<string, string> BookingValues(Booking booking, Patient patient, WhatsAppClinicInfo clinic, string language)
    {
        var values = PatientValues(patient, clinic);
        // StartDate carries a real time of day. Without it, only the Date value is available.
        var date = booking.StartDate ?? booking.Date;
        var culture = CultureFor(language);
        var arabic = NormalizeLanguage(language) == "ar";
        values["AppointmentDate"] = date.ToString("dddd d MMMM yyyy", culture);
        // Without StartDate the time slot is a queue description. For example, Number 7 in English
        // gives "queue number 7", and a Number of zero or less gives arrival-order wording.
        values["AppointmentTime"] = booking.StartDate.HasValue
            ? date.ToString("h:mm tt", culture)
            : booking.Number > 0
                ? (arabic ? "دور رقم " : "queue number ") + booking.Number.ToString(CultureInfo.InvariantCulture)
                : arabic ? "حسب الدور" : "in order of arrival";
        // The "s" pattern yields yyyy-MM-ddTHH:mm:ss, independent of the patient's language.
        values[AppointmentAtKey] = date.ToString("s", CultureInfo.InvariantCulture);
        return values;
    }

    /// <summary>Realistic example values for template previews, in the language being previewed.</summary>
    public static Dictionary<string, string> SampleValues(string? language)
    {
        var arabic = NormalizeLanguage(language) == "ar";
        // The sample appointment is tomorrow at 17:30 local time, so previews show an afternoon
        // time with the culture's AM/PM designator.
        var sample = DateTime.Today.AddDays(1).AddHours(17).AddMinutes(30);
        var culture = CultureFor(language);
        return new(StringComparer.Ordinal)
        {
            ["PatientName"] = arabic ? "أحمد محمد" : "Ahmed Mohamed",
            ["PatientFirstName"] = arabic ? "أحمد" : "Ahmed",
            ["ClinicName"] = arabic ? "عيادة الشفاء" : "Al Shifa Clinic",
            ["AppointmentDate"] = sample.ToString("dddd d MMMM yyyy", culture),
            ["AppointmentTime"] = sample.ToString("h:mm tt", culture),
            ["Amount"] = "350",
            ["DueDate"] = sample.ToString("d MMMM yyyy", culture),
        };
    }

    public static string Serialize(IReadOnlyDictionary<string, string> values) => JsonSerializer.Serialize(values);

    public static Dictionary<string, string> Deserialize(string? json)
    {
        // Null, blank or malformed JSON, and the JSON literal null, all yield an empty dictionary
        // instead of throwing.
        if (string.IsNullOrWhiteSpace(json)) return new(StringComparer.Ordinal);
        try { return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new(StringComparer.Ordinal); }
        catch (JsonException) { return new(StringComparer.Ordinal); }
    }

    /// <summary>
    /// Examples: "en_US" gives "en" and " AR-eg " gives "ar". Null or whitespace gives null.
    /// </summary>
    public static string? NormalizeLanguage(string? language)
        => string.IsNullOrWhiteSpace(language) ? null : language.Trim().Split('_', '-')[0].ToLowerInvariant();

    /// <summary>
    /// Any language other than Arabic, including null, gets en-GB formatting.
    /// </summary>
    private static CultureInfo CultureFor(string? language)
        => NormalizeLanguage(language) == "ar" ? CultureInfo.GetCultureInfo("ar-EG") : CultureInfo.GetCultureInfo("en-GB");
}
