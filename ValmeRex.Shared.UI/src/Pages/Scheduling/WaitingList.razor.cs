/*
 * Blazor page that lists active waiting-list entries in a table and lets the user add, notify and
 * cancel them. The render tree is built by hand. BuildRenderTree draws the header, an optional
 * create form and the table, and hands each part to small Render helpers that share one ascending
 * run of sequence numbers. State lives in four fields: the loaded entries, a loading flag, a
 * form-visibility flag and the DTO being edited. Event callbacks change those fields, and Blazor
 * re-renders after each handler. Entries come from IWaitingListService through LoadData, at
 * startup and after each successful create or cancel, while patient lookup goes through
 * IPatientService.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Scheduling;

/// <summary>
/// Both routes show the same page, and [Authorize] makes the router require an authorized user
/// before rendering it.
/// </summary>
[Authorize]
[Route("/waiting-list"), Route("/appointment-waitlist")]
public class WaitingList : ComponentBase
{
    /// <summary>
    /// Icon markup strings are passed unchanged to the Icon, StartIcon and EmptyIcon parameters and
    /// are not parsed here.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EmptyListIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 2v6h.01L6 8.01 10 12l-4 4 .01.01H6V22h12v-5.99h-.01L18 16l-4-4 4-3.99-.01-.01H18V2H6zm10 14.5V20H8v-3.5l4-4 4 4zm-4-5l-4-4V4h8v3.5l-4 4z\"/>";
    private const string NotifyIcon = "<path d=\"M12 22c1.1 0 2-.9 2-2h-4c0 1.1.89 2 2 2zm6-6v-5c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2z\"/>";
    private const string CancelIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";

    /// <summary>
    /// These are the stored priority values, and each one is also the localizer key for its label.
    /// GetPriorityTone switches on the same raw strings, so renaming one means updating both.
    /// </summary>
    private static readonly string[] PriorityOptions = ["Low", "Normal", "High", "Urgent"];
    /// <summary>
    /// Localizer keys for the table header, in the same order as the six cells RenderRow emits, so
    /// adding or removing a column means changing both together.
    /// </summary>
    private static readonly string[] ColumnHeaders = ["Patient", "Priority", "Status", "RequestedDate", "Notes", "Actions"];

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IWaitingListService WaitingListService { get; set; } = default!;

    /// <summary>
    /// LoadData replaces this list as a whole and never changes it in place.
    /// </summary>
    private List<WaitingListEntryDto> _entries = [];
    /// <summary>
    /// Starts true because the first render happens before OnInitializedAsync finishes its await,
    /// so the table first shows its loading state.
    /// </summary>
    private bool _isLoading = true;
    private bool _showForm;
    /// <summary>
    /// The create DTO bound by the form fields stays null until Add runs. The field renderers
    /// dereference it with ! because they run only while the form is shown, and the form needs it
    /// non-null.
    /// </summary>
    private WaitingListEntryCreateDto? _editDto;

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can diff trees. They must stay
    /// constant for each source position, and the numbering continues through the helper methods.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["WaitingList"]);
        builder.CloseComponent();

        // The form appears only after Add has set both fields. The form's Cancel button and a
        // successful Save clear _showForm but leave _editDto, so the next Add replaces it.
        if (_showForm && _editDto is not null)
        {
            builder.OpenComponent<RevealOnChange>(2);
            // The current DTO instance is passed as Key, and because Add creates a new instance
            // each time, every opened form gets a different Key.
            builder.AddComponentParameter(3, "Key", _editDto);
            builder.AddComponentParameter(4, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(6);
            builder.AddComponentParameter(7, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(8, "Elevation", 2);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<WaitingListEntryDto>>(78);
        builder.AddComponentParameter(79, "Items", (IEnumerable<WaitingListEntryDto>)_entries);
        builder.AddComponentParameter(80, "Loading", _isLoading);
        builder.AddComponentParameter(81, "ShowSearch", false);
        builder.AddComponentParameter(82, "CountLabel", (string)L["WaitingList"]);
        builder.AddComponentParameter(83, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(84, "EmptyIcon", EmptyListIcon);
        builder.AddAttribute(85, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(93, "HeaderContent", (RenderFragment)RenderHeader);
        // RenderFragment<T> maps an entry to a fragment, and the inner lambda captures entry so
        // each row's buttons act on their own entry.
        builder.AddAttribute(117, "RowTemplate", (RenderFragment<WaitingListEntryDto>)(entry => row => RenderRow(row, entry)));
        // The same add button is offered in the empty state, so an empty list still has a way to
        // create an entry.
        builder.AddAttribute(165, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out three fields in a grid, full width on extra-small screens and a third each (4 of 12
    /// columns) from small screens up, followed by the Cancel and Save buttons.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(12);
            grid.AddComponentParameter(13, "xs", 12);
            grid.AddComponentParameter(14, "sm", 4);
            grid.AddAttribute(15, "ChildContent", (RenderFragment)RenderPatientField);
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(23);
            grid.AddComponentParameter(24, "xs", 12);
            grid.AddComponentParameter(25, "sm", 4);
            grid.AddAttribute(26, "ChildContent", (RenderFragment)RenderPriorityField);
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(53);
            grid.AddComponentParameter(54, "xs", 12);
            grid.AddComponentParameter(55, "sm", 4);
            grid.AddAttribute(56, "ChildContent", (RenderFragment)RenderNotesField);
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "d-flex justify-end mt-4");

        builder.OpenComponent<MudButton>(65);
        builder.AddComponentParameter(66, "Variant", Variant.Outlined);
        // Hides the form without touching the DTO or the server, so the typed values stay in
        // _editDto until Add replaces it.
        builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showForm = false; }));
        builder.AddComponentParameter(68, "Class", "me-2");
        builder.AddAttribute(69, "ChildContent", (RenderFragment)(content => content.AddContent(70, (string)L["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(72);
        builder.AddComponentParameter(73, "Variant", Variant.Filled);
        builder.AddComponentParameter(74, "Color", Color.Primary);
        // Save is async, so the callback awaits it and Blazor re-renders once it completes.
        builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(76, "ChildContent", (RenderFragment)(content => content.AddContent(77, (string)L["Save"])));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderPatientField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<PatientDto>>(16);
        builder.AddComponentParameter(17, "Variant", Variant.Outlined);
        builder.AddComponentParameter(18, "Label", (string)L["Patient"]);
        // SearchPatients receives the typed text and a cancellation token supplied by the
        // autocomplete.
        builder.AddComponentParameter(19, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        // The null check makes an empty selection render as an empty string.
        builder.AddComponentParameter(20, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, p =>
        {
            // Only a non-null choice writes PatientId, so clearing the box leaves the last chosen
            // id in the DTO.
            if (p is not null)
                _editDto!.PatientId = p.Id;
        }));
        builder.CloseComponent();
    }

    private void RenderPriorityField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(27);
        builder.AddComponentParameter(28, "Variant", Variant.Outlined);
        builder.AddComponentParameter(29, "Label", (string)L["Priority"]);
        // Binding is done by hand: Value reads the DTO and ValueChanged writes it back, so the DTO
        // holds the selection.
        builder.AddComponentParameter(30, "Value", _editDto!.Priority);
        builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editDto!.Priority = value; }));
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(select =>
        {
            foreach (var priority in PriorityOptions)
            {
                select.OpenComponent<MudSelectItem<string>>(33);
                select.AddComponentParameter(34, "Value", priority);
                // Only the displayed label is localized, and the stored value is the raw option.
                select.AddAttribute(35, "ChildContent", (RenderFragment)(item => item.AddContent(36, (string)L[priority])));
                select.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderNotesField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(57);
        builder.AddComponentParameter(58, "Variant", Variant.Outlined);
        builder.AddComponentParameter(59, "Label", (string)L["Notes"]);
        builder.AddComponentParameter(60, "Value", _editDto!.Notes);
        // Uses the same manual binding as the priority select and writes back to Notes.
        builder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editDto!.Notes = value; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by the toolbar and the empty state. Both reuse the same sequence numbers, which works
    /// because each is emitted into a separate fragment.
    /// </summary>
    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(86);
        builder.AddComponentParameter(87, "Variant", Variant.Filled);
        builder.AddComponentParameter(88, "Color", Color.Primary);
        builder.AddComponentParameter(89, "StartIcon", AddIcon);
        builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddAttribute(91, "ChildContent", (RenderFragment)(content => content.AddContent(92, (string)L["Add"])));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Sequence numbers repeat on each pass of the loop, which Blazor allows. Headers line up
        // with cells only by position.
        foreach (var header in ColumnHeaders)
        {
            builder.OpenComponent<MudTh>(94);
            builder.AddAttribute(95, "ChildContent", (RenderFragment)(content => content.AddContent(96, (string)L[header])));
            builder.CloseComponent();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, WaitingListEntryDto entry)
    {
        builder.OpenComponent<MudTd>(118);
        builder.AddComponentParameter(119, "DataLabel", (string)L["Patient"]);
        builder.AddAttribute(120, "ChildContent", (RenderFragment)(cell => cell.AddContent(121, entry.PatientName)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(123);
        builder.AddComponentParameter(124, "DataLabel", (string)L["Priority"]);
        builder.AddAttribute(125, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<StatusPill>(126);
            // The tone comes from the raw priority string and the label from its localized text.
            cell.AddComponentParameter(127, "Tone", GetPriorityTone(entry.Priority));
            cell.AddComponentParameter(128, "Label", (string)L[entry.Priority]);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(130);
        builder.AddComponentParameter(131, "DataLabel", (string)L["Status"]);
        builder.AddAttribute(132, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<StatusPill>(133);
            cell.AddComponentParameter(134, "Tone", GetStatusTone(entry.Status));
            cell.AddComponentParameter(135, "Label", (string)L[entry.Status]);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(137);
        builder.AddComponentParameter(138, "DataLabel", (string)L["RequestedDate"]);
        // The custom format gives day, then month, then a four-digit year. In .NET format strings
        // the "/" becomes the current culture's date separator.
        builder.AddAttribute(139, "ChildContent", (RenderFragment)(cell => cell.AddContent(140, entry.RequestedDate.ToString("dd/MM/yyyy"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(142);
        builder.AddComponentParameter(143, "DataLabel", (string)L["Notes"]);
        builder.AddAttribute(144, "ChildContent", (RenderFragment)(cell => cell.AddContent(145, entry.Notes)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(147);
        builder.AddComponentParameter(148, "DataLabel", (string)L["Actions"]);
        builder.AddAttribute(149, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(150);
            cell.AddComponentParameter(151, "aria-label", L["Notify"]);
            cell.AddComponentParameter(152, "title", L["Notify"]);
            cell.AddComponentParameter(153, "Icon", NotifyIcon);
            cell.AddComponentParameter(154, "Size", Size.Small);
            cell.AddComponentParameter(155, "Color", Color.Info);
            // Each lambda captures this row's entry, so a click acts on that entry's id.
            cell.AddComponentParameter(156, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Notify(entry)));
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(158);
            cell.AddComponentParameter(159, "aria-label", L["Cancel"]);
            cell.AddComponentParameter(160, "title", L["Cancel"]);
            cell.AddComponentParameter(161, "Icon", CancelIcon);
            cell.AddComponentParameter(162, "Size", Size.Small);
            cell.AddComponentParameter(163, "Color", Color.Error);
            cell.AddComponentParameter(164, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cancel(entry)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once when the component initializes. The page first renders in its loading state, then
    /// renders again after LoadData completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string? term, CancellationToken ct)
    {
        // Blank or whitespace input returns no suggestions without calling the service.
        if (string.IsNullOrWhiteSpace(term)) return [];
        var result = await PatientService.SearchPatientsAsync(term, ct);
        // Both an invalid result and a null response yield an empty list, so the autocomplete
        // never receives null.
        return result.Valid ? result.Response ?? [] : [];
    }

    private async Task LoadData()
    {
        // The flag is set here because reloads after Save and Cancel also go through this method.
        _isLoading = true;
        try
        {
            var result = await WaitingListService.GetActiveEntriesAsync();
            // On an invalid result the previous entries stay on screen and no message is shown.
            if (result.Valid && result.Response is not null)
                _entries = result.Response.ToList();
        }
        finally
        {
            // The finally block clears the flag even when the service call throws, but the
            // exception still reaches the caller.
            _isLoading = false;
        }
    }

    private void Add()
    {
        // A fresh DTO each time discards values from a previous form.
        _editDto = new WaitingListEntryCreateDto();
        _showForm = true;
    }

    private async Task Save()
    {
        // Returns early when there is no DTO to send.
        if (_editDto is null) return;
        var result = await WaitingListService.CreateAsync(_editDto);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The form is hidden before reloading, so the render after the handler shows the list
            // without it. On failure the form stays open with its values for correction.
            _showForm = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Notify(WaitingListEntryDto item)
    {
        // On success this reuses the saved message and does not reload the list, so a changed
        // status shows only after the next load.
        var result = await WaitingListService.NotifyAsync(item.Id);
        if (result.Valid)
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Cancel(WaitingListEntryDto item)
    {
        // Shows a confirmation naming the patient, and a false result sends nothing.
        var confirmed = await DialogConfirmations.ConfirmCancelAsync(DialogService, L, item.PatientName);
        if (!confirmed) return;

        var result = await WaitingListService.CancelAsync(item.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // Reloads so the table shows what GetActiveEntriesAsync returns after the cancel.
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// For example, "High" maps to Warning, while "Low" and any unknown text fall to Neutral.
    /// Matching is exact and case-sensitive.
    /// </summary>
    private static StatusTone GetPriorityTone(string priority) => priority switch
    {
        "Urgent" => StatusTone.Danger,
        "High" => StatusTone.Warning,
        "Normal" => StatusTone.Info,
        _ => StatusTone.Neutral
    };

    /// <summary>
    /// "Scheduled" and "Booked" share Success, and "Active" and "Waiting" share Brand. Any other
    /// text gets Muted.
    /// </summary>
    private static StatusTone GetStatusTone(string status) => status switch
    {
        "Notified" => StatusTone.Info,
        "Scheduled" or "Booked" => StatusTone.Success,
        "Cancelled" => StatusTone.Danger,
        "Active" or "Waiting" => StatusTone.Brand,
        _ => StatusTone.Muted
    };
}
