/*
 * Code-behind for the authorized /whatsapp page, where an administrator manages the WhatsApp
 * account connection, message templates, settings and usage. On start it checks administrator
 * rights outside hybrid mode, and only administrators get data loaded. LoadAsync reads the account
 * status and settings first, then templates and usage only when the add-on is active and the
 * country allowed. Every action handler goes through RunAsync for the busy flag, reports the
 * outcome through a snackbar, and then reloads or replaces the state it touched. The helpers at
 * the end turn status, rating and category strings into tones and localized labels for the markup.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.WhatsApp;

[Authorize]
[Route("/whatsapp")]
public partial class WhatsAppSettings
{
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] ISnackbar Snackbar { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;
    [Inject] IServiceProvider Services { get; set; } = default!;
    [Inject] HostMode HostMode { get; set; } = default!;
    [Inject] AppSessionState Session { get; set; } = default!;
    [Inject] IWhatsAppTemplateService Templates { get; set; } = default!;
    [Inject] IWhatsAppAccountService Accounts { get; set; } = default!;

    private WhatsAppStatusDto? _status;
    private WhatsAppSettingsDto _settings = new();
    private WhatsAppUsageDto? _usage;
    private int _usagePeriod;   // 0 = this month, 1 = last month, 2 = last 7 days
    private List<WhatsAppTemplateDto> _templates = [];
    private WhatsAppManualConnectDto _manual = new();
    private string? _testPhone;
    private string? _error;
    /// <summary>
    /// Starts true and is cleared once initialization ends, whether or not any data was loaded.
    /// </summary>
    private bool _loading = true;
    private bool _busy;
    /// <summary>
    /// Defaults to true so that hybrid mode, which skips the check, still loads the page data.
    /// </summary>
    private bool _isAdministrator = true;

    protected override async Task OnInitializedAsync()
    {
        if (!HostMode.IsHybrid)
        {
            // Resolved from the provider on the non-hybrid path only; with no signed-in user,
            // Guid.Empty is checked.
            var authService = Services.GetRequiredService<ValmeRex.Services.Interfaces.IAuthService>();
            _isAdministrator = await authService.IsClinicAdministratorAsync(
                Session.CurrentUser?.Id ?? Guid.Empty);
        }

        if (_isAdministrator) await LoadAsync();
        _loading = false;
    }

    private async Task LoadAsync()
    {
        var statusResult = await Accounts.GetStatusAsync();
        // On failure _status stays as it was, _error is set, and templates and usage are not
        // fetched.
        if (!statusResult.Valid || statusResult.Response is null)
        {
            _error = L.ServerMessage(statusResult.GetErrorMessage());
            return;
        }

        _status = statusResult.Response;
        _settings = _status.Settings;

        // When either flag is false, _templates and _usage are not cleared and keep any earlier
        // values.
        if (_status.AddOnActive && _status.CountryAllowed)
        {
            var templatesResult = await Templates.GetTemplatesAsync();
            _templates = templatesResult.Valid && templatesResult.Response is not null
                ? templatesResult.Response.ToList()
                : [];

            await LoadUsageAsync();
        }
    }

    private async Task LoadUsageAsync()
    {
        var now = DateTime.UtcNow;
        // Midnight UTC on the first of the current month. If now is the 15th at noon UTC, period 0
        // spans the 1st at midnight to now, period 1 spans the whole previous month up to that
        // same midnight, and period 2 spans the last 168 hours.
        var monthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        // Any period other than 1 or 2 falls back to the current month.
        var (from, to) = _usagePeriod switch
        {
            1 => (monthStart.AddMonths(-1), monthStart),
            2 => (now.AddDays(-7), now),
            _ => (monthStart, now)
        };

        var result = await Accounts.GetUsageAsync(from, to);
        // A failed request clears the usage to null rather than keeping old figures.
        _usage = result.Valid ? result.Response : null;
    }

    private async Task OnUsagePeriodChanged(int period)
    {
        _usagePeriod = period;
        await LoadUsageAsync();
    }

    private async Task StartSignupAsync(bool coexistence)
    {
        // Relative path for in-app navigation; the launcher below gets it with a leading slash.
        var path = "whatsapp/connect" + (coexistence ? "?coexistence=true" : string.Empty);

        // In hybrid mode without a registered launcher, this falls through to normal navigation.
        if (HostMode.IsHybrid)
        {
            var remote = Services.GetService<IOnlineModuleLauncher>();
            if (remote is not null)
            {
                await remote.LaunchAsync("/" + path);
                return;
            }
        }

        Navigation.NavigateTo(path, forceLoad: false);
    }

    private async Task ConnectManuallyAsync()
    {
        await RunAsync(async () =>
        {
            var result = await Accounts.ConnectManuallyAsync(_manual, Session.CurrentUser?.Id);
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppConnected"]);
            if (result.Valid)
            {
                // The form is cleared only on success, so rejected input stays on screen for
                // correction.
                _manual = new WhatsAppManualConnectDto();
                await LoadAsync();
            }
        });
    }

    private async Task RefreshAccountAsync()
    {
        await RunAsync(async () =>
        {
            var result = await Accounts.RefreshStatusAsync();
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppStatusRefreshed"]);
            // Reloads whatever the refresh result, so the page shows the latest stored status.
            await LoadAsync();
        });
    }

    private async Task DisconnectAsync()
    {
        var confirmed = await DialogService.ShowMessageBoxAsync(
            L["Disconnect"], L["WhatsAppDisconnectConfirm"],
            yesText: L["Disconnect"], noText: L["Cancel"]);
        // The message box yields null when dismissed; both null and false cancel the disconnect.
        if (confirmed != true) return;

        await RunAsync(async () =>
        {
            var result = await Accounts.DisconnectAsync();
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppDisconnected"]);
            await LoadAsync();
        });
    }

    private async Task SendTestAsync()
    {
        await RunAsync(async () =>
        {
            // A missing phone number is sent as an empty string.
            var result = await Accounts.SendTestMessageAsync(_testPhone ?? string.Empty, Session.CurrentUser?.Id);
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppTestSent"]);
        });
    }

    private async Task SaveSettingsAsync()
    {
        await RunAsync(async () =>
        {
            var result = await Accounts.SaveSettingsAsync(_settings);
            Report(result.Valid, result.GetErrorMessage(), L["SettingsSaved"]);
        });
    }

    private async Task InstallStarterTemplatesAsync()
    {
        await RunAsync(async () =>
        {
            var result = await Templates.InstallStarterTemplatesAsync();
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppStarterTemplatesAdded"]);
            // On failure the current template list is kept unchanged.
            if (result.Valid && result.Response is not null) _templates = result.Response.ToList();
        });
    }

    private async Task SyncTemplatesAsync()
    {
        await RunAsync(async () =>
        {
            var result = await Templates.SyncTemplatesAsync();
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppTemplatesSynced"]);
            if (result.Valid && result.Response is not null) _templates = result.Response.ToList();
        });
    }

    private async Task SubmitTemplateAsync(Guid templateId)
    {
        await RunAsync(async () =>
        {
            var result = await Templates.SubmitTemplateAsync(templateId);
            Report(result.Valid, result.GetErrorMessage(), L["WhatsAppTemplateSubmitted"]);
            // The list is re-fetched whether or not the submission succeeded; a failed re-fetch
            // leaves it unchanged.
            var refreshed = await Templates.GetTemplatesAsync();
            if (refreshed.Valid && refreshed.Response is not null) _templates = refreshed.Response.ToList();
        });
    }

    private async Task RunAsync(Func<Task> action)
    {
        // _busy covers the whole action; finally clears it even if the action throws, and the
        // exception still propagates.
        _busy = true;
        try { await action(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// On failure the service's error text is shown, even when it is null.
    /// </summary>
    private void Report(bool success, string? error, string successMessage)
        => Snackbar.Add(
            success ? successMessage : error,
            success ? Severity.Success : Severity.Error);

    /// <summary>
    /// Exact, case-sensitive match; any other status, such as an unknown one, is muted.
    /// </summary>
    private static StatusTone AccountTone(string status) => status switch
    {
        "Connected" => StatusTone.Success,
        "Restricted" => StatusTone.Warning,
        "Error" => StatusTone.Danger,
        _ => StatusTone.Muted
    };

    /// <summary>
    /// Upper-casing makes the match case-insensitive; null or unrecognized ratings get Neutral
    /// rather than Muted.
    /// </summary>
    private static StatusTone QualityTone(string? rating) => rating?.ToUpperInvariant() switch
    {
        "GREEN" => StatusTone.Success,
        "YELLOW" => StatusTone.Warning,
        "RED" => StatusTone.Danger,
        _ => StatusTone.Neutral
    };

    /// <summary>
    /// Case-sensitive; null and unrecognized template statuses are muted.
    /// </summary>
    private static StatusTone TemplateTone(string? status) => status switch
    {
        "APPROVED" => StatusTone.Success,
        "PENDING" or "IN_APPEAL" => StatusTone.Info,
        "REJECTED" => StatusTone.Danger,
        "PAUSED" or "DISABLED" => StatusTone.Warning,
        _ => StatusTone.Muted
    };

    private string ConsentLabel(WhatsAppConsentMode mode)
        => mode == WhatsAppConsentMode.ExplicitOptIn ? L["WhatsAppConsentExplicit"] : L["WhatsAppConsentImplied"];

    private string UsagePeriodLabel(int period) => period switch
    {
        1 => L["LastMonth"],
        2 => L["Last7Days"],
        _ => L["ThisMonth"]
    };

    /// <summary>
    /// Unrecognized categories are shown as the raw category string.
    /// </summary>
    private string PricingCategory(string category) => category switch
    {
        "utility" => L["WhatsAppPricingUtility"],
        "marketing" => L["WhatsAppPricingMarketing"],
        "authentication" or "authentication_international" => L["WhatsAppPricingAuthentication"],
        "service" => L["WhatsAppPricingService"],
        "unknown" => L["WhatsAppPricingUnknown"],
        _ => category
    };

    /// <summary>
    /// Null means the template was never submitted; unrecognized statuses are shown as they are.
    /// </summary>
    private string TemplateStatus(string? status) => status switch
    {
        "APPROVED" => L["Approved"],
        "PENDING" or "IN_APPEAL" => L["Pending"],
        "REJECTED" => L["Rejected"],
        "PAUSED" => L["Paused"],
        "DISABLED" => L["Disabled"],
        null => L["WhatsAppTemplateNotSubmitted"],
        _ => status
    };
}
