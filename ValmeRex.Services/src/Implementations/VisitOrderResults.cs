using System.Globalization;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Writes a lab/imaging result back to the owning visit's investigation and,
/// last but never least, tells the doctor it is ready.
/// </summary>
public static class VisitOrderResults
{
    public const int MaxSummaryLength = 500;

    /// <summary>
    /// One line for the pipeline card, not the whole report — the result row
    /// itself stays the system of record. Abnormal flags are carried through.
    /// </summary>
    public static string LabSummary(LabResult result)
    {
        var line = result.ResultValue?.Trim() ?? string.Empty;
        // For example, "5.4" with unit "mmol/L" and flag "H" gives "5.4 mmol/L (H)". An abnormal
        // result with a blank flag gets "(!)" instead.
        if (!string.IsNullOrWhiteSpace(result.Unit)) line += " " + result.Unit.Trim();
        if (result.IsAbnormal)
            line += string.IsNullOrWhiteSpace(result.AbnormalFlag)
                ? " (!)"
                : " (" + result.AbnormalFlag.Trim() + ")";
        return Truncate(line);
    }

    /// <summary>Impression beats findings — the conclusion is what the card is for.</summary>
    public static string ImagingSummary(ImagingOrder order)
    {
        // A whitespace-only impression falls back to findings. If both are null, the summary is
        // empty and nothing is written.
        var text = string.IsNullOrWhiteSpace(order.Impression) ? order.Findings : order.Impression;
        return Truncate(text?.Trim() ?? string.Empty);
    }

    /// <summary>
    /// Result verified. Write the text back first and unconditionally, so a
    /// partially completed order still shows its finished results. The doctor
    /// is told only once the whole order is completed, not per result.
    /// </summary>
    internal static async Task LabResultVerifiedAsync(
        DbContext db, LabResult result, bool orderCompleted, CancellationToken ct)
    {
        await WriteSummaryAsync(db, result.VisitMedicalInvestigationId, LabSummary(result), ct);
        if (!orderCompleted) return;

        // Deleted results are filtered inside the Include, so the message counts only live rows.
        var order = await db.Set<LabOrder>()
            .Include(o => o.LabResults.Where(r => !r.IsDeleted))
            .FirstOrDefaultAsync(o => o.Id == result.LabOrderId, ct);
        // A missing order still leaves the summary written above. Only the notification is
        // dropped.
        if (order is null) return;

        // One abnormal result is enough to switch both the wording and the priority to High.
        var abnormal = order.LabResults.Count(r => r.IsAbnormal);
        var patient = await PatientNameAsync(db, order.PatientId, ct);
        var message = abnormal > 0
            ? string.Format(CultureInfo.InvariantCulture,
                "{0}: {1} results verified for {2}, {3} abnormal.",
                order.OrderNumber, order.LabResults.Count, patient, abnormal)
            : string.Format(CultureInfo.InvariantCulture,
                "{0}: {1} results verified for {2}.",
                order.OrderNumber, order.LabResults.Count, patient);

        await NotifyAsync(db, order.OrderedById, order.ExaminationId,
            "Lab Results Ready", message,
            NotificationType.LabResultReady,
            abnormal > 0 ? NotificationPriority.High : NotificationPriority.Normal,
            "LabOrder", order.Id, $"/lab-orders/{order.Id}", ct);
    }

    /// <summary>
    /// The summary is always written back; only the first report notifies,
    /// so later edits don't ping the doctor again.
    /// </summary>
    internal static async Task ImagingReportedAsync(
        DbContext db, ImagingOrder order, bool firstReport, CancellationToken ct)
    {
        await WriteSummaryAsync(db, order.VisitMedicalInvestigationId, ImagingSummary(order), ct);
        if (!firstReport) return;

        var study = string.IsNullOrWhiteSpace(order.StudyName)
            ? order.Modality.ToString() : order.StudyName;
        var patient = await PatientNameAsync(db, order.PatientId, ct);

        await NotifyAsync(db, order.OrderedByEmployeeId, order.ExaminationId,
            "Scan report ready",
            string.Format(CultureInfo.InvariantCulture, "{0}: {1} reported for {2}.",
                order.OrderNumber, study, patient),
            NotificationType.Info, NotificationPriority.Normal,
            "ImagingOrder", order.Id, $"/imaging-orders/{order.PatientId}", ct);
    }

    private static async Task WriteSummaryAsync(
        DbContext db, Guid? visitOrderId, string summary, CancellationToken ct)
    {
        // An empty summary or a missing visit link writes nothing. An existing visit result is
        // never blanked this way, and nothing is saved.
        if (visitOrderId is not { } id || summary.Length == 0) return;
        var visit = await db.Set<VisitMedicalInvestigation>()
            .FirstOrDefaultAsync(v => v.Id == id && !v.IsDeleted, ct);
        // Deleted visits are never touched. An unchanged text skips the save, so verifying the
        // same result again leaves ModifiedAt alone.
        if (visit is null || visit.Result == summary) return;
        visit.Result = summary;
        visit.ModifiedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Resolves doctor → user, taking the ordering employee or else the
    /// examination's employee. Links to the encounter when the examination
    /// has a booking, otherwise to the fallback link.
    /// </summary>
    private static async Task NotifyAsync(
        DbContext db, Guid? orderedByEmployeeId, Guid? examinationId,
        string title, string message, NotificationType type,
        NotificationPriority priority, string relatedType, Guid relatedId,
        string fallbackLink, CancellationToken ct)
    {
        var employeeId = orderedByEmployeeId;
        Guid? bookingId = null;
        if (examinationId is { } examId)
        {
            var exam = await db.Set<Examination>()
                .Where(e => e.Id == examId)
                .Select(e => new { e.EmployeeId, e.BookingId })
                .FirstOrDefaultAsync(ct);
            // The ordering employee always wins, and the examination's employee only fills a null.
            // The booking is taken from the examination whichever doctor is chosen.
            employeeId ??= exam?.EmployeeId;
            bookingId = exam?.BookingId;
        }

        if (employeeId is { } doctorId)
        {
            var userId = await db.Set<Employee>()
                .Where(e => e.Id == doctorId).Select(e => e.UserId).FirstOrDefaultAsync(ct);
            // Without a doctor or a linked user account, nothing is added and the call returns
            // quietly. The summary was already saved by then.
            if (userId is { } uid)
            {
                db.Set<Notification>().Add(new Notification
                {
                    Id = Guid.NewGuid(),
                    UserId = uid,
                    Title = title,
                    Message = message,
                    Type = type,
                    Priority = priority,
                    LinkUrl = bookingId is { } bid ? $"/encounter/{bid}" : fallbackLink,
                    RelatedEntityType = relatedType,
                    RelatedEntityId = relatedId,
                    ExpiresAt = DateTime.UtcNow.AddDays(30)
                });
                await db.SaveChangesAsync(ct);
            }
        }
    }

    private static async Task<string> PatientNameAsync(
        DbContext db, Guid patientId, CancellationToken ct) =>
        await db.Set<Patient>().Where(p => p.Id == patientId).Select(p => p.Name)
            .FirstOrDefaultAsync(ct) ?? "?";

    // ≤ 499 chars + the ellipsis = MaxSummaryLength.
    private static string Truncate(string text) =>
        text.Length <= MaxSummaryLength ? text : text[..(MaxSummaryLength - 1)] + "…";
}
