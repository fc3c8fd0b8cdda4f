using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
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
    [Inject] private IReferralService ReferralService { get; set; } = null!;

    private List<ReferralDto> _referrals = new();
    /// <summary>
    /// Stays null until loaded; the statistics tab renders nothing until then.
    /// </summary>
    private ReferralStatisticsDto? _statistics;
    private List<string> _specialties = new();
    /// <summary>
    /// Null comes from the "All" option and is passed through unchanged.
    /// </summary>
    private string? _directionFilter;
    private string? _statusFilter;
    private DateTime? _fromDate;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        _referrals = await ReferralService.GetReferralsAsync(
            direction: _directionFilter,
            status: _statusFilter,
            fromDate: _fromDate);

        // Statistics and specialties get none of the filters, so the totals always cover every
        // referral, whatever is selected.
        _statistics = await ReferralService.GetStatisticsAsync();
        _specialties = await ReferralService.GetSpecialtiesAsync();
    }

    private void OpenNewReferralDialog()
    {
    }

    private void ViewReferral(ReferralDto referral)
    {
    }

    private void EditReferral(ReferralDto referral)
    {
    }

    private void PrintReferral(ReferralDto referral)
    {
        Navigation.NavigateTo($"/print/Referral/{referral.Id}");
    }

    /// <summary>
    /// Matches are exact and case-sensitive; any other value, including a new one from the service,
    /// falls back to Default.
    /// </summary>
    private Color GetPriorityColor(string priority) => priority switch
    {
        "Routine" => Color.Default,
        "Urgent" => Color.Warning,
        "Emergency" => Color.Error,
        _ => Color.Default
    };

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
