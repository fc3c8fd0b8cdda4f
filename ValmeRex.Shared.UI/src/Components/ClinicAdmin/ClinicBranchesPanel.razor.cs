/*
 * Shows the clinic's branches in a paged table and lets the user add, edit and delete them through
 * an inline form above the table. The branch list is loaded from the branch service when the
 * component initializes and again after each successful save. The form and the table share two
 * pieces of state: the `_editing` copy being changed and the `_showForm` flag. Add or Edit fill
 * these in, and Cancel or a successful Save clear them. Deletes ask for confirmation first, then
 * drop the row from the local list without reloading.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Components.ClinicAdmin;

/// <summary>
/// The render tree is built by hand rather than from Razor markup. Each sequence number is a fixed
/// literal tied to its position in the code, which Blazor's diffing uses to match frames between
/// renders, so a number should move with its line and not be reused elsewhere.
/// </summary>
public class ClinicBranchesPanel : ComponentBase
{
    /// <summary>
    /// SVG path markup handed to MudBlazor as icon content; used as the empty-state icon of the
    /// table.
    /// </summary>
    private const string BusinessIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 7V3H2v18h20V7H12zM6 19H4v-2h2v2zm0-4H4v-2h2v2zm0-4H4V9h2v2zm0-4H4V5h2v2zm4 12H8v-2h2v2zm0-4H8v-2h2v2zm0-4H8V9h2v2zm0-4H8V5h2v2zm10 12h-8v-2h2v-2h-2v-2h2v-2h-2V9h8v10zm-2-8h-2v2h2v-2zm0 4h-2v2h2v-2z\"/>";
    /// <summary>
    /// Shared by the toolbar Add button and the empty-state Add button.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ValmeRexBranchService BranchService { get; set; } = default!;

    /// <summary>
    /// Rows shown in the table. Replaced wholesale by Load and trimmed in place by Delete.
    /// </summary>
    private List<ClinicBranchDto> _items = new();
    /// <summary>
    /// A detached copy being edited, never a row from `_items`, so typing in the form does not
    /// change the table until a save succeeds and the list is reloaded. A `Guid.Empty` id marks a
    /// new branch.
    /// </summary>
    private ClinicBranchDto? _editing;
    /// <summary>
    /// Passed to the table's Loading parameter; true only while Load awaits the service.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Both this flag and a non-null `_editing` are needed before the form renders.
    /// </summary>
    private bool _showForm;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The form is emitted before the table, so it appears above it inside the same parent.
        if (_showForm && _editing != null)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(2, "Elevation", 2);
            // Each nested RenderFragment gets its own builder parameter (paper, grid, item), so
            // content is written to the builder of the enclosing component and not to the outer
            // one.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(4);
                paper.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(6);
                    grid.AddComponentParameter(7, "xs", 12);
                    grid.AddComponentParameter(8, "sm", 6);
                    grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(10);
                        // Focus lands on the name field when the form opens, since Name is the
                        // only required input.
                        item.AddComponentParameter(11, "AutoFocus", true);
                        item.AddComponentParameter(12, "Variant", Variant.Outlined);
                        item.AddComponentParameter(13, "Label", L["Name"].Value);
                        item.AddComponentParameter(14, "Required", true);
                        item.AddComponentParameter(15, "RequiredError", L["Required"].Value);
                        item.AddComponentParameter(16, "Value", _editing!.Name);
                        // Creating the callback with `this` as receiver makes Blazor re-render
                        // this component after each change, which is what re-evaluates the Save
                        // button's Disabled state as the name is typed.
                        item.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.Name = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(19);
                    grid.AddComponentParameter(20, "xs", 12);
                    grid.AddComponentParameter(21, "sm", 6);
                    grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(23);
                        item.AddComponentParameter(24, "Variant", Variant.Outlined);
                        item.AddComponentParameter(25, "Label", L["City"].Value);
                        item.AddComponentParameter(26, "Value", _editing!.City);
                        item.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.City = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(29);
                    grid.AddComponentParameter(30, "xs", 12);
                    grid.AddComponentParameter(31, "sm", 6);
                    grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(33);
                        item.AddComponentParameter(34, "Variant", Variant.Outlined);
                        // Telephone input type only changes the browser keyboard and hints; no
                        // phone format is enforced here.
                        item.AddComponentParameter(35, "InputType", InputType.Telephone);
                        item.AddComponentParameter(36, "Label", L["Phone"].Value);
                        item.AddComponentParameter(37, "Value", _editing!.Phone);
                        item.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.Phone = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(40);
                    grid.AddComponentParameter(41, "xs", 12);
                    grid.AddComponentParameter(42, "sm", 6);
                    grid.AddAttribute(43, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(44);
                        item.AddComponentParameter(45, "Variant", Variant.Outlined);
                        item.AddComponentParameter(46, "InputType", InputType.Email);
                        item.AddComponentParameter(47, "Label", L["Email"].Value);
                        item.AddComponentParameter(48, "Value", _editing!.Email);
                        item.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.Email = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(51);
                    // Address gets a full-width row (no sm breakpoint), unlike the four half-width
                    // fields above.
                    grid.AddComponentParameter(52, "xs", 12);
                    grid.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(54);
                        item.AddComponentParameter(55, "Variant", Variant.Outlined);
                        item.AddComponentParameter(56, "Label", L["Address"].Value);
                        item.AddComponentParameter(57, "Value", _editing!.Address);
                        item.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing!.Address = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // The active switch is shown only for an existing branch. New branches start
                    // active from Add, so a branch can only be deactivated after it has been
                    // created.
                    if (_editing!.Id != Guid.Empty)
                    {
                        grid.OpenComponent<MudItem>(59);
                        grid.AddComponentParameter(60, "xs", 12);
                        grid.AddAttribute(61, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudSwitch<bool>>(62);
                            item.AddComponentParameter(63, "Label", L["IsActive"].Value);
                            item.AddComponentParameter(64, "Color", Color.Primary);
                            item.AddComponentParameter(65, "Value", _editing!.IsActive);
                            item.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _editing!.IsActive = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }

                    grid.OpenComponent<MudItem>(67);
                    grid.AddComponentParameter(68, "xs", 12);
                    grid.AddAttribute(69, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudButton>(70);
                        item.AddComponentParameter(71, "Variant", Variant.Filled);
                        item.AddComponentParameter(72, "Color", Color.Primary);
                        // Save is an async Task method; the EventCallback awaits it and re-renders
                        // this component when it completes.
                        item.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                        item.AddComponentParameter(74, "Class", "me-2");
                        // Blocks saving while the name is null, empty or only whitespace, e.g. "
                        // " disables the button. The server is not asked to check this first.
                        item.AddComponentParameter(75, "Disabled", string.IsNullOrWhiteSpace(_editing!.Name));
                        item.AddAttribute(76, "ChildContent", (RenderFragment)(button => button.AddContent(77, L["Save"].Value)));
                        item.CloseComponent();

                        item.OpenComponent<MudButton>(79);
                        item.AddComponentParameter(80, "Variant", Variant.Text);
                        // Cancel discards the working copy; nothing has been sent to the service
                        // at this point.
                        item.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        item.AddAttribute(82, "ChildContent", (RenderFragment)(button => button.AddContent(83, L["Cancel"].Value)));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<ClinicBranchDto>>(84);
        // The cast picks the IEnumerable parameter type the generic table expects.
        builder.AddComponentParameter(85, "Items", (IEnumerable<ClinicBranchDto>)_items);
        builder.AddComponentParameter(86, "Loading", _isLoading);
        // Search is turned off; the table shows the full loaded list, paged by the sizes below.
        builder.AddComponentParameter(87, "ShowSearch", false);
        builder.AddComponentParameter(88, "CountLabel", L["ClinicBranches"].Value);
        builder.AddComponentParameter(89, "EmptyTitle", L["NoRecordsFound"].Value);
        builder.AddComponentParameter(90, "EmptyIcon", BusinessIcon);
        builder.AddComponentParameter(91, "PageSizeOptions", new[] { 10, 25, 50 });
        builder.AddAttribute(92, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(93);
            toolbar.AddComponentParameter(94, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(95, "Color", Color.Primary);
            toolbar.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            toolbar.AddComponentParameter(97, "StartIcon", AddIcon);
            toolbar.AddAttribute(98, "ChildContent", (RenderFragment)(button => button.AddContent(99, L["Add"].Value)));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(100, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(101);
            header.AddAttribute(102, "ChildContent", (RenderFragment)(cell => cell.AddContent(103, L["Name"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(105);
            header.AddAttribute(106, "ChildContent", (RenderFragment)(cell => cell.AddContent(107, L["City"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(109);
            header.AddAttribute(110, "ChildContent", (RenderFragment)(cell => cell.AddContent(111, L["Phone"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(113);
            header.AddAttribute(114, "ChildContent", (RenderFragment)(cell => cell.AddContent(115, L["Email"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(117);
            header.AddAttribute(118, "ChildContent", (RenderFragment)(cell => cell.AddContent(119, L["Status"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(121);
            header.AddAttribute(122, "ChildContent", (RenderFragment)(cell => cell.AddContent(123, L["Actions"].Value)));
            header.CloseComponent();
        }));
        // The row template is a RenderFragment of a branch: for each row the table supplies that
        // row's branch as `context`, and the inner lambda writes the cells.
        builder.AddAttribute(124, "RowTemplate", (RenderFragment<ClinicBranchDto>)(context => row =>
        {
            row.OpenComponent<MudTd>(125);
            row.AddComponentParameter(126, "DataLabel", L["Name"].Value);
            row.AddAttribute(127, "ChildContent", (RenderFragment)(cell => cell.AddContent(128, context.Name)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(130);
            row.AddComponentParameter(131, "DataLabel", L["City"].Value);
            row.AddAttribute(132, "ChildContent", (RenderFragment)(cell => cell.AddContent(133, context.City)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(135);
            row.AddComponentParameter(136, "DataLabel", L["Phone"].Value);
            row.AddAttribute(137, "ChildContent", (RenderFragment)(cell =>
            {
                // Wrapping the phone in a bdi element with dir=ltr keeps the digits and symbols in
                // left-to-right order even when the page layout is right-to-left.
                cell.OpenElement(138, "bdi");
                cell.AddAttribute(139, "dir", "ltr");
                cell.AddContent(140, context.Phone);
                cell.CloseElement();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(142);
            row.AddComponentParameter(143, "DataLabel", L["Email"].Value);
            row.AddAttribute(144, "ChildContent", (RenderFragment)(cell => cell.AddContent(145, context.Email)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(147);
            row.AddComponentParameter(148, "DataLabel", L["Status"].Value);
            row.AddAttribute(149, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<StatusPill>(150);
                // Active branches get the success tone and inactive ones a neutral tone, each with
                // a matching localized label.
                cell.AddComponentParameter(151, "Tone", context.IsActive ? StatusTone.Success : StatusTone.Neutral);
                cell.AddComponentParameter(152, "Label", context.IsActive ? L["Active"].Value : L["Inactive"].Value);
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(154);
            row.AddComponentParameter(155, "DataLabel", L["Actions"].Value);
            row.AddAttribute(156, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(157);
                cell.AddComponentParameter(158, "Icon", EditIcon);
                cell.AddComponentParameter(159, "Size", Size.Small);
                // Each lambda captures its own row's `context`, so Edit receives the branch of the
                // clicked row.
                cell.AddComponentParameter(160, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                cell.AddComponentParameter(161, "aria-label", L["Edit"]);
                cell.AddComponentParameter(162, "title", L["Edit"]);
                cell.CloseComponent();

                cell.OpenComponent<MudIconButton>(164);
                cell.AddComponentParameter(165, "Icon", DeleteIcon);
                cell.AddComponentParameter(166, "Size", Size.Small);
                cell.AddComponentParameter(167, "Color", Color.Error);
                // Only the id is passed; Delete looks the row up again to get the name for the
                // confirmation dialog.
                cell.AddComponentParameter(168, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                cell.AddComponentParameter(169, "aria-label", L["Delete"]);
                cell.AddComponentParameter(170, "title", L["Delete"]);
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        // Shown by the table when there are no rows, offering the same Add action as the toolbar.
        builder.AddAttribute(171, "EmptyAction", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudButton>(172);
            empty.AddComponentParameter(173, "Variant", Variant.Filled);
            empty.AddComponentParameter(174, "Color", Color.Primary);
            empty.AddComponentParameter(175, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            empty.AddComponentParameter(176, "StartIcon", AddIcon);
            empty.AddAttribute(177, "ChildContent", (RenderFragment)(button => button.AddContent(178, L["Add"].Value)));
            empty.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once while this first await is pending, so the table appears with its loading
    /// state before the data arrives.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    /// <summary>
    /// Fetches all branches and replaces the list. If the result is not valid, the previous
    /// `_items` stay as they were and no message is shown. A valid result with a null Response
    /// becomes an empty list.
    /// </summary>
    private async Task Load()
    {
        _isLoading = true;
        var result = await BranchService.GetBranchesAsync();
        // ToList makes a local list, which Delete can later change with RemoveAll.
        if (result.Valid) _items = result.Response?.ToList() ?? new List<ClinicBranchDto>();
        _isLoading = false;
    }

    /// <summary>
    /// Starts a new branch with an empty id, which routes Save to create, and with IsActive set to
    /// true because the form hides the switch for new branches.
    /// </summary>
    private void Add() { _editing = new ClinicBranchDto { IsActive = true }; _showForm = true; }
    /// <summary>
    /// Makes a field-by-field copy of the row, so changes in the form stay off the table until
    /// saved.
    /// </summary>
    private void Edit(ClinicBranchDto item)
    {
        // Region, IsMainBranch and the manager fields are not in the form, but copying them means
        // the update sends back their current values rather than defaults.
        _editing = new ClinicBranchDto
        {
            Id = item.Id,
            Name = item.Name,
            Address = item.Address,
            Phone = item.Phone,
            Email = item.Email,
            City = item.City,
            Region = item.Region,
            IsMainBranch = item.IsMainBranch,
            IsActive = item.IsActive,
            ManagerName = item.ManagerName,
            ManagerEmployeeId = item.ManagerEmployeeId
        };
        _showForm = true;
    }
    /// <summary>
    /// Shared by the Cancel button and by Save after success; clearing `_editing` as well as the
    /// flag keeps the next Add or Edit from seeing stale values.
    /// </summary>
    private void Cancel() { _editing = null; _showForm = false; }
    /// <summary>
    /// Sends the working copy to create or update, depending on whether it already has an id.
    /// </summary>
    private async Task Save()
    {
        if (_editing == null) return;
        // An empty id means the branch came from Add and has no server record yet, e.g. Guid.Empty
        // goes to create and any other id goes to update with that id.
        var result = _editing.Id == Guid.Empty
            ? await BranchService.CreateBranchAsync(_editing)
            : await BranchService.UpdateBranchAsync(_editing.Id, _editing);
        // On success the form closes first and the list is then reloaded, so the table shows what
        // the server stored. On failure the form stays open with the user's input and shows the
        // service's error text.
        if (result.Valid) { Snackbar.Add(L["Saved"], Severity.Success); Cancel(); await Load(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
    /// <summary>
    /// Asks for confirmation, calls the service, and then updates the list locally instead of
    /// reloading it.
    /// </summary>
    private async Task Delete(Guid id)
    {
        // The row may be missing, in which case a null name goes to the confirmation dialog.
        var item = _items.FirstOrDefault(x => x.Id == id);
        // A declined confirmation returns here, before any service call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item?.Name))
            return;
        var result = await BranchService.DeleteBranchAsync(id);
        // RemoveAll drops every row with this id, and the table re-renders after the awaited
        // handler finishes. A failure leaves the list unchanged and shows the error message.
        if (result.Valid) { _items.RemoveAll(x => x.Id == id); Snackbar.Add(L["Deleted"], Severity.Success); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
