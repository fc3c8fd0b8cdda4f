/*
 * Manages clinic referrals stored through a shared EF Core context: listing with optional filters,
 * single lookup, creation, full or status-only updates, soft deletion, statistics and a list of
 * specialties. Each read projects entities into ReferralDto, turning enum values into strings.
 * Each write parses those strings back, falling back to a default when parsing fails. Creation
 * calls GenerateReferralNumberAsync first, so the new number follows from the most recently
 * created referral. Status updates reload through GetReferralByIdAsync, so callers receive the
 * stored values rather than their own input.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.DbContext;
using ValmeRex.Data;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ReferralService : IReferralService
{
    /// <summary>
    /// Single context used by every method; each write calls SaveChangesAsync on it before
    /// returning.
    /// </summary>
    private readonly ClinicDbContext _context;

    public ReferralService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<List<ReferralDto>> GetReferralsAsync(Guid? patientId = null, string? direction = null, string? status = null, DateTime? fromDate = null, DateTime? toDate = null)
    {
        // Soft-deleted referrals are excluded here, before any optional filter is added.
        var query = _context.Set<Referral>()
            .Include(r => r.Patient)
            .Include(r => r.ReferringDoctor)
            .Where(r => !r.IsDeleted);

        if (patientId.HasValue)
            query = query.Where(r => r.PatientId == patientId.Value);

        // A direction that is blank or does not match a ReferralDirection name adds no filter, so
        // the call returns every direction rather than failing.
        if (!string.IsNullOrWhiteSpace(direction) && Enum.TryParse<ReferralDirection>(direction, out var directionEnum))
            query = query.Where(r => r.Direction == directionEnum);

        // The same rule applies to status: an unknown value is ignored instead of matching
        // nothing.
        if (!string.IsNullOrWhiteSpace(status) && Enum.TryParse<ReferralStatus>(status, out var statusEnum))
            query = query.Where(r => r.Status == statusEnum);

        if (fromDate.HasValue)
            query = query.Where(r => r.ReferralDate >= fromDate.Value);

        // The upper bound goes through DateRanges.EndOfDay, while the lower bound is compared as
        // given.
        if (toDate.HasValue)
            query = query.Where(r => r.ReferralDate <= DateRanges.EndOfDay(toDate.Value));

        // Projecting inside the query lets EF Core select only the mapped columns; the null checks
        // keep referrals without a loaded patient or doctor from failing.
        return await query
            .Select(r => new ReferralDto
            {
                Id = r.Id,
                ReferralNumber = r.ReferralNumber,
                PatientId = r.PatientId,
                PatientName = r.Patient != null ? r.Patient.Name : null,
                PatientPhone = r.Patient != null ? r.Patient.Phone01 : null,
                ReferringDoctorId = r.ReferringDoctorId,
                ReferringDoctorName = r.ReferringDoctor != null ? r.ReferringDoctor.Name : null,
                Direction = r.Direction.ToString(),
                ExternalDoctorName = r.ExternalDoctorName,
                ExternalClinicName = r.ExternalClinicName,
                ExternalContact = r.ExternalContact,
                Specialty = r.Specialty,
                ReferralDate = r.ReferralDate,
                ExpiryDate = r.ExpiryDate,
                Reason = r.Reason,
                ClinicalNotes = r.ClinicalNotes,
                Diagnosis = r.Diagnosis,
                Priority = r.Priority.ToString(),
                Status = r.Status.ToString(),
                AppointmentDate = r.AppointmentDate,
                Feedback = r.Feedback,
                FeedbackDate = r.FeedbackDate,
                ExaminationId = r.ExaminationId
            })
            .OrderByDescending(r => r.ReferralDate)
            .ToListAsync();
    }

    /// <summary>
    /// Returns null when no referral has this id; UpdateReferralStatusAsync relies on it to reload
    /// a row it has just saved.
    /// </summary>
    public async Task<ReferralDto?> GetReferralByIdAsync(Guid id)
    {
        return await _context.Set<Referral>()
            .Include(r => r.Patient)
            .Include(r => r.ReferringDoctor)
            .Where(r => r.Id == id)
            .Select(r => new ReferralDto
            {
                Id = r.Id,
                ReferralNumber = r.ReferralNumber,
                PatientId = r.PatientId,
                PatientName = r.Patient != null ? r.Patient.Name : null,
                PatientPhone = r.Patient != null ? r.Patient.Phone01 : null,
                ReferringDoctorId = r.ReferringDoctorId,
                ReferringDoctorName = r.ReferringDoctor != null ? r.ReferringDoctor.Name : null,
                Direction = r.Direction.ToString(),
                ExternalDoctorName = r.ExternalDoctorName,
                ExternalClinicName = r.ExternalClinicName,
                ExternalContact = r.ExternalContact,
                Specialty = r.Specialty,
                ReferralDate = r.ReferralDate,
                ExpiryDate = r.ExpiryDate,
                Reason = r.Reason,
                ClinicalNotes = r.ClinicalNotes,
                Diagnosis = r.Diagnosis,
                Priority = r.Priority.ToString(),
                Status = r.Status.ToString(),
                AppointmentDate = r.AppointmentDate,
                Feedback = r.Feedback,
                FeedbackDate = r.FeedbackDate,
                ExaminationId = r.ExaminationId
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Unparseable direction and priority strings become Outgoing and Routine, and status is always
    /// set to Pending; AppointmentDate and the feedback fields of the dto are not stored.
    /// </summary>
    public async Task<ReferralDto> CreateReferralAsync(ReferralDto dto)
    {
        if (!Enum.TryParse<ReferralDirection>(dto.Direction, out var directionEnum)) directionEnum = ReferralDirection.Outgoing;
        if (!Enum.TryParse<ReferralPriority>(dto.Priority, out var priorityEnum)) priorityEnum = ReferralPriority.Routine;
        // The number is built before the insert, from whichever referral currently has the latest
        // CreatedAt.
        var referralNumber = await GenerateReferralNumberAsync();

        var entity = new Referral
        {
            Id = Guid.NewGuid(),
            ReferralNumber = referralNumber,
            PatientId = dto.PatientId,
            ReferringDoctorId = dto.ReferringDoctorId,
            Direction = directionEnum,
            ExternalDoctorName = dto.ExternalDoctorName,
            ExternalClinicName = dto.ExternalClinicName,
            ExternalContact = dto.ExternalContact,
            Specialty = dto.Specialty,
            ReferralDate = dto.ReferralDate,
            ExpiryDate = dto.ExpiryDate,
            Reason = dto.Reason,
            ClinicalNotes = dto.ClinicalNotes,
            Diagnosis = dto.Diagnosis,
            Priority = priorityEnum,
            Status = ReferralStatus.Pending,
            ExaminationId = dto.ExaminationId
        };

        _context.Set<Referral>().Add(entity);
        await _context.SaveChangesAsync();

        // Only Id and ReferralNumber are written back into the caller's dto, which is then
        // returned as the result.
        dto.Id = entity.Id;
        dto.ReferralNumber = referralNumber;
        return dto;
    }

    /// <summary>
    /// Throws InvalidOperationException when the id is unknown. PatientId, ReferralNumber and
    /// ExaminationId are never changed here.
    /// </summary>
    public async Task<ReferralDto> UpdateReferralAsync(ReferralDto dto)
    {
        var entity = await _context.Set<Referral>().FindAsync(dto.Id)
            ?? throw new InvalidOperationException("Referral not found");

        if (!Enum.TryParse<ReferralDirection>(dto.Direction, out var directionEnum)) directionEnum = ReferralDirection.Outgoing;
        if (!Enum.TryParse<ReferralPriority>(dto.Priority, out var priorityEnum)) priorityEnum = ReferralPriority.Routine;
        // An unparseable status resets the referral to Pending rather than keeping its current
        // status.
        if (!Enum.TryParse<ReferralStatus>(dto.Status, out var statusEnum)) statusEnum = ReferralStatus.Pending;

        entity.ReferringDoctorId = dto.ReferringDoctorId;
        entity.Direction = directionEnum;
        entity.ExternalDoctorName = dto.ExternalDoctorName;
        entity.ExternalClinicName = dto.ExternalClinicName;
        entity.ExternalContact = dto.ExternalContact;
        entity.Specialty = dto.Specialty;
        entity.ReferralDate = dto.ReferralDate;
        entity.ExpiryDate = dto.ExpiryDate;
        entity.Reason = dto.Reason;
        entity.ClinicalNotes = dto.ClinicalNotes;
        entity.Diagnosis = dto.Diagnosis;
        entity.Priority = priorityEnum;
        entity.Status = statusEnum;
        entity.AppointmentDate = dto.AppointmentDate;
        entity.Feedback = dto.Feedback;
        entity.FeedbackDate = dto.FeedbackDate;
        entity.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        // Returns the input dto as given, so the enum strings it holds can differ from the
        // defaults stored when parsing failed.
        return dto;
    }

    /// <summary>
    /// Soft delete: the row stays in the table with IsDeleted set, and false means no row had this
    /// id.
    /// </summary>
    public async Task<bool> DeleteReferralAsync(Guid id)
    {
        var entity = await _context.Set<Referral>().FindAsync(id);
        if (entity == null) return false;
        entity.IsDeleted = true;
        entity.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<ReferralDto> UpdateReferralStatusAsync(Guid id, string status, string? feedback = null)
    {
        var entity = await _context.Set<Referral>().FindAsync(id)
            ?? throw new InvalidOperationException("Referral not found");

        // As in UpdateReferralStatusAsync's sibling methods, an unrecognised status string stores
        // Pending.
        entity.Status = Enum.TryParse<ReferralStatus>(status, out var statusEnum) ? statusEnum : ReferralStatus.Pending;

        // Blank or null feedback leaves any earlier feedback and its date untouched.
        if (!string.IsNullOrWhiteSpace(feedback))
        {
            entity.Feedback = feedback;
            // FeedbackDate uses local time, while ModifiedAt below uses UTC.
            entity.FeedbackDate = DateTime.Now;
        }

        entity.ModifiedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        // The null-forgiving operator relies on the row found above still existing after the save.
        return (await GetReferralByIdAsync(id))!;
    }

    public async Task<List<ReferralDto>> GetPatientReferralsAsync(Guid patientId)
    {
        // Delegates to GetReferralsAsync with only the patient filter, so soft-deleted rows are
        // excluded and results come newest first.
        return await GetReferralsAsync(patientId: patientId);
    }

    public async Task<ReferralStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null)
    {
        var query = _context.Set<Referral>().Where(r => !r.IsDeleted);

        if (fromDate.HasValue)
            query = query.Where(r => r.ReferralDate >= fromDate.Value);

        if (toDate.HasValue)
            query = query.Where(r => r.ReferralDate <= DateRanges.EndOfDay(toDate.Value));

        // All matching rows are loaded into memory; the groupings and counts below run in LINQ to
        // Objects, not in the database.
        var referrals = await query.ToListAsync();

        // Referrals with a blank specialty are left out, and only the ten largest specialty groups
        // are kept.
        var bySpecialty = referrals
            .Where(r => !string.IsNullOrWhiteSpace(r.Specialty))
            .GroupBy(r => r.Specialty!)
            .Select(g => new SpecialtyReferralSummary
            {
                Specialty = g.Key,
                Count = g.Count()
            })
            .OrderByDescending(s => s.Count)
            .Take(10)
            .ToList();

        // Groups exist only for months that have referrals; the twelve latest such groups are
        // taken, then reordered oldest first. With 15 distinct months present, the 3 oldest are
        // dropped, and months with no referrals never appear.
        var monthlyTrend = referrals
            .GroupBy(r => new { r.ReferralDate.Year, r.ReferralDate.Month })
            .OrderByDescending(g => g.Key.Year).ThenByDescending(g => g.Key.Month)
            .Take(12)
            .OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month)
            .Select(g => new MonthlyReferralSummary
            {
                Month = new DateTime(g.Key.Year, g.Key.Month, 1).ToString("MMM yyyy"),
                Outgoing = g.Count(r => r.Direction == ReferralDirection.Outgoing),
                Incoming = g.Count(r => r.Direction == ReferralDirection.Incoming)
            })
            .ToList();

        return new ReferralStatisticsDto
        {
            TotalReferrals = referrals.Count,
            OutgoingReferrals = referrals.Count(r => r.Direction == ReferralDirection.Outgoing),
            IncomingReferrals = referrals.Count(r => r.Direction == ReferralDirection.Incoming),
            PendingReferrals = referrals.Count(r => r.Status == ReferralStatus.Pending || r.Status == ReferralStatus.Sent || r.Status == ReferralStatus.Acknowledged),
            CompletedReferrals = referrals.Count(r => r.Status == ReferralStatus.Completed),
            BySpecialty = bySpecialty,
            MonthlyTrend = monthlyTrend
        };
    }

    public async Task<string> GenerateReferralNumberAsync()
    {
        // The latest row by CreatedAt is read with no IsDeleted filter, so a soft-deleted referral
        // still advances the sequence.
        var lastReferral = await _context.Set<Referral>()
            .OrderByDescending(r => r.CreatedAt)
            .FirstOrDefaultAsync();

        var nextNumber = 1;
        // The text after the last '-' is parsed as the previous counter; a number ending in -0042
        // gives 43. If there is no dash, no prior row, or the part is not an integer, counting
        // restarts at 1.
        if (lastReferral != null && lastReferral.ReferralNumber.Contains('-'))
        {
            var lastNumberPart = lastReferral.ReferralNumber.Split('-').Last();
            if (int.TryParse(lastNumberPart, out int lastNumber))
                nextNumber = lastNumber + 1;
        }

        // The counter continues from the last referral rather than restarting each day. D4 pads it
        // to at least four digits, so 43 becomes 0043 and 12345 stays five digits.
        return $"REF-{DateTime.Now:yyyyMMdd}-{nextNumber:D4}";
    }

    public async Task<List<string>> GetSpecialtiesAsync()
    {
        // Returns each distinct non-blank specialty of referrals that are not soft-deleted, in
        // ascending order, for use as a pick list.
        return await _context.Set<Referral>()
            .Where(r => !r.IsDeleted && !string.IsNullOrWhiteSpace(r.Specialty))
            .Select(r => r.Specialty!)
            .Distinct()
            .OrderBy(s => s)
            .ToListAsync();
    }
}
