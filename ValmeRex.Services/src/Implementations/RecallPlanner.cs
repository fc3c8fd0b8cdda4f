using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Recall-list construction behind a recall campaign run: it decides, per patient, whether a campaign
/// row should be created. New rows and the campaign's run marker are added to the context; saving them
/// is left to the caller.
/// </summary>
internal static class RecallPlanner
{
    /// <summary>
    /// The interval used when a campaign's <see cref="RecallCampaign.RecallIntervalDays" /> is unset.
    /// </summary>
    public const int DefaultIntervalDays = 180;

    /// <summary>
    /// How far ahead of today a patient's recall may fall due and still be put on the list.
    /// </summary>
    public static readonly TimeSpan Lookahead = TimeSpan.FromDays(14);

    /// <summary>
    /// Builds the recall list for <paramref name="campaign" /> against <paramref name="today" />
    /// and marks the campaign as run.
    /// </summary>
    /// <returns>The number of rows added.</returns>
    public static async Task<int> GenerateAsync(ServerDbContext context, RecallCampaign campaign, DateTime today, CancellationToken cancellationToken)
    {
        var intervalDays = campaign.RecallIntervalDays > 0 ? campaign.RecallIntervalDays : DefaultIntervalDays;

        // The newest last visit that is due within the look-ahead window.
        var latestVisit = today.Date + Lookahead - TimeSpan.FromDays(intervalDays);

        var lastVisits = await LastVisitsAsync(context, cancellationToken);

        // With the 180-day default, a last visit 166 or more days before today qualifies (14 days
        // of look-ahead minus 180), so a due date can fall up to two weeks after today.
        var lapsed = lastVisits.Where(visit => visit.Value <= latestVisit).ToList();
        // Returns before the run marker is stamped, so a campaign with no lapsed patients is left
        // unmarked.
        if (lapsed.Count == 0) return 0;

        var candidates = lapsed.Select(visit => visit.Key).ToList();

        // A patient with a booking from today onward is already coming back.
        var booked = (await context.Bookings.AsNoTracking()
                .Where(b => !b.IsDeleted && !b.IsAbsent && b.PatientId != null && b.Date >= today.Date && candidates.Contains(b.PatientId.Value))
                .Select(b => b.PatientId!.Value)
                .ToListAsync(cancellationToken))
            .ToHashSet();

        var recalled = await context.PatientRecalls.AsNoTracking()
            .Where(r => !r.IsDeleted && r.RecallCampaignId == campaign.Id && candidates.Contains(r.PatientId))
            .Select(r => new { r.PatientId, r.DueDate })
            .ToListAsync(cancellationToken);

        // An existing row due after the last visit already covers it.
        var waiting = recalled.GroupBy(r => r.PatientId)
            .ToDictionary(g => g.Key, g => g.Max(r => r.DueDate));

        var patients = await context.Patients.AsNoTracking()
            .Where(p => !p.IsDeleted && candidates.Contains(p.Id))
            .Select(p => p.Id)
            .ToHashSetAsync(cancellationToken);

        var generated = 0;
        foreach (var (patientId, lastVisit) in lapsed)
        {
            if (!patients.Contains(patientId)) continue;
            if (booked.Contains(patientId)) continue;
            // Only rows of this campaign count, and only the newest due date is compared; a row
            // due on or before the last visit belongs to an earlier visit.
            if (waiting.TryGetValue(patientId, out var dueDate) && dueDate > lastVisit) continue;

            context.PatientRecalls.Add(new PatientRecall
            {
                RecallCampaignId = campaign.Id,
                PatientId = patientId,
                DueDate = lastVisit.Date.AddDays(intervalDays),
                Status = RecallStatus.Scheduled,
            });

            generated++;
        }

        campaign.LastRunDate = DateTime.UtcNow;
        campaign.ModifiedAt = DateTime.UtcNow;

        // Counts rows added to the context, not rows saved.
        return generated;
    }

    /// <summary>
    /// The date of the latest un-deleted, examined booking per patient.
    /// </summary>
    public static async Task<Dictionary<Guid, DateTime>> LastVisitsAsync(ServerDbContext context, CancellationToken cancellationToken)
    {
        // Visits not marked examined, and bookings without a patient, never set a last visit.
        var examined = await context.Bookings.AsNoTracking()
            .Where(b => !b.IsDeleted && b.IsExamined && b.PatientId != null)
            .GroupBy(b => b.PatientId!.Value)
            .Select(g => new { PatientId = g.Key, Last = g.Max(b => b.Date) })
            .ToListAsync(cancellationToken);

        return examined.ToDictionary(v => v.PatientId, v => v.Last);
    }
}
