/*
 * Stores and sends clinic messages through one EF Core context. It keeps communication templates
 * (deleted ones are only flagged), records each outgoing message as a CommunicationLog, and queues
 * ScheduledCommunication rows that a later pass sends. SendFromTemplateAsync fills a template's
 * placeholders and hands off to SendMessageAsync. SendMessageAsync sends WhatsApp messages through
 * the outbox when both WhatsApp dependencies were supplied; other types are only logged.
 * ProcessScheduledMessagesAsync picks due rows and sends them through SendFromTemplateAsync. Every
 * method shares the same context and change tracker, which is why SendBulkAsync detaches leftover
 * changes after a failed message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;

namespace ValmeRex.Services.Implementations;

public class CommunicationService : ICommunicationService
{
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Both WhatsApp fields are set only by the three-argument constructor. Sending treats WhatsApp
    /// as available only when both are non-null; otherwise WhatsApp messages take the plain logging
    /// path.
    /// </summary>
    private readonly WhatsAppClinicContext? _whatsApp;
    private readonly WhatsAppOutbox? _whatsAppOutbox;

    /// <summary>
    /// Built this way, the WhatsApp fields stay null, so every message type, WhatsApp included, is
    /// only logged and marked Sent.
    /// </summary>
    public CommunicationService(ClinicDbContext context)
    {
        _context = context;
    }

    public CommunicationService(ClinicDbContext context, WhatsAppClinicContext whatsApp,
        WhatsAppOutbox whatsAppOutbox)
        : this(context)
    {
        _whatsApp = whatsApp;
        _whatsAppOutbox = whatsAppOutbox;
    }

    /// <summary>
    /// A filter string that is not a name of its enum is ignored rather than rejected, so an
    /// unknown type returns templates of every type. Soft-deleted templates are always left out.
    /// </summary>
    public async Task<List<CommunicationTemplateDto>> GetTemplatesAsync(string? type = null, string? category = null, bool? isActive = null)
    {
        var query = _context.Set<CommunicationTemplate>()
            .Where(t => !t.IsDeleted);

        if (!string.IsNullOrWhiteSpace(type) && Enum.TryParse<CommunicationType>(type, out var typeEnum))
            query = query.Where(t => t.Type == typeEnum);

        if (!string.IsNullOrWhiteSpace(category) && Enum.TryParse<TemplateCategory>(category, out var categoryEnum))
            query = query.Where(t => t.Category == categoryEnum);

        if (isActive.HasValue)
            query = query.Where(t => t.IsActive == isActive.Value);

        return await query
            .Select(t => new CommunicationTemplateDto
            {
                Id = t.Id,
                Name = t.Name,
                Type = t.Type.ToString(),
                Category = t.Category.ToString(),
                Subject = t.Subject,
                Body = t.Body,
                IsActive = t.IsActive,
                IsDefault = t.IsDefault,
                Language = t.Language
            })
            .OrderBy(t => t.Category)
            .ThenBy(t => t.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Unlike the list query, this has no IsDeleted filter, so a soft-deleted template is still
    /// returned by its id. Returns null when no row has the id.
    /// </summary>
    public async Task<CommunicationTemplateDto?> GetTemplateByIdAsync(Guid id)
    {
        return await _context.Set<CommunicationTemplate>()
            .Where(t => t.Id == id)
            .Select(t => new CommunicationTemplateDto
            {
                Id = t.Id,
                Name = t.Name,
                Type = t.Type.ToString(),
                Category = t.Category.ToString(),
                Subject = t.Subject,
                Body = t.Body,
                IsActive = t.IsActive,
                IsDefault = t.IsDefault,
                Language = t.Language
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// A Type that does not parse is stored as SMS, and a Category that does not parse is stored as
    /// Other. The returned dto is the caller's object with only Id filled in, so it still carries
    /// the original strings. A category of "Misc" that is not a TemplateCategory name is saved as
    /// Other but comes back as "Misc".
    /// </summary>
    public async Task<CommunicationTemplateDto> CreateTemplateAsync(CommunicationTemplateDto dto)
    {
        var template = new CommunicationTemplate
        {
            Id = Guid.NewGuid(),
            Name = dto.Name,
            Type = Enum.TryParse<CommunicationType>(dto.Type, out var type) ? type : CommunicationType.SMS,
            Category = Enum.TryParse<TemplateCategory>(dto.Category, out var cat) ? cat : TemplateCategory.Other,
            Subject = dto.Subject,
            Body = dto.Body,
            IsActive = dto.IsActive,
            IsDefault = dto.IsDefault,
            Language = dto.Language
        };

        _context.Set<CommunicationTemplate>().Add(template);
        await _context.SaveChangesAsync();

        dto.Id = template.Id;
        return dto;
    }

    /// <summary>
    /// FindAsync also finds soft-deleted rows, so this can edit a deleted template without
    /// restoring it. Every field is overwritten with the same SMS and Other fallbacks as creation.
    /// The caller's dto is returned unchanged.
    /// </summary>
    public async Task<CommunicationTemplateDto> UpdateTemplateAsync(CommunicationTemplateDto dto)
    {
        var template = await _context.Set<CommunicationTemplate>().FindAsync(dto.Id);
        if (template == null)
            throw new InvalidOperationException("Template not found");

        template.Name = dto.Name;
        template.Type = Enum.TryParse<CommunicationType>(dto.Type, out var type) ? type : CommunicationType.SMS;
        template.Category = Enum.TryParse<TemplateCategory>(dto.Category, out var cat) ? cat : TemplateCategory.Other;
        template.Subject = dto.Subject;
        template.Body = dto.Body;
        template.IsActive = dto.IsActive;
        template.IsDefault = dto.IsDefault;
        template.Language = dto.Language;
        template.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return dto;
    }

    /// <summary>
    /// Marks the row deleted instead of removing it. The result is false only when no row has the
    /// id; deleting an already deleted template returns true again.
    /// </summary>
    public async Task<bool> DeleteTemplateAsync(Guid id)
    {
        var template = await _context.Set<CommunicationTemplate>().FindAsync(id);
        if (template == null)
            return false;

        template.IsDeleted = true;
        template.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Without a language, every candidate ranks equally, so the oldest matching default template
    /// is chosen.
    /// </summary>
    public Task<CommunicationTemplateDto?> GetDefaultTemplateAsync(string category, string type)
        => GetDefaultTemplateAsync(category, type, null);

    /// <summary>
    /// Picks the default template, preferring one in the patient's language; among equal
    /// candidates the oldest one wins.
    /// </summary>
    private async Task<CommunicationTemplateDto?> GetDefaultTemplateAsync(string category, string type, string? language)
    {
        // Category and type arrive as enum names. If either fails to parse, the lookup returns
        // null instead of throwing.
        if (!Enum.TryParse<TemplateCategory>(category, out var categoryEnum) ||
            !Enum.TryParse<CommunicationType>(type, out var typeEnum))
            return null;

        // Blank input counts as no preference. Otherwise the value is trimmed and lower-cased to
        // match the lower-cased column, so " EN " matches a template whose Language is "en" or
        // "En".
        language = string.IsNullOrWhiteSpace(language) ? null : language.Trim().ToLowerInvariant();

        // Only active, non-deleted templates flagged IsDefault qualify. A language match ranks 0
        // and anything else ranks 1, so when no template is in the patient's language the oldest
        // default in any language still wins rather than returning null.
        return await _context.Set<CommunicationTemplate>()
            .Where(t => t.Category == categoryEnum &&
                       t.Type == typeEnum &&
                       t.IsDefault &&
                       t.IsActive &&
                       !t.IsDeleted)
            .OrderBy(t => language != null && t.Language.ToLower() == language ? 0 : 1)
            .ThenBy(t => t.CreatedAt)
            .Select(t => new CommunicationTemplateDto
            {
                Id = t.Id,
                Name = t.Name,
                Type = t.Type.ToString(),
                Category = t.Category.ToString(),
                Subject = t.Subject,
                Body = t.Body,
                IsActive = t.IsActive,
                IsDefault = t.IsDefault,
                Language = t.Language
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// The WhatsApp branch runs only when Type parses to WhatsApp and both outbox dependencies
    /// exist. A WhatsApp message sent through a service built with the one-argument constructor
    /// falls through to the logging path below.
    /// </summary>
    public async Task<CommunicationLogDto> SendMessageAsync(SendMessageDto dto, Guid? userId = null)
    {
        // WhatsApp messages go through the outbox when it is available.
        if (Enum.TryParse<CommunicationType>(dto.Type, out var messageType)
            && messageType == CommunicationType.WhatsApp
            && _whatsApp != null && _whatsAppOutbox != null)
            return await SendWhatsAppAsync(dto, userId, _whatsApp, _whatsAppOutbox);

        // SentAt is local time (DateTime.Now), which the statistics compare with DateTime.Today.
        // ModifiedAt is UTC. An unparseable Type is logged as SMS.
        var log = new CommunicationLog
        {
            Id = Guid.NewGuid(),
            PatientId = dto.PatientId,
            RecipientName = dto.RecipientName,
            RecipientContact = dto.RecipientContact,
            Type = Enum.TryParse<CommunicationType>(dto.Type, out var type) ? type : CommunicationType.SMS,
            TemplateId = dto.TemplateId,
            Subject = dto.Subject,
            Body = dto.Body,
            SentAt = DateTime.Now,
            Status = DeliveryStatus.Pending,
            SentByUserId = userId
        };

        // The row is first committed as Pending and then updated to Sent in a second save. If that
        // second save throws, the committed row stays Pending.
        _context.Set<CommunicationLog>().Add(log);
        await _context.SaveChangesAsync();

        // Other message types are only logged and marked as sent.
        log.Status = DeliveryStatus.Sent;
        log.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        // The returned dto carries no PatientName, TemplateName or ErrorMessage; only the log
        // queries fill those.
        return new CommunicationLogDto
        {
            Id = log.Id,
            PatientId = log.PatientId,
            RecipientName = log.RecipientName,
            RecipientContact = log.RecipientContact,
            Type = log.Type.ToString(),
            TemplateId = log.TemplateId,
            Subject = log.Subject,
            Body = log.Body,
            SentAt = log.SentAt,
            Status = log.Status.ToString()
        };
    }

    /// <summary>
    /// Builds the outbound message, saves, and then tries delivery only when no blocking reason was
    /// found. Problems found beforehand end up as a FailureReason on the queued log instead of an
    /// exception.
    /// </summary>
    private async Task<CommunicationLogDto> SendWhatsAppAsync(
        SendMessageDto dto, Guid? userId, WhatsAppClinicContext whatsApp, WhatsAppOutbox outbox)
    {
        // The clinic may be null; its CountryCode, if any, is passed to the number conversion. A
        // null recipient means the contact could not be turned into a usable WhatsApp number,
        // which becomes the failure text below when the account check passes.
        var clinic = await whatsApp.GetClinicAsync();
        var recipient = WhatsAppPhoneNumbers.ToInternational(dto.RecipientContact, clinic?.CountryCode);

        // Failures known before sending are recorded on the log instead of being sent.
        var failure = await whatsApp.GetBlockingReasonAsync(requireAccount: true)
                      ?? (recipient == null
                          ? "The patient has no phone number that WhatsApp can use."
                          : null);

        // The template is read without tracking. A TemplateId that matches no row gives a null
        // template, and the message category then falls back to Other.
        var template = dto.TemplateId.HasValue
            ? await _context.CommunicationTemplates.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == dto.TemplateId.Value)
            : null;

        // Patient values for the template placeholders.
        var values = new Dictionary<string, string?>(StringComparer.Ordinal);
        // Placeholder values are filled only when both the clinic and the patient row are found.
        // Otherwise the empty ordinal, case-sensitive dictionary is passed on.
        if (clinic != null && dto.PatientId.HasValue)
        {
            var patient = await _context.Patients.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == dto.PatientId.Value);
            if (patient != null)
                values = WhatsAppMessageComposer.PatientValues(patient, clinic);
        }

        // When conversion failed, the raw contact is kept as Recipient so the log shows what was
        // entered. The returned log is the object whose Status and ErrorMessage the outbox later
        // updates.
        var log = outbox.Enqueue(new WhatsAppOutboundMessage
        {
            PatientId = dto.PatientId,
            RecipientName = dto.RecipientName,
            Recipient = recipient ?? dto.RecipientContact,
            Template = template,
            Body = dto.Body,
            Values = values,
            Category = template?.Category ?? TemplateCategory.Other,
            SentByUserId = userId,
            FailureReason = failure
        });

        // The save comes before any send attempt. A message with a failure reason is saved but
        // never passed to TrySendAsync.
        await _context.SaveChangesAsync();

        // Sent only after the log is saved.
        if (failure == null)
            await outbox.TrySendAsync(log);

        // Status and ErrorMessage reflect whatever TrySendAsync left on the log, so a delivery
        // error shows up here.
        return new CommunicationLogDto
        {
            Id = log.Id,
            PatientId = log.PatientId,
            RecipientName = log.RecipientName,
            RecipientContact = log.RecipientContact,
            Type = log.Type.ToString(),
            TemplateId = log.TemplateId,
            Subject = log.Subject,
            Body = log.Body,
            SentAt = log.SentAt,
            Status = log.Status.ToString(),
            ErrorMessage = log.ErrorMessage
        };
    }

    /// <summary>
    /// FindAsync does not check IsDeleted or IsActive, so a deleted or inactive template can still
    /// be sent. A missing template or patient throws InvalidOperationException.
    /// </summary>
    public async Task<CommunicationLogDto> SendFromTemplateAsync(Guid templateId, Guid patientId, Dictionary<string, string>? placeholders = null, Guid? userId = null)
    {
        var template = await _context.Set<CommunicationTemplate>().FindAsync(templateId);
        if (template == null)
            throw new InvalidOperationException("Template not found");

        var patient = await _context.Set<Patient>().FindAsync(patientId);
        if (patient == null)
            throw new InvalidOperationException("Patient not found");

        // Replace placeholders
        var body = template.Body;
        var subject = template.Subject;

        // The caller's dictionary is changed in place, and these three keys overwrite any caller
        // values under the same names. PatientFirstName receives the full Name. A missing phone
        // becomes an empty string, so its placeholder is removed rather than left in the text.
        placeholders ??= new Dictionary<string, string>();
        placeholders["PatientName"] = patient.Name;
        placeholders["PatientFirstName"] = patient.Name;
        placeholders["PatientPhone"] = patient.Phone01 ?? "";

        foreach (var ph in placeholders)
        {
            // The interpolated key becomes "{PatientName}", matched exactly and case-sensitively.
            // For a patient named "Ana Silva", "Hello {PatientName}" becomes "Hello Ana Silva".
            // Unknown placeholders stay in the text.
            body = body.Replace($"{{{ph.Key}}}", ph.Value);
            if (subject != null)
                subject = subject.Replace($"{{{ph.Key}}}", ph.Value);
        }

        // Email messages get an empty contact, because no email address is looked up. Every other
        // type uses Phone01 or an empty string. Type is passed as the enum name so
        // SendMessageAsync parses it back.
        var dto = new SendMessageDto
        {
            PatientId = patientId,
            RecipientName = patient.Name,
            RecipientContact = template.Type == CommunicationType.Email ? "" : patient.Phone01 ?? "",
            Type = template.Type.ToString(),
            TemplateId = templateId,
            Subject = subject,
            Body = body
        };

        return await SendMessageAsync(dto, userId);
    }

    /// <summary>
    /// A message that throws is not sent; its place in the result holds an entry with status Failed
    /// and the error text.
    /// </summary>
    public async Task<List<CommunicationLogDto>> SendBulkAsync(List<SendMessageDto> messages, Guid? userId = null)
    {
        // Results keep the input order, one entry per message. Messages sent before a failure are
        // already saved and are not undone.
        var results = new List<CommunicationLogDto>();
        foreach (var msg in messages)
        {
            try
            {
                var result = await SendMessageAsync(msg, userId);
                results.Add(result);
            }
            catch (Exception ex)
            {
                // Drop the failed message's unsaved changes so later saves are not affected.
                foreach (var entry in _context.ChangeTracker.Entries()
                             .Where(e => e.State != EntityState.Unchanged && e.State != EntityState.Detached)
                             .ToList())
                    entry.State = EntityState.Detached;

                // The failure entry leaves Id and SentAt unset and copies the caller's raw Type
                // string, because no log row exists for it.
                results.Add(new CommunicationLogDto
                {
                    PatientId = msg.PatientId,
                    RecipientName = msg.RecipientName,
                    RecipientContact = msg.RecipientContact,
                    Type = msg.Type,
                    TemplateId = msg.TemplateId,
                    Subject = msg.Subject,
                    Body = msg.Body,
                    Status = DeliveryStatus.Failed.ToString(),
                    ErrorMessage = ex.Message
                });
                // Continue with other messages
            }
        }
        return results;
    }

    /// <summary>
    /// Each filter is optional, and a type or status that does not parse is ignored. fromDate is
    /// used as given, while toDate passes through DateRanges.EndOfDay before comparison. Results
    /// are newest first.
    /// </summary>
    public async Task<List<CommunicationLogDto>> GetLogsAsync(Guid? patientId = null, string? type = null, string? status = null, DateTime? fromDate = null, DateTime? toDate = null)
    {
        var query = _context.Set<CommunicationLog>()
            .Include(l => l.Patient)
            .Include(l => l.Template)
            .Include(l => l.SentByUser)
            .Where(l => !l.IsDeleted);

        if (patientId.HasValue)
            query = query.Where(l => l.PatientId == patientId.Value);

        if (!string.IsNullOrWhiteSpace(type) && Enum.TryParse<CommunicationType>(type, out var typeEnum))
            query = query.Where(l => l.Type == typeEnum);

        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<DeliveryStatus>(status, out var statusEnum))
            query = query.Where(l => l.Status == statusEnum);

        if (fromDate.HasValue)
            query = query.Where(l => l.SentAt >= fromDate.Value);

        if (toDate.HasValue)
            query = query.Where(l => l.SentAt <= DateRanges.EndOfDay(toDate.Value));

        return await query
            .Select(l => new CommunicationLogDto
            {
                Id = l.Id,
                PatientId = l.PatientId,
                PatientName = l.Patient != null ? l.Patient.Name : null,
                RecipientName = l.RecipientName,
                RecipientContact = l.RecipientContact,
                Type = l.Type.ToString(),
                TemplateId = l.TemplateId,
                TemplateName = l.Template != null ? l.Template.Name : null,
                Subject = l.Subject,
                Body = l.Body,
                SentAt = l.SentAt,
                Status = l.Status.ToString(),
                ErrorMessage = l.ErrorMessage,
                DeliveredAt = l.DeliveredAt,
                ReadAt = l.ReadAt,
                SentByUserName = l.SentByUser != null ? l.SentByUser.DisplayName : null
            })
            .OrderByDescending(l => l.SentAt)
            .ToListAsync();
    }

    /// <summary>
    /// No IsDeleted filter is applied, so soft-deleted logs are still returned by id. Returns null
    /// when the id is absent.
    /// </summary>
    public async Task<CommunicationLogDto?> GetLogByIdAsync(Guid id)
    {
        return await _context.Set<CommunicationLog>()
            .Include(l => l.Patient)
            .Include(l => l.Template)
            .Include(l => l.SentByUser)
            .Where(l => l.Id == id)
            .Select(l => new CommunicationLogDto
            {
                Id = l.Id,
                PatientId = l.PatientId,
                PatientName = l.Patient != null ? l.Patient.Name : null,
                RecipientName = l.RecipientName,
                RecipientContact = l.RecipientContact,
                Type = l.Type.ToString(),
                TemplateId = l.TemplateId,
                TemplateName = l.Template != null ? l.Template.Name : null,
                Subject = l.Subject,
                Body = l.Body,
                SentAt = l.SentAt,
                Status = l.Status.ToString(),
                ErrorMessage = l.ErrorMessage,
                DeliveredAt = l.DeliveredAt,
                ReadAt = l.ReadAt,
                SentByUserName = l.SentByUser != null ? l.SentByUser.DisplayName : null
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Soft-deleted rows are left out. A status that does not parse returns all statuses. Results
    /// are soonest first.
    /// </summary>
    public async Task<List<ScheduledCommunicationDto>> GetScheduledAsync(string? status = null)
    {
        var query = _context.Set<ScheduledCommunication>()
            .Include(s => s.Patient)
            .Include(s => s.Template)
            .Where(s => !s.IsDeleted);

        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<ScheduledStatus>(status, out var statusEnum))
            query = query.Where(s => s.Status == statusEnum);

        return await query
            .Select(s => new ScheduledCommunicationDto
            {
                Id = s.Id,
                PatientId = s.PatientId,
                PatientName = s.Patient != null ? s.Patient.Name : null,
                TemplateId = s.TemplateId,
                TemplateName = s.Template != null ? s.Template.Name : null,
                ScheduledAt = s.ScheduledAt,
                BookingId = s.BookingId,
                InvoiceId = s.InvoiceId,
                Type = s.Type.ToString(),
                Status = s.Status.ToString(),
                Attempts = s.Attempts,
                LastAttemptAt = s.LastAttemptAt,
                LastError = s.LastError
            })
            .OrderBy(s => s.ScheduledAt)
            .ToListAsync();
    }

    /// <summary>
    /// The row always starts as Pending, whatever dto.Status says, and an unparseable Type becomes
    /// SMS. Only Id is written back to the returned dto.
    /// </summary>
    public async Task<ScheduledCommunicationDto> ScheduleMessageAsync(ScheduledCommunicationDto dto)
    {
        var scheduled = new ScheduledCommunication
        {
            Id = Guid.NewGuid(),
            PatientId = dto.PatientId,
            TemplateId = dto.TemplateId,
            ScheduledAt = dto.ScheduledAt,
            BookingId = dto.BookingId,
            InvoiceId = dto.InvoiceId,
            Type = Enum.TryParse<CommunicationType>(dto.Type, out var type) ? type : CommunicationType.SMS,
            Status = ScheduledStatus.Pending
        };

        _context.Set<ScheduledCommunication>().Add(scheduled);
        await _context.SaveChangesAsync();

        dto.Id = scheduled.Id;
        return dto;
    }

    /// <summary>
    /// Sets Cancelled whatever the current status is, including Completed or Failed. Returns false
    /// only when no row has the id.
    /// </summary>
    public async Task<bool> CancelScheduledAsync(Guid id)
    {
        var scheduled = await _context.Set<ScheduledCommunication>().FindAsync(id);
        if (scheduled == null)
            return false;

        scheduled.Status = ScheduledStatus.Cancelled;
        scheduled.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Each due row is handled and saved on its own, so one failure does not stop the rest of the
    /// batch.
    /// </summary>
    public async Task ProcessScheduledMessagesAsync()
    {
        // Due means Pending with ScheduledAt at or before the local current time. Rows marked
        // deleted are not excluded here.
        var pending = await _context.Set<ScheduledCommunication>()
            .Include(s => s.Template)
            .Where(s => s.Status == ScheduledStatus.Pending && s.ScheduledAt <= DateTime.Now)
            .ToListAsync();

        foreach (var scheduled in pending)
        {
            try
            {
                // Saving Processing and the incremented attempt count before sending means the
                // attempt is counted even when the send then throws.
                scheduled.Status = ScheduledStatus.Processing;
                scheduled.Attempts++;
                scheduled.LastAttemptAt = DateTime.Now;
                await _context.SaveChangesAsync();

                // When the template navigation is null, nothing is sent but the row is still
                // marked Completed.
                if (scheduled.Template != null)
                {
                    // Only template and patient are passed, so BookingId, InvoiceId and the row's
                    // own Type play no part in the send; the type comes from the template.
                    await SendFromTemplateAsync(scheduled.TemplateId, scheduled.PatientId);
                }

                scheduled.Status = ScheduledStatus.Completed;
            }
            catch (Exception ex)
            {
                // Failures retry on later runs until three attempts. The first and second failures
                // return the row to Pending, and the third sets Failed. The message of the last
                // exception is kept.
                scheduled.Status = scheduled.Attempts >= 3 ? ScheduledStatus.Failed : ScheduledStatus.Pending;
                scheduled.LastError = ex.Message;
            }

            scheduled.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Matching logs are loaded into memory and then counted there.
    /// </summary>
    public async Task<CommunicationStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null)
    {
        var query = _context.Set<CommunicationLog>().Where(l => !l.IsDeleted);

        if (fromDate.HasValue)
            query = query.Where(l => l.SentAt >= fromDate.Value);

        if (toDate.HasValue)
            query = query.Where(l => l.SentAt <= DateRanges.EndOfDay(toDate.Value));

        var logs = await query.ToListAsync();

        // Counts every Pending scheduled row, ignoring the date range and the IsDeleted flag.
        var scheduledCount = await _context.Set<ScheduledCommunication>()
            .CountAsync(s => s.Status == ScheduledStatus.Pending);

        // TodaySent counts only logs within the filtered range, so a range that excludes today
        // gives 0.
        var today = DateTime.Today;
        var todaySent = logs.Count(l => l.SentAt.Date == today);

        // Delivered counts Delivered and Read, and Failed counts Failed and Bounced. DeliveryRate
        // also counts Sent and is cast to decimal before dividing, which avoids integer division.
        // With 10 logs of which 6 are Sent, 2 Delivered and 1 Read, it is 9/10*100 = 90. It is 0
        // when there are no logs. ByCategory is always empty.
        return new CommunicationStatisticsDto
        {
            TotalSent = logs.Count,
            TotalDelivered = logs.Count(l => l.Status == DeliveryStatus.Delivered || l.Status == DeliveryStatus.Read),
            TotalFailed = logs.Count(l => l.Status == DeliveryStatus.Failed || l.Status == DeliveryStatus.Bounced),
            TotalScheduled = scheduledCount,
            TodaySent = todaySent,
            DeliveryRate = logs.Any() ? (decimal)logs.Count(l => l.Status == DeliveryStatus.Delivered || l.Status == DeliveryStatus.Read || l.Status == DeliveryStatus.Sent) / logs.Count * 100 : 0,
            ByType = logs.GroupBy(l => l.Type.ToString()).ToDictionary(g => g.Key, g => g.Count()),
            ByCategory = new Dictionary<string, int>()
        };
    }

    /// <summary>
    /// Returns without doing anything when the booking or its patient is missing, when no default
    /// SMS AppointmentReminder template exists, or when the reminder time has passed.
    /// </summary>
    public async Task ScheduleAppointmentReminderAsync(Guid bookingId, int hoursBeforeAppointment = 24)
    {
        var booking = await _context.Set<Booking>()
            .Include(b => b.Patient)
            .FirstOrDefaultAsync(b => b.Id == bookingId);

        if (booking?.Patient == null)
            return;

        // Get the default appointment reminder template
        var patientLanguage = await GetPreferredLanguageAsync(booking.Patient.Id);
        // Uses the patient's preferred language; the lookup falls back to the oldest default
        // template in any language.
        var template = await GetDefaultTemplateAsync("AppointmentReminder", "SMS", patientLanguage);
        if (template == null)
            return; // No default template configured

        var appointmentDate = booking.Date;
        // Counts back from the booking date and time: a 10:00 booking with the default 24 gives
        // 10:00 the day before.
        var scheduledAt = appointmentDate.AddHours(-hoursBeforeAppointment);

        // Don't schedule if the scheduled time has already passed
        if (scheduledAt <= DateTime.Now)
            return;

        var scheduled = new ScheduledCommunicationDto
        {
            PatientId = booking.PatientId ?? Guid.Empty,
            TemplateId = template.Id,
            ScheduledAt = scheduledAt,
            BookingId = bookingId,
            Type = "SMS",
            Status = "Pending"
        };

        await ScheduleMessageAsync(scheduled);
    }

    /// <summary>
    /// Requires both a patient and a DueDate. Like the appointment reminder, it returns without
    /// doing anything when no default SMS PaymentReminder template exists or when the time has
    /// passed.
    /// </summary>
    public async Task SchedulePaymentReminderAsync(Guid invoiceId)
    {
        var invoice = await _context.Set<Invoice>()
            .Include(i => i.Patient)
            .FirstOrDefaultAsync(i => i.Id == invoiceId);

        if (invoice?.Patient == null || !invoice.DueDate.HasValue)
            return;

        // Get the default payment reminder template
        var patientLanguage = await GetPreferredLanguageAsync(invoice.PatientId);
        var template = await GetDefaultTemplateAsync("PaymentReminder", "SMS", patientLanguage);
        if (template == null)
            return; // No default template configured

        var dueDate = invoice.DueDate.Value;
        // The time of day of DueDate is kept; only three days are subtracted.
        var scheduledAt = dueDate.AddDays(-3); // 3 days before due date

        // Don't schedule if the scheduled time has already passed
        if (scheduledAt <= DateTime.Now)
            return;

        var scheduled = new ScheduledCommunicationDto
        {
            PatientId = invoice.PatientId,
            TemplateId = template.Id,
            ScheduledAt = scheduledAt,
            InvoiceId = invoiceId,
            Type = "SMS",
            Status = "Pending"
        };

        await ScheduleMessageAsync(scheduled);
    }

    /// <summary>
    /// Returns the PreferredLanguage of a preference row for the patient, or null when there is
    /// none. The result feeds the language ranking of the default template lookup.
    /// </summary>
    private Task<string?> GetPreferredLanguageAsync(Guid patientId)
    {
        return _context.Set<PatientCommunicationPreference>()
            .Where(p => p.PatientId == patientId)
            .Select(p => p.PreferredLanguage)
            .FirstOrDefaultAsync();
    }
}
