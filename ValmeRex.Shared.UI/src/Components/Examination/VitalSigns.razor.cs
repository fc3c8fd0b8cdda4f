/*
 * Renders a card of numeric inputs for a patient's vital signs, each bound two-way through a value
 * parameter and its matching Changed callback. OnParametersSet settles the config before each
 * render, and BuildRenderTree reads only that resolved copy to decide which fields to emit through
 * AddVitalField. Zero means "not recorded": such fields show blank, and a cleared field reports 0
 * back to the parent. When both blood pressure readings are positive, a summary line with a
 * colored status chip follows the fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Components.Examination;

public class VitalSigns : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Parameter] public VitalSignsConfig? Config { get; set; }
    /// <summary>
    /// Gates heart rate and SpO2, which the config object has no switch for.
    /// </summary>
    [Parameter] public bool ShowAdditionalVitals { get; set; }
    [Parameter] public double HeartRate { get; set; }
    [Parameter] public EventCallback<double> HeartRateChanged { get; set; }
    [Parameter] public double SpO2 { get; set; }
    [Parameter] public EventCallback<double> SpO2Changed { get; set; }

    private VitalSignsConfig _config = new();

    protected override void OnParametersSet()
    {
        // A null Config gives a fresh default on every parameter update, so the render always has
        // a non-null config to read.
        _config = Config ?? new VitalSignsConfig();
    }

    // Blank input display: the vital is unset (0) → show an empty field rather
    // than a misleading "0" that reads as a recorded value.
    private static double? Shown(double value) => value == 0 ? null : value;

    [Parameter] public double Temperature { get; set; }
    [Parameter] public EventCallback<double> TemperatureChanged { get; set; }
    [Parameter] public double Weight { get; set; }
    [Parameter] public EventCallback<double> WeightChanged { get; set; }
    [Parameter] public double RespiratoryRate { get; set; }
    [Parameter] public EventCallback<double> RespiratoryRateChanged { get; set; }
    [Parameter] public double BloodPressureHigh { get; set; }
    [Parameter] public EventCallback<double> BloodPressureHighChanged { get; set; }
    [Parameter] public double BloodPressureLow { get; set; }
    [Parameter] public EventCallback<double> BloodPressureLowChanged { get; set; }

    /// <summary>
    /// Unless the parent supplies its own dictionary, writes land in this default instance.
    /// </summary>
    [Parameter] public Dictionary<string, double> CustomVitalValues { get; set; } = new();
    [Parameter] public EventCallback<Dictionary<string, double>> CustomVitalValuesChanged { get; set; }

    /// <summary>
    /// A missing name and a stored zero both come back as null, so either case shows a blank field.
    /// </summary>
    private double? GetCustomVitalValue(string name)
        => CustomVitalValues.TryGetValue(name, out var v) ? Shown(v) : null;

    private async Task SetCustomVitalValue(string name, double value)
    {
        // Writes into the same dictionary instance the parent passed in, then hands that same
        // instance to the callback. The key is the vital's Name, so two custom vitals with the
        // same name share one value.
        CustomVitalValues[name] = value;
        await CustomVitalValuesChanged.InvokeAsync(CustomVitalValues);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here are fixed constants; each field helper opens its own region, so
        // the bases passed to it only need to be distinct within this fragment.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddComponentParameter(2, "Elevation", 2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(4);
            content.AddComponentParameter(5, "Typo", Typo.subtitle1);
            content.AddComponentParameter(6, "Class", "mb-3");
            content.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, L["VitalSigns"].Value)));
            content.CloseComponent();

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "vital-fields");

            if (_config.ShowTemperature)
            {
                // Clearing the field yields null, which is sent up as 0, and Shown then renders it
                // blank again. A value of 37.25 displays as 37.3 because of the F1 format.
                AddVitalField(content, 12, Shown(Temperature),
                    v => TemperatureChanged.InvokeAsync(v.GetValueOrDefault()),
                    L["TemperatureLabel"].Value, 30, 45, "°C", step: 0.1, format: "F1");
            }

            if (_config.ShowWeight)
            {
                AddVitalField(content, 26, Shown(Weight),
                    v => WeightChanged.InvokeAsync(v.GetValueOrDefault()),
                    L["WeightKgLabel"].Value, 0, 500, "kg", step: 0.5, format: "F1");
            }

            if (_config.ShowRespiratoryRate)
            {
                AddVitalField(content, 40, Shown(RespiratoryRate),
                    v => RespiratoryRateChanged.InvokeAsync(v.GetValueOrDefault()),
                    L["RespiratoryRate"].Value, 0, 100, "/min");
            }

            if (_config.ShowBloodPressure)
            {
                AddVitalField(content, 52, Shown(BloodPressureHigh),
                    v => BloodPressureHighChanged.InvokeAsync(v.GetValueOrDefault()),
                    L["BloodPressureSystolic"].Value, 0, 300, "mmHg");
                AddVitalField(content, 65, Shown(BloodPressureLow),
                    v => BloodPressureLowChanged.InvokeAsync(v.GetValueOrDefault()),
                    L["BloodPressureDiastolic"].Value, 0, 200, "mmHg");
            }

            if (ShowAdditionalVitals)
            {
                AddVitalField(content, 77, Shown(HeartRate),
                    v => HeartRateChanged.InvokeAsync(v.GetValueOrDefault()),
                    L["EncHrLabel"].Value, 0, 300, "bpm");
                AddVitalField(content, 90, Shown(SpO2),
                    v => SpO2Changed.InvokeAsync(v.GetValueOrDefault()),
                    L["EncSpO2Label"].Value, 0, 100, "%");
            }

            foreach (var vital in _config.CustomVitals)
            {
                // Every iteration reuses sequence 102, which is how Blazor numbers content
                // produced by a loop. When Min, Max or Step are unset, the field uses 0, 9999 and
                // 1; a vital with only Max 50 gets the range 0 to 50 in steps of 1.
                AddVitalField(content, 102, GetCustomVitalValue(vital.Name),
                    v => SetCustomVitalValue(vital.Name, v.GetValueOrDefault()),
                    LocalizerExtensions.TemplateText(L, vital.Label),
                    vital.Min.GetValueOrDefault(), vital.Max.GetValueOrDefault(9999), vital.Unit,
                    step: vital.Step.GetValueOrDefault(1), format: "F1");
            }

            content.CloseElement();

            // Needs both readings above zero, so a half-entered pressure shows no summary or chip.
            if (_config.ShowBloodPressure && BloodPressureHigh > 0 && BloodPressureLow > 0)
            {
                content.OpenComponent<MudText>(116);
                content.AddComponentParameter(117, "Typo", Typo.body2);
                content.AddComponentParameter(118, "Class", "mt-2");
                content.AddAttribute(119, "ChildContent", (RenderFragment)(reading =>
                {
                    reading.AddContent(120, L["BloodPressureReading", BloodPressureHigh, BloodPressureLow].Value);
                    // High is checked first, so 150/55 shows High even though its diastolic value
                    // is low. 85/70 shows Low, and 120/80 shows Normal.
                    if (BloodPressureHigh >= 140 || BloodPressureLow >= 90)
                        AddStatusChip(reading, 121, Color.Error, L["High"].Value);
                    else if (BloodPressureHigh < 90 || BloodPressureLow < 60)
                        AddStatusChip(reading, 127, Color.Warning, L["Low"].Value);
                    else
                        AddStatusChip(reading, 133, Color.Success, L["Normal"].Value);
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void AddVitalField(RenderTreeBuilder builder, int sequence, double? value, Func<double?, Task> onChanged,
        string label, double min, double max, string? unit, double? step = null, string? format = null)
    {
        // The region gives the field its own sequence space, so the inner numbers 0 to 13 cannot
        // clash with the caller's numbers or with other calls to this helper.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudNumericField<double?>>(1);
        builder.AddComponentParameter(2, "Value", value);
        // Passing this as the receiver makes the component re-render after the handler's task
        // completes.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<double?>(this, onChanged));
        builder.AddComponentParameter(4, "Label", label);
        builder.AddComponentParameter(5, "Min", (double?)min);
        builder.AddComponentParameter(6, "Max", (double?)max);
        // Step and Format are only set when a caller supplies them. Respiratory rate, blood
        // pressure, heart rate and SpO2 therefore keep the numeric field's own defaults.
        if (step.HasValue)
            builder.AddComponentParameter(7, "Step", step);
        if (format != null)
            builder.AddComponentParameter(8, "Format", format);
        // A null or empty unit turns the adornment off, so no empty suffix is drawn.
        builder.AddComponentParameter(9, "Adornment", string.IsNullOrEmpty(unit) ? Adornment.None : Adornment.End);
        builder.AddComponentParameter(10, "AdornmentText", unit);
        builder.AddComponentParameter(11, "Variant", Variant.Outlined);
        builder.AddComponentParameter(12, "ShrinkLabel", true);
        builder.AddComponentParameter(13, "Margin", Margin.Dense);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void AddStatusChip(RenderTreeBuilder builder, int sequence, Color color, string text)
    {
        // Each chip sits in its own region at 121, 127 or 133, and only one of them renders for a
        // given reading.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Color", (Color?)color);
        builder.AddComponentParameter(2, "Size", (Size?)Size.Small);
        builder.AddComponentParameter(3, "Class", "ms-2");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(chip => chip.AddContent(5, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
