/*
 * Renders the care plans page as a code-built Blazor component: a page header, then a card holding
 * an optional inline create form above a data table of one patient's care plans. A patient is
 * picked through the autocomplete in the table's filter slot, which calls SearchPatients;
 * OnPatientSelected then stores the choice and LoadData fills _plans from the care plan service.
 * AddPlan opens the form with a new DTO tied to the selected patient, and SavePlan copies the
 * picked dates into it, creates the plan and reloads the list. Delete asks for confirmation,
 * deletes, then reloads or removes the row locally. The render tree reads the shared fields
 * _selectedPatient, _plans, _editDto, _showForm and the two dates, so every handler changes the
 * page only by changing these fields.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// The Authorize attribute marks the page as needing an authorized user, and the Route attribute
/// registers the URL because no markup file declares one.
/// </summary>
[Authorize]
[Route("/care-plans")]
public class CarePlans : ComponentBase
{
    /// <summary>
    /// The framework sets these injected services before the first render; the null-forgiving
    /// initialisers only silence nullable warnings.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private ICarePlanService CarePlanService { get; set; } = null!;

    /// <summary>
    /// Holds the plans of the currently selected patient; LoadData replaces it with a new list, and
    /// Delete removes from it directly only when no patient is selected.
    /// </summary>
    private List<CarePlanDto> _plans = new();
    /// <summary>
    /// Passed to the table's Loading parameter; it is true only while LoadData is awaiting the
    /// service, and the finally block clears it.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// The form renders only when this flag is true and _editDto is non-null; Cancel and a new
    /// patient selection clear only the flag, so _editDto outlives a closed form until the next
    /// AddPlan.
    /// </summary>
    private bool _showForm;
    private CarePlanCreateDto? _editDto;

    // Patient selection
    private PatientDto? _selectedPatient;
    /// <summary>
    /// The dates live outside the DTO because the date pickers bind to nullable DateTime; SavePlan
    /// copies them in. AddPlan resets only _startDate, so _endDate keeps the last picked value.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;

    /// <summary>
    /// These constants hold inline SVG path markup that MudBlazor accepts as an icon value.
    /// </summary>
    private const string EmptyListIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7 15h7v2H7zm0-4h10v2H7zm0-4h10v2H7zm12-4h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-.14 0-.27.01-.4.04-.39.08-.74.28-1.01.55-.18.18-.33.4-.43.64-.1.23-.16.49-.16.77v14c0 .27.06.54.16.78s.25.45.43.64c.27.27.62.47 1.01.55.13.02.26.03.4.03h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7-.25c.41 0 .75.34.75.75s-.34.75-.75.75-.75-.34-.75-.75.34-.75.75-.75zM19 19H5V5h14v14z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Each sequence number is a fixed literal so the renderer's diff can match frames between
    /// renders; they must not be computed or reordered. The form block uses 6 to 67 and the table
    /// 68 onward, so hiding the form skips frames without shifting the table's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["CarePlans"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(4);
            card.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                if (_showForm && _editDto != null)
                {
                    // The DTO instance itself is passed as Key, so each AddPlan, which creates a
                    // new instance, hands this component a changed key.
                    content.OpenComponent<RevealOnChange>(6);
                    content.AddComponentParameter(7, "Key", _editDto);
                    content.AddComponentParameter(8, "WhenShown", true);
                    content.CloseComponent();

                    content.OpenComponent<MudPaper>(9);
                    content.AddComponentParameter(10, "Class", "pa-4 mb-4");
                    content.AddComponentParameter(11, "Elevation", 2);
                    content.AddAttribute(12, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudGrid>(13);
                        paper.AddAttribute(14, "ChildContent", (RenderFragment)(grid =>
                        {
                            grid.OpenComponent<MudItem>(15);
                            grid.AddComponentParameter(16, "xs", 12);
                            grid.AddComponentParameter(17, "sm", 4);
                            grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                            {
                                // Required makes the field show RequiredError; SavePlan applies
                                // its own blank-title check and returns without saving.
                                item.OpenComponent<MudTextField<string>>(19);
                                item.AddComponentParameter(20, "AutoFocus", true);
                                item.AddComponentParameter(21, "Variant", Variant.Outlined);
                                item.AddComponentParameter(22, "Label", L["Title"].Value);
                                item.AddComponentParameter(23, "Required", true);
                                item.AddComponentParameter(24, "RequiredError", L["Required"].Value);
                                // The null-forgiving operator relies on the _editDto check at the
                                // top of this block, which runs in the same render.
                                item.AddComponentParameter(25, "Value", _editDto!.Title);
                                // Typed text is written straight into the DTO, so the draft title
                                // survives Cancel and is lost only when AddPlan creates a new DTO.
                                item.AddComponentParameter(26, "ValueChanged",
                                    EventCallback.Factory.Create<string>(this, value => _editDto!.Title = value));
                                item.CloseComponent();
                            }));
                            grid.CloseComponent();

                            grid.OpenComponent<MudItem>(27);
                            grid.AddComponentParameter(28, "xs", 12);
                            grid.AddComponentParameter(29, "sm", 4);
                            grid.AddAttribute(30, "ChildContent", (RenderFragment)(item =>
                            {
                                // Both pickers bind to the page's date fields rather than to the
                                // DTO.
                                item.OpenComponent<MudDatePicker>(31);
                                item.AddComponentParameter(32, "Variant", Variant.Outlined);
                                item.AddComponentParameter(33, "Label", L["StartDate"].Value);
                                item.AddComponentParameter(34, "Date", _startDate);
                                item.AddComponentParameter(35, "DateChanged",
                                    EventCallback.Factory.Create<DateTime?>(this, value => _startDate = value));
                                item.CloseComponent();
                            }));
                            grid.CloseComponent();

                            grid.OpenComponent<MudItem>(36);
                            grid.AddComponentParameter(37, "xs", 12);
                            grid.AddComponentParameter(38, "sm", 4);
                            grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenComponent<MudDatePicker>(40);
                                item.AddComponentParameter(41, "Variant", Variant.Outlined);
                                item.AddComponentParameter(42, "Label", L["EndDate"].Value);
                                item.AddComponentParameter(43, "Date", _endDate);
                                item.AddComponentParameter(44, "DateChanged",
                                    EventCallback.Factory.Create<DateTime?>(this, value => _endDate = value));
                                item.CloseComponent();
                            }));
                            grid.CloseComponent();

                            grid.OpenComponent<MudItem>(45);
                            grid.AddComponentParameter(46, "xs", 12);
                            grid.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenComponent<MudTextField<string>>(48);
                                item.AddComponentParameter(49, "Variant", Variant.Outlined);
                                item.AddComponentParameter(50, "Label", L["Description"].Value);
                                item.AddComponentParameter(51, "Lines", 3);
                                item.AddComponentParameter(52, "Value", _editDto!.Description);
                                item.AddComponentParameter(53, "ValueChanged",
                                    EventCallback.Factory.Create<string>(this, value => _editDto!.Description = value));
                                item.CloseComponent();
                            }));
                            grid.CloseComponent();
                        }));
                        paper.CloseComponent();

                        paper.OpenElement(54, "div");
                        paper.AddAttribute(55, "class", "d-flex justify-end mt-4");

                        paper.OpenComponent<MudButton>(56);
                        paper.AddComponentParameter(57, "Variant", Variant.Outlined);
                        // Cancel only hides the form; the DTO and dates are kept.
                        paper.AddComponentParameter(58, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => _showForm = false));
                        paper.AddComponentParameter(59, "Class", "me-2");
                        paper.AddAttribute(60, "ChildContent", (RenderFragment)(button => button.AddContent(61, L["Cancel"].Value)));
                        paper.CloseComponent();

                        paper.OpenComponent<MudButton>(62);
                        paper.AddComponentParameter(63, "Variant", Variant.Filled);
                        paper.AddComponentParameter(64, "Color", Color.Primary);
                        // SavePlan is passed as an async callback; the EventCallback re-renders
                        // the component once the returned task completes, which shows the reloaded
                        // list.
                        paper.AddComponentParameter(65, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, SavePlan));
                        paper.AddAttribute(66, "ChildContent", (RenderFragment)(button => button.AddContent(67, L["Save"].Value)));
                        paper.CloseComponent();

                        paper.CloseElement();
                    }));
                    content.CloseComponent();
                }

                // The table's own search is off because rows are narrowed by choosing a patient in
                // the Filters slot instead.
                content.OpenComponent<DataTable<CarePlanDto>>(68);
                content.AddComponentParameter(69, "Items", (IEnumerable<CarePlanDto>)_plans);
                content.AddComponentParameter(70, "Loading", _isLoading);
                content.AddComponentParameter(71, "ShowSearch", false);
                content.AddComponentParameter(72, "CountLabel", L["CarePlans"].Value);
                content.AddComponentParameter(73, "EmptyTitle", L["NoDataAvailable"].Value);
                content.AddComponentParameter(74, "EmptyIcon", EmptyListIcon);
                content.AddComponentParameter(75, "PageSizeOptions", new[] { 10, 25, 50 });

                content.AddAttribute(76, "Filters", (RenderFragment)(filters =>
                {
                    // ToStringFunc guards against a null patient because Value is null until one
                    // is chosen; with ResetValueOnEmptyText, clearing the text can send a null
                    // patient to OnPatientSelected.
                    filters.OpenComponent<MudAutocomplete<PatientDto>>(77);
                    filters.AddComponentParameter(78, "Variant", Variant.Outlined);
                    filters.AddComponentParameter(79, "Label", L["SearchByPatient"].Value);
                    filters.AddComponentParameter(80, "Value", _selectedPatient);
                    filters.AddComponentParameter(81, "SearchFunc",
                        new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                    filters.AddComponentParameter(82, "ToStringFunc",
                        new Func<PatientDto, string>(p => p?.Name ?? ""));
                    filters.AddComponentParameter(83, "ResetValueOnEmptyText", true);
                    filters.AddComponentParameter(84, "ValueChanged",
                        EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                    filters.AddComponentParameter(85, "Margin", Margin.Dense);
                    filters.AddComponentParameter(86, "Style", "min-width:220px;");
                    filters.CloseComponent();
                }));

                content.AddAttribute(87, "ToolbarActions", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudButton>(88);
                    toolbar.AddComponentParameter(89, "Variant", Variant.Filled);
                    toolbar.AddComponentParameter(90, "Color", Color.Primary);
                    toolbar.AddComponentParameter(91, "StartIcon", AddIcon);
                    toolbar.AddComponentParameter(92, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, AddPlan));
                    // The button stays disabled until a patient is selected, which AddPlan depends
                    // on when it dereferences _selectedPatient.
                    toolbar.AddComponentParameter(93, "Disabled", _selectedPatient == null);
                    toolbar.AddAttribute(94, "ChildContent", (RenderFragment)(button => button.AddContent(95, L["Add"].Value)));
                    toolbar.CloseComponent();
                }));

                content.AddAttribute(96, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(97);
                    header.AddAttribute(98, "ChildContent", (RenderFragment)(cell => cell.AddContent(99, L["Title"].Value)));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(100);
                    header.AddAttribute(101, "ChildContent", (RenderFragment)(cell => cell.AddContent(102, L["Status"].Value)));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(103);
                    header.AddAttribute(104, "ChildContent", (RenderFragment)(cell => cell.AddContent(105, L["StartDate"].Value)));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(106);
                    header.AddAttribute(107, "ChildContent", (RenderFragment)(cell => cell.AddContent(108, L["EndDate"].Value)));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(109);
                    header.AddAttribute(110, "ChildContent", (RenderFragment)(cell => cell.AddContent(111, L["Activities"].Value)));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(112);
                    header.AddAttribute(113, "ChildContent", (RenderFragment)(cell => cell.AddContent(114, L["Actions"].Value)));
                    header.CloseComponent();
                }));

                // The template runs once per row with context as that row's DTO; the Print and
                // Delete callbacks capture it, so each button acts on its own row.
                content.AddAttribute(115, "RowTemplate", (RenderFragment<CarePlanDto>)(context => row =>
                {
                    row.OpenComponent<MudTd>(116);
                    row.AddComponentParameter(117, "DataLabel", L["Title"].Value);
                    row.AddAttribute(118, "ChildContent", (RenderFragment)(cell => cell.AddContent(119, context.Title)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(120);
                    row.AddComponentParameter(121, "DataLabel", L["Status"].Value);
                    row.AddAttribute(122, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<StatusPill>(123);
                        cell.AddComponentParameter(124, "Tone", GetStatusTone(context.Status));
                        // The tone comes from the raw status string, and the label is that same
                        // string looked up in the localizer.
                        cell.AddComponentParameter(125, "Label", LocalizerExtensions.Lookup(L, context.Status));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(126);
                    row.AddComponentParameter(127, "DataLabel", L["StartDate"].Value);
                    // A fixed day/month/year pattern is used whatever the culture; the end date
                    // below is optional, so a null value gives an empty cell.
                    row.AddAttribute(128, "ChildContent", (RenderFragment)(cell => cell.AddContent(129, context.StartDate.ToString("dd/MM/yyyy"))));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(130);
                    row.AddComponentParameter(131, "DataLabel", L["EndDate"].Value);
                    row.AddAttribute(132, "ChildContent", (RenderFragment)(cell => cell.AddContent(133, context.EndDate?.ToString("dd/MM/yyyy"))));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(134);
                    row.AddComponentParameter(135, "DataLabel", L["Activities"].Value);
                    // Shows the number of activities, or 0 when the list is null.
                    row.AddAttribute(136, "ChildContent", (RenderFragment)(cell => cell.AddContent(137, context.Activities?.Count ?? 0)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(138);
                    row.AddComponentParameter(139, "DataLabel", L["Actions"].Value);
                    row.AddAttribute(140, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudIconButton>(141);
                        cell.AddComponentParameter(142, "Icon", PrintIcon);
                        cell.AddComponentParameter(143, "Size", Size.Small);
                        cell.AddComponentParameter(144, "Color", Color.Primary);
                        cell.AddComponentParameter(145, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Print(context)));
                        cell.AddComponentParameter(146, "aria-label", L["Print"].Value);
                        cell.AddComponentParameter(147, "title", L["Print"].Value);
                        cell.CloseComponent();

                        cell.OpenComponent<MudIconButton>(148);
                        cell.AddComponentParameter(149, "Icon", DeleteIcon);
                        cell.AddComponentParameter(150, "Size", Size.Small);
                        cell.AddComponentParameter(151, "Color", Color.Error);
                        cell.AddComponentParameter(152, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                        cell.AddComponentParameter(153, "aria-label", L["Delete"].Value);
                        cell.AddComponentParameter(154, "title", L["Delete"].Value);
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A null, empty or whitespace-only term returns an empty result without calling the service.
    /// An invalid result and a valid one with a null Response both become an empty array, so the
    /// autocomplete never receives null.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string term, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(term)) return Array.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(term, ct);
        return result.Valid ? (result.Response ?? Array.Empty<PatientDto>()) : Array.Empty<PatientDto>();
    }

    /// <summary>
    /// Any open form is hidden on every change of patient. A null selection leaves _plans as it was
    /// and triggers no load, while the Add button becomes disabled.
    /// </summary>
    private async Task OnPatientSelected(PatientDto patient)
    {
        _selectedPatient = patient;
        _showForm = false;
        if (patient != null)
        {
            // The list is emptied before the fetch, so the previous patient's rows are not shown
            // while the table is loading.
            _plans = new();
            await LoadData(patient.Id);
        }
    }

    /// <summary>
    /// A failed result leaves _plans unchanged, and an exception from the service still reaches the
    /// finally block, so the loading flag is always cleared.
    /// </summary>
    private async Task LoadData(Guid patientId)
    {
        _isLoading = true;
        try
        {
            var result = await CarePlanService.GetByPatientAsync(patientId);
            // A result is dropped if the selection changed during the await: select patient A,
            // then B before A's reply arrives; A's reply finds B's id selected and returns without
            // touching _plans.
            if (_selectedPatient?.Id != patientId) return;
            if (result.Valid && result.Response != null)
            {
                _plans = result.Response.ToList();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    // ---- Print ----

    private void Print(CarePlanDto item)
    {
        // Printing is a plain navigation to a print route keyed by the plan id; no data is passed
        // other than the id.
        Navigation.NavigateTo($"/print/CarePlan/{item.Id}");
    }

    // ---- CRUD ----

    private void AddPlan()
    {
        // The new DTO is bound to the selected patient's id, and the start date defaults to today
        // each time the form opens.
        _editDto = new CarePlanCreateDto { PatientId = _selectedPatient!.Id };
        _startDate = DateTime.Today;
        _showForm = true;
    }

    private async Task SavePlan()
    {
        // A missing DTO or a blank title ends the save silently; no service call and no message
        // follow.
        if (_editDto == null || string.IsNullOrWhiteSpace(_editDto.Title)) return;

        // If the start picker was cleared, today is used, so the saved plan always has a start
        // date; a null end date is saved as it is.
        _editDto.StartDate = _startDate ?? DateTime.Today;
        _editDto.EndDate = _endDate;

        var result = await CarePlanService.CreateAsync(_editDto);

        // On success the form closes and the list is reloaded from the service rather than patched
        // locally; on failure the form stays open with the entered values and the error text is
        // shown.
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showForm = false;
            if (_selectedPatient != null) await LoadData(_selectedPatient.Id);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(CarePlanDto item)
    {
        // The confirmation dialog is given the localizer and the plan title; a false answer leaves
        // everything unchanged.
        if (!await DialogService.ConfirmDeleteAsync(L, item.Title))
            return;

        var result = await CarePlanService.DeleteAsync(item.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // With a patient selected the list is refetched; otherwise the row is removed from
            // _plans by reference.
            if (_selectedPatient != null) await LoadData(_selectedPatient.Id);
            else _plans.Remove(item);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Status matching is exact and case-sensitive: "Active" gives Success, but "active", any other
    /// text or null falls to the discard and gives Neutral.
    /// </summary>
    private StatusTone GetStatusTone(string status) => status switch
    {
        "Active" => StatusTone.Success,
        "Completed" => StatusTone.Info,
        "Cancelled" => StatusTone.Danger,
        _ => StatusTone.Neutral
    };
}
