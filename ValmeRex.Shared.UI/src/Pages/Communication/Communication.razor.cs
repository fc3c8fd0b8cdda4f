/*
 * Runs a communication page: it loads templates, message logs, scheduled messages and statistics
 * from ICommunicationService into fields the markup reads, and handles sending a message, editing
 * or deleting templates, viewing a log and cancelling a scheduled message. Each successful change
 * ends by calling LoadData, so all four data sets are fetched again together. The send-form fields
 * are shared state: choosing a template overwrites the subject and body, and a successful send
 * clears them. Send and template-save failures are caught and shown in the snackbar, while delete
 * and cancel report nothing when the service returns false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Communication;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Services;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Communication;

public partial class Communication
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ICommunicationService CommunicationService { get; set; } = default!;

    private List<CommunicationTemplateDto> _templates = new();
    private List<CommunicationLogDto> _logs = new();
    private List<ScheduledCommunicationDto> _scheduled = new();
    /// <summary>
    /// Stays null until the first LoadData call finishes assigning it.
    /// </summary>
    private CommunicationStatisticsDto? _statistics;

    private MudForm _sendForm = null!;
    private Guid? _selectedTemplateId;
    private string _messageType = "SMS";
    private string _recipientName = "";
    private string _recipientContact = "";
    private string? _subject;
    private string _messageBody = "";
    
    // History tab filters
    private string _historyTypeFilter = "";
    /// <summary>
    /// Empty strings are passed to GetLogsAsync as they are whenever LoadData runs.
    /// </summary>
    private string _historyStatusFilter = "";
    private DateTime? _historyFromDate;
    private DateTime? _historyToDate;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The four calls are awaited one after another. If one throws, the fields after it keep their
    /// previous values.
    /// </summary>
    private async Task LoadData()
    {
        _templates = await CommunicationService.GetTemplatesAsync();
        // The history filter fields are read on every reload, so a send or template save also
        // reapplies the current filters.
        _logs = await CommunicationService.GetLogsAsync(null, _historyTypeFilter, _historyStatusFilter, _historyFromDate, _historyToDate);
        _scheduled = await CommunicationService.GetScheduledAsync();
        _statistics = await CommunicationService.GetStatisticsAsync();
    }

    /// <summary>
    /// Contains no await, so it completes synchronously. A null id, or an id not in _templates,
    /// leaves the subject and body unchanged.
    /// </summary>
    private async Task OnTemplateSelected(Guid? templateId)
    {
        _selectedTemplateId = templateId;
        if (templateId.HasValue)
        {
            var template = _templates.FirstOrDefault(t => t.Id == templateId.Value);
            if (template != null)
            {
                _subject = template.Subject;
                _messageBody = template.Body;
            }
        }
    }

    private async Task SendMessage()
    {
        try
        {
            var dto = new SendMessageDto
            {
                RecipientName = _recipientName,
                RecipientContact = _recipientContact,
                Type = _messageType,
                TemplateId = _selectedTemplateId,
                Subject = _subject,
                Body = _messageBody
            };

            // The success snackbar and the form reset run only after this returns. If it throws,
            // the typed fields are kept so the user can retry.
            await CommunicationService.SendMessageAsync(dto);
            Snackbar.Add(L["MessageSentSuccessfully"], Severity.Success);

            // Reset form
            _recipientName = "";
            _recipientContact = "";
            _subject = null;
            _messageBody = "";
            // _messageType is not reset, so the next message keeps the chosen type.
            _selectedTemplateId = null;

            await LoadData();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["FailedToSendMessage", ex.Message], Severity.Error);
        }
    }

    private Task OpenTemplateDialog() => ShowTemplateDialog(null);

    /// <summary>
    /// Only the id is passed on. The dialog shows the stored copy rather than the row object.
    /// </summary>
    private Task EditTemplate(CommunicationTemplateDto template) => ShowTemplateDialog(template.Id);

    private async Task ShowTemplateDialog(Guid? templateId)
    {
        // An edit works on the template as stored, so a cancelled dialog leaves the list as it was.
        var template = templateId is { } id ? await CommunicationService.GetTemplateByIdAsync(id) : null;
        // An edit whose template can no longer be fetched returns without opening a dialog.
        if (templateId is not null && template is null) return;
        var parameters = new DialogParameters<CommunicationTemplateDialog> { { x => x.Template, template } };
        var dialog = await DialogService.ShowAsync<CommunicationTemplateDialog>(
            template is null ? L["NewTemplate"] : L["EditTemplate"], parameters, new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        var result = await dialog.Result;
        // Nothing is saved unless the dialog closes with a CommunicationTemplateDto as its data.
        if (result is null || result.Canceled || result.Data is not CommunicationTemplateDto saved) return;

        try
        {
            // Whether a template was fetched decides the call: no fetched template means create,
            // otherwise update.
            if (template is null) await CommunicationService.CreateTemplateAsync(saved);
            else await CommunicationService.UpdateTemplateAsync(saved);
            Snackbar.Add(L["TemplateSaved"], Severity.Success);
            await LoadData();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorWithDetails", ex.Message], Severity.Error);
        }
    }

    /// <summary>
    /// Matches after lowercasing, so "EN" gives "English". Any other code is returned exactly as
    /// given, and null becomes an empty string.
    /// </summary>
    private static string LanguageName(string? code) => code?.ToLowerInvariant() switch
    {
        "ar" => "العربية",
        "en" => "English",
        _ => code ?? string.Empty
    };

    private async Task DeleteTemplate(Guid id)
    {
        // The name shown in the prompt comes from the loaded list. It is null if the id is not in
        // that list.
        if (!await DialogConfirmations.ConfirmDeleteAsync(
                DialogService,
                L,
                _templates.FirstOrDefault(t => t.Id == id)?.Name))
        {
            return;
        }

        var result = await CommunicationService.DeleteTemplateAsync(id);
        // When the service returns false, there is no message and no reload.
        if (result)
        {
            Snackbar.Add(L["TemplateDeleted"], Severity.Success);
            await LoadData();
        }
    }

    private async Task ViewLog(CommunicationLogDto log)
    {
        // Prefers a fresh copy from the service and falls back to the row's own log when the
        // service returns null.
        var parameters = new DialogParameters<CommunicationLogDialog> { { x => x.Log, await CommunicationService.GetLogByIdAsync(log.Id) ?? log } };
        await DialogService.ShowAsync<CommunicationLogDialog>(L["MessageDetails"], parameters, new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
    }

    private async Task CancelScheduled(Guid id)
    {
        if (!await DialogConfirmations.ConfirmCancelAsync(
                DialogService,
                L,
                _scheduled.FirstOrDefault(s => s.Id == id)?.PatientName))
        {
            return;
        }

        var result = await CommunicationService.CancelScheduledAsync(id);
        if (result)
        {
            Snackbar.Add(L["ScheduledMessageCancelled"], Severity.Success);
            await LoadData();
        }
    }

    /// <summary>
    /// The match is exact and case-sensitive, so "sent" falls through to Color.Default.
    /// </summary>
    private Color GetStatusColor(string status) => status switch
    {
        "Sent" => Color.Info,
        "Delivered" or "Read" => Color.Success,
        "Failed" or "Bounced" => Color.Error,
        "Pending" => Color.Warning,
        _ => Color.Default
    };

    private Color GetScheduledStatusColor(string status) => status switch
    {
        "Pending" => Color.Warning,
        "Processing" => Color.Info,
        "Completed" => Color.Success,
        "Failed" or "Cancelled" => Color.Error,
        _ => Color.Default
    };

    /// <summary>
    /// Statuses without a case are shown as their raw text.
    /// </summary>
    private string GetLocalizedLogStatus(string status) => status switch
    {
        "Sent" => L["SentStatus"],
        "Delivered" => L["Delivered"],
        "Read" => L["Read"],
        "Failed" => L["FailedStatus"],
        "Bounced" => L["Bounced"],
        "Pending" => L["Pending"],
        _ => status
    };

    private string GetLocalizedScheduledStatus(string status) => status switch
    {
        "Pending" => L["Pending"],
        "Processing" => L["Processing"],
        "Completed" => L["Completed"],
        "Failed" => L["FailedStatus"],
        "Cancelled" => L["Cancelled"],
        _ => status
    };
}
