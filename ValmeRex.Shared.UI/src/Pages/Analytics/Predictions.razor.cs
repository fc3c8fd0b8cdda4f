/*
 * Lists bookings predicted as high no-show risk for a chosen date, tomorrow by default, for
 * signed-in users. Loading runs on first render and after each date change; a valid result
 * replaces the list, while a failure shows the service's error in a snackbar.
 */
using System.Linq;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Analytics;

[Authorize]
[Route("/predictions")]
public partial class Predictions : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private INoShowPredictionService NoShowService { get; set; } = default!;

    private List<NoShowPredictionDto> _items = [];
    private bool _isLoading;
    private DateTime? _date = DateTime.Today.AddDays(1); // Predict tomorrow by default.

    protected override Task OnInitializedAsync() => Load();

    private async Task OnDateChanged(DateTime? date)
    {
        // A cleared picker falls back to today, so the service always gets a concrete date.
        _date = date ?? DateTime.Today;
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;

        var result = await NoShowService.GetHighRiskBookingsAsync(_date ?? DateTime.Today);
        if (result.Valid)
        {
            // A valid result with a null response becomes an empty list rather than null.
            _items = result.Response?.ToList() ?? [];
        }
        else
        {
            // On failure the list keeps the previous date's rows.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }

        // Reached after either branch, but not if the service call throws, which leaves loading
        // true.
        _isLoading = false;
    }
}
