/*
 * Lists appointment reminders within an optional date range and manages reminder templates through
 * the injected reminder service. On initialisation it loads reminders and then templates; each
 * load replaces its list with the service response, or with an empty list when the result is not
 * valid. Changing a date, cancelling a reminder, saving a template and deleting a template each
 * re-fetch the affected list after the service call. Creating and editing a template share one DTO
 * field and dialog flag, which NewTemplate or EditTemplate fill before SaveTemplate sends them.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages;

public partial class AppointmentReminders
{
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IAppointmentReminderService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Either bound may be null when no date is picked; both are passed as they are to
    /// GetRemindersAsync.
    /// </summary>
    private DateTime? _from;
    private DateTime? _to;

    private List<AppointmentReminderDto> _reminders = [];

    protected override async Task OnInitializedAsync()
    {
        await LoadReminders();
        await LoadTemplates();
    }

    private async Task LoadReminders()
    {
        var result = await Service.GetRemindersAsync(_from, _to);
        // Response is read only when Valid is true; an invalid result clears the list rather than
        // keeping the earlier rows.
        _reminders = result.Valid ? result.Response!.ToList() : [];
    }

    // ── Templates ────────────────────────────────────────────────
    private List<ReminderTemplateDto> _templates = [];

    private async Task LoadTemplates()
    {
        var result = await Service.GetTemplatesAsync();
        _templates = result.Valid ? result.Response!.ToList() : [];
    }

    private async Task CancelReminder(Guid id)
    {
        // Nothing is sent to the service if the user declines the confirmation.
        if (!await DialogConfirmations.ConfirmCancelAsync(DialogService, L)) return;
        await Service.CancelReminderAsync(id);
        // The cancel result is not checked; the list is reloaded either way.
        await LoadReminders();
    }

    private async Task OnFromDateChanged(DateTime? date)
    {
        _from = date;
        await LoadReminders();
    }

    private async Task OnToDateChanged(DateTime? date)
    {
        _to = date;
        await LoadReminders();
    }

    /// <summary>
    /// Sent and Delivered share the Success tone; any status not listed falls back to Neutral.
    /// </summary>
    private static StatusTone GetReminderStatusTone(ValmeRex.Data.Models.ReminderStatus status) => status switch
    {
        ValmeRex.Data.Models.ReminderStatus.Pending => StatusTone.Info,
        ValmeRex.Data.Models.ReminderStatus.Sent => StatusTone.Success,
        ValmeRex.Data.Models.ReminderStatus.Delivered => StatusTone.Success,
        ValmeRex.Data.Models.ReminderStatus.Failed => StatusTone.Danger,
        ValmeRex.Data.Models.ReminderStatus.Cancelled => StatusTone.Muted,
        _ => StatusTone.Neutral
    };

    // ── Templates ────────────────────────────────────────────────
    private ReminderTemplateCreateUpdateDto _tDto = new();
    private bool _showTemplateDialog;

    private void NewTemplate()
    {
        // A new template starts active with a 24-hour lead time and no Id set.
        _tDto = new()
        {
            IsActive = true,
            HoursBeforeAppointment = 24
        };
        _showTemplateDialog = true;
    }

    private void EditTemplate(ReminderTemplateDto t)
    {
        // The fields are copied into a fresh DTO, so edits in the dialog do not change the listed
        // item before it is saved.
        _tDto = new()
        {
            Id = t.Id,
            Channel = t.Channel,
            Name = t.Name,
            TemplateText = t.TemplateText,
            HoursBeforeAppointment = t.HoursBeforeAppointment,
            IsActive = t.IsActive
        };
        _showTemplateDialog = true;
    }

    private async Task SaveTemplate()
    {
        var result = await Service.CreateOrUpdateTemplateAsync(_tDto);
        // On failure the dialog stays open with the entered values.
        if (result.Valid)
        {
            _showTemplateDialog = false;
            await LoadTemplates();
        }
    }

    private async Task DeleteTemplate(ReminderTemplateDto t)
    {
        // The template name is passed to the confirmation dialog.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, t.Name)) return;
        await Service.DeleteTemplateAsync(t.Id);
        await LoadTemplates();
    }
}
