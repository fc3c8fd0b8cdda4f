/*
 * Builds a WhatsApp click-to-chat link for a patient and records it as a sent message. It loads
 * the patient, takes the first stored number that converts to international form using the
 * clinic's country code, and for categories other than General renders a prefilled message from a
 * template. It then writes a CommunicationLog and returns the URL, number and message. Lookups go
 * through ClinicDbContext, template choice and placeholder values through WhatsAppMessageComposer,
 * and clinic data through WhatsAppClinicContext.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class WhatsAppChatLinkService : IWhatsAppChatLinkService
{
    private readonly ClinicDbContext _context;
    private readonly WhatsAppClinicContext _clinic;
    private readonly WhatsAppMessageComposer _composer;

    public WhatsAppChatLinkService(
        ClinicDbContext context, WhatsAppClinicContext clinic, WhatsAppMessageComposer composer)
    {
        _context = context;
        _clinic = clinic;
        _composer = composer;
    }

    public async Task<OperationResult<WhatsAppChatLinkDto>> CreateChatLinkAsync(
        WhatsAppChatLinkRequestDto request, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var patient = await _context.Patients.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == request.PatientId, cancellationToken);
            if (patient is null)
            {
                var notFound = new OperationResult<WhatsAppChatLinkDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            var clinic = await _clinic.GetClinicAsync(cancellationToken);
            // The clinic is required before any number conversion, because its country code drives
            // that conversion.
            if (clinic is null) return OperationResult<WhatsAppChatLinkDto>.Failure("No active tenant.");

            // Phone01, Phone02 and Phone03 are tried in that order, and the first non-null
            // conversion wins; for example, if Phone01 fails to convert but Phone02 converts,
            // Phone02 is used and Phone03 is never read.
            var phone = WhatsAppPhoneNumbers.ToInternational(patient.Phone01, clinic.CountryCode)
                ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone02, clinic.CountryCode)
                ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone03, clinic.CountryCode);
            // The error text depends on whether the clinic's country code is blank, so the user is
            // told which setting to change.
            if (phone is null)
                return OperationResult<WhatsAppChatLinkDto>.Failure(
                    string.IsNullOrWhiteSpace(clinic.CountryCode)
                        ? "Set the clinic's country in the clinic profile, or save the patient's number with its country code."
                        : "The patient has no phone number that WhatsApp can use.");

            // The parse ignores case; a null or unrecognized category becomes General, which
            // leaves the message null and the link without prefilled text.
            var category = Enum.TryParse<TemplateCategory>(request.Category, true, out var parsed)
                ? parsed
                : TemplateCategory.General;

            string? message = null;
            if (category != TemplateCategory.General)
            {
                // A language given in the request overrides the patient's preferred language.
                var language = request.Language
                    ?? await _composer.GetPreferredLanguageAsync(patient.Id, cancellationToken);
                var template = await _composer.FindTemplateAsync(
                    category, CommunicationType.WhatsApp, language,
                    requireApproved: false, cancellationToken);
                // No WhatsApp template in this language — fall back to the SMS
                // template of the same language before giving up to a free-text message.
                template ??= await _composer.FindTemplateAsync(
                    category, CommunicationType.SMS, language,
                    requireApproved: false, cancellationToken);

                if (template is not null)
                {
                    // Patient values are the default and are replaced by booking values only when
                    // a BookingId is given and that booking exists; an unknown BookingId is
                    // ignored here but still stored on the log.
                    var values = WhatsAppMessageComposer.PatientValues(patient, clinic);
                    if (request.BookingId is { } bookingId)
                    {
                        var booking = await _context.Bookings.AsNoTracking()
                            .FirstOrDefaultAsync(b => b.Id == bookingId, cancellationToken);
                        if (booking is not null)
                            values = WhatsAppMessageComposer.BookingValues(
                                booking, patient, clinic, template.Language);
                    }
                    message = WhatsAppTemplateText.Render(template.Body, values);
                }
            }

            // The log is saved before the link is returned, with the status Sent and wa.me as its
            // external reference; Body is stored as an empty string when no message was rendered,
            // while the returned DTO keeps Message null.
            _context.CommunicationLogs.Add(new CommunicationLog
            {
                PatientId = patient.Id,
                RecipientName = patient.Name,
                RecipientContact = phone,
                Type = CommunicationType.WhatsApp,
                Body = message ?? string.Empty,
                SentAt = DateTime.UtcNow,
                Status = DeliveryStatus.Sent,
                ExternalReference = "wa.me",
                SentByUserId = userId,
                Category = category,
                BookingId = request.BookingId
            });
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<WhatsAppChatLinkDto>.Success(new WhatsAppChatLinkDto
            {
                Url = WhatsAppPhoneNumbers.ChatLink(phone, message),
                PhoneNumber = phone,
                Message = message
            });
        }
        catch (Exception ex)
        {
            // Any exception, including a failed save or a cancellation, is returned as a failed
            // result with the exception's message instead of being thrown to the caller.
            return OperationResult<WhatsAppChatLinkDto>.Failure(ex.Message);
        }
    }
}
