/*
 * Builds, by hand in a render tree, an authorized page at /patient-timeline where a user searches
 * for patients, picks one, can narrow a date range, and sees that patient's timeline entries as
 * cards in a vertical MudTimeline. The autocomplete calls SearchPatients for suggestions and
 * OnPatientSelected when a patient is picked, which loads entries through LoadTimeline. The Search
 * button reloads with the current dates, and the Rebuild button asks the timeline service to
 * rebuild before reloading. Four fields hold the shared state: the chosen patient, the loaded
 * entries and the two date bounds. BuildRenderTree decides what to show from whether these fields
 * are null.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/patient-timeline")]
public partial class PatientTimeline : ComponentBase
{
    /// <summary>
    /// Used only by SearchPatients to fetch autocomplete suggestions.
    /// </summary>
    [Inject] private IPatientService PatientService { get; set; } = default!;
    /// <summary>
    /// Supplies and rebuilds timeline entries for a patient id; used by LoadTimeline and
    /// RebuildTimeline.
    /// </summary>
    [Inject] private IPatientTimelineService Service { get; set; } = default!;
    /// <summary>
    /// Resolves the page title, labels and button texts, and the label for each entry's event type.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Null until a patient is picked. While it is null, the date pickers and buttons are not
    /// rendered and both load methods return without calling the service.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Null means no timeline has been loaded, and the MudTimeline is left out entirely. An empty
    /// list still renders the timeline, just with no items.
    /// </summary>
    private List<PatientTimelineEntryDto>? _events;
    /// <summary>
    /// Lower and upper bounds set by the two date pickers. They are passed to GetTimelineAsync as
    /// they stand, null included, and changing them does not reload anything until Search is
    /// pressed.
    /// </summary>
    private DateTime? _from;
    private DateTime? _to;

    /// <summary>
    /// Each Open/Add call carries a fixed sequence number that Blazor's diffing uses to match
    /// frames between renders. Keep these numbers constant and unique per call site when editing,
    /// rather than computing them at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Everything on the page is passed as ChildContent of ModuleGuard, which is given the
        // module name PatientTimeline.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "PatientTimeline");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<PageHeader>(3);
            guard.AddComponentParameter(4, "Title", (string)L["PatientTimeline"]);
            guard.CloseComponent();
            guard.AddMarkupContent(5, "\r\n");

            guard.OpenComponent<MudTabs>(6);
            guard.AddComponentParameter(7, "Elevation", 2);
            guard.AddComponentParameter(8, "Rounded", true);
            guard.AddComponentParameter(9, "ApplyEffectsToContainer", true);
            guard.AddComponentParameter(10, "TabPanelsClass", "pa-4");
            guard.AddAttribute(11, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(12);
                tabs.AddComponentParameter(13, "Text", (string)L["PatientTimeline"]);
                // The icon is given as inline SVG path markup rather than a named icon constant.
                tabs.AddComponentParameter(14, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M23,8c0,1.1-0.9,2-2,2c-0.18,0-0.35-0.02-0.51-0.07l-3.56,3.55C16.98,13.64,17,13.82,17,14c0,1.1-0.9,2-2,2s-2-0.9-2-2 c0-0.18,0.02-0.36,0.07-0.52l-2.55-2.55C10.36,10.98,10.18,11,10,11s-0.36-0.02-0.52-0.07l-4.55,4.56C4.98,15.650,5,15.82,5,16 c0,1.1-0.9,2-2,2s-2-0.9-2-2s0.9-2,2-2c0.18,0,0.35,0.02,0.51,0.07l4.56-4.55C8.02,9.36,8,9.18,8,9c0-1.1,0.9-2,2-2s2,0.9,2,2 c0,0.18-0.02,0.36-0.07,0.52l2.55,2.55C14.64,12.02,14.82,12,15,12s0.36,0.02,0.52,0.07l3.55-3.56C19.02,8.35,19,8.18,19,8 c0-1.1,0.9-2,2-2S23,6.9,23,8z\"/></g></g></g>");
                tabs.AddAttribute(15, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudAutocomplete<PatientDto>>(16);
                    panel.AddComponentParameter(17, "Variant", Variant.Outlined);
                    panel.AddComponentParameter(18, "Label", (string)L["SearchPatients"]);
                    // The value is fed back from _selectedPatient, so the box reflects the field
                    // after OnPatientSelected sets it.
                    panel.AddComponentParameter(19, "Value", _selectedPatient);
                    panel.AddComponentParameter(20, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                    // Shows each suggestion and the selected value by name; a null patient yields
                    // an empty string.
                    panel.AddComponentParameter(21, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                    // Created with this component as the receiver, so after OnPatientSelected
                    // finishes, including its awaited load, the page rerenders with the new
                    // _events.
                    panel.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                    panel.AddComponentParameter(23, "Margin", Margin.Dense);
                    panel.CloseComponent();

                    // The date range and buttons appear only once a patient is chosen, which keeps
                    // Search and Rebuild from firing with no patient.
                    if (_selectedPatient is not null)
                    {
                        panel.OpenComponent<MudStack>(24);
                        panel.AddComponentParameter(25, "Row", true);
                        panel.AddComponentParameter(26, "Wrap", (Wrap?)Wrap.Wrap);
                        panel.AddComponentParameter(27, "Class", "mt-2 mb-2");
                        panel.AddComponentParameter(28, "AlignItems", (AlignItems?)AlignItems.Center);
                        panel.AddAttribute(29, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenComponent<MudDatePicker>(30);
                            stack.AddComponentParameter(31, "Variant", Variant.Outlined);
                            stack.AddComponentParameter(32, "Label", (string)L["DateFrom"]);
                            stack.AddComponentParameter(33, "Margin", Margin.Dense);
                            stack.AddComponentParameter(34, "Date", _from);
                            // Only stores the date. Because the callback targets this component
                            // the page rerenders, but no timeline reload happens here.
                            stack.AddComponentParameter(35, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { _from = value; }));
                            stack.CloseComponent();
                            stack.AddMarkupContent(36, "\r\n                ");

                            stack.OpenComponent<MudDatePicker>(37);
                            stack.AddComponentParameter(38, "Variant", Variant.Outlined);
                            stack.AddComponentParameter(39, "Label", (string)L["DateTo"]);
                            stack.AddComponentParameter(40, "Margin", Margin.Dense);
                            stack.AddComponentParameter(41, "Date", _to);
                            stack.AddComponentParameter(42, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { _to = value; }));
                            stack.CloseComponent();
                            stack.AddMarkupContent(43, "\r\n                ");

                            stack.OpenComponent<MudButton>(44);
                            stack.AddComponentParameter(45, "Variant", Variant.Filled);
                            stack.AddComponentParameter(46, "Color", Color.Primary);
                            // Search reloads using the current patient and both date bounds.
                            stack.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadTimeline));
                            stack.AddAttribute(48, "ChildContent", (RenderFragment)(button =>
                            {
                                button.AddContent(49, (string)L["Search"]);
                            }));
                            stack.CloseComponent();
                            stack.AddMarkupContent(50, "\r\n                ");

                            stack.OpenComponent<MudButton>(51);
                            stack.AddComponentParameter(52, "Variant", Variant.Outlined);
                            stack.AddComponentParameter(53, "Color", Color.Secondary);
                            // Rebuild first asks the service to rebuild this patient's timeline,
                            // then reloads it.
                            stack.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RebuildTimeline));
                            stack.AddAttribute(55, "ChildContent", (RenderFragment)(button =>
                            {
                                button.AddContent(56, (string)L["Rebuild"]);
                            }));
                            stack.CloseComponent();
                        }));
                        panel.CloseComponent();
                    }

                    if (_events is not null)
                    {
                        panel.OpenComponent<MudTimeline>(57);
                        panel.AddComponentParameter(58, "TimelineOrientation", TimelineOrientation.Vertical);
                        panel.AddComponentParameter(59, "TimelinePosition", TimelinePosition.Start);
                        panel.AddAttribute(60, "ChildContent", (RenderFragment)(timeline =>
                        {
                            // Adds one MudTimelineItem per entry, in the order the service
                            // returned them. The same sequence numbers repeat on each pass, which
                            // Blazor allows inside a loop.
                            foreach (var ev in _events)
                            {
                                timeline.OpenComponent<MudTimelineItem>(61);
                                timeline.AddComponentParameter(62, "Color", Color.Default);
                                timeline.AddComponentParameter(63, "Size", Size.Small);
                                timeline.AddAttribute(64, "ItemContent", (RenderFragment)(item =>
                                {
                                    item.OpenComponent<MudCard>(65);
                                    item.AddComponentParameter(66, "Outlined", true);
                                    item.AddComponentParameter(67, "Class", "mb-2");
                                    item.AddAttribute(68, "ChildContent", (RenderFragment)(card =>
                                    {
                                        card.OpenComponent<MudCardContent>(69);
                                        card.AddAttribute(70, "ChildContent", (RenderFragment)(content =>
                                        {
                                            content.OpenComponent<MudText>(71);
                                            content.AddComponentParameter(72, "Typo", Typo.subtitle2);
                                            content.AddAttribute(73, "ChildContent", (RenderFragment)(text =>
                                            {
                                                // The "g" format gives the short date and short time
                                                // in the current culture.
                                                text.AddContent(74, ev.EventDate.ToString("g"));
                                                text.AddMarkupContent(75, " — ");
                                                // The event type string itself is the localization
                                                // key, so the label shown depends on the resource
                                                // entry for that type.
                                                text.AddContent(76, (string)L[ev.EventType]);
                                            }));
                                            content.CloseComponent();
                                            content.AddMarkupContent(77, "\r\n                                    ");

                                            content.OpenComponent<MudText>(78);
                                            content.AddComponentParameter(79, "Typo", Typo.body1);
                                            content.AddAttribute(80, "ChildContent", (RenderFragment)(text =>
                                            {
                                                text.OpenElement(81, "strong");
                                                text.AddContent(82, ev.Title);
                                                text.CloseElement();
                                            }));
                                            content.CloseComponent();

                                            // The description is optional. When it is null or
                                            // empty the third line is skipped, and the card holds
                                            // only the date line and the bold title.
                                            if (!string.IsNullOrEmpty(ev.Description))
                                            {
                                                content.OpenComponent<MudText>(83);
                                                content.AddComponentParameter(84, "Typo", Typo.body2);
                                                content.AddAttribute(85, "ChildContent", (RenderFragment)(text =>
                                                {
                                                    text.AddContent(86, ev.Description);
                                                }));
                                                content.CloseComponent();
                                            }
                                        }));
                                        card.CloseComponent();
                                    }));
                                    item.CloseComponent();
                                }));
                                timeline.CloseComponent();
                            }
                        }));
                        panel.CloseComponent();
                    }
                }));
                tabs.CloseComponent();
            }));
            guard.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Search callback for the autocomplete; the cancellation token from the autocomplete is passed
    /// on to the patient service.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace input returns no suggestions without calling the service; for
        // example, typing two spaces shows an empty list.
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<PatientDto>();
        }

        var result = await PatientService.SearchPatientsAsync(value, ct);
        // A result that is not Valid becomes an empty suggestion list instead of surfacing an
        // error.
        return result.Valid ? result.Response! : Array.Empty<PatientDto>();
    }

    /// <summary>
    /// Handles both picking a patient and clearing the autocomplete.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
        if (patient is not null)
        {
            // Picking a patient loads at once with whatever date bounds are already set, so no
            // separate Search click is needed.
            await LoadTimeline();
        }
        else
        {
            // Clearing the selection drops the loaded entries, so the timeline disappears along
            // with the date controls.
            _events = null;
        }
    }

    /// <summary>
    /// Fetches entries for the selected patient between _from and _to and replaces _events as a
    /// whole.
    /// </summary>
    private async Task LoadTimeline()
    {
        // With no patient selected, returns without touching _events, so any earlier list stays as
        // it is.
        if (_selectedPatient is null)
        {
            return;
        }

        var result = await Service.GetTimelineAsync(_selectedPatient.Id, _from, _to);
        // An invalid result becomes an empty list, so the timeline renders with no items rather
        // than vanishing. A valid one is copied into a new List that the render loop enumerates.
        _events = result.Valid ? result.Response!.ToList() : [];
    }

    /// <summary>
    /// Awaits the rebuild and then LoadTimeline in sequence, so the reload starts only after the
    /// rebuild call has completed.
    /// </summary>
    private async Task RebuildTimeline()
    {
        if (_selectedPatient is null)
        {
            return;
        }

        // The rebuild's return value is not inspected; LoadTimeline runs next either way.
        await Service.RebuildTimelineAsync(_selectedPatient.Id);
        await LoadTimeline();
    }
}
