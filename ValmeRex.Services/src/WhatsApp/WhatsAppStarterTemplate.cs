using ValmeRex.Data.Models;

namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// A bootstrap message template this product ships with: a provider name for Meta, a display
/// name, a category, an English and an Arabic body in this product's own <c>{PlaceholderName}</c>
/// form, and the one-tap replies offered with it in each language. One is kept per common clinic
/// message: an appointment confirmation, a reminder, a cancellation, a results-ready notice and a
/// follow-up. Only the reminder carries one-tap replies (confirm / reschedule / cancel).
/// </summary>
public sealed record WhatsAppStarterTemplate(
    string ProviderName,
    string Name,
    TemplateCategory Category,
    string EnglishBody,
    string ArabicBody,
    IReadOnlyList<string> EnglishQuickReplies,
    IReadOnlyList<string> ArabicQuickReplies)
{
    /// <summary>
    /// Provider names must stay distinct, since QuickRepliesFor takes the first entry whose name
    /// matches. In the reminder each reply sits at the same index in both languages: Confirm/تأكيد,
    /// Reschedule/تغيير الموعد, Cancel/إلغاء.
    /// </summary>
    public static IReadOnlyList<WhatsAppStarterTemplate> All { get; } =
    [
        new("calnoto_appointment_confirmation", "Appointment confirmation", TemplateCategory.Utility,
            EnglishBody: "Hello {PatientName}, your appointment at {ClinicName} is confirmed for {AppointmentDate} ({AppointmentTime}). Reply to this message if you need to change it.",
            ArabicBody: "مرحبًا {PatientName}، تم تأكيد موعدك في {ClinicName} يوم {AppointmentDate} ({AppointmentTime}). يمكنك الرد على هذه الرسالة إذا أردت تغييره.",
            EnglishQuickReplies: [],
            ArabicQuickReplies: []),

        new("calnoto_appointment_reminder", "Appointment reminder", TemplateCategory.Marketing,
            EnglishBody: "Reminder: {PatientName}, you have an appointment at {ClinicName} on {AppointmentDate} ({AppointmentTime}). Please confirm, or tell us if you need to change it.",
            ArabicBody: "تذكير: {PatientName}، لديك موعد في {ClinicName} يوم {AppointmentDate} ({AppointmentTime}). برجاء التأكيد أو إبلاغنا إذا أردت تغييره.",
            EnglishQuickReplies: ["Confirm", "Reschedule", "Cancel"],
            ArabicQuickReplies: ["تأكيد", "تغيير الموعد", "إلغاء"]),

        new("calnoto_appointment_cancellation", "Appointment cancellation", TemplateCategory.Utility,
            EnglishBody: "Hello {PatientName}, your appointment at {ClinicName} on {AppointmentDate} ({AppointmentTime}) has been cancelled. Reply to this message to book a new one.",
            ArabicBody: "مرحبًا {PatientName}، تم إلغاء موعدك في {ClinicName} يوم {AppointmentDate} ({AppointmentTime}). يمكنك الرد على هذه الرسالة لحجز موعد جديد.",
            EnglishQuickReplies: [],
            ArabicQuickReplies: []),

        new("calnoto_results_ready", "Results ready", TemplateCategory.Service,
            EnglishBody: "Hello {PatientName}, your results are ready at {ClinicName}. Please contact the clinic or visit us to receive them.",
            ArabicBody: "مرحبًا {PatientName}، نتائجك جاهزة في {ClinicName}. برجاء التواصل مع العيادة أو زيارتنا لاستلامها.",
            EnglishQuickReplies: [],
            ArabicQuickReplies: []),

        new("calnoto_follow_up", "Follow-up", TemplateCategory.FollowUp,
            EnglishBody: "Hello {PatientName}, this is {ClinicName}. We would like to follow up with you. Reply to this message to talk to us.",
            ArabicBody: "مرحبًا {PatientName}، معك {ClinicName}. نود المتابعة معك. يمكنك الرد على هذه الرسالة للتواصل معنا.",
            EnglishQuickReplies: [],
            ArabicQuickReplies: []),
    ];

    /// <summary>
    /// The one-tap replies of the starter template with the given provider name, in Arabic when
    /// <paramref name="language"/> starts with "ar" and in English otherwise; empty when no
    /// starter template has that name.
    /// </summary>
    public static IReadOnlyList<string> QuickRepliesFor(string providerName, string? language)
    {
        // Exact, case-sensitive ordinal match, so "Calnoto_follow_up" finds nothing.
        var template = All.FirstOrDefault(t => t.ProviderName == providerName);
        if (template is null)
        {
            // An unknown name yields an empty list, never null, so callers can enumerate the
            // result without a check.
            return [];
        }

        // Prefix test on the language tag: "ar", "AR" and "ar-EG" choose Arabic; null, empty, "en"
        // or any other tag falls back to English.
        var arabic = language?.StartsWith("ar", StringComparison.OrdinalIgnoreCase) == true;
        return arabic ? template.ArabicQuickReplies : template.EnglishQuickReplies;
    }
}
