/*
 * Builds the DTOs behind four printed reports by reading the database without tracking and turning
 * rows into display text and counts. The prescription report and the patient summary share
 * DiagnosisNames, so both list diagnosis names first and then ICD entries. Three reports take
 * their heading from ClinicAsync. Date ranges are half-open: they run from one midnight up to, but
 * not including, the next, and are built from the values passed in. The two per-record reports
 * return null when their root row is missing, while the daily and monthly reports always return a
 * report, empty if there was no activity.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Gathers the data of the printed reports: a visit's prescription, a patient's visit history,
/// one day's bookings and one month's statistics. Day and month boundaries follow the server's
/// local clock, as on the dashboard.
/// </summary>
public class ReportService : IReportService
{
    /// <summary>How many diagnoses and medications the monthly ranking keeps.</summary>
    private const int TopCount = 10;

    private readonly ServerDbContext _context;
    /// <summary>
    /// Used only to find the current tenant's name for report headings.
    /// </summary>
    private readonly ITenantAccessor _tenantAccessor;

    public ReportService(ServerDbContext context, ITenantAccessor tenantAccessor)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
    }

    /// <summary>
    /// Null when the examination does not exist; the report definitions check for it.
    /// </summary>
    public async Task<PrescriptionReportDto> GetPrescriptionReportAsync(Guid examinationId, CancellationToken cancellationToken = default)
    {
        // AsSplitQuery loads each included collection in its own SQL query, which stops several
        // collection includes from multiplying rows in one join. Prescriptions are included twice
        // so that both Medication and MedicationUsage are loaded.
        var examination = await _context.Examinations.AsNoTracking()
            .Include(e => e.Booking).ThenInclude(b => b!.Patient).ThenInclude(p => p!.Gender)
            .Include(e => e.Diagnoses).ThenInclude(d => d.Diagnosis)
            .Include(e => e.IcdCodes).ThenInclude(c => c.IcdCode)
            .Include(e => e.Prescriptions).ThenInclude(p => p.Medication)
            .Include(e => e.Prescriptions).ThenInclude(p => p.MedicationUsage)
            .AsSplitQuery()
            .FirstOrDefaultAsync(e => e.Id == examinationId, cancellationToken);
        if (examination == null) return null!;

        // Without a booking or patient, the patient fields fall back to empty text and an age of
        // 0.
        var patient = examination.Booking?.Patient;
        // ClinicAsync always returns null for the address and phone.
        var (clinicName, clinicAddress, clinicPhone) = await ClinicAsync(cancellationToken);
        // Queried only when the examination has an EmployeeId; an unknown employee also gives a
        // null name.
        var doctorName = examination.EmployeeId is { } employeeId
            ? await _context.Employees.AsNoTracking()
                .Where(e => e.Id == employeeId)
                .Select(e => e.Name)
                .FirstOrDefaultAsync(cancellationToken)
            : null;

        // FollowUpDate counts from midnight of the visit day. A visit at 14:30 with FollowUpPeriod
        // 7 gives midnight seven days later, and a period of 0 or less gives no date.
        var report = new PrescriptionReportDto
        {
            ClinicName = clinicName,
            ClinicAddress = clinicAddress,
            ClinicPhone = clinicPhone,
            PatientName = patient?.Name ?? string.Empty,
            PatientCode = patient?.Code ?? string.Empty,
            PatientAge = patient?.Age ?? 0,
            PatientGender = patient?.Gender?.Name,
            ExaminationDate = examination.Date,
            DoctorName = doctorName,
            Symptoms = examination.SubjectiveData,
            Temperature = examination.Temperature,
            Weight = examination.Weight,
            BloodPressureHigh = examination.BloodPressureHigh,
            BloodPressureLow = examination.BloodPressureLow,
            FollowUpDays = examination.FollowUpPeriod,
            FollowUpDate = examination.FollowUpPeriod > 0 ? examination.Date.Date.AddDays(examination.FollowUpPeriod) : null
        };

        foreach (var diagnosis in DiagnosisNames(examination))
            report.Diagnoses.Add(diagnosis);

        // Each prescription becomes one row, in loaded order; a missing medication prints as empty
        // text and a missing usage as null.
        foreach (var prescription in examination.Prescriptions)
        {
            report.Prescriptions.Add(new()
            {
                MedicationName = prescription.Medication?.Name ?? string.Empty,
                Dosage = prescription.MedicationUsage?.Name,
                Duration = prescription.Duration,
                Notes = prescription.Notes
            });
        }

        // Dental work recorded during this visit, in the order it was done.
        var procedures = await _context.DentalProcedures.AsNoTracking()
            .Include(p => p.ToothRecord)
            .Where(p => p.ExaminationId == examinationId)
            .OrderBy(p => p.ProcedureDate)
            .ToListAsync(cancellationToken);
        // A single dictionary is passed to every MapProcedure call in this report.
        var doctors = new Dictionary<Guid, string>();
        foreach (var procedure in procedures)
            report.DentalProcedures.Add(DentalChartService.MapProcedure(procedure, procedure.ToothRecord?.ToothNumber ?? string.Empty, doctors));

        return report;
    }

    /// <summary>
    /// Null when the patient does not exist. Visits come newest first.
    /// </summary>
    public async Task<PatientVisitSummaryDto> GetPatientVisitSummaryAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // Examinations are linked to the patient only through their booking, so visits without a
        // booking are left out.
        var patient = await _context.Patients.AsNoTracking()
            .Include(p => p.Gender)
            .Include(p => p.Conditions).ThenInclude(c => c.Chronic)
            .FirstOrDefaultAsync(p => p.Id == patientId, cancellationToken);
        if (patient == null) return null!;

        var examinations = await _context.Examinations.AsNoTracking()
            .Include(e => e.Diagnoses).ThenInclude(d => d.Diagnosis)
            .Include(e => e.IcdCodes).ThenInclude(c => c.IcdCode)
            .Include(e => e.Prescriptions).ThenInclude(p => p.Medication)
            .Where(e => e.Booking != null && e.Booking.PatientId == patientId)
            .OrderByDescending(e => e.Date)
            .AsSplitQuery()
            .ToListAsync(cancellationToken);

        var summary = new PatientVisitSummaryDto
        {
            PatientName = patient.Name,
            PatientCode = patient.Code,
            PatientAge = patient.Age,
            PatientGender = patient.Gender?.Name
        };

        // Condition links flagged as deleted, or with no chronic record, are skipped, and each
        // name is listed only once even if it is linked twice.
        foreach (var condition in patient.Conditions
                     .Where(c => !c.IsDeleted && c.Chronic != null)
                     .Select(c => c.Chronic!.Name)
                     .Distinct())
            summary.ChronicConditions.Add(condition);

        foreach (var examination in examinations)
        {
            // Blank subjective notes become null, and prescriptions without a loaded medication
            // are dropped from the list.
            summary.Visits.Add(new()
            {
                Date = examination.Date,
                Diagnoses = DiagnosisNames(examination).ToList(),
                Medications = examination.Prescriptions
                    .Where(p => p.Medication != null)
                    .Select(p => p.Medication!.Name)
                    .ToList(),
                Notes = string.IsNullOrWhiteSpace(examination.SubjectiveData) ? null : examination.SubjectiveData
            });
        }

        return summary;
    }

    public async Task<DailyBookingReportDto> GetDailyBookingReportAsync(DateTime date, CancellationToken cancellationToken = default)
    {
        // The time of day in date is dropped; bookings from that midnight up to the next are
        // taken, ordered by queue number.
        var day = date.Date;
        var next = day.AddDays(1);
        var bookings = await _context.Bookings.AsNoTracking()
            .Include(b => b.Patient)
            .Where(b => b.Date >= day && b.Date < next)
            .OrderBy(b => b.Number)
            .ToListAsync(cancellationToken);

        var (clinicName, _, _) = await ClinicAsync(cancellationToken);
        // The counts are computed independently. Completed counts IsExamined, Absent counts
        // IsAbsent, and Pending counts only bookings with neither flag. A booking that is both
        // examined and absent therefore counts in both Completed and Absent, while its row shows
        // Completed.
        var report = new DailyBookingReportDto
        {
            ClinicName = clinicName,
            ReportDate = day,
            TotalBookings = bookings.Count,
            CompletedCount = bookings.Count(b => b.IsExamined),
            PendingCount = bookings.Count(b => !b.IsExamined && !b.IsAbsent),
            AbsentCount = bookings.Count(b => b.IsAbsent)
        };

        // The status text doubles as a resource key in the printed report.
        foreach (var booking in bookings)
        {
            report.Bookings.Add(new()
            {
                QueueNumber = booking.Number,
                PatientCode = booking.Patient?.Code ?? string.Empty,
                PatientName = booking.Patient?.Name ?? string.Empty,
                PatientPhone = booking.Patient?.Phone01,
                Status = booking.IsExamined ? "Completed" : booking.IsAbsent ? "Absent" : "Pending"
            });
        }

        return report;
    }

    public async Task<MonthlyStatsReportDto> GetMonthlyStatsReportAsync(int year, int month, CancellationToken cancellationToken = default)
    {
        // A month outside 1 to 12 makes the DateTime constructor throw, and nothing here catches
        // it. AddMonths rolls December over into January of the next year, so end is always the
        // first day of the following month.
        var start = new DateTime(year, month, 1);
        var end = start.AddMonths(1);

        // Only dates and flags are loaded, so the per-day loop below can count in memory instead
        // of running one query per day.
        var bookings = await _context.Bookings.AsNoTracking()
            .Where(b => b.Date >= start && b.Date < end)
            .Select(b => new { b.Date, b.IsAbsent })
            .ToListAsync(cancellationToken);
        var examinationDates = await _context.Examinations.AsNoTracking()
            .Where(e => e.Date >= start && e.Date < end)
            .Select(e => e.Date)
            .ToListAsync(cancellationToken);
        var newPatientDates = await _context.Patients.AsNoTracking()
            .Where(p => p.CreateDate >= start && p.CreateDate < end)
            .Select(p => p.CreateDate)
            .ToListAsync(cancellationToken);
        // Counts every patient, not just those created during the month.
        var totalPatients = await _context.Patients.AsNoTracking().CountAsync(cancellationToken);

        // Grouping, counting and the top-ten cut all run in the database. Names are ranked by how
        // many times they were recorded in the month, not by the number of distinct patients.
        var diagnoses = await _context.Examinations.AsNoTracking()
            .Where(e => e.Date >= start && e.Date < end)
            .SelectMany(e => e.Diagnoses)
            .Where(d => d.Diagnosis != null)
            .GroupBy(d => d.Diagnosis!.Name)
            .Select(g => new { Name = g.Key, Count = g.Count() })
            .OrderByDescending(g => g.Count)
            .Take(TopCount)
            .ToListAsync(cancellationToken);
        var medications = await _context.Examinations.AsNoTracking()
            .Where(e => e.Date >= start && e.Date < end)
            .SelectMany(e => e.Prescriptions)
            .Where(p => p.Medication != null)
            .GroupBy(p => p.Medication!.Name)
            .Select(g => new { Name = g.Key, Count = g.Count() })
            .OrderByDescending(g => g.Count)
            .Take(TopCount)
            .ToListAsync(cancellationToken);

        var (clinicName, _, _) = await ClinicAsync(cancellationToken);
        // MonthName is spelled in the current culture.
        var report = new MonthlyStatsReportDto
        {
            ClinicName = clinicName,
            Year = year,
            Month = month,
            MonthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month),
            TotalPatients = totalPatients,
            NewPatients = newPatientDates.Count,
            TotalBookings = bookings.Count,
            TotalExaminations = examinationDates.Count,
            AbsentCount = bookings.Count(b => b.IsAbsent)
        };

        // Each name is a group key, so no name is added twice.
        foreach (var diagnosis in diagnoses)
            report.TopDiagnoses.Add(diagnosis.Name, diagnosis.Count);
        foreach (var medication in medications)
            report.TopMedications.Add(medication.Name, medication.Count);

        // One row per calendar day of the month, including days with no activity.
        for (var day = start; day < end; day = day.AddDays(1))
        {
            // Each row counts items from this midnight up to the next, so a 30-day month yields
            // exactly 30 rows.
            var next = day.AddDays(1);
            report.DailyStats.Add(new()
            {
                Date = day,
                Bookings = bookings.Count(b => b.Date >= day && b.Date < next),
                Examinations = examinationDates.Count(d => d >= day && d < next),
                NewPatients = newPatientDates.Count(d => d >= day && d < next)
            });
        }

        return report;
    }

    /// <summary>
    /// Diagnosis names, followed by the ICD codes chosen for the visit as "code - description".
    /// </summary>
    private static IEnumerable<string> DiagnosisNames(Data.Models.Examination examination) =>
        examination.Diagnoses
            .Where(d => d.Diagnosis != null && !string.IsNullOrWhiteSpace(d.Diagnosis.Name))
            .Select(d => d.Diagnosis!.Name)
            .Concat(examination.IcdCodes
                .Where(c => c.IcdCode != null)
                .Select(c => string.IsNullOrWhiteSpace(c.IcdCode.Description)
                    ? c.IcdCode.Code
                    : c.IcdCode.Code + " - " + c.IcdCode.Description))
            .Distinct();

    /// <summary>The current clinic's name; address and phone come from the report branding.</summary>
    private async Task<(string Name, string? Address, string? Phone)> ClinicAsync(CancellationToken cancellationToken)
    {
        // With no current tenant, the query is skipped. IgnoreQueryFilters lets the tenant row be
        // read regardless of the context's global filters. A missing row or a null tenant falls
        // back to the fixed name.
        var tenantId = _tenantAccessor.CurrentTenantId;
        var name = tenantId is null
            ? null
            : await _context.Tenants.IgnoreQueryFilters().AsNoTracking()
                .Where(t => t.Id == tenantId)
                .Select(t => t.Name)
                .FirstOrDefaultAsync(cancellationToken);
        // Address and phone are always returned as null.
        return (name ?? "ValmeRex", null, null);
    }
}
