/*
 * Manages patient recall reminders for the current clinic tenant. It lists recalls and examination
 * follow-ups that are coming due, changes a recall's status, summarizes patient retention and runs
 * a recall pass. RunNowAsync takes a fixed order: seed a dental campaign when no campaign exists,
 * generate recalls for each active campaign through RecallPlanner, settle the outcome of recalls
 * already sent, then queue new messages through PatientMessenger and save both the context and the
 * messenger. Every method works on the same ServerDbContext: read paths use AsNoTracking, while
 * update paths load tracked entities so that SaveChangesAsync persists the changes. Each public
 * method catches any exception and returns its message as a failed OperationResult.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Messaging;
using ValmeRex.Services.WhatsApp;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class RecallService : IRecallService
{
    /// <summary>
    /// A recall that is still Sent and whose SentDate is more than 30 days before the current UTC
    /// time, with no booking created since, is settled as NoResponse by RecordOutcomesAsync.
    /// </summary>
    private static readonly TimeSpan ResponseWindow = TimeSpan.FromDays(30);

    /// <summary>
    /// Fallback bodies keyed by language code, used only when the campaign has no MessageTemplate.
    /// The braced placeholders are not filled in this class.
    /// </summary>
    private static readonly Dictionary<string, string> DefaultBodies = new()
    {
        ["en"] = "Hello {PatientFirstName}, it's time for your check-up at {ClinicName}. Reply or call us to book a visit.",
        ["ar"] = "مرحباً {PatientFirstName}، حان موعد فحصك الدوري في {ClinicName}. تواصل معنا لحجز موعد.",
    };

    private readonly ServerDbContext _context;
    private readonly ITenantAccessor _tenant;
    private readonly PatientMessenger _messenger;
    private readonly ISmsSender _sms;

    public RecallService(ServerDbContext context, ITenantAccessor tenant,
        PatientMessenger messenger, ISmsSender smsSender)
    {
        _context = context;
        _tenant = tenant;
        _messenger = messenger;
        _sms = smsSender;
    }

    /// <summary>
    /// Returns open recalls (Scheduled, Sent or NoResponse) due on or before today plus daysAhead.
    /// There is no lower bound, so overdue recalls are included. daysAhead is clamped to 0..365:
    /// 400 becomes 365, and -5 becomes 0, which means due today or earlier. The result holds at
    /// most the 500 earliest-due recalls.
    /// </summary>
    public async Task<OperationResult<List<RecallDueDto>>> GetDueAsync(int daysAhead = 14,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var today = DateTime.Today;
            var until = today.AddDays(Math.Clamp(daysAhead, 0, 365));

            var recalls = await _context.PatientRecalls
                .AsNoTracking().Include(r => r.Patient).Include(r => r.RecallCampaign)
                .Where(r => !r.IsDeleted && r.DueDate <= until &&
                    (r.Status == RecallStatus.Scheduled || r.Status == RecallStatus.Sent ||
                     r.Status == RecallStatus.NoResponse))
                .OrderBy(r => r.DueDate).Take(500)
                .ToListAsync(cancellationToken);

            // lastVisits is keyed by patient id, and a patient missing from it gets a null
            // LastVisit.
            var lastVisits = await RecallPlanner.LastVisitsAsync(_context, cancellationToken);
            var profile = await ProfileAsync(cancellationToken);
            var countryCode = profile?.CountryCode;

            var dtos = recalls.Select(r =>
            {
                // Takes the first non-null of the three phone fields. An empty string is not
                // skipped, because ?? only tests for null.
                var phone = r.Patient?.Phone01 ?? r.Patient?.Phone02 ?? r.Patient?.Phone03;
                return new RecallDueDto
                {
                    Id = r.Id,
                    PatientId = r.PatientId,
                    PatientName = r.Patient?.Name ?? string.Empty,
                    Phone = phone,
                    InternationalPhone = WhatsAppPhoneNumbers.ToInternational(phone, countryCode),
                    CampaignName = r.RecallCampaign?.Name ?? string.Empty,
                    DueDate = r.DueDate,
                    LastVisit = lastVisits.TryGetValue(r.PatientId, out var last) ? last : null,
                    Status = r.Status,
                    SentDate = r.SentDate,
                    ContactMethod = r.ContactMethod,
                };
            }).ToList();

            return OperationResult<List<RecallDueDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<List<RecallDueDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Lists patients whose latest examination follow-up (visit date plus FollowUpPeriod days)
    /// falls between 30 days ago and the end of the daysAhead window, and who have not booked again
    /// since that visit. The list is sorted by due date.
    /// </summary>
    public async Task<OperationResult<List<FollowUpDueDto>>> GetFollowUpsDueAsync(int daysAhead = 14,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var today = DateTime.Today;
            var from = today - FollowUpOverdueWindow;
            // The extra day combined with the strict < below makes the last day fully inclusive:
            // with daysAhead 14, a follow-up due at any hour on day 14 is kept, and one due on day
            // 15 is not.
            var until = today.AddDays(Math.Clamp(daysAhead, 0, 365) + 1);

            var examinations = await _context.Examinations.AsNoTracking()
                .Where(e => !e.IsDeleted && e.FollowUpPeriod > 0 && e.Booking != null
                    && e.Booking.PatientId != null &&
                    e.Date.AddDays((double)e.FollowUpPeriod) >= from &&
                    e.Date.AddDays((double)e.FollowUpPeriod) < until)
                .Select(e => new
                {
                    e.Id, e.Date, e.FollowUpPeriod,
                    EmployeeId = e.EmployeeId ?? e.Booking!.DoctorEmployeeId,
                    PatientId = e.Booking!.PatientId!.Value,
                })
                .ToListAsync(cancellationToken);
            // Returning early here avoids Min on an empty sequence, which would throw.
            if (examinations.Count == 0)
                return OperationResult<List<FollowUpDueDto>>.Success(new List<FollowUpDueDto>());

            var patientIds = examinations.Select(v => v.PatientId).Distinct().ToList();
            // Truncated to midnight, so the query also fetches bookings later on the same day as
            // the earliest visit. The per-visit filter below compares dates only, so a booking on
            // the same calendar day as a visit does not close that visit.
            var earliestVisit = examinations.Min(v => v.Date).Date;

            // A patient who already came back since that visit is not overdue any more.
            var laterBookings = await _context.Bookings.AsNoTracking()
                .Where(b => !b.IsDeleted && !b.IsAbsent && b.PatientId != null &&
                    b.Date > earliestVisit && patientIds.Contains(b.PatientId!.Value))
                .Select(b => new { PatientId = b.PatientId!.Value, b.Date })
                .ToListAsync(cancellationToken);
            // Indexing a lookup with a missing key yields an empty sequence instead of throwing,
            // so a patient with no later booking keeps every visit.
            var laterByPatient = laterBookings.ToLookup(b => b.PatientId, b => b.Date);

            // Of a patient's visits in the window, only the most recent counts.
            var openVisits = examinations
                .Where(v => !laterByPatient[v.PatientId].Any(date => date.Date > v.Date.Date))
                .GroupBy(v => v.PatientId)
                .Select(g => g.MaxBy(v => v.Date)!)
                .ToList();
            // At this point there is one visit per patient: the newest visit that has no booking
            // on a later day.
            var openPatientIds = openVisits.Select(v => v.PatientId).ToList();

            // Deleted patients are left out of this dictionary. The ContainsKey filter below then
            // drops their visits instead of failing on the indexer.
            var patients = await _context.Patients.AsNoTracking()
                .Where(p => !p.IsDeleted && openPatientIds.Contains(p.Id))
                .ToDictionaryAsync(p => p.Id, cancellationToken);
            // Only visits with a resolved employee id are looked up. An id with no matching
            // employee row leaves DoctorName null.
            var doctorIds = openVisits.Where(v => v.EmployeeId.HasValue)
                .Select(v => v.EmployeeId!.Value).Distinct().ToList();
            var doctors = await _context.Employees.AsNoTracking()
                .Where(e => doctorIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);
            var profile = await ProfileAsync(cancellationToken);
            var countryCode = profile?.CountryCode;

            var dtos = openVisits
                .Where(v => patients.ContainsKey(v.PatientId))
                .Select(v =>
                {
                    var patient = patients[v.PatientId];
                    var phone = patient.Phone01 ?? patient.Phone02 ?? patient.Phone03;
                    // DueDate is built from the date part of the visit, so the time of day does
                    // not shift it. Example: a visit at 16:00 with a FollowUpPeriod of 7 is due at
                    // midnight seven days later.
                    return new FollowUpDueDto
                    {
                        ExaminationId = v.Id,
                        PatientId = v.PatientId,
                        PatientName = patient.Name ?? string.Empty,
                        Phone = phone,
                        InternationalPhone = WhatsAppPhoneNumbers.ToInternational(phone, countryCode),
                        VisitDate = v.Date,
                        FollowUpDays = v.FollowUpPeriod,
                        DueDate = v.Date.Date.AddDays(v.FollowUpPeriod),
                        DoctorEmployeeId = v.EmployeeId,
                        DoctorName = v.EmployeeId.HasValue && doctors.TryGetValue(v.EmployeeId.Value, out var doctor)
                            ? doctor : null,
                    };
                })
                .OrderBy(f => f.DueDate)
                .ToList();

            return OperationResult<List<FollowUpDueDto>>.Success(dtos);
        }
        catch (Exception ex)
        {
            return OperationResult<List<FollowUpDueDto>>.Failure(ex.Message);
        }
    }

    /// <summary>How far past its due date a follow-up is still surfaced before it stops showing up.</summary>
    private static readonly TimeSpan FollowUpOverdueWindow = TimeSpan.FromDays(30);

    /// <summary>
    /// Loads the recall tracked. A deleted or unknown id returns "Recall not found." without
    /// throwing. ResponseDate is stamped only for Responded and NoResponse, and any other status
    /// leaves the earlier ResponseDate in place.
    /// </summary>
    public async Task<OperationResult> SetStatusAsync(Guid recallId, RecallStatus status,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var recall = await _context.PatientRecalls
                .FirstOrDefaultAsync(r => r.Id == recallId && !r.IsDeleted, cancellationToken);
            if (recall == null)
                return OperationResult.Failure("Recall not found.");

            recall.Status = status;
            if (status is RecallStatus.Responded or RecallStatus.NoResponse)
                recall.ResponseDate = DateTime.UtcNow;
            recall.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Active patients have a last visit within the past year, and lapsed patients have an older
    /// one. Patients absent from lastVisits count as neither. RecallsSent counts recalls sent
    /// within the past year that are not Cancelled, and RecallsBooked counts those that are
    /// Responded.
    /// </summary>
    public async Task<OperationResult<RetentionDto>> GetRetentionAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var yearAgo = DateTime.Today.AddYears(-1);
            var lastVisits = await RecallPlanner.LastVisitsAsync(_context, cancellationToken);
            var statuses = await _context.PatientRecalls
                .AsNoTracking()
                .Where(r => !r.IsDeleted && r.SentDate != null && r.SentDate >= yearAgo)
                .Select(r => r.Status)
                .ToListAsync(cancellationToken);

            return OperationResult<RetentionDto>.Success(new RetentionDto
            {
                ActivePatients = lastVisits.Values.Count(v => v >= yearAgo),
                LapsedPatients = lastVisits.Values.Count(v => v < yearAgo),
                RecallsSent = statuses.Count(s => s != RecallStatus.Cancelled),
                RecallsBooked = statuses.Count(s => s == RecallStatus.Responded),
                SmsProvider = _sms.ProviderName,
            });
        }
        catch (Exception ex)
        {
            return OperationResult<RetentionDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Returns how many recalls were generated and how many were queued for sending in this pass.
    /// </summary>
    public async Task<OperationResult<RecallRunResultDto>> RunNowAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var today = DateTime.Today;
            // Seeding runs before the campaigns are loaded, so a newly seeded campaign takes part
            // in this same run.
            await EnsureDentalCampaignAsync(cancellationToken);

            int created = 0;
            var campaigns = await _context.RecallCampaigns
                .Where(c => !c.IsDeleted && c.IsActive).ToListAsync(cancellationToken);
            foreach (var campaign in campaigns)
                created += await RecallPlanner.GenerateAsync(_context, campaign, today, cancellationToken);
            // This save is needed because SendDueAsync queries the database, and EF Core queries
            // do not return Added entities that have not been saved yet.
            await _context.SaveChangesAsync(cancellationToken);

            // Outcomes are settled before sending, so only recalls sent in earlier runs are judged
            // here.
            await RecordOutcomesAsync(cancellationToken);
            var sent = await SendDueAsync(today, campaigns, cancellationToken);
            await _context.SaveChangesAsync(cancellationToken);
            await _messenger.SaveAsync(cancellationToken);
            return OperationResult<RecallRunResultDto>.Success(new RecallRunResultDto
            {
                Created = created,
                Sent = sent,
            });
        }
        catch (Exception ex)
        {
            return OperationResult<RecallRunResultDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Dental clinics get a six-monthly check-up recall out of the box. Created once, then left
    /// alone so the owner can retune the interval or template.
    /// </summary>
    private async Task EnsureDentalCampaignAsync(CancellationToken cancellationToken)
    {
        // Any non-deleted campaign, active or not, stops the seeding. Deactivating the seeded
        // campaign does not bring it back. If every campaign is deleted, a dental clinic gets a
        // new one on the next run.
        if (await _context.RecallCampaigns.AnyAsync(c => !c.IsDeleted, cancellationToken))
            return;

        var profile = await ProfileAsync(cancellationToken);
        // A null profile, which covers no tenant as well as no profile row, also skips seeding.
        if (profile?.ClinicType != ClinicType.Dental)
            return;

        _context.RecallCampaigns.Add(new RecallCampaign
        {
            Name = "Six-month check-up",
            Type = RecallType.FollowUp,
            Description = "Check-up and cleaning six months after the last visit.",
            RecallIntervalDays = 180,
            IsActive = true,
        });
        // Saved at once so that the active-campaign query in RunNowAsync finds it.
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Records on each sent recall whether the patient came back. A booking made since the
    /// recall was sent counts as a response; lapsing past the window settles it as NotResponded.
    /// </summary>
    private async Task RecordOutcomesAsync(CancellationToken cancellationToken)
    {
        // Loaded tracked so the status changes below are saved by the SaveChangesAsync at the end
        // of this method.
        var recalls = await _context.PatientRecalls
            .Where(r => !r.IsDeleted && r.Status == RecallStatus.Sent && r.SentDate != null)
            .ToListAsync(cancellationToken);
        if (recalls.Count == 0)
            return;

        var patientIds = recalls.Select(r => r.PatientId).Distinct().ToList();
        var bookings = await _context.Bookings.AsNoTracking()
            .Where(b => !b.IsDeleted && b.PatientId != null && patientIds.Contains(b.PatientId!.Value))
            .Select(b => new { PatientId = b.PatientId!.Value, b.CreatedAt })
            .ToListAsync(cancellationToken);
        var bookingsByPatient = bookings.ToLookup(b => b.PatientId, b => b.CreatedAt);

        var now = DateTime.UtcNow;
        foreach (var recall in recalls)
        {
            // Compares the booking's CreatedAt, not its appointment date, with SentDate and
            // requires it to be strictly later. A booking made before the recall was sent does not
            // count.
            var cameBack = bookingsByPatient[recall.PatientId]
                .Any(created => created > recall.SentDate!.Value);
            if (cameBack)
            {
                recall.Status = RecallStatus.Responded;
                recall.ResponseDate = now;
            }
            else if (recall.SentDate!.Value < now - ResponseWindow)
            {
                // Example: a recall sent 10 days ago with no new booking stays Sent, and at 31
                // days it becomes NoResponse.
                recall.Status = RecallStatus.NoResponse;
                recall.ResponseDate = now;
            }
            else
            {
                // Skipping here leaves ModifiedAt unchanged on recalls that are still waiting.
                continue;
            }
            recall.ModifiedAt = now;
        }
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Selects Scheduled recalls that were never sent or attempted and are due within seven days,
    /// overdue ones included. It takes the 100 earliest per run and returns how many were actually
    /// queued.
    /// </summary>
    private async Task<int> SendDueAsync(DateTime today, List<RecallCampaign> campaigns,
        CancellationToken cancellationToken)
    {
        var sendBy = today.AddDays(7);
        var due = await _context.PatientRecalls
            .Include(r => r.Patient)
            .Where(r => !r.IsDeleted && r.Status == RecallStatus.Scheduled &&
                r.SentDate == null && r.AttemptCount == 0 && r.DueDate <= sendBy)
            .OrderBy(r => r.DueDate)
            .Take(100)
            .ToListAsync(cancellationToken);

        int sent = 0;
        foreach (var recall in due)
        {
            // AttemptCount is raised before any check. Because the query requires AttemptCount 0,
            // a recall with no patient or no reachable phone is never picked again, even though it
            // stays Scheduled.
            recall.AttemptCount++;
            recall.ModifiedAt = DateTime.UtcNow;
            if (recall.Patient == null)
                continue;

            var campaign = campaigns.FirstOrDefault(c => c.Id == recall.RecallCampaignId);
            // A custom campaign template is used for both languages.
            var bodies = string.IsNullOrWhiteSpace(campaign?.MessageTemplate)
                ? DefaultBodies
                : new Dictionary<string, string> { ["en"] = campaign.MessageTemplate, ["ar"] = campaign.MessageTemplate };

            var patient = recall.Patient;
            // QueueAsync returns the channel used, or null when the patient could not be reached.
            // Only a non-null channel marks the recall as Sent.
            var channel = await _messenger.QueueAsync(patient, TemplateCategory.Recall, bodies,
                (clinic, _) => WhatsAppMessageComposer.PatientValues(patient, clinic),
                bookingId: null, allowWhatsApp: true, cancellationToken: cancellationToken);
            recall.ContactMethod = channel ?? "NoPhone";
            if (channel != null)
            {
                recall.Status = RecallStatus.Sent;
                recall.SentDate = DateTime.UtcNow;
                sent++;
            }
        }
        return sent;
    }

    /// <summary>
    /// Returns null when there is no current tenant. Otherwise it returns the tenant's first
    /// profile row, or null if the tenant has none.
    /// </summary>
    private Task<ClinicProfile?> ProfileAsync(CancellationToken cancellationToken)
    {
        if (!_tenant.CurrentTenantId.HasValue)
            return Task.FromResult<ClinicProfile?>(null);
        var tenantId = _tenant.CurrentTenantId.Value;
        return _context.ClinicProfiles.AsNoTracking()
            .FirstOrDefaultAsync(p => p.ClinicTenantId == tenantId, cancellationToken);
    }
}
