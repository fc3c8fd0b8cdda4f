/*
 * Shows staff credentials in a table with an inline form for adding and editing them, built
 * directly with RenderTreeBuilder. Load fills _items from the credential service, either for one
 * chosen employee or, with no filter, the expiring list. Add and Edit open the form, Save sends it
 * back and reloads, and Delete confirms and removes a row. The form edits the chosen DTO in place,
 * so Edit keeps a snapshot in _restore that Cancel replays. Add and Edit both call Cancel first,
 * so an earlier unsaved edit is undone before another starts.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Staff;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.HR;

[Authorize(Policy = PolicyNames.RequireOperator)]
[Route("/staff-credentials")]
public class StaffCredentials : ComponentBase
{
    /// <summary>
    /// SVG markup handed to MudBlazor as icon strings; the add, edit and delete icons go to buttons
    /// and CredentialIcon to the empty-table state.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string CredentialIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" y=\"0\"/></g><g><g><rect height=\"1.5\" width=\"4\" x=\"14\" y=\"12\"/><rect height=\"1.5\" width=\"4\" x=\"14\" y=\"15\"/><path d=\"M20,7h-5V4c0-1.1-0.9-2-2-2h-2C9.9,2,9,2.9,9,4v3H4C2.9,7,2,7.9,2,9v11c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V9 C22,7.9,21.1,7,20,7z M11,7V4h2v3v2h-2V7z M20,20H4V9h5c0,1.1,0.9,2,2,2h2c1.1,0,2-0.9,2-2h5V20z\"/><circle cx=\"9\" cy=\"13.5\" r=\"1.5\"/><path d=\"M11.08,16.18C10.44,15.9,9.74,15.75,9,15.75s-1.44,0.15-2.08,0.43C6.36,16.42,6,16.96,6,17.57V18h6v-0.43 C12,16.96,11.64,16.42,11.08,16.18z\"/></g></g>";

    /// <summary>
    /// Localization keys for the header cells, in the same order as the cells RenderRow emits, so
    /// adding a column means changing both.
    /// </summary>
    private static readonly string[] ColumnKeys =
        ["EmployeeName", "Type", "Number", "IssuingAuthority", "ExpiryDate", "Status", "Actions"];

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    [Inject] private IStaffCredentialService CredentialService { get; set; } = null!;

    /// <summary>
    /// The list the table shows; Load replaces it and Delete removes from it in place.
    /// </summary>
    private List<StaffCredentialDto> _items = [];
    /// <summary>
    /// Bound to the form: a fresh DTO for Add (Id is Guid.Empty) or the row object itself for Edit,
    /// so typing in a text field changes the row shown in the table.
    /// </summary>
    private StaffCredentialDto? _editing;
    private bool _isLoading;
    private bool _showForm;
    /// <summary>
    /// Picks which service query Load runs; _formEmployeeId is the employee in the form, copied
    /// into _editing only on Save.
    /// </summary>
    private Guid? _filterEmployeeId;
    private Guid? _formEmployeeId;
    /// <summary>
    /// Form dates are held apart from _editing and written to it only by Save.
    /// </summary>
    private DateTime? _issueDate;
    private DateTime? _expiryDate;
    /// <summary>
    /// Undo for an in-place edit, set by Edit and cleared by Cancel or a successful Save.
    /// </summary>
    private Action? _restore;

    /// <summary>
    /// Header first, then a card whose content comes from RenderCardContent; sequence numbers are
    /// literal constants so the renderer can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["StaffCredentials"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        // The form appears above the table only when both _showForm and _editing are set; the
        // table is always rendered.
        if (_showForm && _editing is not null)
        {
            // RevealOnChange receives the edited object as its Key.
            builder.OpenComponent<RevealOnChange>(0);
            builder.AddComponentParameter(1, "Key", _editing);
            builder.AddComponentParameter(2, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(3);
            builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(5, "Elevation", 2);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(0);
                paper.AddAttribute(1, "ChildContent", (RenderFragment)RenderForm);
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<StaffCredentialDto>>(7);
        builder.AddComponentParameter(8, "Items", (IEnumerable<StaffCredentialDto>)_items);
        builder.AddComponentParameter(9, "Loading", _isLoading);
        builder.AddComponentParameter(10, "ShowSearch", false);
        builder.AddComponentParameter(11, "CountLabel", L["StaffCredentials"].Value);
        builder.AddComponentParameter(12, "EmptyTitle", L["NoCredentialsFound"].Value);
        builder.AddComponentParameter(13, "EmptyIcon", CredentialIcon);
        // RenderAddButton feeds both the toolbar and the empty state, so a new credential can be
        // started either way.
        builder.AddAttribute(14, "Filters", (RenderFragment)RenderEmployeeFilter);
        builder.AddAttribute(15, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(16, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddAttribute(17, "RowTemplate", (RenderFragment<StaffCredentialDto>)RenderRow);
        builder.AddAttribute(18, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each field sits in its own MudItem, with sequence blocks 10 apart to leave room for the
    /// numbers RenderFormItem uses.
    /// </summary>
    private void RenderForm(RenderTreeBuilder grid)
    {
        RenderFormItem(grid, 0, true, item =>
        {
            item.OpenComponent<EmployeePicker>(0);
            item.AddComponentParameter(1, "Required", true);
            // The employee can be chosen only for a new credential; an existing one (non-empty Id)
            // keeps its employee.
            item.AddComponentParameter(2, "Disabled", _editing!.Id != Guid.Empty);
            item.AddComponentParameter(3, "Value", _formEmployeeId);
            item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _formEmployeeId = value));
            item.CloseComponent();
        });
        // Text fields write straight into _editing, unlike the employee and the dates.
        RenderFormItem(grid, 10, true, item =>
            RenderTextField(item, L["Type"].Value, _editing!.CredentialType, value => _editing!.CredentialType = value));
        RenderFormItem(grid, 20, true, item =>
            RenderTextField(item, L["Number"].Value, _editing!.CredentialNumber, value => _editing!.CredentialNumber = value));
        RenderFormItem(grid, 30, true, item =>
            RenderTextField(item, L["IssuingAuthority"].Value, _editing!.IssuingAuthority, value => _editing!.IssuingAuthority = value));
        RenderFormItem(grid, 40, true, item =>
            RenderDatePicker(item, L["IssueDate"].Value, _issueDate, value => _issueDate = value));
        RenderFormItem(grid, 50, true, item =>
            RenderDatePicker(item, L["ExpiryDate"].Value, _expiryDate, value => _expiryDate = value));
        RenderFormItem(grid, 60, false, item =>
        {
            item.OpenComponent<MudButton>(0);
            item.AddComponentParameter(1, "Variant", Variant.Filled);
            item.AddComponentParameter(2, "Color", Color.Primary);
            item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            item.AddComponentParameter(4, "Class", "me-2");
            item.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
            item.CloseComponent();

            item.OpenComponent<MudButton>(6);
            item.AddComponentParameter(7, "Variant", Variant.Text);
            item.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            item.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
            item.CloseComponent();
        });
    }

    /// <summary>
    /// Uses sequence through sequence+3: 10 gives 10, 11, 12 (only when halfWidth) and 13, so
    /// callers must space calls at least four apart. halfWidth adds sm=6, putting two fields per
    /// row from small screens up; the button row stays full width.
    /// </summary>
    private static void RenderFormItem(RenderTreeBuilder grid, int sequence, bool halfWidth, RenderFragment content)
    {
        grid.OpenComponent<MudItem>(sequence);
        grid.AddComponentParameter(sequence + 1, "xs", 12);
        if (halfWidth) grid.AddComponentParameter(sequence + 2, "sm", 6);
        grid.AddAttribute(sequence + 3, "ChildContent", content);
        grid.CloseComponent();
    }

    private void RenderTextField(RenderTreeBuilder builder, string label, string? value, Action<string> onChanged)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
        builder.CloseComponent();
    }

    private void RenderDatePicker(RenderTreeBuilder builder, string label, DateTime? value, Action<DateTime?> onChanged)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Date", value);
        builder.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create(this, onChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// Changing the filter reloads through OnEmployeeFilterChanged. The hint appears only while no
    /// employee is chosen, which is when Load shows the expiring list.
    /// </summary>
    private void RenderEmployeeFilter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EmployeePicker>(0);
        builder.AddComponentParameter(1, "Value", _filterEmployeeId);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, OnEmployeeFilterChanged));
        builder.AddComponentParameter(3, "Label", L["FilterByEmployee"].Value);
        builder.AddComponentParameter(4, "HelperText", _filterEmployeeId is null ? L["CredentialsExpiringSoonHint"].Value : null);
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // One MudTh per ColumnKeys entry, labelled by looking each key up in the localizer.
        foreach (var key in ColumnKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, L[key].Value)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Cells take sequence blocks 3 apart because RenderCell uses sequence, sequence+1 and
    /// sequence+2.
    /// </summary>
    private RenderFragment RenderRow(StaffCredentialDto item) => row =>
    {
        RenderTextCell(row, 0, "EmployeeName", item.EmployeeName);
        RenderTextCell(row, 3, "Type", item.CredentialType);
        RenderTextCell(row, 6, "Number", item.CredentialNumber);
        RenderTextCell(row, 9, "IssuingAuthority", item.IssuingAuthority);
        // A null expiry gives an empty cell; the date format follows the current culture.
        RenderTextCell(row, 12, "ExpiryDate", item.ExpiryDate?.ToShortDateString());
        RenderCell(row, 15, "Status", cell =>
        {
            // Only the exact string Expired gets the danger tone; any other status, null included,
            // shows as Valid.
            var expired = item.Status == "Expired";
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", expired ? StatusTone.Danger : StatusTone.Success);
            cell.AddComponentParameter(2, "Label", expired ? L["Expired"].Value : L["Valid"].Value);
            cell.CloseComponent();
        });
        RenderCell(row, 18, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "aria-label", L["Edit"]);
            cell.AddComponentParameter(2, "title", L["Edit"]);
            cell.AddComponentParameter(3, "Icon", EditIcon);
            cell.AddComponentParameter(4, "Size", Size.Small);
            // The lambdas capture this row's item, so each button acts on its own row.
            cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(item)));
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "aria-label", L["Delete"]);
            cell.AddComponentParameter(8, "title", L["Delete"]);
            cell.AddComponentParameter(9, "Icon", DeleteIcon);
            cell.AddComponentParameter(10, "Size", Size.Small);
            cell.AddComponentParameter(11, "Color", Color.Error);
            cell.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item.Id)));
            cell.CloseComponent();
        });
    };

    private void RenderCell(RenderTreeBuilder row, int sequence, string labelKey, RenderFragment content)
    {
        row.OpenComponent<MudTd>(sequence);
        row.AddComponentParameter(sequence + 1, "DataLabel", L[labelKey].Value);
        row.AddAttribute(sequence + 2, "ChildContent", content);
        row.CloseComponent();
    }

    private void RenderTextCell(RenderTreeBuilder row, int sequence, string labelKey, string? text) =>
        RenderCell(row, sequence, labelKey, cell => cell.AddContent(0, text));

    /// <summary>
    /// The first load runs with no filter, so the page opens on the expiring list.
    /// </summary>
    protected override async Task OnInitializedAsync() => await Load();

    private async Task Load()
    {
        _isLoading = true;
        // With an employee chosen, fetch all of that employee's credentials; otherwise ask for
        // expiring ones, passing 90.
        var result = _filterEmployeeId is Guid empId
            ? await CredentialService.GetEmployeeCredentialsAsync(empId)
            : await CredentialService.GetExpiringCredentialsAsync(90);
        // On a failed result _items keeps its previous contents and no error is shown; a valid
        // result with a null Response empties the list.
        if (result.Valid) _items = result.Response?.ToList() ?? [];
        _isLoading = false;
    }

    private async Task OnEmployeeFilterChanged(Guid? employeeId)
    {
        _filterEmployeeId = employeeId;
        await Load();
    }

    private void Add()
    {
        // Cancel first undoes any pending edit. The new DTO has an empty Id, which Save reads as a
        // create. The employee defaults to the current filter, and the dates to today and one year
        // on.
        Cancel();
        _editing = new StaffCredentialDto();
        _formEmployeeId = _filterEmployeeId;
        _issueDate = DateTime.Today;
        _expiryDate = DateTime.Today.AddYears(1);
        _showForm = true;
    }

    private void Edit(StaffCredentialDto item)
    {
        Cancel();
        _editing = item;
        // Snapshot every field the form or Save can change, before any edit, so Cancel can put the
        // row back as it was loaded.
        var (type, number, authority, employeeId, issueDate, expiryDate) =
            (item.CredentialType, item.CredentialNumber, item.IssuingAuthority, item.EmployeeId, item.IssueDate, item.ExpiryDate);
        _restore = () =>
        {
            item.CredentialType = type;
            item.CredentialNumber = number;
            item.IssuingAuthority = authority;
            item.EmployeeId = employeeId;
            item.IssueDate = issueDate;
            item.ExpiryDate = expiryDate;
        };
        _formEmployeeId = item.EmployeeId;
        _issueDate = item.IssueDate;
        _expiryDate = item.ExpiryDate;
        _showForm = true;
    }

    /// <summary>
    /// Replays the snapshot once and drops it; after Add there is none, so it only hides the form.
    /// </summary>
    private void Cancel() { _restore?.Invoke(); _restore = null; _editing = null; _showForm = false; }

    private async Task Save()
    {
        if (_editing is null) return;
        // Without an employee nothing is written to _editing and the form stays open.
        if (_formEmployeeId is not { } employeeId)
        {
            Snackbar.Add(L["ChooseAnEmployee"], Severity.Warning);
            return;
        }
        _editing.EmployeeId = employeeId;
        // Null dates fall back to the same defaults Add uses.
        _editing.IssueDate = _issueDate ?? DateTime.Today;
        _editing.ExpiryDate = _expiryDate ?? DateTime.Today.AddYears(1);

        // An empty Id means the DTO came from Add.
        var result = _editing.Id == Guid.Empty
            ? await CredentialService.CreateCredentialAsync(_editing)
            : await CredentialService.UpdateCredentialAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // Clearing _restore keeps later Cancel calls from undoing the saved values; _editing
            // stays set, but the form is hidden.
            _restore = null;
            _showForm = false;
            await Load();
        }
        else
        {
            // On failure the form stays open with its values, and _restore still holds the
            // original, so Cancel reverts even the employee and dates Save just wrote.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // The confirmation shows the credential number taken from the current list, or null if the
        // id isn't there; declining returns before any service call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.CredentialNumber)) return;
        var result = await CredentialService.DeleteCredentialAsync(id);
        if (result.Valid)
        {
            // Success removes the row locally without reloading.
            _items.RemoveAll(x => x.Id == id);
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
