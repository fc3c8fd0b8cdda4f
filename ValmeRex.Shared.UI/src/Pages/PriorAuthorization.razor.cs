/*
 * Blazor page that shows a chosen patient's prior authorizations in a table and lets the user add,
 * edit, print and delete them. Picking a patient in the autocomplete sets _selectedPatient and
 * calls LoadData, which fills _items from the authorization service. Add and Edit fill _form and
 * open a shared dialog whose fields write straight into _form. Save and Delete call the service
 * and then reload the list. The render tree is built by hand with fixed sequence numbers instead
 * of Razor markup, and the whole page goes to ModuleGuard as its child content.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Both routes reach the same component, and the Authorize attribute has the router require an
/// authorized user before rendering it.
/// </summary>
[Authorize]
[Route("/prior-authorization")]
[Route("/pre-authorizations")]
public class PriorAuthorization : ComponentBase
{
    /// <summary>
    /// These constants hold SVG path markup passed as strings to MudBlazor icon parameters;
    /// ShieldIcon is the table's empty-state icon and the others go on buttons.
    /// </summary>
    private const string ShieldIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm7 10c0 4.52-2.98 8.69-7 9.93-4.02-1.24-7-5.41-7-9.93V6.3l7-3.11 7 3.11V11zm-11.59.59L6 13l4 4 8-8-1.41-1.42L10 14.17z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// The framework sets the injected services before the first render; the null! initializers
    /// only silence nullable warnings.
    /// </summary>
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] NavigationManager Navigation { get; set; } = null!;
    [Inject] IDialogService DialogService { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] IPatientService PatientService { get; set; } = null!;
    [Inject] IPriorAuthorizationService AuthService { get; set; } = null!;

    /// <summary>
    /// Null means no patient is chosen; then the Add button is hidden. OpenNew and LoadData read
    /// its Id with the null-forgiving operator, so they depend on it being set.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// LoadData replaces this list wholesale; the only in-place change is Clear when the patient is
    /// deselected.
    /// </summary>
    private List<PriorAuthorizationDto> _items = [];
    /// <summary>
    /// True only while LoadData awaits the service; it feeds the table's Loading parameter.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// OpenNew and OpenEdit set this to true. Cancel, a successful Save or the dialog's own
    /// VisibleChanged set it to false.
    /// </summary>
    private bool _dialogVisible;
    /// <summary>
    /// Edit buffer for the dialog. Every field's ValueChanged writes into it, and a non-null Id
    /// marks edit mode. OpenNew and OpenEdit replace it with a new instance, so edits from an
    /// earlier opening don't carry over.
    /// </summary>
    private PriorAuthCreateUpdateDto _form = new();

    /// <summary>
    /// ModuleGuard gets the module key and RenderPage as ChildContent, so the page body is emitted
    /// only when ModuleGuard renders its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "PriorAuthorization");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits the title, header, table and dialog. Sequence numbers must stay constant per call site
    /// because Blazor's diff matches frames by them, so adding a component means renumbering by
    /// hand.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
        {
            // The browser title reads as the localized page name followed by " - ValmeRex".
            title.AddContent(0, L["PriorAuthorization"].Value);
            title.AddContent(1, " - ValmeRex");
        }));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", L["PriorAuthorization"].Value);
        builder.CloseComponent();

        builder.OpenComponent<DataTable<PriorAuthorizationDto>>(4);
        // Passes the list reference itself, so each render hands the table whatever _items holds
        // at that moment.
        builder.AddComponentParameter(5, "Items", (IEnumerable<PriorAuthorizationDto>)_items);
        builder.AddComponentParameter(6, "Loading", _loading);
        // The table's own search is off; rows are narrowed by the patient autocomplete rendered in
        // the Filters slot.
        builder.AddComponentParameter(7, "ShowSearch", false);
        builder.AddComponentParameter(8, "CountLabel", L["Authorizations"].Value);
        builder.AddComponentParameter(9, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(10, "EmptyIcon", ShieldIcon);
        builder.AddComponentParameter(11, "Filters", (RenderFragment)RenderFilters);
        builder.AddComponentParameter(12, "ToolbarActions", (RenderFragment)RenderToolbarActions);
        builder.AddComponentParameter(13, "HeaderContent", (RenderFragment)RenderHeader);
        // For each item the table supplies, this returns a fragment that calls RenderRow with that
        // item.
        builder.AddComponentParameter(14, "RowTemplate", (RenderFragment<PriorAuthorizationDto>)(item => row => RenderRow(row, item)));
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(15);
        builder.AddComponentParameter(16, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(17, "Visible", _dialogVisible);
        // Writes the dialog's own visibility changes back into _dialogVisible, so the field
        // matches the dialog when it is closed from inside.
        builder.AddComponentParameter(18, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _dialogVisible = value; }));
        builder.AddComponentParameter(19, "TitleContent", (RenderFragment)RenderDialogTitle);
        builder.AddComponentParameter(20, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddComponentParameter(21, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        // MudAutocomplete calls SearchPatients as the user types and shows each patient by Name,
        // with an empty string for a null patient.
        builder.OpenComponent<MudAutocomplete<PatientDto>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["SearchPatient"].Value);
        builder.AddComponentParameter(3, "Value", _selectedPatient);
        builder.AddComponentParameter(4, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        builder.AddComponentParameter(5, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
        builder.AddComponentParameter(6, "Dense", true);
        // Clearing the text resets the value to null; OnPatientSelected then receives null and
        // empties the table.
        builder.AddComponentParameter(7, "ResetValueOnEmptyText", true);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
        builder.CloseComponent();
    }

    private void RenderToolbarActions(RenderTreeBuilder builder)
    {
        // Add appears only once a patient is chosen, because OpenNew reads _selectedPatient.Id.
        if (_selectedPatient is null) return;

        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // These keys are both localization keys and the DataLabel keys RenderRow uses, in the same
        // order. The six headers line up with six cells, so reordering one list means reordering
        // the other.
        string[] columns = ["SubmissionDate", "ServiceDescription", "ServiceCode", "Status", "AuthorizationNumber", "Actions"];
        foreach (var column in columns)
        {
            builder.OpenComponent<MudTh>(0);
            // Each foreach iteration gets a fresh column variable, so every header lambda
            // localizes its own key.
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, L[column].Value)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each cell goes through RenderCell with region numbers 0 to 5, so sequence numbers inside
    /// every cell can restart at 0.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, PriorAuthorizationDto item)
    {
        // A missing SubmittedDate gives null through the ?. operator and leaves the cell blank;
        // otherwise "d" formats a short date in the current culture.
        RenderCell(builder, 0, "SubmissionDate", cell => cell.AddContent(0, item.SubmittedDate?.ToString("d")));
        RenderCell(builder, 1, "ServiceDescription", cell => cell.AddContent(0, item.ServiceDescription));
        RenderCell(builder, 2, "ServiceCode", cell => cell.AddContent(0, item.ServiceCode));
        RenderCell(builder, 3, "Status", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", GetAuthTone(item.Status));
            // StatusName is used as a localization key; IStringLocalizer returns the key itself
            // when no entry exists.
            cell.AddComponentParameter(2, "Label", L[item.StatusName].Value);
            cell.CloseComponent();
        });
        RenderCell(builder, 4, "AuthorizationNumber", cell => cell.AddContent(0, item.AuthorizationNumber));
        RenderCell(builder, 5, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", EditIcon);
            cell.AddComponentParameter(2, "Size", Size.Small);
            // Each lambda captures its row's item, so the Edit, Print and Delete buttons act on
            // their own row.
            cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(item)));
            cell.AddComponentParameter(4, "aria-label", L["Edit"].Value);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(5);
            cell.AddComponentParameter(6, "Icon", PrintIcon);
            cell.AddComponentParameter(7, "Size", Size.Small);
            cell.AddComponentParameter(8, "Color", Color.Primary);
            cell.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Print(item.Id)));
            cell.AddComponentParameter(10, "aria-label", L["Print"].Value);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(11);
            cell.AddComponentParameter(12, "Icon", DeleteIcon);
            cell.AddComponentParameter(13, "Size", Size.Small);
            cell.AddComponentParameter(14, "Color", Color.Error);
            cell.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
            cell.AddComponentParameter(16, "aria-label", L["Delete"].Value);
            cell.CloseComponent();
        });
    }

    /// <summary>
    /// The region isolates the sequence numbering of the content fragment. DataLabel carries the
    /// localized column name for each cell.
    /// </summary>
    private void RenderCell(RenderTreeBuilder builder, int region, string labelKey, RenderFragment content)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            // A non-null Id selects the edit wording. After OpenEdit the title reads as localized
            // "Edit" + " " + "Authorization"; after OpenNew, "AddNew" is used instead.
            content.AddContent(0, _form.Id.HasValue ? L["Edit"].Value : L["AddNew"].Value);
            content.AddContent(1, " ");
            content.AddContent(2, L["Authorization"].Value);
        }));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["ServiceDescription"].Value);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", _form.ServiceDescription);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _form.ServiceDescription = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(6);
        builder.AddComponentParameter(7, "Variant", Variant.Outlined);
        builder.AddComponentParameter(8, "Label", L["ServiceCode"].Value);
        builder.AddComponentParameter(9, "Margin", Margin.Dense);
        builder.AddComponentParameter(10, "Value", _form.ServiceCode);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _form.ServiceCode = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(12);
        builder.AddComponentParameter(13, "Variant", Variant.Outlined);
        builder.AddComponentParameter(14, "Date", (DateTime?)_form.SubmittedDate);
        // Clearing the submission date falls back to today, so this picker never leaves
        // SubmittedDate null. Clearing the expiration picker below does leave null.
        builder.AddComponentParameter(15, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d => { _form.SubmittedDate = d ?? DateTime.Today; }));
        builder.AddComponentParameter(16, "Label", L["SubmissionDate"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<PriorAuthStatus>>(17);
        builder.AddComponentParameter(18, "Variant", Variant.Outlined);
        builder.AddComponentParameter(19, "Label", L["Status"].Value);
        builder.AddComponentParameter(20, "Margin", Margin.Dense);
        builder.AddComponentParameter(21, "Value", _form.Status);
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<PriorAuthStatus>(this, value => { _form.Status = value; }));
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(options =>
        {
            // Every PriorAuthStatus value is offered in declaration order, each labeled by
            // localizing its enum name.
            foreach (var status in Enum.GetValues<PriorAuthStatus>())
            {
                options.OpenComponent<MudSelectItem<PriorAuthStatus>>(0);
                options.AddComponentParameter(1, "Value", status);
                options.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[status.ToString()].Value)));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<int?>>(24);
        builder.AddComponentParameter(25, "Variant", Variant.Outlined);
        builder.AddComponentParameter(26, "Label", L["ApprovedUnits"].Value);
        builder.AddComponentParameter(27, "Margin", Margin.Dense);
        builder.AddComponentParameter(28, "Value", _form.ApprovedUnits);
        builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { _form.ApprovedUnits = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(30);
        builder.AddComponentParameter(31, "Variant", Variant.Outlined);
        builder.AddComponentParameter(32, "Date", _form.ExpirationDate);
        builder.AddComponentParameter(33, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d => { _form.ExpirationDate = d; }));
        builder.AddComponentParameter(34, "Label", L["ExpiryDate"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(35);
        builder.AddComponentParameter(36, "Variant", Variant.Outlined);
        builder.AddComponentParameter(37, "Label", L["Notes"].Value);
        builder.AddComponentParameter(38, "Margin", Margin.Dense);
        builder.AddComponentParameter(39, "Lines", 2);
        builder.AddComponentParameter(40, "Value", _form.Notes);
        builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _form.Notes = value; }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        // Cancel only hides the dialog; _form keeps its edits until the next OpenNew or OpenEdit
        // replaces it.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _dialogVisible = false; }));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Save"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Null search text is sent as an empty string, and the autocomplete's cancellation token is
    /// passed through. A non-valid result yields an empty sequence, so the autocomplete shows no
    /// options.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        var result = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return result.Valid ? result.Response : Array.Empty<PatientDto>();
    }

    private async Task OnPatientSelected(PatientDto? patient)
    {
        // Set before LoadData because LoadData reads the patient Id from this field.
        _selectedPatient = patient;
        if (patient is not null)
            await LoadData();
        else
            _items.Clear();
    }

    /// <summary>
    /// _loading is set before the await so any render during the call shows the loading state.
    /// _items is replaced only on a valid result; otherwise it keeps its previous contents.
    /// </summary>
    private async Task LoadData()
    {
        _loading = true;
        var result = await AuthService.GetByPatientAsync(_selectedPatient!.Id);
        if (result.Valid) _items = result.Response.ToList();
        _loading = false;
    }

    /// <summary>
    /// Navigates to a print route built from the authorization's Guid, such as
    /// /print/PriorAuthorization/ followed by the id.
    /// </summary>
    private void Print(Guid id) => Navigation.NavigateTo($"/print/PriorAuthorization/{id}");

    /// <summary>
    /// Approved maps to success and Denied or Expired to danger. Every other status, including any
    /// value added later, falls to warning.
    /// </summary>
    private static StatusTone GetAuthTone(PriorAuthStatus status) => status switch
    {
        PriorAuthStatus.Approved => StatusTone.Success,
        PriorAuthStatus.Denied or PriorAuthStatus.Expired => StatusTone.Danger,
        _ => StatusTone.Warning
    };

    /// <summary>
    /// A new form carries the selected patient's Id and today's date, with Id left null, which the
    /// dialog title treats as add mode.
    /// </summary>
    private void OpenNew() { _form = new PriorAuthCreateUpdateDto { PatientId = _selectedPatient!.Id, SubmittedDate = DateTime.Today }; _dialogVisible = true; }
    /// <summary>
    /// Copies Id, PatientId, service description and code, submitted date, status and expiration
    /// date into a new form. The row object itself stays unchanged until the next reload.
    /// </summary>
    private void OpenEdit(PriorAuthorizationDto d) { _form = new PriorAuthCreateUpdateDto { Id = d.Id, PatientId = d.PatientId, ServiceDescription = d.ServiceDescription, ServiceCode = d.ServiceCode, SubmittedDate = d.SubmittedDate, Status = d.Status, ExpirationDate = d.ExpirationDate }; _dialogVisible = true; }

    /// <summary>
    /// On success Save shows a message, closes the dialog and reloads so the table reflects the
    /// service's data. On failure the dialog stays open with _form intact, and the error text goes
    /// to the snackbar.
    /// </summary>
    private async Task Save()
    {
        var result = await AuthService.CreateOrUpdateAsync(_form);
        if (result.Valid) { Snackbar.Add(L["SavedSuccessfully"], Severity.Success); _dialogVisible = false; await LoadData(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(PriorAuthorizationDto d)
    {
        // If the user declines the confirmation, which shows the service description, the method
        // returns before any service call.
        if (!await DialogService.ConfirmDeleteAsync(L, d.ServiceDescription)) return;
        var result = await AuthService.DeleteAsync(d.Id);
        // A successful delete reloads the list rather than removing the row locally, so the table
        // shows what the service returns.
        if (result.Valid) { Snackbar.Add(L["DeletedSuccessfully"], Severity.Success); await LoadData(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
