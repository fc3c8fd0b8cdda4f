/*
 * Renders an examination form for one ExaminationCreateUpdateDto: a vitals area followed by one
 * DynamicSectionRenderer per template section, with every edit written straight back into the Dto
 * through change callbacks. OnParametersSetAsync loads the examination template only when a
 * different Dto instance arrives, parses it into _content, then sets IsReady and raises Ready.
 * BuildRenderTree chooses between an error alert, a progress bar and the form from _error and
 * IsReady. When HostMode.IsHybrid is true no template is fetched and the form renders with an
 * empty ExaminationTemplateContent. Load results that arrive after the Dto has been replaced are
 * discarded.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Encounters;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Examination;

public class SpecialtyExaminationFields : ComponentBase
{
    /// <summary>
    /// Edited in place: the vitals and section callbacks assign to this instance's properties, and
    /// loading may set its FollowUpPeriod and ExaminationTemplateId.
    /// </summary>
    [Parameter, EditorRequired] public ExaminationCreateUpdateDto Dto { get; set; } = new();

    [Parameter]
    public IReadOnlyList<ExaminationDto> History { get; set; } = Array.Empty<ExaminationDto>();

    [Parameter] public bool ShowAdditionalVitals { get; set; }
    [Parameter] public bool UseVitalsStrip { get; set; }

    /// <summary>
    /// Raised once per successful load, after IsReady has become true.
    /// </summary>
    [Parameter] public EventCallback Ready { get; set; }

    public bool IsReady { get; private set; }
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] HostMode HostMode { get; set; } = default!;
    [Inject] IServiceProvider Services { get; set; } = default!;
    [Inject] CircuitDataGate Gate { get; set; } = default!;

    private ExaminationTemplateContent _content = new();
    /// <summary>
    /// The Dto instance the last load started for, compared by reference so reloads happen only
    /// when the parent passes a new object.
    /// </summary>
    private ExaminationCreateUpdateDto? _loadedDto;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The error check comes first so a failed load shows the alert rather than an endless
        // progress bar, since IsReady stays false after a failure.
        if (_error is not null)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, nameof(MudAlert.Severity), Severity.Error);
            builder.AddComponentParameter(2, nameof(MudAlert.ChildContent), (RenderFragment)(content =>
            {
                // The localized text takes the exception message as its format argument.
                content.AddContent(3, (string)L["FailedToLoadData", _error]);
            }));
            builder.CloseComponent();
            return;
        }

        if (!IsReady)
        {
            builder.OpenComponent<MudProgressLinear>(4);
            builder.AddComponentParameter(5, nameof(MudProgressLinear.Indeterminate), true);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(6);
        builder.AddComponentParameter(7, nameof(MudStack.Spacing), 4);
        builder.AddComponentParameter(8, nameof(MudStack.ChildContent), (RenderFragment)(stack =>
        {
            // The strip variant receives the whole Dto, while VitalSigns gets each value with its
            // own changed callback.
            if (UseVitalsStrip)
            {
                stack.OpenComponent<EncounterVitals>(9);
                stack.AddComponentParameter(10, "Dto", Dto);
                stack.AddComponentParameter(11, "Config", _content.Vitals);
                stack.AddComponentParameter(12, "History", History);
                stack.AddComponentParameter(13, "PatientId", Dto.PatientId);
                stack.CloseComponent();
            }
            else
            {
                stack.OpenComponent<VitalSigns>(14);
                stack.AddComponentParameter(15, "Config", _content.Vitals);
                stack.AddComponentParameter(16, "ShowAdditionalVitals", ShowAdditionalVitals);
                stack.AddComponentParameter(17, "HeartRate", Dto.HeartRate);
                stack.AddComponentParameter(18, "HeartRateChanged",
                    EventCallback.Factory.Create<double>(this, value => Dto.HeartRate = value));
                stack.AddComponentParameter(19, "SpO2", Dto.SpO2);
                stack.AddComponentParameter(20, "SpO2Changed",
                    EventCallback.Factory.Create<double>(this, value => Dto.SpO2 = value));
                stack.AddComponentParameter(21, "Temperature", Dto.Temperature);
                stack.AddComponentParameter(22, "TemperatureChanged",
                    EventCallback.Factory.Create<double>(this, value => Dto.Temperature = value));
                stack.AddComponentParameter(23, "Weight", Dto.Weight);
                stack.AddComponentParameter(24, "WeightChanged",
                    EventCallback.Factory.Create<double>(this, value => Dto.Weight = value));
                stack.AddComponentParameter(25, "RespiratoryRate", Dto.RespiratoryRate);
                stack.AddComponentParameter(26, "RespiratoryRateChanged",
                    EventCallback.Factory.Create<double>(this, value => Dto.RespiratoryRate = value));
                stack.AddComponentParameter(27, "BloodPressureHigh", Dto.BloodPressureHigh);
                stack.AddComponentParameter(28, "BloodPressureHighChanged",
                    EventCallback.Factory.Create<double>(this, value => Dto.BloodPressureHigh = value));
                stack.AddComponentParameter(29, "BloodPressureLow", Dto.BloodPressureLow);
                stack.AddComponentParameter(30, "BloodPressureLowChanged",
                    EventCallback.Factory.Create<double>(this, value => Dto.BloodPressureLow = value));
                stack.AddComponentParameter(31, "CustomVitalValues", Dto.CustomVitalValues);
                stack.AddComponentParameter(32, "CustomVitalValuesChanged",
                    EventCallback.Factory.Create<Dictionary<string, double>>(this, value => Dto.CustomVitalValues = value));
                stack.CloseComponent();
            }

            // Sections render in ascending DisplayOrder, all sharing the single SectionFieldValues
            // dictionary.
            foreach (var section in _content.Sections.OrderBy(s => s.DisplayOrder))
            {
                stack.OpenComponent<DynamicSectionRenderer>(33);
                stack.AddComponentParameter(34, "Section", section);
                stack.AddComponentParameter(35, "Values", Dto.SectionFieldValues);
                stack.AddComponentParameter(36, "ValuesChanged",
                    EventCallback.Factory.Create<Dictionary<string, string>>(this, value => Dto.SectionFieldValues = value));
                // Keying by section name lets Blazor match renderer instances across re-renders;
                // two sections with the same name would give sibling keys that collide.
                stack.SetKey(section.Name);
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Parent re-renders that pass the same instance, even with changed field values, do not
        // trigger a reload.
        if (ReferenceEquals(_loadedDto, Dto))
        {
            return;
        }

        _loadedDto = Dto;
        // Captured so that, after each await, a comparison with Dto shows whether a newer instance
        // arrived meanwhile.
        var target = Dto;
        IsReady = false;
        _error = null;
        // Resetting content, readiness and error first makes the form show the progress bar while
        // the new template loads.
        _content = new ExaminationTemplateContent();

        try
        {
            if (!HostMode.IsHybrid)
            {
                var clinicProfileService = Services.GetRequiredService<ValmeRexProfileService>();

                // An explicit template id wins; otherwise the active template is used.
                ExaminationTemplateDto? template = target.ExaminationTemplateId is Guid id
                    ? await Gate.RunAsync(() => clinicProfileService.GetExaminationTemplateByIdAsync(id))
                    : await Gate.RunAsync(() => clinicProfileService.GetActiveExaminationTemplateAsync());
                // A stale load stops here without touching state, leaving the newer call in charge
                // of it.
                if (!ReferenceEquals(target, Dto))
                {
                    return;
                }

                if (template is null)
                {
                    throw new InvalidOperationException("Examination template not found.");
                }

                _content = ExaminationTemplateContent.Parse(template);
                // The template default applies only to a new examination with no chosen template
                // and no period yet; e.g. DefaultFollowUpDays 14 turns FollowUpPeriod 0 into 14,
                // while an existing record or a period of 7 is kept.
                if (target.Id is null && target.ExaminationTemplateId is null && target.FollowUpPeriod == 0)
                {
                    target.FollowUpPeriod = template.DefaultFollowUpDays;
                }

                // Recording the template id means a later load of this Dto fetches the same
                // template by id and no longer applies the follow-up default.
                target.ExaminationTemplateId = template.Id;
            }

            // In hybrid mode this is reached immediately, with empty content.
            IsReady = true;
            await Ready.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Failures from a stale load are ignored so they cannot mask the current Dto's state.
            if (ReferenceEquals(target, Dto))
            {
                _error = ex.Message;
            }
        }
    }
}
