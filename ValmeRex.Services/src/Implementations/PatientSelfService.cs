using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The service behind the patient portal: a patient, once signed in, sees their own
/// upcoming appointments, asks for a new one, and reads their own balance, their own
/// payment plan and their own consents.
///
/// Every method begins from the patient, and nothing else is the patient's to give:
/// a portal patient never gets to name whose record they are looking at.
///
/// These are reads and the booking of a REQUEST, never the taking of time: a request
/// comes back Pending, and the clinic's reception turns it into a booking. The portal
/// must not be a second way to put an appointment on someone's clinic.
///
/// Only finding the clinic ignores the tenant query filter: the filter keys off one
/// host, and the portal is not one host — it answers wherever a clinic's people are
/// sent, each signing in at their own clinic's address. Everything else runs inside
/// the tenant query filter.
/// </summary>
public sealed class PatientSelfService
{
    private readonly ClinicDbContext _context;

    public PatientSelfService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>Finds an active clinic (tenant) by the key that appears in its URL.</summary>
    public async Task<PortalClinic?> FindClinicAsync(
        string clinicKey,
        CancellationToken cancellationToken = default)
    {
        // The key is trimmed and lower-cased before an exact comparison, so only tenants whose
        // stored Key is already lower-case can ever be found.
        string key = (clinicKey ?? string.Empty).Trim().ToLowerInvariant();
        if (key.Length == 0)
        {
            return null;
        }

        // With the query filters ignored, active and not-deleted must be checked here by hand.
        return await _context.Tenants
            .IgnoreQueryFilters()
            .AsNoTracking()
            .Where(t => t.Key == key && t.IsActive && !t.IsDeleted)
            .Select(t => new PortalClinic(t.Id, t.Key, t.Name))
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Finds the one patient whose phone is the number given — in whichever of their
    /// three phone fields it sits, compared in its international form. A number that
    /// nobody holds, or that more than one person holds, finds no-one: a patient is
    /// signed in on one record, never on "probably this one".
    /// </summary>
    public async Task<Patient?> FindPatientByPhoneAsync(
        string phone,
        string? countryCode,
        CancellationToken cancellationToken = default)
    {
        string? wanted = WhatsAppPhoneNumbers.ToInternational(phone, countryCode);
        // The tail slice below needs at least eight characters. A shorter form would throw there,
        // so it finds no-one instead.
        if (wanted is null || wanted.Length < 8)
        {
            return null;
        }

        // Narrow in the database on the shared tail, then line the candidates up on
        // the normalised form.
        string tail = wanted[^8..];
        // The database filter matches only the last four characters of the tail, so it returns a
        // superset of the real matches. For example, a wanted form ending 34567890 asks the
        // database for any phone containing 7890. The exact comparison happens in memory
        // afterwards.
        var near = await _context.Patients
            .AsNoTracking()
            .Where(p => !p.IsDeleted && ((p.Phone01 != null && p.Phone01.Contains(tail.Substring(4)))
                || (p.Phone02 != null && p.Phone02.Contains(tail.Substring(4)))
                || (p.Phone03 != null && p.Phone03.Contains(tail.Substring(4)))))
            .ToListAsync(cancellationToken);

        // Stored numbers are normalised with the caller's country code, so they compare like for
        // like with the wanted form. A patient matches if any one of their three fields does.
        var matches = near.Where(p => new[] { p.Phone01, p.Phone02, p.Phone03 }
            .Any(n => WhatsAppPhoneNumbers.ToInternational(n, countryCode) == wanted)).ToList();

        // Each candidate is a separate patient row, so two matches mean two people share the
        // number. That finds no-one, exactly as zero matches does.
        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// The patient's own portal: their upcoming appointments, the requests still
    /// waiting on the clinic, what they owe, their payment plan and their consents.
    /// </summary>
    public async Task<PortalSummaryDto?> GetSummaryAsync(
        Guid patientId,
        CancellationToken cancellationToken = default)
    {
        Patient? patient = await _context.Patients.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == patientId && !p.IsDeleted, cancellationToken);
        if (patient is null)
        {
            return null;
        }

        // This is the server's local date, so today's bookings stay listed even after their start
        // time has passed.
        DateTime today = DateTime.Today;

        // Upcoming, not past, not cancelled: the portal is not where the past is kept.
        var appointments = await _context.Bookings.AsNoTracking()
            .Include(b => b.Doctor)
            .Where(b => b.PatientId == patientId && !b.IsDeleted && !b.IsAbsent && !b.IsExamined
                && b.Date >= today)
            .OrderBy(b => b.Date).ThenBy(b => b.StartDate)
            .Take(10)
            .ToListAsync(cancellationToken);

        // The requests still waiting on the clinic, so the patient can see what is pending.
        var requests = await _context.OnlineBookingRequests.AsNoTracking()
            .Where(r => r.PatientId == patientId && !r.IsDeleted && r.Status == OnlineBookingStatus.Pending)
            .OrderBy(r => r.PreferredDate)
            .ToListAsync(cancellationToken);

        // What the clinic is owed on the invoices still open.
        decimal balance = await _context.Invoices.AsNoTracking()
            .Where(i => i.PatientId == patientId && !i.IsDeleted
                && (i.Status == InvoiceStatus.Issued || i.Status == InvoiceStatus.Paid
                    || i.Status == InvoiceStatus.PartiallyPaid))
            .SumAsync(i => i.TotalAmount - i.PaidAmount > 0 ? i.TotalAmount - i.PaidAmount : 0, cancellationToken);

        // The next instalments still to pay on the patient's active payment plan.
        var instalments = await _context.PaymentPlanInstallments.AsNoTracking()
            .Where(i => !i.IsDeleted && (i.Status == InstallmentStatus.Pending
                    || i.Status == InstallmentStatus.Overdue)
                && i.PaymentPlan != null && i.PaymentPlan.PatientId == patientId
                && !i.PaymentPlan.IsDeleted && i.PaymentPlan.Status == PaymentPlanStatus.Active)
            .OrderBy(i => i.DueDate)
            .Take(6)
            .Select(i => new PortalInstalmentDto
            {
                DueDate = i.DueDate,
                Amount = i.Amount,
                IsOverdue = i.DueDate < today,
            })
            .ToListAsync(cancellationToken);

        // Only consents still in force are shown, newest first, ten at most.
        var consents = await _context.ConsentForms.AsNoTracking()
            .Where(c => c.PatientId == patientId && !c.IsDeleted && c.IsGranted && !c.IsRevoked)
            .OrderByDescending(c => c.ConsentDate)
            .Take(10)
            .Select(c => new PortalConsentDto
            {
                Date = c.ConsentDate,
                Type = c.Type.ToString(),
                Text = c.ConsentText,
            })
            .ToListAsync(cancellationToken);

        // Each invoice's share of the sum is floored at zero, so an overpaid invoice never offsets
        // another's debt and the balance never shows as a credit. The phone shown is the first of the three fields that
        // is filled in.
        return new PortalSummaryDto
        {
            PatientId = patient.Id,
            PatientName = patient.Name,
            PatientPhone = patient.Phone01 ?? patient.Phone02 ?? patient.Phone03,
            Appointments = appointments.Select(b => new PortalAppointmentDto
            {
                Date = b.Date,
                StartTime = b.StartDate,
                DoctorName = b.Doctor?.Name,
                Reason = b.SlotType,
            }).ToList(),
            Requests = requests.Select(r => new PortalRequestDto
            {
                PreferredDate = r.PreferredDate,
                PreferredTime = r.PreferredTime,
                Status = r.Status.ToString(),
            }).ToList(),
            Balance = Math.Max(0, balance),
            Instalments = instalments,
            Consents = consents,
        };
    }

    /// <summary>
    /// Lays a request before the clinic from the patient's own words. Lands Pending;
    /// the clinic dials. Closed when online booking is off, or when a portal request
    /// is asked without a matched patient and the clinic takes new patients only in
    /// person. <paramref name="patientId"/> null is valid only when new patients are
    /// allowed: the visitor could not be matched to a card, so the request is booked
    /// against the name and number they gave.
    /// </summary>
    public async Task<OperationResult> RequestAppointmentAsync(
        Guid? patientId,
        string name,
        string phone,
        DateTime date,
        TimeSpan? time,
        string? reason,
        CancellationToken cancellationToken = default)
    {
        // The first live config read inside the tenant filter decides. With no config at all, the
        // clinic is treated as closed to online requests.
        OnlineBookingConfig? config = await _context.OnlineBookingConfigs.AsNoTracking()
            .FirstOrDefaultAsync(c => !c.IsDeleted, cancellationToken);
        if (config is null || !config.IsEnabled)
        {
            return OperationResult.Failure("This clinic does not take online requests yet. Please call the clinic.");
        }

        // A patient who could not be matched is a new patient, and the clinic may insist those come in person.
        if (patientId is null && !config.AllowNewPatients)
        {
            return OperationResult.Failure("This clinic takes online requests from its own patients only. Please call the clinic.");
        }

        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(phone))
        {
            return OperationResult.Failure("Enter your name and phone number.");
        }

        // The same horizons online booking applies — a request is a request, not a
        // back door round them: the soonest it will be taken, and how far ahead.
        DateTime soonest = DateTime.Now.AddHours(Math.Max(0, config.MinHoursInAdvance)).Date;
        // A MaxDaysInAdvance of zero or less falls back to sixty days ahead.
        DateTime latest = DateTime.Today.AddDays(config.MaxDaysInAdvance > 0 ? config.MaxDaysInAdvance : 60);
        // Both bounds are whole days. With MinHoursInAdvance 30 at 20:00 on a Monday, the soonest
        // time is Wednesday 02:00, so the whole of Wednesday is open and Tuesday is not.
        if (date.Date < soonest || date.Date > latest)
        {
            return OperationResult.Failure("Choose a date the clinic takes requests for.");
        }

        // Only digits are kept, so "0123 456" and "0123-456" are stored the same way. That is also
        // what the duplicate check compares for unmatched visitors.
        string digits = new(phone.Where(char.IsDigit).ToArray());

        // One outstanding request per patient at a time.
        bool alreadyPending = await _context.OnlineBookingRequests.AnyAsync(r =>
            !r.IsDeleted && r.Status == OnlineBookingStatus.Pending
                && (patientId != null ? r.PatientId == patientId : r.PatientPhone == digits),
            cancellationToken);
        // A matched patient is checked by their id only. An unmatched visitor is checked by the
        // digits of the number they typed.
        if (alreadyPending)
        {
            return OperationResult.Failure("You already have a request waiting. The clinic will contact you.");
        }

        // This only ever adds a Pending request and never a booking; reception turns it into one.
        // SubmittedAt is UTC, while PreferredDate is the date as the patient gave it.
        _context.OnlineBookingRequests.Add(new OnlineBookingRequest
        {
            PatientId = patientId, // null when the clinic takes new patients and the visit could not be matched to a card
            PatientName = name.Trim(),
            PatientPhone = digits,
            PreferredDate = date.Date,
            PreferredTime = time,
            Reason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim(),
            Status = OnlineBookingStatus.Pending,
            SubmittedAt = DateTime.UtcNow,
        });
        await _context.SaveChangesAsync(cancellationToken);

        return OperationResult.Success();
    }

    /// <summary>
    /// The clinic found to the portal, as the portal wants it — its own identity and
    /// its own name, not the whole Tenant row.
    /// </summary>
    public sealed record PortalClinic(Guid TenantId, string Key, string Name);
}
