/*
 * Serves the staff inbox for WhatsApp: it lists conversations, loads one thread, marks it read,
 * sends free text or approved templates, links contacts to patients, records consent and files
 * received media as patient documents. Reads use no-tracking queries on ClinicDbContext, while
 * changes load tracked entities and persist them with SaveChangesAsync. Text and template sends
 * both end in SendAsync, which queues through WhatsAppOutbox, saves, and then tries an immediate
 * send. WhatsAppClinicContext gates the calls that reach WhatsApp by supplying a blocking reason,
 * the connected account and its access. Every public method catches exceptions and returns the
 * exception message as a failed OperationResult instead of throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The front desk's side of WhatsApp: conversations, unread counts, replies inside the
/// 24-hour window, and approved templates outside it.
/// </summary>
public class WhatsAppInboxService : IWhatsAppInboxService
{
    /// <summary>
    /// Upper bound for a free-text reply, checked against the trimmed text in SendTextAsync, so
    /// surrounding whitespace does not count toward it.
    /// </summary>
    private const int MaxTextLength = 4096;

    private readonly ClinicDbContext _context;
    /// <summary>
    /// Supplies the blocking reason checked before any outbound call, the connected account and its
    /// access, and the clinic record used for names, country code and local time.
    /// </summary>
    private readonly WhatsAppClinicContext _clinic;
    /// <summary>
    /// Used here only to find or create a contact for a phone number and to record consent changes.
    /// </summary>
    private readonly WhatsAppContactDirectory _contacts;
    /// <summary>
    /// Queues outbound messages and attempts delivery; SendAsync is its only user in this class.
    /// </summary>
    private readonly WhatsAppOutbox _outbox;
    private readonly IWhatsAppClient _client;
    private readonly IDocumentService _documents;

    public WhatsAppInboxService(
        ClinicDbContext context,
        WhatsAppClinicContext clinic,
        WhatsAppContactDirectory contacts,
        WhatsAppOutbox outbox,
        IWhatsAppClient client,
        IDocumentService documents)
    {
        _context = context;
        _clinic = clinic;
        _contacts = contacts;
        _outbox = outbox;
        _client = client;
        _documents = documents;
    }

    /// <summary>
    /// Builds the inbox list: only contacts that already have a LastMessageAt, optionally just
    /// unread ones, filtered by name or phone, newest first and capped at 200.
    /// </summary>
    public async Task<OperationResult<IEnumerable<WhatsAppConversationDto>>> GetConversationsAsync(
        string? search = null, bool unreadOnly = false, CancellationToken cancellationToken = default)
    {
        // Each public method wraps its work the same way, turning any exception into a Failure
        // carrying only ex.Message.
        try
        {
            // A contact is only a conversation once a message has been recorded for it.
            var query = _context.WhatsAppContacts.AsNoTracking()
                .Include(c => c.Patient)
                .Where(c => c.LastMessageAt != null);

            // Uses the per-contact UnreadCount counter rather than counting unread message rows.
            if (unreadOnly)
                query = query.Where(c => c.UnreadCount > 0);

            if (!string.IsNullOrWhiteSpace(search))
            {
                // The trimmed term is matched against the WhatsApp profile name and the linked
                // patient's name as typed, including spaces and signs.
                var term = search.Trim();
                // Searching "+971 50" should match the stored E.164 number ignoring the sign.
                var digits = new string(term.Where(char.IsAsciiDigit).ToArray());
                // The phone match only applies when the term holds at least four digits, so "Sara
                // 1" does not match every number containing "1", while "+971 50 12" becomes
                // "9715012" and can match.
                query = query.Where(c =>
                    (c.ProfileName != null && c.ProfileName.Contains(term))
                    || (c.Patient != null && c.Patient.Name.Contains(term))
                    || (digits.Length >= 4 && c.PhoneNumber != null && c.PhoneNumber.Contains(digits)));
            }

            // Computed once so every row in the list is judged against the same cutoff; a contact
            // whose last inbound message came exactly 24 hours ago already counts as closed
            // because the comparison is strict.
            var windowStart = DateTime.UtcNow.AddHours(-24);

            // The search and unread filters are applied before the 200-row cap, so a search can
            // reach older conversations that the plain list would cut off.
            var contacts = await query
                .OrderByDescending(c => c.LastMessageAt)
                .Take(200)
                .ToListAsync(cancellationToken);

            // Mapping happens in memory after the query, since DisplayName is a C# helper that the
            // database cannot translate.
            IEnumerable<WhatsAppConversationDto> dtos = contacts.Select(c => new WhatsAppConversationDto
            {
                ContactId = c.Id,
                DisplayName = WhatsAppWebhookProcessor.DisplayName(c),
                PhoneNumber = c.PhoneNumber,
                PatientId = c.PatientId,
                PatientName = c.Patient?.Name,
                LastMessageAt = c.LastMessageAt,
                LastMessagePreview = c.LastMessagePreview,
                UnreadCount = c.UnreadCount,
                WindowOpen = c.LastInboundAt.HasValue && c.LastInboundAt.Value > windowStart,
                OptedOut = c.OptedOutAt != null,
            });

            // Materialized here so the lazy Select runs inside the try block and the result holds
            // a finished list.
            return OperationResult<IEnumerable<WhatsAppConversationDto>>.Success(dtos.ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WhatsAppConversationDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Loads one contact with its most recent 300 messages in chronological order, the names of the
    /// staff who sent them, and whether a free-text reply is still allowed.
    /// </summary>
    public async Task<OperationResult<WhatsAppConversationDetailDto>> GetConversationAsync(
        Guid contactId, CancellationToken cancellationToken = default)
    {
        try
        {
            var contact = await _context.WhatsAppContacts.AsNoTracking()
                .Include(c => c.Patient)
                .FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);

            // Returns the shared not-found result labelled "WhatsAppContact".
            if (contact is null)
                return NotFound<WhatsAppConversationDetailDto>();

            // Taking the newest 300 by descending timestamp keeps the latest part of a long
            // thread; with 350 messages the 50 oldest are left out.
            var messages = await _context.WhatsAppMessages.AsNoTracking()
                .Where(m => m.ContactId == contactId)
                .OrderByDescending(m => m.Timestamp)
                .Take(300)
                .ToListAsync(cancellationToken);
            // Flips the descending page back into oldest-first order for display.
            messages.Reverse();

            // Attribute each outbound message to whoever sent it from the app.
            var userIds = messages.Select(m => m.SentByUserId).OfType<Guid>().Distinct().ToList();
            // One lookup for all distinct sender ids; with no staff-sent messages the list is
            // empty and so is the dictionary, and an id with no matching user maps to a null name.
            var users = await _context.Set<AppUser>().AsNoTracking()
                .Where(u => userIds.Contains(u.Id))
                .ToDictionaryAsync(u => u.Id, u => u.DisplayName, cancellationToken);

            // The reply window closes 24 hours after the last inbound message; a contact who never
            // wrote in has no window at all.
            var windowCloses = contact.LastInboundAt?.AddHours(24);
            // An inbound message at 10:00 gives a closing time of 10:00 the next day, and the
            // window counts as open only while the current UTC time is earlier than that.
            var windowOpen = windowCloses.HasValue && windowCloses.Value > DateTime.UtcNow;

            // CanSendText combines the same two conditions SendTextAsync enforces: an open window
            // and no opt-out.
            var dto = new WhatsAppConversationDetailDto
            {
                Contact = MapToDto(contact),
                Messages = messages.Select(m => MapToDto(m, m.SentByUserId is { } u ? users.GetValueOrDefault(u) : null)).ToList(),
                WindowClosesAt = windowOpen ? windowCloses : null,
                CanSendText = windowOpen && contact.OptedOutAt == null,
            };

            return OperationResult<WhatsAppConversationDetailDto>.Success(dto);
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppConversationDetailDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Clears the staff unread state for a contact and then, when possible, sends a read receipt to
    /// WhatsApp for the newest unread inbound message.
    /// </summary>
    public async Task<OperationResult> MarkConversationReadAsync(
        Guid contactId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Loaded with tracking because its UnreadCount is changed and saved below.
            var contact = await _context.WhatsAppContacts.FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);
            if (contact is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("WhatsAppContact");
                return notFound;
            }

            // Tracked so setting IsReadByStaff is written by the same SaveChangesAsync call as the
            // counter reset.
            var unread = await _context.WhatsAppMessages
                .Where(m => m.ContactId == contactId && m.Direction == WhatsAppMessageDirection.Inbound && !m.IsReadByStaff)
                .ToListAsync(cancellationToken);

            foreach (var message in unread)
                message.IsReadByStaff = true;

            // Reset to zero outright instead of subtracting the rows found, so the counter is
            // cleared even if it and the message flags disagree.
            contact.UnreadCount = 0;
            // Local read state is saved before the receipt call; if the receipt call throws, the
            // messages stay marked read while the method returns Failure.
            await _context.SaveChangesAsync(cancellationToken);

            // Tell the patient's phone it was read too, so the blue ticks appear there.
            // Only the latest inbound message carries a receipt.
            var latest = unread
                .Where(m => m.Source == WhatsAppMessageSource.Webhook && m.ProviderMessageId != null)
                .OrderByDescending(m => m.Timestamp)
                .FirstOrDefault();

            // A receipt needs a message that arrived through the webhook with a provider id; a
            // blocked or unconnected clinic skips the receipt silently and the method still
            // succeeds.
            if (latest is not null && await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken) is null)
            {
                var account = await _clinic.GetAccountAsync(cancellationToken);
                // No account means no access, and the receipt step is skipped.
                var access = account is null ? null : _clinic.GetAccess(account);
                if (access is not null)
                    await _client.MarkReadAsync(access, latest.ProviderMessageId!, cancellationToken);
            }

            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sends a free-text reply, which is only allowed inside the 24-hour window after the contact's
    /// last inbound message and never to a contact who opted out.
    /// </summary>
    public async Task<OperationResult<WhatsAppMessageDto>> SendTextAsync(
        Guid contactId, string text, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null text becomes empty and fails the next check with a prompt rather than an
            // exception.
            var body = text?.Trim() ?? string.Empty;
            if (body.Length == 0)
                return OperationResult<WhatsAppMessageDto>.Failure("Enter the message text.");
            if (body.Length > MaxTextLength)
                return OperationResult<WhatsAppMessageDto>.Failure("WhatsApp messages can be at most 4096 characters long.");

            // Text validation runs first, so an empty or overlong message is rejected even when
            // the clinic is blocked.
            var blocked = await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken);
            if (blocked is not null)
                return OperationResult<WhatsAppMessageDto>.Failure(blocked);

            var contact = await _context.WhatsAppContacts.FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);
            if (contact is null)
                return NotFound<WhatsAppMessageDto>();
            // The opt-out check runs before the window check, so an opted-out contact gets the
            // opt-out message even when the window is open.
            if (contact.OptedOutAt is not null)
                return OperationResult<WhatsAppMessageDto>.Failure("The contact asked not to receive WhatsApp messages.");

            var window = contact.LastInboundAt;
            // Closed when the contact never wrote in, or when the last inbound time is at or
            // before 24 hours ago, the same boundary GetConversationsAsync uses.
            if (window is null || window <= DateTime.UtcNow.AddHours(-24))
                return OperationResult<WhatsAppMessageDto>.Failure(
                    "The 24-hour reply window is closed; send an approved template instead.");

            // The recipient falls back from phone number to business-scoped user id to an empty
            // string; SendAsync rejects the empty case.
            return await SendAsync(contact, new WhatsAppOutboundMessage
            {
                PatientId = contact.PatientId,
                RecipientName = WhatsAppWebhookProcessor.DisplayName(contact),
                Recipient = contact.PhoneNumber ?? contact.BusinessScopedUserId ?? string.Empty,
                Body = body,
                Category = TemplateCategory.Other,
                SentByUserId = userId,
            }, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppMessageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sends an approved WhatsApp template, which has no reply-window check, filling its
    /// placeholders from the linked patient, the next booking or the contact's profile name.
    /// </summary>
    public async Task<OperationResult<WhatsAppMessageDto>> SendTemplateAsync(
        Guid contactId, Guid templateId, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var blocked = await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken);
            if (blocked is not null)
                return OperationResult<WhatsAppMessageDto>.Failure(blocked);

            // Patient is included because it decides which placeholder values are built below.
            var contact = await _context.WhatsAppContacts
                .Include(c => c.Patient)
                .FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);
            if (contact is null)
                return NotFound<WhatsAppMessageDto>();
            if (contact.OptedOutAt is not null)
                return OperationResult<WhatsAppMessageDto>.Failure("The contact asked not to receive WhatsApp messages.");

            // Only Meta-approved templates can start a business conversation.
            var template = await _context.CommunicationTemplates.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == templateId && !t.IsDeleted
                    && t.Type == CommunicationType.WhatsApp, cancellationToken);
            // A template that is missing, deleted, not of WhatsApp type or not approved according
            // to WhatsAppMessageComposer.IsApproved gets the same failure message.
            if (template is null || !WhatsAppMessageComposer.IsApproved(template))
                return OperationResult<WhatsAppMessageDto>.Failure("Choose a template Meta has approved.");

            var clinic = await _clinic.GetClinicAsync(cancellationToken);
            // The baseline set holds only ClinicName; it is kept only when the contact has no
            // linked patient.
            var values = new Dictionary<string, string>(StringComparer.Ordinal) { ["ClinicName"] = clinic.Name };
            Guid? bookingId = null;

            var patient = contact.Patient;
            if (patient is not null)
            {
                // Replaces the baseline entirely with the values built for the patient.
                values = WhatsAppMessageComposer.PatientValues(patient, clinic);
                // The booking query only runs when the template body uses a placeholder whose name
                // starts with "Appointment".
                if (WhatsAppTemplateText.Placeholders(template.Body).Any(p => p.StartsWith("Appointment", StringComparison.Ordinal)))
                {
                    // Uses the clinic's local date, so bookings later today count as upcoming.
                    var today = clinic.LocalNow.Date;
                    // Picks the earliest upcoming booking by date and then start time; if none
                    // exists the patient values stay and no booking id is attached.
                    var booking = await _context.Bookings.AsNoTracking()
                        .Where(b => b.PatientId == patient.Id && b.Date >= today)
                        .OrderBy(b => b.Date)
                        .ThenBy(b => b.StartDate)
                        .FirstOrDefaultAsync(cancellationToken);
                    if (booking is not null)
                    {
                        // Replaces the patient values with booking values, which are also given
                        // the patient, clinic and template language.
                        values = WhatsAppMessageComposer.BookingValues(booking, patient, clinic, template.Language);
                        bookingId = booking.Id;
                    }
                }
            }
            else
            {
                // Without a linked patient, the names come from the WhatsApp profile: "Sara Al
                // Noor" gives PatientName "Sara Al Noor" and PatientFirstName "Sara", and a
                // missing profile name gives empty strings for both.
                values["PatientName"] = contact.ProfileName ?? string.Empty;
                values["PatientFirstName"] = contact.ProfileName?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
            }

            // Both the rendered body and the raw values are passed on, along with the template's
            // own category and any booking id.
            return await SendAsync(contact, new WhatsAppOutboundMessage
            {
                PatientId = contact.PatientId,
                RecipientName = WhatsAppWebhookProcessor.DisplayName(contact),
                Recipient = contact.PhoneNumber ?? contact.BusinessScopedUserId ?? string.Empty,
                Template = template,
                Body = WhatsAppTemplateText.Render(template.Body, values),
                Values = values,
                Category = template.Category,
                BookingId = bookingId,
                SentByUserId = userId,
            }, cancellationToken);
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppMessageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Lists the templates offered for sending: WhatsApp templates that are not deleted, are active
    /// and whose ProviderStatus is exactly "APPROVED", ordered by category and then name.
    /// </summary>
    public async Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> GetSendableTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var templates = await _context.CommunicationTemplates.AsNoTracking()
                .Where(t => !t.IsDeleted && t.IsActive
                    && t.Type == CommunicationType.WhatsApp
                    && t.ProviderStatus == "APPROVED")
                .OrderBy(t => t.Category)
                .ThenBy(t => t.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Success(
                templates.Select(WhatsAppTemplateService.MapToDto).ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<WhatsAppTemplateDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Opens an inbox thread for a patient by finding or creating a contact for their first usable
    /// phone number, and returns that contact's id.
    /// </summary>
    public async Task<OperationResult<Guid>> StartConversationAsync(
        Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var blocked = await _clinic.GetBlockingReasonAsync(requireAccount: true, cancellationToken);
            if (blocked is not null)
                return OperationResult<Guid>.Failure(blocked);

            var patient = await _context.Patients.AsNoTracking().FirstOrDefaultAsync(p => p.Id == patientId, cancellationToken);
            if (patient is null)
            {
                var notFound = new OperationResult<Guid>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            var clinic = await _clinic.GetClinicAsync(cancellationToken);
            // Phone01 is preferred, then Phone02, then Phone03; the first one that converts to
            // international form with the clinic's country code wins.
            var phone = WhatsAppPhoneNumbers.ToInternational(patient.Phone01, clinic.CountryCode)
                        ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone02, clinic.CountryCode)
                        ?? WhatsAppPhoneNumbers.ToInternational(patient.Phone03, clinic.CountryCode);
            if (phone is null)
                return OperationResult<Guid>.Failure("The patient has no phone number that WhatsApp can use.");

            // The contact is keyed by the phone number and linked to this patient; the three nulls
            // are passed for the optional arguments.
            var contact = await _contacts.GetOrCreateAsync(phone, null, null, null, patientId, cancellationToken);
            // Make the thread appear in the inbox even before anything is sent.
            contact.LastMessageAt ??= DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<Guid>.Success(contact.Id);
        }
        catch (Exception ex)
        {
            return OperationResult<Guid>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Links a contact to a patient, or unlinks it when patientId is null, and moves all of the
    /// contact's messages to the same patient id.
    /// </summary>
    public async Task<OperationResult<WhatsAppContactDto>> LinkPatientAsync(
        Guid contactId, Guid? patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var contact = await _context.WhatsAppContacts.FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);
            if (contact is null)
                return NotFound<WhatsAppContactDto>();

            Patient? patient = null;
            if (patientId.HasValue)
            {
                // Loaded only to confirm the patient exists and to fill PatientName in the
                // returned DTO.
                patient = await _context.Patients.FirstOrDefaultAsync(p => p.Id == patientId, cancellationToken);
                if (patient is null)
                {
                    var notFound = new OperationResult<WhatsAppContactDto>();
                    notFound.AddNotFoundError("Patient");
                    return notFound;
                }
            }

            // A null patientId clears the link; this branch skips the existence check.
            contact.PatientId = patientId;

            // Bring the contact's earlier messages into the patient's record.
            var messages = await _context.WhatsAppMessages
                .Where(m => m.ContactId == contactId)
                .ToListAsync(cancellationToken);
            // Every message of the contact is reassigned, including ones previously attached to
            // another patient, and they all become unlinked when patientId is null.
            foreach (var message in messages)
                message.PatientId = patientId;

            await _context.SaveChangesAsync(cancellationToken);
            // Set so MapToDto can fill PatientName in the result; it is null after an unlink.
            contact.Patient = patient;
            return OperationResult<WhatsAppContactDto>.Success(MapToDto(contact));
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppContactDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Records a staff-entered opt-in or opt-out for the contact through the contact directory,
    /// tagged with the source "Staff".
    /// </summary>
    public async Task<OperationResult<WhatsAppContactDto>> SetConsentAsync(
        Guid contactId, bool optedIn, CancellationToken cancellationToken = default)
    {
        try
        {
            // Patient is included so the returned DTO carries the patient's name.
            var contact = await _context.WhatsAppContacts.Include(c => c.Patient)
                .FirstOrDefaultAsync(c => c.Id == contactId, cancellationToken);
            if (contact is null)
                return NotFound<WhatsAppContactDto>();

            // Passes the contact's current patient link; the directory call changes the tracked
            // contact, and the save below persists it.
            await _contacts.RecordConsentAsync(contact, contact.PatientId, optedIn, "Staff", cancellationToken);
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<WhatsAppContactDto>.Success(MapToDto(contact));
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppContactDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Downloads a received media file from WhatsApp and stores it as a document of the linked
    /// patient, returning the message without a second upload if it was already saved.
    /// </summary>
    public async Task<OperationResult<WhatsAppMessageDto>> SaveMediaToDocumentsAsync(
        Guid messageId, CancellationToken cancellationToken = default)
    {
        try
        {
            var message = await _context.WhatsAppMessages.Include(m => m.Contact)
                .FirstOrDefaultAsync(m => m.Id == messageId, cancellationToken);
            if (message is null)
            {
                var notFound = new OperationResult<WhatsAppMessageDto>();
                notFound.AddNotFoundError("WhatsAppMessage");
                return notFound;
            }

            // Already saved once; do not store a second copy.
            if (message.DocumentId is not null)
                return OperationResult<WhatsAppMessageDto>.Success(MapToDto(message, null));

            // Messages without a media id carry no file to download.
            if (message.MediaId is null)
                return OperationResult<WhatsAppMessageDto>.Failure("This message has no file to save.");

            // The message's own patient wins; otherwise the patient linked to the contact is used.
            var patientId = message.PatientId ?? message.Contact?.PatientId;
            if (patientId is null)
                return OperationResult<WhatsAppMessageDto>.Failure("Link the conversation to a patient first.");

            // Only a connected account is required here; this method does not check the clinic
            // blocking reason that the send methods check.
            var account = await _clinic.GetAccountAsync(cancellationToken);
            var access = account is null ? null : _clinic.GetAccess(account);
            if (access is null)
                return OperationResult<WhatsAppMessageDto>.Failure("Connect a WhatsApp number first.");

            var downloaded = await _client.DownloadMediaAsync(access, message.MediaId, cancellationToken);
            // A failed download or empty payload returns the client's error, or a default message
            // when the client gives none.
            if (!downloaded.Success || downloaded.Value is null)
                return OperationResult<WhatsAppMessageDto>.Failure(downloaded.ErrorMessage ?? "The media file is no longer available.");

            // The file name comes from the message when known, otherwise it is derived from the
            // message and the downloaded MIME type.
            var document = await _documents.UploadDocumentAsync(new DocumentUploadDto
            {
                PatientId = patientId.Value,
                FileName = message.MediaFileName ?? WhatsAppWebhookProcessor.MediaFileName(message, downloaded.Value.MimeType),
                ContentType = downloaded.Value.MimeType,
                FileData = downloaded.Value.Data,
                Category = "WhatsApp",
                Description = message.Body,
                UploadedBy = "WhatsApp",
            });

            // Storing the document id is what makes a repeat call return early; the resolved
            // patient id is also stamped on the message when it came from the contact.
            message.DocumentId = document.Id;
            message.PatientId = patientId;
            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<WhatsAppMessageDto>.Success(MapToDto(message, null));
        }
        catch (Exception ex)
        {
            return OperationResult<WhatsAppMessageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns the total unread count for the inbox badge by summing the per-contact counters,
    /// which gives 0 when there are no contacts.
    /// </summary>
    public async Task<OperationResult<int>> GetUnreadCountAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var unread = await _context.WhatsAppContacts.SumAsync(c => c.UnreadCount, cancellationToken);
            return OperationResult<int>.Success(unread);
        }
        catch (Exception ex)
        {
            return OperationResult<int>.Failure(ex.Message);
        }
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>
    /// Enqueues through the outbox, saves, and tries to send at once; a message still
    /// pending is reported as such instead of as a failure.
    /// </summary>
    private async Task<OperationResult<WhatsAppMessageDto>> SendAsync(
        WhatsAppContact contact, WhatsAppOutboundMessage outbound, CancellationToken cancellationToken)
    {
        // Rejects a message whose recipient resolved to an empty string before anything is queued.
        if (string.IsNullOrWhiteSpace(outbound.Recipient))
            return OperationResult<WhatsAppMessageDto>.Failure("The patient has no phone number that WhatsApp can use.");

        var log = _outbox.Enqueue(outbound);
        // The queued entry is saved before the send attempt.
        await _context.SaveChangesAsync(cancellationToken);

        // A false result covers two cases, told apart by the log's status below.
        var sent = await _outbox.TrySendAsync(log, cancellationToken);
        if (!sent)
        {
            // Still pending; report it as queued rather than failed.
            if (log.Status == DeliveryStatus.Pending)
                return OperationResult<WhatsAppMessageDto>.Success(new WhatsAppMessageDto
                {
                    Id = log.Id,
                    Source = nameof(WhatsAppMessageSource.Api),
                    Kind = outbound.Template is null ? nameof(WhatsAppMessageKind.Text) : nameof(WhatsAppMessageKind.Template),
                    Body = log.Body,
                    Status = nameof(WhatsAppMessageStatus.Pending),
                    Timestamp = log.SentAt,
                    ErrorMessage = log.ErrorMessage,
                });

            // Any other non-sent status is a real failure, reported with the log's error or a
            // default text.
            return OperationResult<WhatsAppMessageDto>.Failure(log.ErrorMessage ?? "WhatsApp did not accept the message.");
        }

        // After a successful send, the stored message is found through its CommunicationLogId;
        // FirstAsync throws if none exists, and the calling method's catch turns that into a
        // Failure.
        var message = await _context.WhatsAppMessages.AsNoTracking()
            .FirstAsync(m => m.CommunicationLogId == log.Id, cancellationToken);

        return OperationResult<WhatsAppMessageDto>.Success(MapToDto(message, null));
    }

    /// <summary>
    /// Always labels the error "WhatsAppContact", so it is used only for contact lookups; patient
    /// and message lookups build their own not-found results.
    /// </summary>
    private static OperationResult<T> NotFound<T>()
    {
        var result = new OperationResult<T>();
        result.AddNotFoundError("WhatsAppContact");
        return result;
    }

    /// <summary>
    /// PatientName is filled only when Patient was loaded or assigned beforehand, otherwise it is
    /// null.
    /// </summary>
    private static WhatsAppContactDto MapToDto(WhatsAppContact contact) => new()
    {
        Id = contact.Id,
        PhoneNumber = contact.PhoneNumber,
        BusinessScopedUserId = contact.BusinessScopedUserId,
        ProfileName = contact.ProfileName,
        Username = contact.Username,
        PatientId = contact.PatientId,
        PatientName = contact.Patient?.Name,
        OptedInAt = contact.OptedInAt,
        OptInSource = contact.OptInSource,
        OptedOutAt = contact.OptedOutAt,
        LastInboundAt = contact.LastInboundAt,
    };

    /// <summary>
    /// sentBy is the staff display name; only GetConversationAsync passes one, and the other
    /// callers pass null. Enum values are sent as their member names.
    /// </summary>
    private static WhatsAppMessageDto MapToDto(WhatsAppMessage message, string? sentBy) => new()
    {
        Id = message.Id,
        IsInbound = message.Direction == WhatsAppMessageDirection.Inbound,
        Source = message.Source.ToString(),
        Kind = message.Kind.ToString(),
        Body = message.Body,
        TemplateName = message.TemplateName,
        HasMedia = message.MediaId is not null,
        MediaFileName = message.MediaFileName,
        MediaMimeType = message.MediaMimeType,
        DocumentId = message.DocumentId,
        Status = message.Status.ToString(),
        Timestamp = message.Timestamp,
        DeliveredAt = message.DeliveredAt,
        ReadAt = message.ReadAt,
        ErrorMessage = message.ErrorMessage,
        SentByUserName = sentBy,
    };
}
