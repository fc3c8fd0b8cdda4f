/*
 * Drives a messaging page that loads the conversation list on start, opens one patient's thread at
 * a time and sends replies into it. A selected patient, chosen for example from the search
 * results, becomes the open thread, and its id is the shared state a reply needs. A reply can only
 * go out after a thread has been opened. Each successful reply is appended to the thread and
 * followed by a reload of the list.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Layout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Doctor-side inbox for secure patient messages. Doctors can review messaging history,
/// start a conversation with a patient and reply in threads.
/// </summary>
[Authorize]
[Route("/secure-messaging")]
[Route("/patient-messages")]
public partial class SecureMessaging : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private ISecureMessagingService MessageService { get; set; } = null!;

    private List<SecureConversationDto> _conversations = new();
    private List<SecureMessageDto> _thread = new();
    private Guid? _patientId;
    private string? _patientName;
    private string? _reply;
    private bool _sending;
    private bool _loading = true;

    protected override async Task OnInitializedAsync()
    {
        await LoadConversationsAsync();
    }

    /// <summary>
    /// On failure the previous list is kept and the server message is shown. _loading is cleared in
    /// either case.
    /// </summary>
    private async Task LoadConversationsAsync()
    {
        var result = await MessageService.GetConversationsAsync();
        if (result.Valid)
        {
            _conversations = result.Response!.ToList();
        }
        else
        {
            Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
        }

        _loading = false;
    }

    /// <summary>
    /// Blank input returns no matches without calling the service. A failed search also yields an
    /// empty result rather than an error.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<PatientDto>();
        }

        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid ? result.Response! : Array.Empty<PatientDto>();
    }

    private async Task StartConversation(PatientDto? patient)
    {
        if (patient is not null)
        {
            await OpenAsync(patient.Id, patient.Name);
        }
    }

    /// <summary>
    /// Selection and draft are reset before the await. A failed thread load leaves an empty thread.
    /// </summary>
    private async Task OpenAsync(Guid patientId, string patientName)
    {
        _patientId = patientId;
        _patientName = patientName;
        _reply = null;

        var result = await MessageService.OpenConversationAsync(patientId);
        _thread = result.Valid ? result.Response!.ToList() : new();

        // Only the cached list entry's counter is zeroed here; the list itself is not reloaded.
        var conv = _conversations.FirstOrDefault(c => c.PatientId == patientId);
        if (conv is not null && conv.UnreadCount > 0)
        {
            conv.UnreadCount = 0;
        }
    }

    private async Task SendAsync()
    {
        // Returns silently when no thread is open or no current user id is available.
        if (_patientId is not { } patientId ||
            Session.CurrentUser?.Id is not { } doctorUserId)
        {
            return;
        }

        _sending = true;
        try
        {
            // A null draft is sent as an empty string.
            var result = await MessageService.ReplyAsync(doctorUserId, patientId, _reply ?? string.Empty);
            if (!result.Valid)
            {
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
                return;
            }

            // The message returned by the service is appended locally, then the list is reloaded
            // so it includes the new reply.
            _thread.Add(result.Response!);
            _reply = null;
            await LoadConversationsAsync();
        }
        finally
        {
            // Reset in finally, so it also clears on the early return after an error.
            _sending = false;
        }
    }
}
