/*
 * Applies stored WhatsApp webhook events to the clinic database in arrival order. The events cover
 * delivery statuses, inbound and owner-typed messages, history replays, synced contacts, account
 * and quality changes, and template review results. ProcessPendingAsync loads a batch, routes each
 * event through ApplyAsync by its Field, and saves once per event. On failure, that event's
 * tracked edits are dropped and only its attempt count and error are kept. The Apply methods share
 * the one ClinicDbContext, so their entity edits reach the database through that per-event save.
 * Inbound replies also drive consent and booking confirmation, cancellation or change requests
 * through keyword matching.
 */
using System.Globalization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Holds no state between calls beyond its injected services; the shared ClinicDbContext is the
/// only place edits accumulate before ProcessPendingAsync saves them.
/// </summary>
public sealed class WhatsAppWebhookProcessor
{
    private readonly ClinicDbContext _context;
    private readonly WhatsAppClinicContext _clinic;
    private readonly WhatsAppContactDirectory _contacts;
    private readonly INotificationService _notifications;
    private readonly IDocumentService _documents;
    private readonly IWhatsAppClient _client;
    private readonly ILogger<WhatsAppWebhookProcessor> _logger;
    /// <summary>
    /// An event whose Attempts reaches this value is no longer selected, so it stays stored with
    /// its last Error but is never retried.
    /// </summary>
    private const int MaxAttempts = 5;

    public WhatsAppWebhookProcessor(ClinicDbContext context, WhatsAppClinicContext clinic,
        WhatsAppContactDirectory contacts, INotificationService notifications, IDocumentService documents,
        IWhatsAppClient client, ILogger<WhatsAppWebhookProcessor> logger)
    {
        _context = context;
        _clinic = clinic;
        _contacts = contacts;
        _notifications = notifications;
        _documents = documents;
        _client = client;
        _logger = logger;
    }

    /// <summary>Processes up to 100 pending webhook events that have not been applied yet.</summary>
    public async Task<int> ProcessPendingAsync(CancellationToken cancellationToken = default)
    {
        // Takes the oldest 100 unapplied events that still have attempts left; anything beyond
        // that waits for a later call.
        var events = await _context.WhatsAppWebhookEvents
            .Where(e => e.ProcessedAt == null && e.Attempts < MaxAttempts)
            .OrderBy(e => e.ReceivedAt)
            .Take(100)
            .ToListAsync(cancellationToken);

        // Counts only events that applied and saved without error; failed events are not included.
        var processed = 0;
        foreach (var webhookEvent in events)
        {
            try
            {
                // All entity edits made while applying stay tracked and unsaved until the
                // SaveChangesAsync below.
                await ApplyAsync(webhookEvent, cancellationToken);
                webhookEvent.ProcessedAt = DateTime.UtcNow;
                webhookEvent.Error = null;
                // Saving per event means an earlier event stays committed even if a later one in
                // the batch fails.
                await _context.SaveChangesAsync(cancellationToken);
                processed++;
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                _logger.LogWarning(exception, "Processing WhatsApp webhook event {EventId} failed.", webhookEvent.Id);
                // The failed apply may still hold a tracked partial entity; drop local entity
                // edits so only the attempt count below is persisted.
                foreach (var entry in _context.ChangeTracker.Entries().Where(e => !ReferenceEquals(e.Entity, webhookEvent)).ToList())
                    entry.State = entry.State == EntityState.Added ? EntityState.Detached : EntityState.Unchanged;
                // With MaxAttempts at 5, an event that fails on five separate runs drops out of
                // the query above for good.
                webhookEvent.Attempts++;
                // Messages longer than 1000 characters are cut to their first 1000, so the stored
                // Error never exceeds that length.
                webhookEvent.Error = exception.Message.Length > 1000 ? exception.Message[..1000] : exception.Message;
                await _context.SaveChangesAsync(cancellationToken);
            }
        }
        return processed;
    }

    private async Task ApplyAsync(WhatsAppWebhookEvent webhookEvent, CancellationToken cancellationToken)
    {
        // A Field not listed here matches no case, so the event applies nothing and is still
        // marked processed by the caller.
        switch (webhookEvent.Field)
        {
            case "messages":
                // Status updates in a payload are applied before any messages from the same
                // payload.
                foreach (var status in WhatsAppWebhookParser.ReadStatuses(webhookEvent.PayloadJson))
                    await ApplyStatusAsync(status, cancellationToken);
                await ApplyIncomingAsync(WhatsAppWebhookParser.ReadMessages(webhookEvent.PayloadJson),
                    WhatsAppMessageSource.Cloud, cancellationToken);
                break;
            case "smb_message_echoes":
                // Messages the owner types in the WhatsApp Business app, multi-device included.
                // The Business App Synchronization component is optional, so the echoes stream
                // alone also proves the coexistence app is online right now.
                var echoes = WhatsAppWebhookParser.ReadEchoes(webhookEvent.PayloadJson);
                await ApplyIncomingAsync(echoes, WhatsAppMessageSource.AppEcho, cancellationToken);
                // LastAppActivityAt takes the newest timestamp among this payload's echoes; it is
                // only set when a coexistence account exists.
                if (echoes.Count > 0 && await _clinic.GetAccountAsync(cancellationToken) is { } coexistence)
                    coexistence.LastAppActivityAt = echoes.Max(e => e.Timestamp);
                break;
            case "history":
                // One-time conversation history Meta replays after the app has synchronized.
                await ApplyIncomingAsync(WhatsAppWebhookParser.ReadHistory(webhookEvent.PayloadJson),
                    WhatsAppMessageSource.History, cancellationToken);
                break;
            case "smb_app_state_sync":
                // Contact sync changes contacts only; it creates no messages or notifications.
                await ApplySyncedContactsAsync(WhatsAppWebhookParser.ReadSyncedContacts(webhookEvent.PayloadJson), cancellationToken);
                break;
            case "account_update":
            case "phone_number_quality_update":
                // Both fields use the same parsed event shape; ApplyAccountEventAsync branches on
                // the field name to tell them apart.
                await ApplyAccountEventAsync(webhookEvent.Field,
                    WhatsAppWebhookParser.ReadAccountEvent(webhookEvent.PayloadJson), cancellationToken);
                break;
            case "message_template_status_update":
                await ApplyTemplateStatusAsync(WhatsAppWebhookParser.ReadAccountEvent(webhookEvent.PayloadJson), cancellationToken);
                break;
        }
    }

    /// <summary>Stores incoming and owner-typed messages, plus interactive-button replies.</summary>
    private async Task ApplyIncomingAsync(IReadOnlyList<WhatsAppIncomingMessage> messages, WhatsAppMessageSource source,
        CancellationToken cancellationToken)
    {
        if (messages.Count == 0) return;
        // Provider ids already stored are loaded in one query; the set then also catches repeats
        // within this same batch, because Add returns false for an id seen earlier.
        var ids = messages.Select(m => m.Id).ToList();
        // Meta can replay the same message (history followed by echo), so duplicates are
        // skipped reliably against the provider's message id.
        var known = (await _context.WhatsAppMessages.Where(m => m.ProviderMessageId != null && ids.Contains(m.ProviderMessageId))
            .Select(m => m.ProviderMessageId!).ToListAsync(cancellationToken)).ToHashSet(StringComparer.Ordinal);

        // Settings are read once per batch, so NotifyStaffOnInbound and SaveMediaToDocuments hold
        // for every message in it.
        var settings = await _clinic.GetSettingsAsync(cancellationToken);
        var notify = new List<WhatsAppContact>();
        // Messages are handled oldest first, so the contact's LastMessageAt and preview end on the
        // newest message of the batch.
        foreach (var message in messages.OrderBy(m => m.Timestamp))
        {
            if (!known.Add(message.Id)) continue;

            var contact = await _contacts.GetOrCreateAsync(message.CustomerPhone, message.CustomerUserId,
                message.CustomerProfileName, message.CustomerUsername, cancellationToken: cancellationToken);
            // The local holds the negation of message.FromBusiness. When it is true, the message
            // is stored as Inbound, Delivered and unread by staff. When it is false, the message
            // is stored as Outbound, Sent and read, and History messages are always stored as
            // read.
            var fromBusiness = !message.FromBusiness;
            var stored = new WhatsAppMessage
            {
                Contact = contact,
                PatientId = contact.PatientId,
                Direction = fromBusiness ? WhatsAppMessageDirection.Inbound : WhatsAppMessageDirection.Outbound,
                Source = source,
                ProviderMessageId = message.Id,
                Kind = message.Kind,
                Body = message.Body,
                MediaId = message.MediaId,
                MediaMimeType = message.MimeType,
                MediaFileName = message.FileName,
                ReplyToProviderMessageId = message.ReplyToId,
                Status = fromBusiness ? DeliveryStatus.Delivered : DeliveryStatus.Sent,
                Timestamp = message.Timestamp,
                IsReadByStaff = !fromBusiness || source == WhatsAppMessageSource.History
            };
            _context.WhatsAppMessages.Add(stored);

            // Using >= lets a later message with an equal timestamp replace the preview; an older
            // message never overwrites a newer one.
            if (contact.LastMessageAt == null || message.Timestamp >= contact.LastMessageAt)
            {
                contact.LastMessageAt = message.Timestamp;
                // A message without text previews as its kind in brackets, for example "[Image]"
                // for an image kind.
                contact.LastMessagePreview = WhatsAppOutbox.Preview(message.Body ?? $"[{message.Kind}]");
            }

            // History summarizes a conversation that already happened: it is stored so staff
            // can catch up, but it must not surface as a fresh unread message that nobody sees.
            if (!fromBusiness || source == WhatsAppMessageSource.History) continue;

            // LastInboundAt only moves forward, so replayed or out-of-order messages cannot pull
            // it back.
            if (contact.LastInboundAt == null || message.Timestamp > contact.LastInboundAt)
                contact.LastInboundAt = message.Timestamp;
            // A contact is queued for notification only when its unread count goes from zero, so a
            // conversation that already has unread messages raises no new alert.
            if (contact.UnreadCount == 0)
                notify.Add(contact);
            contact.UnreadCount++;

            // Keywords are checked only for messages that reach this point, so owner-typed echoes
            // and history never change consent or bookings.
            await ApplyKeywordsAsync(contact, message, cancellationToken);
            // Media is saved only when the setting is on, the message carries a media id and the
            // contact is linked to a patient.
            if (settings.SaveMediaToDocuments && message.MediaId != null && contact.PatientId is { } patientId)
                await TrySaveMediaAsync(stored, patientId, cancellationToken);
        }

        if (settings.NotifyStaffOnInbound)
        {
            // One notification per conversation, so a burst of messages never floods staff.
            foreach (var contact in notify.Distinct())
            {
                // Notifications are created after all messages are stored, one per contact that
                // went from zero unread.
                await _notifications.CreateAsync(new CreateNotificationDto
                {
                    UserId = null,
                    Title = "New WhatsApp message",
                    Message = $"New WhatsApp message from {DisplayName(contact)}.",
                    Type = "Info",
                    Priority = "Normal",
                    LinkUrl = $"/whatsapp/inbox?contact={contact.Id}",
                    RelatedEntityType = "WhatsAppContact",
                    RelatedEntityId = contact.Id,
                    ExpiresAt = DateTime.UtcNow.AddDays(2)
                });
            }
        }
    }

    /// <summary>Consent words and replies to appointment messages.</summary>
    private async Task ApplyKeywordsAsync(WhatsAppContact contact, WhatsAppIncomingMessage message,
        CancellationToken cancellationToken)
    {
        // A button payload takes precedence over the body, so tapping a quick-reply button matches
        // on its payload rather than its visible label.
        var text = Normalize(message.ButtonPayload ?? message.Body);

        // Opt-out is tested before opt-in and only for plain text. For example, "STOP!" normalizes
        // to "stop" and records consent as false.
        if (message.Kind == WhatsAppMessageKind.Text && Matches(text, OptOutWords))
        {
            await _contacts.RecordConsentAsync(contact, contact.PatientId, false, "Patient", cancellationToken);
            return;
        }
        if (message.Kind == WhatsAppMessageKind.Text && Matches(text, OptInWords))
        {
            await _contacts.RecordConsentAsync(contact, contact.PatientId, true, "Patient", cancellationToken);
            return;
        }

        // Only interactive or button replies that quote an earlier message can act on a booking.
        if (message.Kind is WhatsAppMessageKind.Interactive or WhatsAppMessageKind.Button && message.ReplyToId != null)
        {
            // A reply to an appointment message confirms, cancels or asks to change that booking.
            var bookingId = await (from sent in _context.WhatsAppMessages
                                   join log in _context.CommunicationLogs on sent.CommunicationLogId equals log.Id
                                   where sent.ProviderMessageId == message.ReplyToId && log.BookingId != null
                                   select log.BookingId).FirstOrDefaultAsync(cancellationToken);
            if (bookingId == null) return;

            var booking = await _context.Bookings.Include(b => b.Patient).FirstOrDefaultAsync(b => b.Id == bookingId, cancellationToken);
            if (booking == null) return;

            // Both the payload and the visible body are tested below, so either one matching a
            // word list is enough.
            var raw = Normalize(message.Body);
            var patientName = booking.Patient?.Name ?? DisplayName(contact);
            // StartDate is preferred and Date is the fallback; the invariant format keeps the text
            // the same whatever the server culture.
            var when = (booking.StartDate ?? booking.Date).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

            // Confirm is tested first. It only sets the flag and sends no notification; the change
            // is saved with the rest of the event.
            if (Matches(text, ConfirmWords) || Matches(raw, ConfirmWords))
            {
                booking.Confirmed = true;
                return;
            }
            // Cancel clears Confirmed and alerts staff, while reschedule below only alerts staff
            // and leaves the booking unchanged.
            if (Matches(text, CancelWords) || Matches(raw, CancelWords))
            {
                booking.Confirmed = false;
                await NotifyBookingRequestAsync("Appointment cancellation requested",
                    $"{patientName} asked on WhatsApp to cancel the appointment on {when}.", booking.Id, cancellationToken);
                return;
            }
            if (Matches(text, RescheduleWords) || Matches(raw, RescheduleWords))
            {
                await NotifyBookingRequestAsync("Appointment change requested",
                    $"{patientName} asked on WhatsApp to change the appointment on {when}.", booking.Id, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Booking alerts are High priority and expire after seven days, against two days for the plain
    /// inbound-message alert.
    /// </summary>
    private Task NotifyBookingRequestAsync(string title, string message, Guid bookingId, CancellationToken cancellationToken) =>
        _notifications.CreateAsync(new CreateNotificationDto
        {
            UserId = null,
            Title = title,
            Message = message,
            Type = "AppointmentReminder",
            Priority = "High",
            LinkUrl = $"/bookings/{bookingId}/edit",
            RelatedEntityType = "Booking",
            RelatedEntityId = bookingId,
            ExpiresAt = DateTime.UtcNow.AddDays(7)
        });

    /// <summary>Downloads an inbound image, voice note or PDF into the patient's documents.</summary>
    private async Task TrySaveMediaAsync(WhatsAppMessage message, Guid patientId, CancellationToken cancellationToken)
    {
        // A missing account, missing access or failed download returns quietly and leaves the
        // message stored without a document.
        var account = await _clinic.GetAccountAsync(cancellationToken);
        if (account == null) return;
        var access = _clinic.GetAccess(account);
        if (access == null) return;

        // An exception thrown by the download or upload is not caught here, so it fails the whole
        // event, which is retried on a later run.
        var download = await _client.DownloadMediaAsync(access, message.MediaId!, cancellationToken);
        if (!download.Success || download.Value == null) return;
        var document = await _documents.UploadDocumentAsync(new ValmeRex.Services.DTOs.DocumentUploadDto
        {
            PatientId = patientId,
            FileName = message.MediaFileName ?? MediaFileName(message, download.Value.MimeType),
            ContentType = download.Value.MimeType,
            FileData = download.Value.Data,
            Category = "WhatsApp",
            Description = message.Body,
            UploadedBy = "WhatsApp"
        });
        // Linking the document id lets the stored message point at the saved patient document.
        message.DocumentId = document.Id;
    }

    /// <summary>A patient's name, number or username, whichever is known first.</summary>
    public static string DisplayName(WhatsAppContact contact) =>
        contact.Patient?.Name ?? contact.ProfileName
        ?? (contact.PhoneNumber != null ? "+" + contact.PhoneNumber : contact.Username ?? "WhatsApp");

    /// <summary>Meta never names downloaded media, so the document gets a dated name.</summary>
    public static string MediaFileName(WhatsAppMessage message, string mimeType)
    {
        // Parameters after a semicolon are dropped, so "audio/ogg; codecs=opus" still maps to
        // ".ogg"; an unlisted type gets no extension.
        var extension = mimeType.Split(';')[0].Trim() switch
        {
            "image/jpeg" => ".jpg",
            "image/png" => ".png",
            "image/webp" => ".webp",
            "application/pdf" => ".pdf",
            "audio/ogg" => ".ogg",
            "audio/mpeg" => ".mp3",
            "video/mp4" => ".mp4",
            _ => string.Empty
        };
        // The name uses the message timestamp in yyyyMMdd-HHmmss form, so two media messages in
        // the same second get the same name.
        return $"whatsapp-{message.Timestamp:yyyyMMdd-HHmmss}{extension}";
    }

    private async Task ApplyStatusAsync(WhatsAppStatusUpdate status, CancellationToken cancellationToken)
    {
        // A status may match a stored WhatsApp message, a communication log, both or neither; with
        // neither, nothing changes.
        var message = await _context.WhatsAppMessages.FirstOrDefaultAsync(m => m.ProviderMessageId == status.MessageId, cancellationToken);
        var log = await _context.CommunicationLogs.FirstOrDefaultAsync(l => l.ExternalReference == status.MessageId, cancellationToken);
        if (message == null && log == null) return;

        // Any status string not listed, including "sent", maps to Sent.
        var next = status.Status switch
        {
            "delivered" => DeliveryStatus.Delivered,
            "read" => DeliveryStatus.Read,
            "failed" => DeliveryStatus.Failed,
            _ => DeliveryStatus.Sent
        };

        if (message != null)
        {
            // Advance lets Failed replace any status, and any status replace Failed. Otherwise the
            // later of the two stages by enum order is kept, so a Delivered arriving after a Read
            // leaves Read.
            message.Status = Advance(message.Status, next);
            // The ??= keeps the first timestamp seen, so a repeated delivered or read status never
            // moves DeliveredAt or ReadAt.
            if (next == DeliveryStatus.Delivered) message.DeliveredAt ??= status.Timestamp;
            if (next == DeliveryStatus.Read)
            {
                // A read status also fills DeliveredAt when the delivered status never arrived or
                // comes later.
                message.DeliveredAt ??= status.Timestamp;
                message.ReadAt ??= status.Timestamp;
            }
            // Pricing and billing fields keep their previous values when this status does not
            // carry them.
            message.PricingCategory = status.PricingCategory ?? message.PricingCategory;
            message.IsBillable = status.Billable ?? message.IsBillable;
            if (next == DeliveryStatus.Failed)
            {
                message.ErrorCode = status.ErrorCode;
                message.ErrorMessage = status.ErrorMessage;
            }
        }

        if (log != null)
        {
            log.Status = Advance(log.Status, next);
            // The log records the same timestamps as the message but has no pricing fields.
            if (next is DeliveryStatus.Delivered or DeliveryStatus.Read) log.DeliveredAt ??= status.Timestamp;
            if (next == DeliveryStatus.Read) log.ReadAt ??= status.Timestamp;
            if (next == DeliveryStatus.Failed)
            {
                log.ErrorCode = status.ErrorCode;
                log.ErrorMessage = status.ErrorMessage;
            }
        }

        // 131042 is "Business eligibility payment issue": WhatsApp will not deliver until the
        // Meta payment method is fixed, which is worth surfacing on the connection status.
        if (status.ErrorCode == "131042" && await _clinic.GetAccountAsync(cancellationToken) is { } account)
            account.PaymentIssueAt = status.Timestamp;
    }

    /// <summary>Statuses can arrive out of order; the message only ever moves forward.</summary>
    private static DeliveryStatus Advance(DeliveryStatus current, DeliveryStatus next) =>
        next == DeliveryStatus.Failed || current == DeliveryStatus.Failed
            ? next
            : current >= next ? current : next;

    /// <summary>
    /// Contacts marked "remove" are skipped and existing contacts are never deleted here.
    /// </summary>
    private async Task ApplySyncedContactsAsync(IReadOnlyList<WhatsAppSyncedContact> synced, CancellationToken cancellationToken)
    {
        foreach (var contact in synced.Where(c => c.Action != "remove"))
        {
            // Only digits are kept, so spaces, dashes and a leading "+" disappear; a result
            // shorter than 8 digits, such as "12-34", is ignored.
            var phone = new string(contact.PhoneNumber.Where(char.IsDigit).ToArray());
            if (phone.Length < 8) continue;
            await _contacts.GetOrCreateAsync(phone, null, contact.FullName, null, cancellationToken: cancellationToken);
        }
    }

    private async Task ApplyAccountEventAsync(string field, WhatsAppAccountEvent accountEvent, CancellationToken cancellationToken)
    {
        // Without a stored account, account and quality events are dropped; the event is still
        // marked processed.
        if (await _clinic.GetAccountAsync(cancellationToken) is not { } account) return;
        // Upper-casing makes the event names below match whatever case the payload used.
        var eventName = accountEvent.Event?.ToUpperInvariant();

        if (field == "phone_number_quality_update")
        {
            // The limit tier is kept when the event omits it; a quality event with any other name
            // leaves the rating as it was.
            account.MessagingLimitTier = accountEvent.CurrentLimit ?? account.MessagingLimitTier;
            account.QualityRating = eventName switch { "FLAGGED" => "RED", "UNFLAGGED" => "GREEN", _ => account.QualityRating };
            return;
        }

        switch (eventName)
        {
            // These events disconnect the account, while the group below only restricts it.
            case "PARTNER_REMOVED" or "ACCOUNT_DELETED":
                account.Status = WhatsAppAccountStatus.Disconnected;
                account.LastError = "Meta removed Calnoto's access to this WhatsApp account.";
                break;
            case "DISABLED_UPDATE" or "ACCOUNT_RESTRICTION" or "ACCOUNT_VIOLATION" or "PHONE_NUMBER_REMOVED":
                account.Status = WhatsAppAccountStatus.Restricted;
                // The stored error falls back to the event name when no reason is given.
                account.LastError = accountEvent.Reason ?? eventName;
                break;
            case "VERIFIED_ACCOUNT":
                // Verification lifts only a restriction; a disconnected account stays
                // disconnected.
                if (account.Status == WhatsAppAccountStatus.Restricted) account.Status = WhatsAppAccountStatus.Connected;
                break;
        }
    }

    /// <summary>Templates can be paused or rewritten between the request and approval.</summary>
    private async Task ApplyTemplateStatusAsync(WhatsAppAccountEvent templateEvent, CancellationToken cancellationToken)
    {
        // Without both a template name and an event there is nothing to match or record.
        if (string.IsNullOrWhiteSpace(templateEvent.TemplateName) || string.IsNullOrWhiteSpace(templateEvent.Event)) return;
        // When the event carries no language, every matching template with that name is updated
        // regardless of its language.
        var language = WhatsAppMessageComposer.NormalizeLanguage(templateEvent.TemplateLanguage);
        // The language filter runs in memory after the query, comparing both sides through the
        // same NormalizeLanguage call.
        var matches = (await _context.CommunicationTemplates
                .Where(t => !t.IsDeleted && t.Type == CommunicationType.WhatsApp && t.ProviderTemplateName == templateEvent.TemplateName)
                .ToListAsync(cancellationToken))
            .Where(t => language == null || WhatsAppMessageComposer.NormalizeLanguage(t.Language) == language);
        foreach (var template in matches)
        {
            template.ProviderStatus = templateEvent.Event.ToUpperInvariant();
            // A reason of "NONE" is treated the same as no reason, so the stored reason is
            // cleared.
            template.ProviderStatusReason = templateEvent.Reason is null or "NONE" ? null : templateEvent.Reason;
            // An existing template id is never overwritten; it is only filled when missing.
            template.ProviderTemplateId ??= templateEvent.TemplateId;
            template.ProviderSyncedAt = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Whitespace is trimmed first, then leading and trailing punctuation, so " Yes! " becomes
    /// "yes".
    /// </summary>
    private static string Normalize(string? text) => (text ?? string.Empty).Trim().Trim('.', '!', '؟', '?').ToLowerInvariant();

    /// <summary>
    /// A word matches the whole text or a prefix followed by a colon, so "cancel: sorry" matches
    /// but "cancel please" does not; empty text never matches.
    /// </summary>
    private static bool Matches(string text, string[] words) =>
        text.Length > 0 && words.Any(word => text == word || text.StartsWith(word + ":", StringComparison.Ordinal));

    /// <summary>
    /// Each list holds English and Arabic forms. Because Normalize lower-cases the text, the
    /// English entries are written in lower case.
    /// </summary>
    private static readonly string[] OptOutWords = ["stop", "unsubscribe", "إيقاف", "ايقاف", "توقف", "إلغاء الاشتراك", "الغاء الاشتراك"];
    private static readonly string[] OptInWords = ["start", "subscribe", "ابدأ", "ابدا", "اشتراك"];
    private static readonly string[] ConfirmWords = ["confirm", "yes", "تأكيد", "تاكيد", "نعم", "أكد", "اكد"];
    private static readonly string[] CancelWords = ["cancel", "إلغاء", "الغاء", "إلغاء الموعد", "الغاء الموعد"];
    private static readonly string[] RescheduleWords = ["reschedule", "change", "تغيير", "تغيير الموعد", "تأجيل", "تاجيل"];
}
