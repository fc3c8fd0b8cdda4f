/*
 * Routed page that loads a filtered referral list, statistics and specialty names from the
 * referral service, and uses one dialog to create, view and edit referrals. Create, view and edit
 * all go through OpenReferralDialog, which fetches the stored referral, shows the dialog, saves
 * what it returns and then reloads everything. The filter fields are read only inside LoadData, so
 * changing them has no effect until the next load.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Referrals;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Pages.Administration;

[Authorize]
[Route("/referrals")]
public partial class Referrals : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IReferralService ReferralService { get; set; } = null!;

    private List<ReferralDto> _referrals = new();
    private ReferralStatisticsDto? _statistics;
    private List<string> _specialties = new();
    /// <summary>
    /// These three filters start null and are passed unchanged to GetReferralsAsync on every load.
    /// </summary>
    private string? _directionFilter;
    private string? _statusFilter;
    private DateTime? _fromDate;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The three awaits run one after another and replace the list, statistics and specialties as a
    /// whole; errors are not caught here.
    /// </summary>
    private async Task LoadData()
    {
        _referrals = await ReferralService.GetReferralsAsync(
            direction: _directionFilter,
            status: _statusFilter,
            fromDate: _fromDate);

        _statistics = await ReferralService.GetStatisticsAsync();
        _specialties = await ReferralService.GetSpecialtiesAsync();
    }

    private Task OpenNewReferralDialog() => OpenReferralDialog(null, readOnly: false);

    private Task ViewReferral(ReferralDto referral) => OpenReferralDialog(referral.Id, readOnly: true);

    private Task EditReferral(ReferralDto referral) => OpenReferralDialog(referral.Id, readOnly: false);

    private async Task OpenReferralDialog(Guid? referralId, bool readOnly)
    {
        // View and edit work on the referral as stored, so a cancelled edit leaves the list as it was.
        var referral = referralId is { } id ? await ReferralService.GetReferralByIdAsync(id) : null;
        // If an id was given but no stored referral is found, the method ends with no dialog and
        // no message.
        if (referralId is not null && referral is null) return;
        var parameters = new DialogParameters<ReferralDialog>
        {
            { x => x.Referral, referral },
            { x => x.ReadOnly, readOnly },
            { x => x.Specialties, _specialties },
        };
        // A null referral means a new one; otherwise readOnly picks between the details and edit
        // titles.
        var title = referral is null ? L["NewReferral"] : readOnly ? L["ReferralDetails"] : L["EditReferral"];
        var dialog = await DialogService.ShowAsync<ReferralDialog>(title, parameters, new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        var result = await dialog.Result;
        // Only an editable dialog that closes with a ReferralDto goes on to save; view mode always
        // stops here.
        if (readOnly || result is null || result.Canceled || result.Data is not ReferralDto saved) return;

        try
        {
            // Whether the dialog started without a stored referral decides create or update, not
            // the returned object's Id.
            if (referral is null) await ReferralService.CreateReferralAsync(saved);
            else await ReferralService.UpdateReferralAsync(saved);
            Snackbar.Add(L["ReferralSaved"], Severity.Success);
            // A failed reload is caught below, so it shows an error after the success message.
            await LoadData();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorWithDetails", ex.Message], Severity.Error);
        }
    }

    private void PrintReferral(ReferralDto referral)
    {
        Navigation.NavigateTo($"/print/Referral/{referral.Id}");
    }

    /// <summary>
    /// Matching is case-sensitive, and unknown values get the same colour as Routine.
    /// </summary>
    private Color GetPriorityColor(string priority) => priority switch
    {
        "Routine" => Color.Default,
        "Urgent" => Color.Warning,
        "Emergency" => Color.Error,
        _ => Color.Default
    };

    /// <summary>
    /// Any status not listed, including a different casing, falls back to Default.
    /// </summary>
    private Color GetStatusColor(string status) => status switch
    {
        "Pending" => Color.Warning,
        "Sent" or "Acknowledged" => Color.Info,
        "Scheduled" => Color.Primary,
        "Completed" => Color.Success,
        "Expired" or "Cancelled" => Color.Error,
        _ => Color.Default
    };
}
