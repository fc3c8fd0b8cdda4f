/*
 * Stores and reads portal message threads between one patient and the clinic through a single EF
 * Core context, and hides deleted messages by flagging them instead of removing rows. Staff list
 * conversations, open a thread, which marks the patient's messages read, and reply. The portal
 * reads its own thread, which marks clinic replies read, and the patient sends from there. A staff
 * reply queues a WhatsApp notice through PatientMessenger only when no earlier message to the
 * patient is still unread. Each public method catches exceptions and returns the exception message
 * as a failed OperationResult.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Messaging;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Secure conversations with the patient portal, kept apart from WhatsApp: the patient writes
/// while signed in to the portal, and staff read and answer the thread. A reply from the clinic
/// also alerts the patient with a WhatsApp templated notice.
/// </summary>
public class SecureMessagingService : ISecureMessagingService
{
    /// <summary>
    /// Shared by every read and write; entities loaded tracked in ReadThreadAsync and DeleteAsync
    /// are saved back through this same context.
    /// </summary>
    private readonly ServerDbContext _context;
    private readonly PatientMessenger _messenger;
    /// <summary>
    /// The tenant key and the configured public base URL together build the portal link sent in
    /// reply notices.
    /// </summary>
    private readonly ITenantAccessor _tenantAccessor;
    private readonly IOptions<TenantInvitationOptions> _options;

    /// <summary>Party ids for the patient and the clinic on a portal message.</summary>
    public const string PatientParty = "patient";
    /// <summary>
    /// Used as the recipient of patient messages and as the sender name when a staff user has no
    /// display name.
    /// </summary>
    public const string ClinicParty = "clinic";

    /// <summary>Longest message a patient, or a reply, may carry.</summary>
    public const int MaxBodyLength = 4000;

    public SecureMessagingService(
        ServerDbContext context,
        PatientMessenger messenger,
        ITenantAccessor tenantAccessor,
        IOptions<TenantInvitationOptions> options)
    {
        _context = context;
        _messenger = messenger;
        _tenantAccessor = tenantAccessor;
        _options = options;
    }

    /// <summary>
    /// Base query for every read: it drops deleted rows and rows with no patient, so the
    /// PatientId!.Value unwraps below always have a value.
    /// </summary>
    private IQueryable<SecureMessage> Messages => _context.Set<SecureMessage>()
        .Where(m => !m.IsDeleted && m.PatientId != null);

    public async Task<OperationResult<IEnumerable<SecureConversationDto>>> GetConversationsAsync(CancellationToken ct = default)
    {
        try
        {
            // Latest message time and unread count per patient come from one grouped read; the
            // last message itself comes from a second read of the rows since the oldest of those
            // times, matched back to the patients below.
            var last = await Messages.GroupBy(m => m.PatientId!.Value)
                .Select(g => new
                {
                    PatientId = g.Key,
                    LastAt = g.Max(m => m.SentAt),
                    Unread = g.Count(m => m.SenderId == PatientParty && m.ReadAt == null)
                })
                .OrderByDescending(t => t.LastAt)
                .Take(500)
                .ToListAsync(ct);
            var ids = last.Select(t => t.PatientId).ToList();
            // The oldest of the up to 500 latest times is a lower bound that every listed
            // conversation's last message meets. The second read may also pull older messages from
            // busier threads. For example, with latest times of 10:00 and 09:00, since is 09:00.
            // With no conversations, MaxValue makes the second read return nothing.
            var since = last.Count > 0 ? last.Min(t => t.LastAt) : DateTime.MaxValue;

            var lastMessages = await Messages
                .Where(m => ids.Contains(m.PatientId!.Value) && m.SentAt >= since)
                .Select(m => new { m.PatientId!.Value, m.SentAt, m.Body, m.SenderId })
                .ToListAsync(ct);
            // If two messages share the top SentAt, MaxBy keeps the first in list order, and the
            // query sets no order.
            var lastByPatient = lastMessages.GroupBy(m => m.Value).ToDictionary(
                g => g.Key,
                g => g.MaxBy(m => m.SentAt)!);

            // Name and code lookup for the listed patients only; a patient id with no row here is
            // dropped from the result below.
            var patients = await _context.Patients.AsNoTracking()
                .Where(p => ids.Contains(p.Id))
                .Select(p => new { p.Id, p.Name, p.Code })
                .ToDictionaryAsync(p => p.Id, ct);

            // A conversation is left out when its patient or last message was not found, so the
            // result can be shorter than the grouped list.
            var conversations = last
                .Where(t => patients.ContainsKey(t.PatientId) && lastByPatient.ContainsKey(t.PatientId))
                .Select(t => new SecureConversationDto
                {
                    PatientId = t.PatientId,
                    PatientName = patients[t.PatientId].Name,
                    PatientCode = patients[t.PatientId].Code,
                    LastMessageAt = t.LastAt,
                    LastMessage = lastByPatient[t.PatientId].Body,
                    LastFromPatient = lastByPatient[t.PatientId].SenderId == PatientParty,
                    UnreadCount = t.Unread
                })
                .OrderByDescending(t => t.LastMessageAt)
                .ToList();
            return OperationResult<IEnumerable<SecureConversationDto>>.Success(conversations);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<SecureConversationDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Staff view: opening the thread marks the patient's unread messages read.
    /// </summary>
    public Task<OperationResult<IEnumerable<SecureMessageDto>>> OpenConversationAsync(Guid patientId, CancellationToken ct = default)
        => ReadThreadAsync(patientId, markReadFrom: PatientParty, ct);

    /// <summary>
    /// Portal view: a null markReadFrom selects every message not sent by the patient, which are
    /// the clinic replies.
    /// </summary>
    public Task<OperationResult<IEnumerable<SecureMessageDto>>> GetPortalMessagesAsync(Guid patientId, CancellationToken ct = default)
        => ReadThreadAsync(patientId, markReadFrom: null, ct);

    private async Task<OperationResult<IEnumerable<SecureMessageDto>>> ReadThreadAsync(
        Guid patientId, string? markReadFrom, CancellationToken ct)
    {
        try
        {
            var messages = await Messages.Where(m => m.PatientId == patientId)
                .OrderBy(m => m.SentAt).ToListAsync(ct);
            // Staff opening a conversation mark the patient's messages read; the portal reading
            // its thread marks the clinic's replies read.
            var now = DateTime.UtcNow;
            // Only PatientParty selects patient-sent messages; any other value, null included,
            // selects messages from non-patient senders.
            var markRead = messages.Where(m => m.ReadAt == null
                && (markReadFrom == PatientParty ? m.SenderId == PatientParty : m.SenderId != PatientParty)).ToList();
            foreach (var message in markRead)
            {
                // All messages marked in one call share the same timestamp, and Status moves to
                // Read along with ReadAt.
                message.ReadAt = now;
                message.Status = MessageStatus.Read;
            }
            // The save is skipped when nothing was marked, so reopening a thread with nothing new
            // writes nothing.
            if (markRead.Count > 0)
                await _context.SaveChangesAsync(ct);
            // The returned list includes the messages just marked, so they carry their new ReadAt.
            return OperationResult<IEnumerable<SecureMessageDto>>.Success(messages.Select(Map).ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<SecureMessageDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<SecureMessageDto>> ReplyAsync(Guid userId, Guid patientId, string body, CancellationToken ct = default)
    {
        try
        {
            var problem = Validate(body);
            if (problem != null) return OperationResult<SecureMessageDto>.Failure(problem);
            var patient = await _context.Patients.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == patientId && !p.IsDeleted, ct);
            if (patient == null)
            {
                var notFound = new OperationResult<SecureMessageDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }
            // Query filters are ignored so the sender's name is found whatever global filters the
            // context applies. A missing or blank name falls back to ClinicParty.
            var staffName = await _context.AppUsers.IgnoreQueryFilters()
                .Where(u => u.Id == userId).Select(u => u.DisplayName).FirstOrDefaultAsync(ct);

            // The patient is alerted on WhatsApp only when no earlier reply is still unread.
            // Otherwise the portal already shows there is something new, and a second alert
            // would only be spam.
            var replyWaiting = await Messages.AnyAsync(
                m => m.PatientId == patientId && m.RecipientId == PatientParty && m.ReadAt == null, ct);

            var message = new SecureMessage
            {
                PatientId = patientId,
                SenderId = userId.ToString(),
                SenderName = string.IsNullOrWhiteSpace(staffName) ? ClinicParty : staffName,
                RecipientId = PatientParty,
                RecipientName = patient.Name,
                Body = body.Trim(),
                SentAt = DateTime.UtcNow
            };
            _context.Set<SecureMessage>().Add(message);
            // The reply is stored before the notice is queued, so if queuing throws, the caller
            // gets a failure even though the reply is already saved.
            await _context.SaveChangesAsync(ct);

            if (!replyWaiting)
            {
                var link = TenantInvitationLinks.PublicUrl(
                    _options.Value.PublicBaseUrl, $"/portal/{_tenantAccessor.CurrentTenantKey}");
                // The value builder adds PortalLink to the patient's usual template values,
                // filling the {PortalLink} placeholder in ReplyNoticeBodies.
                await _messenger.QueueAsync(patient, TemplateCategory.SecureMessageNotice, ReplyNoticeBodies,
                    (clinic, _) =>
                    {
                        var values = WhatsAppMessageComposer.PatientValues(patient, clinic);
                        values["PortalLink"] = link;
                        return values;
                    },
                    cancellationToken: ct);
                // Persists the queued notice, separately from the SaveChangesAsync that stored the
                // reply.
                await _messenger.SaveAsync(ct);
            }
            return OperationResult<SecureMessageDto>.Success(Map(message));
        }
        catch (Exception ex)
        {
            return OperationResult<SecureMessageDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<SecureMessageDto>> SendFromPatientAsync(Guid patientId, string body, CancellationToken ct = default)
    {
        try
        {
            var problem = Validate(body);
            if (problem != null) return OperationResult<SecureMessageDto>.Failure(problem);
            var patient = await _context.Patients.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == patientId && !p.IsDeleted, ct);
            if (patient == null)
            {
                var notFound = new OperationResult<SecureMessageDto>();
                notFound.AddNotFoundError("Patient");
                return notFound;
            }

            // A patient message triggers no notice to staff; it only shows up as unread in
            // GetConversationsAsync.
            var message = new SecureMessage
            {
                PatientId = patientId,
                SenderId = PatientParty,
                SenderName = patient.Name,
                RecipientId = ClinicParty,
                RecipientName = ClinicParty,
                Body = body.Trim(),
                SentAt = DateTime.UtcNow
            };
            _context.Set<SecureMessage>().Add(message);
            await _context.SaveChangesAsync(ct);
            return OperationResult<SecureMessageDto>.Success(Map(message));
        }
        catch (Exception ex)
        {
            return OperationResult<SecureMessageDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The delete only sets IsDeleted. A message already flagged returns not-found, so a repeated
    /// delete fails rather than succeeding twice.
    /// </summary>
    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var message = await _context.Set<SecureMessage>().FindAsync(new object[] { id }, ct);
            if (message == null || message.IsDeleted)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("SecureMessage");
                return notFound;
            }
            message.IsDeleted = true;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A null body also hits the first check. Length is measured after trimming, matching the
    /// stored Body, so 4000 characters of text wrapped in spaces still pass.
    /// </summary>
    private static string? Validate(string body)
    {
        if (string.IsNullOrWhiteSpace(body)) return "Write a message first";
        if (body.Trim().Length > MaxBodyLength) return "The message is too long";
        return null;
    }

    /// <summary>
    /// A message with no patient maps to Guid.Empty, and FromPatient is true only when the sender
    /// id is PatientParty.
    /// </summary>
    private static SecureMessageDto Map(SecureMessage m) => new()
    {
        Id = m.Id,
        PatientId = m.PatientId ?? Guid.Empty,
        FromPatient = m.SenderId == PatientParty,
        SenderName = m.SenderName,
        Body = m.Body,
        SentAt = m.SentAt,
        ReadAt = m.ReadAt
    };

    /// <summary>The reply notice wording, in the patient's language.</summary>
    private static readonly Dictionary<string, string> ReplyNoticeBodies = new()
    {
        ["en"] = "{ClinicName} has replied to your message. Read it at {PortalLink}",
        ["ar"] = "ردّت {ClinicName} على رسالتك. اقرأ الرد من {PortalLink}"
    };
}
