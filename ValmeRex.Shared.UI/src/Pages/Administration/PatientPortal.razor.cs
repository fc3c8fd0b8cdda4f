/*
 * Patient portal page, built by hand with RenderTreeBuilder instead of markup, for looking up one
 * patient and showing their profile, upcoming bookings and history. A user types in the
 * autocomplete, SearchPatients supplies matches, and picking one runs OnPatientSelected. That
 * handler clears the shared fields, then loads profile, bookings and history in turn through the
 * portal service. The render methods only read _profile, _bookings, _history and _isLoading, and
 * the tabs appear only once a profile is present. The _loadVersion counter makes results from an
 * older selection that finish late get dropped instead of overwriting a newer one.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Requires an authorized user; the route and render tree are declared in code instead of a .razor
/// template.
/// </summary>
[Authorize]
[Route("/patient-portal")]
public class PatientPortal : ComponentBase
{
    /// <summary>
    /// These icon constants are SVG path markup passed unchanged as the Icon parameter of the tab
    /// panels and of the empty-bookings EmptyState.
    /// </summary>
    private const string ProfileIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string BookingsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.53 11.06L15.47 10l-4.88 4.88-2.12-2.12-1.06 1.06L10.59 17l5.94-5.94zM19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11z\"/>";
    private const string NoBookingsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm5.56 10.46l5.93-5.93-1.06-1.06-4.87 4.87-2.11-2.11-1.06 1.06z\"/>";
    private const string HistoryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>";

    /// <summary>
    /// Indexer results are cast to string wherever a parameter expects plain text.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private IPatientPortalService PortalService { get; set; } = null!;

    /// <summary>
    /// Null either before any selection or when the profile load was not valid; in both cases only
    /// the search box renders.
    /// </summary>
    private PatientPortalProfileDto? _profile;
    private List<PatientPortalBookingDto> _bookings = [];
    private List<PatientTimelineEntryDto> _history = [];
    /// <summary>
    /// Read only by the bookings table's Loading parameter.
    /// </summary>
    private bool _isLoading;
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Incremented on every selection; each load keeps its own copy and compares it after every
    /// await to know whether it is still the latest.
    /// </summary>
    private int _loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so Blazor's diff can match frames between
        // renders; the helpers below take a base and add fixed offsets.
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["PatientPortal"]);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<MudCard>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(5);
            card.AddAttribute(6, "ChildContent", (RenderFragment)RenderCardContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder content)
    {
        content.OpenComponent<MudGrid>(7);
        content.AddComponentParameter(8, "Class", "mb-4");
        content.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(10);
            grid.AddComponentParameter(11, "xs", 12);
            grid.AddComponentParameter(12, "sm", 6);
            grid.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAutocomplete<PatientDto>>(14);
                item.AddComponentParameter(15, "Variant", Variant.Outlined);
                item.AddComponentParameter(16, "Label", (string)L["SearchByPatient"]);
                // Value is passed one way; the selection comes back through ValueChanged, and
                // OnPatientSelected stores it in _selectedPatient.
                item.AddComponentParameter(17, "Value", _selectedPatient);
                item.AddComponentParameter(18, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                // A null patient shows as empty text.
                item.AddComponentParameter(19, "ToStringFunc", new Func<PatientDto?, string>(p => p?.Name ?? ""));
                // Clearing the text resets the value, and a null patient reaching
                // OnPatientSelected wipes all loaded data.
                item.AddComponentParameter(20, "ResetValueOnEmptyText", true);
                // With this component as receiver, the callback re-renders the page when the
                // handler first yields and again when it finishes, not between the three loads.
                item.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        content.CloseComponent();

        // A local copy lets the tab lambdas, which run later, use the same null-checked profile
        // even if the field is reset first.
        var profile = _profile;
        if (profile is null) return;

        content.OpenComponent<MudTabs>(22);
        content.AddComponentParameter(23, "Elevation", 2);
        content.AddComponentParameter(24, "Rounded", true);
        content.AddComponentParameter(25, "ApplyEffectsToContainer", true);
        content.AddComponentParameter(26, "TabPanelsClass", "pa-4");
        content.AddAttribute(27, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(28);
            tabs.AddComponentParameter(29, "Text", (string)L["Profile"]);
            tabs.AddComponentParameter(30, "Icon", ProfileIcon);
            tabs.AddAttribute(31, "ChildContent", (RenderFragment)(tab => RenderProfileTab(tab, profile)));
            tabs.CloseComponent();

            // Sequence blocks are spaced so the tabs never collide: the profile tab uses 32–97,
            // bookings 103–159 and history 165–185.
            tabs.OpenComponent<MudTabPanel>(99);
            tabs.AddComponentParameter(100, "Text", (string)L["UpcomingBookings"]);
            tabs.AddComponentParameter(101, "Icon", BookingsIcon);
            tabs.AddAttribute(102, "ChildContent", (RenderFragment)RenderBookingsTab);
            tabs.CloseComponent();

            tabs.OpenComponent<MudTabPanel>(161);
            tabs.AddComponentParameter(162, "Text", (string)L["History"]);
            tabs.AddComponentParameter(163, "Icon", HistoryIcon);
            tabs.AddAttribute(164, "ChildContent", (RenderFragment)RenderHistoryTab);
            tabs.CloseComponent();
        }));
        content.CloseComponent();
    }

    private void RenderProfileTab(RenderTreeBuilder tab, PatientPortalProfileDto profile)
    {
        tab.OpenComponent<MudGrid>(32);
        tab.AddAttribute(33, "ChildContent", (RenderFragment)(grid =>
        {
            // AddProfileField uses base through base+8, so bases 10 apart fit: 34–42, 44–52 and so
            // on up to 74–82, leaving 83 for the allergy heading.
            AddProfileField(grid, 34, 6, profile.Name, L["Name"]);
            AddProfileField(grid, 44, 6, profile.Phone, L["Phone"]);
            AddProfileField(grid, 54, 6, profile.Email, L["Email"]);
            AddProfileField(grid, 64, 3, L.Lookup(profile.Gender), L["Gender"]);
            AddProfileField(grid, 74, 3, profile.BloodType, L["BloodType"]);
        }));
        tab.CloseComponent();

        // The null-conditional with != true skips the heading and chips both when Allergies is
        // null and when it is empty.
        if (profile.Allergies?.Any() != true) return;

        tab.OpenComponent<MudText>(83);
        tab.AddComponentParameter(84, "Typo", Typo.h6);
        tab.AddComponentParameter(85, "Class", "mt-4 mb-2");
        tab.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, (string)L["Allergies"])));
        tab.CloseComponent();

        tab.OpenComponent<MudChipSet<string>>(89);
        tab.AddComponentParameter(90, "ReadOnly", true);
        tab.AddAttribute(91, "ChildContent", (RenderFragment)(chips =>
        {
            // Every chip reuses sequence 92; without keys, Blazor matches the repeated chips by
            // position.
            foreach (var allergy in profile.Allergies)
            {
                chips.OpenComponent<MudChip<string>>(92);
                chips.AddComponentParameter(93, "Color", (Color?)Color.Warning);
                chips.AddAttribute(94, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddContent(95, allergy.AllergenName);
                    chip.AddMarkupContent(96, " — ");
                    // The severity's enum name is used as the localization key.
                    chip.AddContent(97, (string)L[allergy.Severity.ToString()]);
                }));
                chips.CloseComponent();
            }
        }));
        tab.CloseComponent();
    }

    /// <summary>
    /// Emits a read-only outlined text field, full width at xs and sm columns wide from the sm
    /// breakpoint, with the label already localized by the caller.
    /// </summary>
    private static void AddProfileField(RenderTreeBuilder grid, int sequence, int sm, string? value, string label)
    {
        grid.OpenComponent<MudItem>(sequence);
        grid.AddComponentParameter(sequence + 1, "xs", 12);
        grid.AddComponentParameter(sequence + 2, "sm", sm);
        grid.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(sequence + 4);
            item.AddComponentParameter(sequence + 5, "Variant", Variant.Outlined);
            item.AddComponentParameter(sequence + 6, "Value", value);
            item.AddComponentParameter(sequence + 7, "Label", label);
            item.AddComponentParameter(sequence + 8, "ReadOnly", true);
            item.CloseComponent();
        }));
        grid.CloseComponent();
    }

    private void RenderBookingsTab(RenderTreeBuilder tab)
    {
        tab.OpenComponent<MudTable<PatientPortalBookingDto>>(103);
        tab.AddComponentParameter(104, "Items", _bookings);
        tab.AddComponentParameter(105, "Hover", true);
        tab.AddComponentParameter(106, "Loading", _isLoading);
        tab.AddComponentParameter(107, "LoadingProgressColor", Color.Primary);
        tab.AddComponentParameter(108, "HeaderContent", (RenderFragment)(header =>
        {
            // AddHeaderCell uses base through base+2, so bases 4 apart (109, 113 … 125) end at
            // 127, just before RowTemplate at 128.
            AddHeaderCell(header, 109, "Date");
            AddHeaderCell(header, 113, "Time");
            AddHeaderCell(header, 117, "Doctor");
            AddHeaderCell(header, 121, "Service");
            AddHeaderCell(header, 125, "Status");
        }));
        // RowTemplate is a RenderFragment<T>: the outer lambda takes the booking and returns the
        // fragment that draws its row.
        tab.AddComponentParameter(128, "RowTemplate", (RenderFragment<PatientPortalBookingDto>)(context => row =>
        {
            // In a custom format string the '/' is replaced by the current culture's date
            // separator.
            AddRowCell(row, 129, "Date", cell => cell.AddContent(132, context.Date.ToString("dd/MM/yyyy")));
            // Cast to object so the object overload of AddContent renders the value through its
            // ToString.
            AddRowCell(row, 134, "Time", cell => cell.AddContent(137, (object)context.Time));
            AddRowCell(row, 139, "Doctor", cell => cell.AddContent(142, context.DoctorName));
            AddRowCell(row, 144, "Service", cell => cell.AddContent(147, context.ServiceName));
            // Each AddRowCell takes base through base+2 and its content the next number, so the
            // Status cell uses 149–151 and its chip 152–155, leaving 156 for NoRecordsContent.
            AddRowCell(row, 149, "Status", cell =>
            {
                cell.OpenComponent<MudChip<string>>(152);
                cell.AddComponentParameter(153, "Size", (Size?)Size.Small);
                cell.AddAttribute(154, "ChildContent", (RenderFragment)(chip => chip.AddContent(155, L.Lookup(context.Status))));
                cell.CloseComponent();
            });
        }));
        // Shown by the table when _bookings is empty.
        tab.AddComponentParameter(156, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<EmptyState>(157);
            empty.AddComponentParameter(158, "Icon", NoBookingsIcon);
            empty.AddComponentParameter(159, "Title", (string)L["NothingHereYet"]);
            empty.CloseComponent();
        }));
        tab.CloseComponent();
    }

    private void AddHeaderCell(RenderTreeBuilder header, int sequence, string key)
    {
        header.OpenComponent<MudTh>(sequence);
        header.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, (string)L[key])));
        header.CloseComponent();
    }

    /// <summary>
    /// DataLabel is the localized heading MudTable shows beside each value when rows stack on
    /// narrow screens.
    /// </summary>
    private void AddRowCell(RenderTreeBuilder row, int sequence, string key, RenderFragment content)
    {
        row.OpenComponent<MudTd>(sequence);
        row.AddComponentParameter(sequence + 1, "DataLabel", (string)L[key]);
        row.AddAttribute(sequence + 2, "ChildContent", content);
        row.CloseComponent();
    }

    /// <summary>
    /// Entries are drawn in the order the service returned them; nothing here sorts them.
    /// </summary>
    private void RenderHistoryTab(RenderTreeBuilder tab)
    {
        tab.OpenComponent<MudTimeline>(165);
        tab.AddComponentParameter(166, "TimelinePosition", TimelinePosition.Start);
        tab.AddAttribute(167, "ChildContent", (RenderFragment)(timeline =>
        {
            // All timeline items share sequence numbers 168–171 and are matched by position.
            foreach (var entry in _history)
            {
                timeline.OpenComponent<MudTimelineItem>(168);
                timeline.AddComponentParameter(169, "Color", Color.Primary);
                timeline.AddComponentParameter(170, "Size", Size.Small);
                timeline.AddAttribute(171, "ItemContent", (RenderFragment)(item =>
                {
                    AddText(item, 172, Typo.subtitle2, entry.EventType);
                    AddText(item, 177, Typo.body2, entry.Description);
                    // Uses the same culture-dependent date format as the bookings table.
                    AddText(item, 182, Typo.caption, entry.EventDate.ToString("dd/MM/yyyy"));
                }));
                timeline.CloseComponent();
            }
        }));
        tab.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+3, so the history bases 172, 177 and 182 are 5 apart and
    /// never overlap.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string? text)
    {
        builder.OpenComponent<MudText>(sequence);
        builder.AddComponentParameter(sequence + 1, "Typo", typo);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The token comes from the autocomplete and is passed to the service so a superseded search
    /// can be cancelled.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string term, CancellationToken ct)
    {
        // Blank or whitespace-only input returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(term)) return [];
        var result = await PatientService.SearchPatientsAsync(term, ct);
        // An invalid result or a null response both yield an empty list, so the autocomplete never
        // receives null.
        return result.Valid ? result.Response ?? [] : [];
    }

    private async Task OnPatientSelected(PatientDto? patient)
    {
        // Incremented before any await, so every earlier load still in flight now sees a different
        // value and stops.
        var version = ++_loadVersion;
        _selectedPatient = patient;
        // Clearing first means the previous patient's data is never shown next to the new
        // selection.
        _profile = null;
        _bookings = [];
        _history = [];
        // Reset here so that a null selection, which returns below, ends with no loading state.
        _isLoading = false;

        // A cleared selection leaves the page with only the search box.
        if (patient is null) return;

        // The three loads run one after another. Any exception escapes to the caller, but the
        // finally still clears the flag while this is the latest selection.
        _isLoading = true;
        try
        {
            var profileResult = await PortalService.GetProfileAsync(patient.Id);
            // A newer selection has already reset the fields, so returning here keeps stale data
            // from overwriting it.
            if (version != _loadVersion) return;
            // If the profile is not valid, _profile stays null and the tabs stay hidden even
            // though bookings and history still load.
            if (profileResult.Valid)
                _profile = profileResult.Response;

            var bookingsResult = await PortalService.GetUpcomingBookingsAsync(patient.Id);
            if (version != _loadVersion) return;
            if (bookingsResult.Valid && bookingsResult.Response is not null)
                _bookings = bookingsResult.Response.ToList();

            var historyResult = await PortalService.GetHistoryAsync(patient.Id);
            if (version != _loadVersion) return;
            if (historyResult.Valid && historyResult.Response is not null)
                _history = historyResult.Response.ToList();
        }
        finally
        {
            // Only the latest selection clears the flag; an older one must not end the loading
            // state a newer load has set.
            if (version == _loadVersion)
                _isLoading = false;
        }
    }
}
