/*
 * Shows a titled growth chart inside a flat paper panel. OnParametersSet converts the Data series
 * into MudBlazor chart series, and each render reuses that cached list. Rendering shows an info
 * alert with EmptyText when there is nothing to plot. Otherwise it draws a line chart over the
 * DTO's labels, followed by an optional latest-measurement line.
 */
#pragma warning disable IDE1006, BL0007
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Specialty;

/// <summary>Growth curve visualisation backed by a MudBlazor line chart.</summary>
public class GrowthChart : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Parameter] public GrowthChartDataDto? Data { get; set; }
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string Unit { get; set; } = string.Empty;
    [Parameter] public string EmptyText { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty and is rebuilt on every parameter set, so a render before any data arrives
    /// still has a valid list.
    /// </summary>
    private List<ChartSeries<double>> _chartSeries = new();

    protected override void OnParametersSet()
    {
        // A null Data gives an empty list through the null-conditional and the [] fallback; each
        // series keeps its name and data unchanged.
        _chartSeries = Data?.Series
            .Select(series => new ChartSeries<double>
            {
                Name = series.Name,
                Data = series.Data
            })
            .ToList() ?? [];
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddComponentParameter(2, "Elevation", 0);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Typo", Typo.h6);
        builder.AddComponentParameter(6, "Class", "mb-3");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, Title)));
        builder.CloseComponent();

        var data = Data;
        // Null data, zero labels or zero series each show the alert and return early, so neither
        // the chart nor the latest-value text is rendered.
        if (data is null || data.Labels.Length == 0 || data.Series.Count == 0)
        {
            builder.OpenComponent<MudAlert>(9);
            builder.AddComponentParameter(10, "Severity", Severity.Info);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(alert => alert.AddContent(12, EmptyText)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudChart<double>>(13);
        builder.AddComponentParameter(14, "ChartType", ChartType.Line);
        builder.AddComponentParameter(15, "ChartSeries", _chartSeries);
        builder.AddComponentParameter(16, "XAxisLabels", data.Labels);
        builder.AddComponentParameter(17, "Width", "100%");
        builder.AddComponentParameter(18, "Height", "320px");
        builder.CloseComponent();

        // The summary line appears only when LatestValue is set, and the percentile part also
        // needs LatestPercentile.
        if (data.LatestValue.HasValue)
        {
            builder.OpenComponent<MudText>(19);
            builder.AddComponentParameter(20, "Typo", Typo.body2);
            builder.AddComponentParameter(21, "Class", "mt-3");
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(23, L["LatestMeasurement"].Value);
                text.AddContent(24, ": ");
                // "0.##" keeps at most two decimals and drops trailing zeros, so 3.456 prints as
                // 3.46 and 7.0 as 7, using the current culture's separator.
                text.AddContent(25, data.LatestValue.Value.ToString("0.##"));
                text.AddContent(26, " ");
                text.AddContent(27, Unit);
                if (data.LatestPercentile.HasValue)
                {
                    text.OpenElement(28, "span");
                    text.AddContent(29, "| ");
                    text.AddContent(30, L["ApproximatePercentile"].Value);
                    text.AddContent(31, ": ");
                    // "0.#" keeps one decimal at most, so 50.27 prints as 50.3 and 50.0 as 50.
                    text.AddContent(32, data.LatestPercentile.Value.ToString("0.#"));
                    text.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
