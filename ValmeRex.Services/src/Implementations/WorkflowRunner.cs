/*
 * Runs the clinic's active automated workflows against recent records. For each workflow,
 * RunDueAsync computes a time window from the delay and the look-back limit, and FindEventsAsync
 * turns the trigger name into a query over patients, bookings, examinations or payments. Events
 * that already have a journal row for that workflow are dropped. RunActionsAsync builds the
 * journal row for each remaining event, queuing messages through QueueMessageAsync and the
 * messenger or adding tasks. Everything is staged on the shared context and messenger, and both
 * are saved once, after all workflows.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Messaging;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Evaluates automated workflows. For every active workflow it finds the clinic
/// events of its trigger — new patients, created bookings, missed appointments,
/// finished visits, received payments — that fall inside the look-back window,
/// after the configured delay, and runs the workflow's actions for each of them:
/// a patient message or a follow-up task.
///
/// Each event is handled at most once per workflow, and every run is journaled
/// with one journal row per workflow per event.
/// </summary>
public sealed class WorkflowRunner
{
    /// <summary>
    /// Caps how far back a run looks, so events older than three days before the delayed cutoff are
    /// never picked up.
    /// </summary>
    private static readonly TimeSpan Lookback = TimeSpan.FromDays(3);
    /// <summary>
    /// Limits journal rows per workflow per run; events beyond the cap are left for later runs
    /// while they stay inside the window.
    /// </summary>
    private const int MaxEventsPerWorkflow = 200;

    private readonly ClinicDbContext db;
    private readonly PatientMessenger messenger;

    public WorkflowRunner(ClinicDbContext context, PatientMessenger messenger)
    {
        db = context;
        this.messenger = messenger;
    }

    /// <summary>
    /// Returns the number of events handled, which equals the journal rows added in this run.
    /// </summary>
    public async Task<int> RunDueAsync(DateTime utcNow, CancellationToken cancellationToken = default)
    {
        var workflows = await db.AutomatedWorkflows
            .Where(w => !w.IsDeleted && w.IsActive)
            .ToListAsync(cancellationToken);

        var handled = 0;
        foreach (var workflow in workflows)
        {
            // A workflow with no parsed actions is skipped entirely, and its events are not
            // journaled.
            var actions = WorkflowActionDto.Parse(workflow.ActionsJson);
            if (actions.Count == 0)
            {
                continue;
            }

            // Null or negative delays count as zero. For example, with a 60 minute delay and
            // utcNow at 10:00, until is 09:00 and only events up to 09:00 qualify.
            var until = utcNow.AddMinutes(-Math.Max(0, workflow.DelayMinutes ?? 0));
            // Uses the later of the workflow's creation time and until minus three days, so events
            // that predate the workflow are never acted on.
            var from = workflow.CreatedAt > until - Lookback ? workflow.CreatedAt : until - Lookback;
            var events = await FindEventsAsync(workflow.TriggerEvent, from, until, cancellationToken);
            if (events.Count == 0)
            {
                continue;
            }

            var entityIds = events.Select(e => e.EntityId).ToList();
            // Fetches which of the found entities this workflow has already journaled; only those
            // ids are compared.
            var done = await db.WorkflowExecutionLogs
                .Where(l => l.WorkflowId == workflow.Id
                    && l.TriggeredByEntityId != null
                    && entityIds.Contains(l.TriggeredByEntityId.Value))
                .Select(l => l.TriggeredByEntityId!.Value)
                .ToListAsync(cancellationToken);

            // The cap is applied after removing already handled events, so handled events never
            // use up slots.
            foreach (var triggerEvent in events.Where(e => !done.Contains(e.EntityId))
                .Take(MaxEventsPerWorkflow))
            {
                // A row is added even when the patient is missing or no action ran, so that event
                // is not retried.
                db.WorkflowExecutionLogs.Add(await RunActionsAsync(
                    workflow, actions, triggerEvent, utcNow, cancellationToken));
                handled++;
            }
        }

        // The context is saved before the messenger; if this save throws, the messenger save is
        // not reached.
        await db.SaveChangesAsync(cancellationToken);
        await messenger.SaveAsync(cancellationToken);
        return handled;
    }

    /// <summary>Executes a workflow's actions for one event and returns the journal
    /// row describing the outcome.</summary>
    private async Task<WorkflowExecutionLog> RunActionsAsync(
        AutomatedWorkflow workflow,
        List<WorkflowActionDto> actions,
        TriggerEvent triggerEvent,
        DateTime utcNow,
        CancellationToken cancellationToken)
    {
        // The trigger name itself is stored as the entity type, matching what the trigger query
        // reads.
        var log = new WorkflowExecutionLog
        {
            WorkflowId = workflow.Id,
            PatientId = triggerEvent.PatientId,
            TriggeredByEntityId = triggerEvent.EntityId,
            TriggeredByEntityType = workflow.TriggerEvent,
            ExecutedAt = utcNow,
        };

        var patient = await db.Patients
            .FirstOrDefaultAsync(p => p.Id == triggerEvent.PatientId && !p.IsDeleted, cancellationToken);
        // Missing or deleted patients give a row whose Success keeps its default and whose message
        // explains why.
        if (patient is null)
        {
            log.ResultMessage = "Patient not found.";
            return log;
        }

        var results = new List<string>();
        foreach (var action in actions)
        {
            // An unknown action type, or one whose message or title is blank, matches no case and
            // adds no result.
            switch (action.Type)
            {
                case "SendMessage" when !string.IsNullOrWhiteSpace(action.Message):
                    var channel = await QueueMessageAsync(
                        workflow.TriggerEvent, action.Message!, patient, triggerEvent.EntityId, cancellationToken);
                    // A null channel from the messenger is recorded as a skipped message rather
                    // than a failure.
                    results.Add(channel is null ? "Message skipped: no phone number" : $"Message queued by {channel}");
                    break;

                case "CreateTask" when !string.IsNullOrWhiteSpace(action.TaskTitle):
                    db.ClinicTasks.Add(new ClinicTask
                    {
                        Title = action.TaskTitle!,
                        Description = workflow.Name,
                        Category = TaskCategory.Administrative,
                        PatientId = patient.Id,
                        DueDate = utcNow.Date.AddDays(Math.Max(0, action.TaskDueDays)),
                        RelatedEntityType = workflow.TriggerEvent,
                        RelatedEntityId = triggerEvent.EntityId,
                    });
                    results.Add("Task created");
                    break;
            }
        }

        // Any recorded result counts as success, including a skipped message.
        log.Success = results.Count > 0;
        log.ResultMessage = results.Count > 0 ? string.Join("; ", results) : "No action to take.";
        log.ActionsTakenJson = workflow.ActionsJson;
        return log;
    }

    private async Task<string?> QueueMessageAsync(
        string trigger, string message, Patient patient, Guid entityId, CancellationToken cancellationToken)
    {
        // The same text serves both the English and Arabic keys.
        var bodies = new Dictionary<string, string> { ["en"] = message, ["ar"] = message };

        // Only a booking that still exists gets the confirmation template with booking values;
        // otherwise BookingCreated falls through to the general mapping.
        if (trigger == "BookingCreated"
            && await db.Bookings.AsNoTracking().FirstOrDefaultAsync(b => b.Id == entityId, cancellationToken) is { } booking)
        {
            return await messenger.QueueAsync(
                patient, TemplateCategory.BookingConfirmation, bodies,
                (clinic, language) => WhatsAppMessageComposer.BookingValues(booking, patient, clinic, language),
                bookingId: booking.Id, allowWhatsApp: true, cancellationToken);
        }

        // Triggers without their own category, including NoShow and a BookingCreated whose booking
        // is gone, use the announcement category.
        var category = trigger switch
        {
            "PatientRegistered" => TemplateCategory.WelcomeMessage,
            "VisitCompleted" => TemplateCategory.FollowUp,
            "PaymentReceived" => TemplateCategory.PaymentConfirmation,
            _ => TemplateCategory.ClinicAnnouncement,
        };

        return await messenger.QueueAsync(
            patient, category, bodies,
            (clinic, _) => WhatsAppMessageComposer.PatientValues(patient, clinic),
            allowWhatsApp: true, cancellationToken: cancellationToken);
    }

    /// <summary>The events of a trigger inside the window, as the entity the
    /// journal row will reference plus the patient it concerns.</summary>
    private async Task<List<TriggerEvent>> FindEventsAsync(
        string trigger, DateTime from, DateTime until, CancellationToken cancellationToken)
    {
        // Each window excludes from and includes until. NoShow uses the modification time, falling
        // back to creation time. Bookings without a patient are dropped. Examinations and payments
        // are inner-joined to bookings and invoices to reach the patient, so unmatched rows
        // vanish. Any other trigger name yields no query.
        IQueryable<TriggerEvent>? query = trigger switch
        {
            "PatientRegistered" => db.Patients
                .Where(p => !p.IsDeleted && p.CreatedAt > from && p.CreatedAt <= until)
                .Select(p => new TriggerEvent(p.Id, p.Id)),

            "BookingCreated" => db.Bookings
                .Where(b => !b.IsDeleted && b.PatientId != null && b.CreatedAt > from && b.CreatedAt <= until)
                .Select(b => new TriggerEvent(b.Id, b.PatientId!.Value)),

            "NoShow" => db.Bookings
                .Where(b => !b.IsDeleted && b.IsAbsent && b.PatientId != null
                    && (b.ModifiedAt ?? b.CreatedAt) > from && (b.ModifiedAt ?? b.CreatedAt) <= until)
                .Select(b => new TriggerEvent(b.Id, b.PatientId!.Value)),

            // A visit is finished the moment its examination is written.
            "VisitCompleted" => db.Examinations
                .Where(e => !e.IsDeleted && e.CreatedAt > from && e.CreatedAt <= until)
                .Join(db.Bookings.Where(b => b.PatientId != null),
                    e => e.BookingId, b => b.Id,
                    (e, b) => new TriggerEvent(e.Id, b.PatientId!.Value)),

            "PaymentReceived" => db.Payments
                .Where(p => !p.IsDeleted && p.CreatedAt > from && p.CreatedAt <= until)
                .Join(db.Invoices, p => p.InvoiceId, i => i.Id,
                    (p, i) => new TriggerEvent(p.Id, i.PatientId)),

            _ => null,
        };

        // Unknown triggers produce an empty list, which makes the caller skip the workflow.
        return query is null ? [] : await query.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Pairs the entity that raised the event with the patient it concerns; the entity id is what
    /// the journal uses to detect repeats.
    /// </summary>
    private sealed record TriggerEvent(Guid EntityId, Guid PatientId);
}
