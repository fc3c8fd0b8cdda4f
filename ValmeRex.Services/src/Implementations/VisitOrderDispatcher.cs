using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>Syncs lab and imaging orders with the investigations requested on visits: new
/// investigations are dispatched as orders, and an investigation removed from its visit withdraws
/// its pending result or order while nothing has been done on it yet.</summary>
public class VisitOrderDispatcher
{
    internal static readonly TimeSpan Window = TimeSpan.FromDays(7);
    private const int Attempts = 3;

    private readonly ServerDbContext _context;
    private readonly ValmeRexProfileService? _profiles;
    private readonly List<object> _touched = new();

    public VisitOrderDispatcher(ServerDbContext context, ValmeRexProfileService? profiles = null)
    {
        _context = context;
        _profiles = profiles;
    }

    /// <summary>Creates orders for the investigations not dispatched yet, then withdraws those whose
    /// investigation was removed, and saves. A failed save (for instance two saves racing for the
    /// same order number) is undone and the whole pass is retried; after the last attempt nothing is
    /// reported as changed.</summary>
    public async Task<int> DispatchAsync(CancellationToken cancellationToken = default)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return await DispatchOnceAsync(cancellationToken);
            }
            catch (DbUpdateException) when (attempt < Attempts)
            {
                // Added orders and results are dropped from the context before the retry. Left
                // tracked, they would be saved again next to the new ones, and their numbers would
                // repeat those the retry computes.
                Forget();
            }
            catch (DbUpdateException)
            {
                Forget();
                // After the third failed attempt the changes are undone and 0 is reported, even
                // though orders were built.
                return 0;
            }
        }
    }

    private async Task<int> DispatchOnceAsync(CancellationToken cancellationToken)
    {
        // Each attempt tracks only the entities it touches, so Forget undoes that attempt alone.
        _touched.Clear();

        var created = await CreateNewAsync(cancellationToken);
        var removed = await WithdrawRemovedAsync(cancellationToken);
        var changed = created + removed;

        // The save is skipped when nothing changed.
        if (changed > 0)
        {
            await _context.SaveChangesAsync(cancellationToken);
        }

        _touched.Clear();
        return changed;
    }

    /// <summary>Creates orders for recent investigations that have none yet: one lab order per
    /// examination, which its lab tests join, and one imaging order per imaging study.</summary>
    private async Task<int> CreateNewAsync(CancellationToken cancellationToken)
    {
        // Requests older than the window are never dispatched, even if they have no order.
        var since = DateTime.UtcNow - Window;

        var pending = await _context.VisitMedicalInvestigations.AsNoTracking()
            .Where(v => !v.IsDeleted && v.CreatedAt >= since && v.Examination != null
                        && v.Examination.Booking != null && v.Examination.Booking.PatientId != null)
            .Select(v => new
            {
                v.Id,
                v.ExaminationId,
                v.InvestigationId,
                v.Notes,
                v.Priority,
                PatientId = v.Examination!.Booking!.PatientId!.Value,
                DoctorId = v.Examination.EmployeeId
            })
            .ToListAsync(cancellationToken);

        if (pending.Count == 0)
        {
            return 0;
        }

        var profiles = _profiles == null ? null : await _profiles.GetEnabledModulesAsync(cancellationToken);
        // Without a profile service both modules count as enabled. Module names are matched
        // ignoring case.
        var toLab = profiles == null || profiles.Contains("Lab", StringComparer.OrdinalIgnoreCase);
        var toImaging = profiles == null || profiles.Contains("ImagingOrders", StringComparer.OrdinalIgnoreCase);

        if (!toLab && !toImaging)
        {
            return 0;
        }

        var ids = pending.Select(c => c.Id).ToList();

        // Withdrawn rows are read past the query filters too, so an already-withdrawn row is not
        // created a second time.
        var alreadyLinked = (await _context.LabResults.IgnoreQueryFilters()
            .Where(r => r.VisitMedicalInvestigationId != null && ids.Contains(r.VisitMedicalInvestigationId.Value))
            .Select(r => r.VisitMedicalInvestigationId!.Value)
            .ToListAsync(cancellationToken))
            .Concat((await _context.ImagingOrders.IgnoreQueryFilters()
                .Where(o => o.VisitMedicalInvestigationId != null && ids.Contains(o.VisitMedicalInvestigationId.Value))
                .Select(o => o.VisitMedicalInvestigationId!.Value)
                .ToListAsync(cancellationToken)))
            .ToHashSet();

        var unlinked = pending.Where(c => !alreadyLinked.Contains(c.Id)).ToList();

        if (unlinked.Count == 0)
        {
            return 0;
        }

        var investigationIds = unlinked.Select(c => c.InvestigationId).Distinct().ToList();

        var catalog = await _context.MedicalInvestigations.AsNoTracking()
            .Where(m => investigationIds.Contains(m.Id))
            .ToDictionaryAsync(m => m.Id, cancellationToken);

        var changed = 0;

        var labLinks = unlinked.Where(c => toLab && catalog.TryGetValue(c.InvestigationId, out var m) && m.Kind == InvestigationKind.Lab).ToList();
        var visitGroups = labLinks.GroupBy(c => c.ExaminationId).ToList();

        if (visitGroups.Count > 0)
        {
            var visitIds = visitGroups.Select(g => (Guid?)g.Key).ToList();

            // An order still open on the examination is reused instead of creating a second one.
            var active = await _context.LabOrders
                .Where(o => !o.IsDeleted && visitIds.Contains(o.ExaminationId)
                            && o.Status != LabOrderStatus.Completed && o.Status != LabOrderStatus.Cancelled)
                .OrderBy(o => o.OrderDate)
                .ToListAsync(cancellationToken);

            // Lab order numbers and dates use local time. Imaging orders below use UTC, so their
            // day stamps can differ near midnight.
            var now = DateTime.Now;
            var stamp = $"LAB-{now:yyyyMMdd}-";
            // The next number is read once per pass and then incremented in memory. Two passes
            // running at once can pick the same number, and the failed save is then retried.
            var number = await NextNumberAsync(_context.LabOrders.IgnoreQueryFilters().Select(o => o.OrderNumber), stamp, cancellationToken);

            foreach (var visit in visitGroups)
            {
                // Patient and doctor come from the first request, since every request in the group
                // shares the examination.
                var first = visit.First();
                // The highest priority in the group wins, by the enum's order. An existing order
                // is only raised, never lowered.
                var urgency = visit.Max(w => w.Priority);
                // Reused orders are tracked, so the priority raise and notes below are saved with
                // them.
                var order = active.FirstOrDefault(o => o.ExaminationId == visit.Key);

                if (order == null)
                {
                    order = new LabOrder
                    {
                        Id = Guid.NewGuid(),
                        OrderNumber = $"{stamp}{number++:D4}",
                        PatientId = first.PatientId,
                        ExaminationId = visit.Key,
                        OrderedById = first.DoctorId,
                        OrderDate = now,
                        Priority = urgency,
                        Status = LabOrderStatus.Pending
                    };
                    _context.LabOrders.Add(order);
                }
                else if (urgency > order.Priority)
                {
                    order.Priority = urgency;
                }

                // Counts once per examination, whether the order is new, reused, or unchanged.
                changed++;
                _touched.Add(order);

                foreach (var c in visit)
                {
                    // Indexing cannot miss here, because lab requests were filtered by
                    // TryGetValue.
                    var m = catalog[c.InvestigationId];
                    var result = new LabResult
                    {
                        Id = Guid.NewGuid(),
                        LabOrderId = order.Id,
                        InvestigationId = m.Id,
                        VisitMedicalInvestigationId = c.Id,
                        TestName = m.Name,
                        Category = m.Category,
                        Unit = m.Unit,
                        ReferenceRange = m.ReferenceRange,
                        Status = LabResultStatus.Pending
                    };
                    _context.LabResults.Add(result);
                    _touched.Add(result);

                    // The doctor's notes travel along as clinical notes.
                    if (!string.IsNullOrWhiteSpace(c.Notes))
                    {
                        // Each test adds its own line, "Name: note", below any notes the order
                        // already has.
                        order.ClinicalNotes = string.IsNullOrEmpty(order.ClinicalNotes)
                            ? $"{m.Name}: {c.Notes.Trim()}"
                            : $"{order.ClinicalNotes}\n{m.Name}: {c.Notes.Trim()}";
                    }
                }
            }
        }

        var imaging = unlinked.Where(c => toImaging && catalog.TryGetValue(c.InvestigationId, out var m) && m.Kind == InvestigationKind.Imaging).ToList();

        if (imaging.Count > 0)
        {
            var now = DateTime.UtcNow;
            var stamp = $"IMG-{now:yyyyMMdd}-";
            var number = await NextNumberAsync(_context.ImagingOrders.IgnoreQueryFilters().Select(o => o.OrderNumber), stamp, cancellationToken);

            foreach (var c in imaging)
            {
                var m = catalog[c.InvestigationId];
                var order = new ImagingOrder
                {
                    Id = Guid.NewGuid(),
                    PatientId = c.PatientId,
                    ExaminationId = c.ExaminationId,
                    OrderedByEmployeeId = c.DoctorId,
                    OrderNumber = $"{stamp}{number++:D4}",
                    OrderDate = now,
                    Modality = m.Modality.GetValueOrDefault(),
                    BodyPart = m.BodyPart,
                    StudyName = m.Name,
                    InvestigationId = m.Id,
                    VisitMedicalInvestigationId = c.Id,
                    ClinicalIndication = string.IsNullOrWhiteSpace(c.Notes) ? null : c.Notes.Trim(),
                    Priority = c.Priority switch
                    {
                        LabOrderPriority.Urgent => ImagingPriority.Urgent,
                        LabOrderPriority.STAT => ImagingPriority.Stat,
                        _ => ImagingPriority.Routine
                    },
                    Status = ImagingOrderStatus.Ordered
                };
                _context.ImagingOrders.Add(order);
                _touched.Add(order);
                changed++;
            }
        }

        return changed;
    }

    /// <summary>An investigation removed from its visit withdraws its lab result while the result is
    /// still pending without a value and its order is open; an order left with no live result is
    /// cancelled. Imaging orders of removed investigations are cancelled while pending or scheduled.</summary>
    private async Task<int> WithdrawRemovedAsync(CancellationToken cancellationToken)
    {
        // Investigations still on a visit; a result or order pointing elsewhere was removed.
        var liveOrders = _context.VisitMedicalInvestigations.Where(v => !v.IsDeleted && v.Examination != null);

        var changed = 0;

        // Only untouched results are withdrawn: still pending, with no value, and in an open
        // order.
        var orphaned = await _context.LabResults
            .Where(r => !r.IsDeleted && r.VisitMedicalInvestigationId != null
                        && r.Status == LabResultStatus.Pending
                        && (r.ResultValue == null || r.ResultValue == "")
                        && r.LabOrder != null
                        && r.LabOrder.Status != LabOrderStatus.Completed && r.LabOrder.Status != LabOrderStatus.Cancelled
                        && !liveOrders.Any(v => v.Id == r.VisitMedicalInvestigationId))
            .ToListAsync(cancellationToken);

        if (orphaned.Count > 0)
        {
            foreach (var result in orphaned)
            {
                result.IsDeleted = true;
                _touched.Add(result);
            }

            changed += orphaned.Count;

            foreach (var orderId in orphaned.Select(r => r.LabOrderId).Distinct())
            {
                // Only results live in the database are loaded; those withdrawn above come back
                // with their tracked state.
                var order = await _context.LabOrders.Include(o => o.LabResults.Where(r => !r.IsDeleted))
                    .FirstAsync(o => o.Id == orderId, cancellationToken);

                // All is true on an empty list, so an order whose results were all withdrawn is
                // cancelled.
                if (order.LabResults.All(r => r.IsDeleted))
                {
                    order.Status = LabOrderStatus.Cancelled;
                    _touched.Add(order);
                    changed++;
                }
            }
        }

        var idle = await _context.ImagingOrders
            .Where(o => !o.IsDeleted && o.VisitMedicalInvestigationId != null
                        && (o.Status == ImagingOrderStatus.Ordered || o.Status == ImagingOrderStatus.Scheduled)
                        && !liveOrders.Any(v => v.Id == o.VisitMedicalInvestigationId))
            .ToListAsync(cancellationToken);

        foreach (var order in idle)
        {
            // Imaging orders are cancelled rather than deleted, and only while pending or
            // scheduled.
            order.Status = ImagingOrderStatus.Cancelled;
            _touched.Add(order);
        }

        changed += idle.Count;

        return changed;
    }

    /// <summary>Returns the number after the highest one already used under the prefix; numbers that
    /// do not parse count as 0.</summary>
    internal static async Task<int> NextNumberAsync(IQueryable<string> numbers, string prefix, CancellationToken cancellationToken)
    {
        var existing = await numbers.Where(n => n.StartsWith(prefix)).ToListAsync(cancellationToken);
        // The suffix after the prefix is parsed. With "...-0007" and "...-0012" under the prefix,
        // the result is 13, formatted as "0013". Suffixes that do not parse count as 0, and no
        // match gives 1.
        return existing.Select(n => int.TryParse(n.AsSpan(prefix.Length), out var value) ? value : 0).DefaultIfEmpty(0).Max() + 1;
    }

    /// <summary>Undoes an attempt: entities it added are detached, and entities it changed are
    /// reloaded from the database.</summary>
    private void Forget()
    {
        foreach (var entity in _touched)
        {
            var entry = _context.Entry(entity);

            // Entities added by the attempt are detached, which also removes them from their
            // DbSet.
            if (entry.State == EntityState.Added)
            {
                entry.State = EntityState.Detached;
            }
            else if (entry.State is not EntityState.Detached)
            {
                // Reload discards tracked edits such as IsDeleted, Status or Priority and restores
                // the database values.
                entry.Reload();
            }
        }

        _touched.Clear();
    }
}
