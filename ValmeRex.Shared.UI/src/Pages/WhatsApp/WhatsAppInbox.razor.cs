/*
 * A Blazor page for a WhatsApp inbox. It lists conversations filtered by a search term and an
 * unread-only flag, and shows one selected conversation in detail. From there the user can send
 * text or a template, set consent, link a patient, or save media to documents. On initialization
 * it loads the sendable templates, may start a conversation for a patient query value, loads the
 * list, selects a contact, and starts a loop that refreshes every ten seconds. User actions run
 * through RunAsync, whose busy flag makes the loop skip ticks, and Dispose stops the loop.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.WhatsApp;

[Authorize]
[Route("/whatsapp/inbox")]
public partial class WhatsAppInbox : IDisposable
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private AppSessionState Session { get; set; } = default!;

    [Inject]
    private IPatientService PatientService { get; set; } = default!;

    [Inject]
    private IWhatsAppInboxService Inbox { get; set; } = default!;

    private List<WhatsAppConversationDto> _conversations = new();

    private WhatsAppConversationDetailDto? _detail;

    private List<WhatsAppTemplateDto> _templates = new();

    private PatientDto? _patientToLink;

    private Guid? _selectedId;

    private Guid? _templateId;

    private string? _search;

    private string? _text;

    private bool _unreadOnly;

    private bool _busy;

    private PeriodicTimer? _timer;

    /// <summary>
    /// Created with the component so that Dispose can cancel it even before initialization
    /// finishes. OnInitializedAsync then checks it before starting the loop.
    /// </summary>
    private CancellationTokenSource? _refreshCancellation = new();

    [SupplyParameterFromQuery(Name = "contact")]
    public Guid? ContactId { get; set; }

    [SupplyParameterFromQuery(Name = "patient")]
    public Guid? PatientId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        var templates = await Inbox.GetSendableTemplatesAsync();
        _templates = templates.Valid && templates.Response != null ? templates.Response.ToList() : new();

        // When the patient query value is present and starting the conversation succeeds, the
        // returned contact replaces any contact query value and is selected below. On failure, the
        // original ContactId is kept.
        if (PatientId is { } patientId)
        {
            var created = await Inbox.StartConversationAsync(patientId);
            if (created.Valid) ContactId = created.Response;
            else Snackbar.Add(created.GetErrorMessage(), Severity.Warning);
        }

        await LoadConversationsAsync();
        if (ContactId is { } selectedContact) await SelectAsync(selectedContact);
        if (_refreshCancellation!.IsCancellationRequested) return;
        // Deliberately not awaited, so initialization completes and the page renders while the
        // loop keeps running.
        _ = RefreshPeriodicallyAsync(_refreshCancellation.Token);
    }

    private async Task RefreshPeriodicallyAsync(CancellationToken cancellationToken)
    {
        // The timer is created here but disposed in Dispose. A tick awaited after that disposal
        // ends the loop through the ObjectDisposedException handler.
        _timer = new PeriodicTimer(TimeSpan.FromSeconds(10));

        try
        {
            while (await _timer.WaitForNextTickAsync(cancellationToken))
            {
                // InvokeAsync runs the refresh on the renderer's context. Since this runs outside
                // a lifecycle or event handler, StateHasChanged must be called explicitly.
                await InvokeAsync(async () =>
                {
                    // Skips this tick while a RunAsync action is running, so a refresh cannot
                    // overwrite state the action is loading. The next attempt comes ten seconds
                    // later.
                    if (_busy) return;
                    await LoadConversationsAsync();
                    // Passing true means new unread messages in the open conversation are marked
                    // read on every refresh.
                    if (_selectedId is { } contactId) await LoadDetailAsync(contactId, true);
                    StateHasChanged();
                });
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task LoadConversationsAsync()
    {
        var result = await Inbox.GetConversationsAsync(_search, _unreadOnly);
        _conversations = result.Valid && result.Response != null ? result.Response.ToList() : new();
    }

    private async Task SelectAsync(Guid contactId)
    {
        _selectedId = contactId;
        _text = null;
        _patientToLink = null;
        await LoadDetailAsync(contactId, true);
    }

    private async Task LoadDetailAsync(Guid contactId, bool markRead)
    {
        var result = await Inbox.GetConversationAsync(contactId);
        if (!result.Valid || result.Response == null)
        {
            _detail = null;
            return;
        }

        _detail = result.Response;
        // Marking read needs the contact's entry in the currently loaded list, so a contact
        // filtered out by search or unread-only is not marked. Zeroing UnreadCount locally updates
        // the badge without reloading the list.
        var conversation = _conversations?.FirstOrDefault(c => c.ContactId == contactId);
        if (markRead && conversation != null && conversation.UnreadCount > 0)
        {
            await Inbox.MarkConversationReadAsync(contactId);
            conversation.UnreadCount = 0;
        }
    }

    private async Task OnSearchChanged(string? search)
    {
        _search = search;
        await LoadConversationsAsync();
    }

    private async Task OnUnreadOnlyChanged(bool unreadOnly)
    {
        _unreadOnly = unreadOnly;
        await LoadConversationsAsync();
    }

    private async Task SendTextAsync()
    {
        // Nothing is sent without a selected contact or with blank or whitespace-only text.
        if (_selectedId is not { } id || string.IsNullOrWhiteSpace(_text)) return;
        await RunAsync(async () =>
        {
            var result = await Inbox.SendTextAsync(id, _text, Session.CurrentUser?.Id);
            // The draft is cleared only on success, leaving it in the box for a retry after an
            // error.
            if (result.Valid) _text = null;
            else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            // Detail is reloaded with markRead false, then the list is reloaded to pick up the new
            // last message.
            await LoadDetailAsync(id, false);
            await LoadConversationsAsync();
        });
    }

    private async Task SendTemplateAsync()
    {
        if (_selectedId is not { } id || _templateId is not { } templateId) return;
        await RunAsync(async () =>
        {
            var result = await Inbox.SendTemplateAsync(id, templateId, Session.CurrentUser?.Id);
            if (!result.Valid) Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            await LoadDetailAsync(id, false);
            await LoadConversationsAsync();
        });
    }

    private async Task SetConsentAsync(bool optedIn)
    {
        if (_selectedId is not { } id) return;
        await RunAsync(async () =>
        {
            var result = await Inbox.SetConsentAsync(id, optedIn);
            if (result.Valid) Snackbar.Add(optedIn ? L["WhatsAppConsentSaved"] : L["WhatsAppConsentWithdrawn"], Severity.Success);
            else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            await LoadDetailAsync(id, false);
        });
    }

    private async Task LinkPatientAsync(PatientDto? patient)
    {
        if (_selectedId is not { } id) return;
        await RunAsync(async () =>
        {
            // A null patient passes a null id to the service.
            var result = await Inbox.LinkPatientAsync(id, patient?.Id);
            if (!result.Valid) Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            // The pending patient choice is cleared whether or not linking succeeded.
            _patientToLink = null;
            await LoadDetailAsync(id, false);
            await LoadConversationsAsync();
        });
    }

    private async Task SaveMediaAsync(Guid messageId)
    {
        await RunAsync(async () =>
        {
            var result = await Inbox.SaveMediaToDocumentsAsync(messageId);
            Snackbar.Add(result.Valid ? L["WhatsAppSavedToDocuments"] : result.GetErrorMessage(), result.Valid ? Severity.Success : Severity.Error);
            if (_selectedId is { } id)
                await LoadDetailAsync(id, false);
        });
    }

    private async Task<IEnumerable<PatientDto>> SearchPatientsAsync(string? term, CancellationToken cancellationToken)
    {
        // Terms shorter than two characters after trimming skip the service. For example, " a "
        // trims to "a", which has length 1, so the result is empty. Service results are capped at
        // 20.
        if (string.IsNullOrWhiteSpace(term) || term.Trim().Length < 2) return Array.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(term.Trim(), cancellationToken);
        return result.Valid && result.Response != null ? result.Response.Take(20) : Array.Empty<PatientDto>();
    }

    private async Task RunAsync(Func<Task> action)
    {
        // The flag is reset in finally so that an exception from the action cannot leave the
        // refresh loop skipping forever.
        _busy = true;
        try { await action(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Today's timestamps show the short time ("t") and earlier ones the short date ("d"), both in
    /// local time. A null value gives an empty string.
    /// </summary>
    private static string FormatTime(DateTime? utc)
        => utc is { } value
            ? (value.ToLocalTime().Date == DateTime.Today ? value.ToLocalTime().ToString("t") : value.ToLocalTime().ToString("d"))
            : string.Empty;

    /// <summary>
    /// Matching is case-sensitive, and any status not listed here falls to Muted.
    /// </summary>
    private static StatusTone MessageTone(string status) => status switch
    {
        "Read" => StatusTone.Success,
        "Delivered" => StatusTone.Info,
        "Sent" or "Pending" => StatusTone.Neutral,
        "Failed" or "Bounced" => StatusTone.Danger,
        _ => StatusTone.Muted,
    };

    public void Dispose()
    {
        // Cancelling wakes the pending WaitForNextTickAsync, which ends the loop through its
        // OperationCanceledException handler.
        _refreshCancellation?.Cancel();
        _refreshCancellation?.Dispose();
        _timer?.Dispose();
    }
}
