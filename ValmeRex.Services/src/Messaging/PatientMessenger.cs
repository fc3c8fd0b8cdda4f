using ValmeRex.Data.Models;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// Send-it-to-the-patient facade over the two channels. The scheduled flows
/// (reminders, follow-ups, birthdays) know nothing about delivery: they hand
/// over a template category, the fallback bodies and a values factory, and the
/// WhatsApp/SMS decision — template exists, patient consented, the
/// provider is enabled — plus the second (SMS) layer live in the one place that
/// owns the business rules. After <see cref="SaveAsync"/> the messages are
/// delivered by the background workers like any other queued row.
/// </summary>
public sealed class PatientMessenger(
    WhatsAppClinicContext clinicContext,
    WhatsAppMessageComposer composer,
    WhatsAppContactDirectory contacts,
    WhatsAppOutbox whatsApp,
    SmsOutbox sms)
{
    public const string WhatsAppChannel = "WhatsApp";
    public const string SmsChannel = "SMS";

    /// <summary>
    /// Only the SMS outbox's save is called here. Call it once after the batch.
    /// </summary>
    public Task SaveAsync(CancellationToken cancellationToken = default) => sms.SaveAsync(cancellationToken);

    /// <summary>
    /// Queues one patient message. Returns the channel used, or null when the
    /// clinic is unknown or the patient has no usable phone at all. Callers are
    /// expected to call <see cref="SaveAsync"/> once for the whole batch.
    /// </summary>
    /// <param name="patient">The recipient.</param>
    /// <param name="category">The template category for the WhatsApp path.</param>
    /// <param name="fallbackBodies">Language code to hardcoded body, for the SMS path.</param>
    /// <param name="valuesFor">Builds the variable values for a clinic/language pair.</param>
    /// <param name="bookingId">Booking the message is about, if any.</param>
    /// <param name="allowWhatsApp">False forces the SMS path (patients already nudged on WhatsApp).</param>
    public async Task<string?> QueueAsync(
        Patient patient,
        TemplateCategory category,
        IReadOnlyDictionary<string, string> fallbackBodies,
        Func<WhatsAppClinicInfo, string, Dictionary<string, string>> valuesFor,
        Guid? bookingId = null,
        bool allowWhatsApp = true,
        CancellationToken cancellationToken = default)
    {
        var clinic = await clinicContext.GetClinicAsync(cancellationToken);
        if (clinic is null) return null;

        // The preferred language is normalized before lookup. When none is known, "ar" picks both
        // the templates and the fallback body.
        var language = WhatsAppMessageComposer.NormalizeLanguage(
            await composer.GetPreferredLanguageAsync(patient.Id, cancellationToken)) ?? "ar";
        var values = valuesFor(clinic, language);
        // The first of the three numbers that converts to international form is used for both
        // channels. Later numbers are never tried.
        var phone = new[] { patient.Phone01, patient.Phone02, patient.Phone03 }
            .Select(number => WhatsAppPhoneNumbers.ToInternational(number, clinic.CountryCode))
            .FirstOrDefault(number => number is not null);
        // Nothing is queued on either channel.
        if (phone is null) return null;

        // Primary layer: WhatsApp, when wanted, the provider configured, a template
        // for this category, and the patient has given consent.
        if (allowWhatsApp && await clinicContext.GetBlockingReasonAsync(requireAccount: true, cancellationToken) is null)
        {
            var template = await composer.FindTemplateAsync(category, CommunicationType.WhatsApp, language, true, cancellationToken);
            if (template is not null)
            {
                var settings = await clinicContext.GetSettingsAsync(cancellationToken);
                var contact = await contacts.FindAsync(phone, null, cancellationToken);
                // Consent is checked for the contact found by the chosen phone under the clinic's
                // consent mode. Without it, the message drops to SMS.
                if (await contacts.HasConsentAsync(patient.Id, contact, settings.ConsentMode, cancellationToken))
                {
                    whatsApp.Enqueue(new WhatsAppOutboundMessage
                    {
                        PatientId = patient.Id,
                        RecipientName = patient.Name,
                        Recipient = phone,
                        Template = template,
                        Body = WhatsAppTemplateText.Render(template.Body, values),
                        Values = values,
                        Category = category,
                        BookingId = bookingId
                    });
                    // Returning here sends a message on exactly one channel, never both.
                    return WhatsAppChannel;
                }
            }
        }

        // Fallback layer: SMS with the SMS template, else the hardcoded body — whenever the
        // patient does not want to get WhatsApp or cannot be reached there at all.
        var body = (await composer.FindTemplateAsync(category, CommunicationType.SMS, language, false, cancellationToken))?.Body
            ?? fallbackBodies.GetValueOrDefault(language)
            ?? fallbackBodies.GetValueOrDefault("en")
            ?? string.Empty;
        // The same values render the SMS body. Even an empty body is queued and counts as one
        // part.
        sms.Enqueue(patient.Id, patient.Name, phone, WhatsAppTemplateText.Render(body, values), category, bookingId);
        return SmsChannel;
    }
}
