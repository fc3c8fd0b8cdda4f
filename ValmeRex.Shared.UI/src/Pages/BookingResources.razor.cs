/*
 * An admin page for booking resources, built in code with RenderTreeBuilder: an editor card for
 * adding or editing one resource sits above a table of all resources, and both are child content
 * of a ModuleGuard for the "BookingResources" module. Resource data comes from
 * IBookingResourceService into _resources, once on initialization and again after each successful
 * save or delete. The form binds to _model, and _editingResource decides whether saving creates or
 * updates. EditResource copies a row into a fresh _model, while CancelEdit and a successful save
 * reset both fields. The branch picker appears only when an optional BranchSelection service is
 * registered and reports branches.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// The route maps this component to the URL path, and [Authorize] makes the router's authorization
/// check apply before the page renders.
/// </summary>
[Authorize]
[Route("/booking-resources")]
public class BookingResources : ComponentBase
{
    /// <summary>
    /// SVG path markup strings. This one goes to the table's EmptyIcon, and the next two go to
    /// MudIconButton's Icon parameter.
    /// </summary>
    private const string ResourcesIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 19V4h-4V3H5v16H3v2h12V6h2v15h4v-2h-2zm-6 0H7V5h6v14zm-3-8h2v2h-2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Every visible label and message on the page is looked up by key through this localizer.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// The service provider is injected so that BranchSelection can be resolved optionally rather
    /// than as a required [Inject] dependency.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IBookingResourceService ResourceService { get; set; } = null!;

    /// <summary>
    /// GetService returns null when BranchSelection is not registered, so the page still works and
    /// only the branch field is skipped. The property resolves again on every access.
    /// </summary>
    private BranchSelection? Branch => Services.GetService<BranchSelection>();

    /// <summary>
    /// Replaced as a whole list on each successful load; it is never changed item by item.
    /// </summary>
    private List<BookingResourceDto> _resources = new();
    /// <summary>
    /// The form's bound state. It is replaced by a new instance rather than cleared field by field.
    /// </summary>
    private BookingResourceCreateUpdateDto _model = new();
    /// <summary>
    /// Null means add mode. Otherwise it holds the row being edited and drives the card title, the
    /// button labels, whether Cancel shows, and which service call SaveResource makes.
    /// </summary>
    private BookingResourceDto? _editingResource;
    /// <summary>
    /// Starts true so the table shows its loading state until the first fetch in OnInitializedAsync
    /// finishes.
    /// </summary>
    private bool _isLoading = true;
    private MudForm? _form;
    /// <summary>
    /// Written by MudForm through IsValidChanged. It starts false, so the save button stays
    /// disabled until the form first reports itself valid.
    /// </summary>
    private bool _isValid;
    private bool _isSaving;

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the renderer can match frames between
    /// renders. Each nested RenderFragment lambda uses its own builder, so its numbers can start
    /// again at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title to the localized page name.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["BookingResources"].Value)));
        builder.CloseComponent();

        // All of the page's visible content is passed as ModuleGuard's ChildContent with Module
        // "BookingResources", so whether it appears is up to that component.
        builder.OpenComponent<ModuleGuard>(3);
        builder.AddComponentParameter(4, "Module", "BookingResources");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<PageHeader>(6);
            guard.AddComponentParameter(7, "Title", L["BookingResources"].Value);
            guard.CloseComponent();

            // The first card holds the editor and gets bottom margin. The second card holds the
            // resource table.
            guard.OpenComponent<MudCard>(8);
            guard.AddComponentParameter(9, "Class", "mb-4");
            guard.AddAttribute(10, "ChildContent", (RenderFragment)BuildEditorCard);
            guard.CloseComponent();

            guard.OpenComponent<MudCard>(11);
            guard.AddAttribute(12, "ChildContent", (RenderFragment)BuildResourceTable);
            guard.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Fills the editor card. The header text switches between AddResource and EditResource
    /// according to _editingResource.
    /// </summary>
    private void BuildEditorCard(RenderTreeBuilder card)
    {
        card.OpenComponent<MudCardHeader>(0);
        card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudText>(2);
            header.AddComponentParameter(3, "Typo", Typo.h6);
            header.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
                text.AddContent(5, _editingResource == null ? L["AddResource"].Value : L["EditResource"].Value)));
            header.CloseComponent();
        }));
        card.CloseComponent();

        card.OpenComponent<MudCardContent>(6);
        card.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(8);
            content.AddComponentParameter(9, "IsValid", _isValid);
            // The callback is created with this as the receiver, so the page re-renders after
            // _isValid changes and the save button's Disabled state is re-evaluated.
            content.AddComponentParameter(10, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
            content.AddAttribute(11, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudGrid>(12);
                form.AddAttribute(13, "ChildContent", (RenderFragment)BuildFormFields);
                form.CloseComponent();
            }));
            // Stores the rendered MudForm instance in _form once the component exists.
            content.AddComponentReferenceCapture(14, value => _form = (MudForm)value);
            content.CloseComponent();
        }));
        card.CloseComponent();
    }

    /// <summary>
    /// Lays out the form fields in a 12-column MudGrid. At sm and up the widths are 4+4+2+2=12
    /// without a branch field; with it they are 4+4+4+2+2=16, so the switch and buttons wrap to a
    /// second row.
    /// </summary>
    private void BuildFormFields(RenderTreeBuilder grid)
    {
        grid.OpenComponent<MudItem>(0);
        grid.AddComponentParameter(1, "xs", 12);
        grid.AddComponentParameter(2, "sm", 4);
        grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(4);
            // Immediate makes Name update on each keystroke, so the Required check and _isValid
            // follow typing rather than losing focus.
            item.AddComponentParameter(5, "Immediate", true);
            item.AddComponentParameter(6, "Variant", Variant.Outlined);
            item.AddComponentParameter(7, "Label", L["ResourceName"].Value);
            item.AddComponentParameter(8, "Required", true);
            item.AddComponentParameter(9, "RequiredError", L["Required"].Value);
            item.AddComponentParameter(10, "Value", _model.Name);
            item.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Name = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(12);
        grid.AddComponentParameter(13, "xs", 12);
        grid.AddComponentParameter(14, "sm", 4);
        grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
        {
            // The resource type is stored as an integer, and the options' values are array
            // positions.
            item.OpenComponent<MudSelect<int>>(16);
            item.AddComponentParameter(17, "Variant", Variant.Outlined);
            item.AddComponentParameter(18, "Label", L["ResourceType"].Value);
            item.AddComponentParameter(19, "Value", _model.Type);
            item.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.Type = value));
            item.AddAttribute(21, "ChildContent", (RenderFragment)(select =>
            {
                // An option's position here is the value saved in _model.Type: Room=0, Chair=1,
                // Equipment=2, Doctor=3. Reordering the array changes which number a choice saves.
                var typeKeys = new[] { "Room", "Chair", "Equipment", "Doctor" };
                for (var i = 0; i < typeKeys.Length; i++)
                {
                    // The key is copied into a per-iteration local because the option lambda runs
                    // later. If it captured i instead, it would see the loop's final value, 4, and
                    // index past the array.
                    var key = typeKeys[i];
                    select.OpenComponent<MudSelectItem<int>>(22);
                    select.AddComponentParameter(23, "Value", i);
                    select.AddAttribute(24, "ChildContent", (RenderFragment)(option => option.AddContent(25, L[key].Value)));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        // The property is read once, so the null check and the option lambda below use the same
        // instance.
        var branches = Branch;
        if (branches != null && branches.HasBranches)
        {
            grid.OpenComponent<MudItem>(26);
            grid.AddComponentParameter(27, "xs", 12);
            grid.AddComponentParameter(28, "sm", 4);
            grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
            {
                // Nullable Guid with Clearable lets a resource have no branch. Clearing the field
                // sets _model.BranchId to null.
                item.OpenComponent<MudSelect<Guid?>>(30);
                item.AddComponentParameter(31, "Variant", Variant.Outlined);
                item.AddComponentParameter(32, "Label", L["Branch"].Value);
                item.AddComponentParameter(33, "Clearable", true);
                item.AddComponentParameter(34, "Value", _model.BranchId);
                item.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _model.BranchId = value));
                item.AddAttribute(36, "ChildContent", (RenderFragment)(select =>
                {
                    // The foreach variable is fresh on each iteration, so each option's content
                    // lambda captures its own branch.
                    foreach (var branch in branches.Branches)
                    {
                        select.OpenComponent<MudSelectItem<Guid?>>(37);
                        // Cast to Guid? so the value's type matches MudSelectItem<Guid?> and the
                        // select's Value.
                        select.AddComponentParameter(38, "Value", (Guid?)branch.Id);
                        select.AddAttribute(39, "ChildContent", (RenderFragment)(option => option.AddContent(40, branch.Name)));
                        select.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }

        grid.OpenComponent<MudItem>(41);
        grid.AddComponentParameter(42, "xs", 12);
        grid.AddComponentParameter(43, "sm", 2);
        grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSwitch<bool>>(45);
            item.AddComponentParameter(46, "Label", L["Active"].Value);
            item.AddComponentParameter(47, "Color", Color.Primary);
            item.AddComponentParameter(48, "Value", _model.IsActive);
            item.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _model.IsActive = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(50);
        grid.AddComponentParameter(51, "xs", 12);
        grid.AddComponentParameter(52, "sm", 2);
        grid.AddComponentParameter(53, "Class", "d-flex align-end");
        grid.AddAttribute(54, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(55);
            item.AddComponentParameter(56, "Variant", Variant.Filled);
            item.AddComponentParameter(57, "Color", Color.Primary);
            item.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveResource));
            // Disabled while the form is invalid or while a save is awaiting, so repeated clicks
            // cannot start a second create or update.
            item.AddComponentParameter(59, "Disabled", !_isValid || _isSaving);
            item.AddAttribute(60, "ChildContent", (RenderFragment)(button =>
                button.AddContent(61, _editingResource == null ? L["Add"].Value : L["Update"].Value)));
            item.CloseComponent();

            // Rendered only in edit mode. RevealOnChange gets the row being edited as its Key, and
            // Cancel leaves edit mode.
            if (_editingResource != null)
            {
                item.OpenComponent<RevealOnChange>(62);
                item.AddComponentParameter(63, "Key", _editingResource);
                item.AddComponentParameter(64, "WhenShown", true);
                item.CloseComponent();

                item.OpenComponent<MudButton>(65);
                item.AddComponentParameter(66, "Variant", Variant.Outlined);
                item.AddComponentParameter(67, "Class", "ms-2");
                item.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                item.AddAttribute(69, "ChildContent", (RenderFragment)(button => button.AddContent(70, L["Cancel"].Value)));
                item.CloseComponent();
            }
        }));
        grid.CloseComponent();
    }

    /// <summary>
    /// Fills the table card. DataTable receives the list, the loading flag and the empty-state
    /// text, with its search turned off.
    /// </summary>
    private void BuildResourceTable(RenderTreeBuilder card)
    {
        card.OpenComponent<MudCardContent>(0);
        card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DataTable<BookingResourceDto>>(2);
            // Cast so the parameter's type is IEnumerable<BookingResourceDto>, the type
            // DataTable<BookingResourceDto> is given.
            content.AddComponentParameter(3, "Items", (IEnumerable<BookingResourceDto>)_resources);
            content.AddComponentParameter(4, "Loading", _isLoading);
            content.AddComponentParameter(5, "ShowSearch", false);
            content.AddComponentParameter(6, "CountLabel", L["BookingResources"].Value);
            content.AddComponentParameter(7, "EmptyTitle", L["NoResourcesYet"].Value);
            content.AddComponentParameter(8, "EmptyIcon", ResourcesIcon);
            content.AddAttribute(9, "HeaderContent", (RenderFragment)(header =>
            {
                // The header order must match the order of the four MudTd cells in RowTemplate, or
                // the columns will be mislabeled.
                var headerKeys = new[] { "ResourceName", "ResourceType", "Status", "Actions" };
                foreach (var key in headerKeys)
                {
                    header.OpenComponent<MudTh>(10);
                    header.AddAttribute(11, "ChildContent", (RenderFragment)(cell => cell.AddContent(12, L[key].Value)));
                    header.CloseComponent();
                }
            }));
            // A RenderFragment<BookingResourceDto> maps each item to a row fragment. The row
            // cells, and the button lambdas inside them, capture that item.
            content.AddAttribute(13, "RowTemplate", (RenderFragment<BookingResourceDto>)(resource => row =>
            {
                row.OpenComponent<MudTd>(14);
                // DataLabel is the per-cell caption MudBlazor shows when the table collapses into
                // a stacked layout on narrow screens.
                row.AddComponentParameter(15, "DataLabel", L["ResourceName"].Value);
                row.AddAttribute(16, "ChildContent", (RenderFragment)(cell => cell.AddContent(17, resource.Name)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(18);
                row.AddComponentParameter(19, "DataLabel", L["ResourceType"].Value);
                row.AddAttribute(20, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudChip<string>>(21);
                    cell.AddComponentParameter(22, "Size", (Size?)Size.Small);
                    cell.AddComponentParameter(23, "Color", (Color?)Color.Primary);
                    // The chip text is localized from the DTO's TypeName, not from typeKeys, so
                    // every TypeName value needs a matching string resource.
                    cell.AddAttribute(24, "ChildContent", (RenderFragment)(chip => chip.AddContent(25, L[resource.TypeName].Value)));
                    cell.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(26);
                row.AddComponentParameter(27, "DataLabel", L["Status"].Value);
                row.AddAttribute(28, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<StatusPill>(29);
                    // Active rows get a Success tone and the Active label. Inactive rows get a
                    // Muted tone and the Inactive label.
                    cell.AddComponentParameter(30, "Tone", resource.IsActive ? StatusTone.Success : StatusTone.Muted);
                    cell.AddComponentParameter(31, "Label", resource.IsActive ? L["Active"].Value : L["Inactive"].Value);
                    cell.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(32);
                row.AddComponentParameter(33, "DataLabel", L["Actions"].Value);
                row.AddAttribute(34, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(35);
                    cell.AddComponentParameter(36, "Icon", EditIcon);
                    cell.AddComponentParameter(37, "Size", Size.Small);
                    // Each lambda closes over this row's resource, so Edit and Delete act on the
                    // row that was clicked.
                    cell.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditResource(resource)));
                    cell.AddComponentParameter(39, "aria-label", L["Edit"]);
                    cell.AddComponentParameter(40, "title", L["Edit"]);
                    cell.CloseComponent();

                    cell.OpenComponent<MudIconButton>(41);
                    cell.AddComponentParameter(42, "Icon", DeleteIcon);
                    cell.AddComponentParameter(43, "Size", Size.Small);
                    cell.AddComponentParameter(44, "Color", Color.Error);
                    cell.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteResource(resource)));
                    cell.AddComponentParameter(46, "aria-label", L["Delete"]);
                    cell.AddComponentParameter(47, "title", L["Delete"]);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            content.CloseComponent();
        }));
        card.CloseComponent();
    }

    /// <summary>
    /// The first render happens while this awaits, with _isLoading still true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadResources();
    }

    /// <summary>
    /// Fetches all resources. When the result is invalid or has no response, the previous list
    /// stays and no message is shown. The finally block clears the loading flag even if the service
    /// throws.
    /// </summary>
    private async Task LoadResources()
    {
        _isLoading = true;
        try
        {
            var result = await ResourceService.GetAllResourcesAsync();
            if (result.Valid && result.Response != null)
            {
                // The collection expression copies the response into a new List that the page
                // owns.
                _resources = [.. result.Response];
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Creates when no row is being edited and updates otherwise. For an update, _model carries the
    /// Id that EditResource copied from the row.
    /// </summary>
    private async Task SaveResource()
    {
        _isSaving = true;
        try
        {
            ValmeRex.Services.OperationResult<BookingResourceDto> result;
            if (_editingResource == null)
            {
                result = await ResourceService.CreateResourceAsync(_model);
            }
            else
            {
                result = await ResourceService.UpdateResourceAsync(_model);
            }

            if (result.Valid)
            {
                // The success message is chosen before _editingResource is cleared on the
                // following lines. Swapping that order would always show ResourceCreated.
                Snackbar.Add(_editingResource == null ? L["ResourceCreated"] : L["ResourceUpdated"], Severity.Success);
                // Resetting both fields returns the editor to add mode with an empty form before
                // the list reloads.
                _model = new BookingResourceCreateUpdateDto();
                _editingResource = null;
                // Because the reload is awaited inside the try, _isSaving stays true until the
                // table has refreshed.
                await LoadResources();
            }
            else
            {
                // On failure, _model and edit mode are kept so the user can correct the input and
                // save again.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        finally
        {
            // Runs whether the save succeeded, failed or threw, so the save button never stays
            // disabled.
            _isSaving = false;
        }
    }

    /// <summary>
    /// Copies the row into a new DTO instead of binding the row itself, so edits do not show in the
    /// table until a save reloads it. PropertiesJson has no form field and is passed back unchanged
    /// on update.
    /// </summary>
    private void EditResource(BookingResourceDto resource)
    {
        _editingResource = resource;
        _model = new BookingResourceCreateUpdateDto
        {
            Id = resource.Id,
            Name = resource.Name,
            Type = resource.Type,
            IsActive = resource.IsActive,
            PropertiesJson = resource.PropertiesJson,
            BranchId = resource.BranchId
        };
    }

    /// <summary>
    /// Discards unsaved edits by dropping the copy and returning to add mode. The table row was
    /// never changed.
    /// </summary>
    private void CancelEdit()
    {
        _editingResource = null;
        _model = new BookingResourceCreateUpdateDto();
    }

    /// <summary>
    /// Asks for confirmation with the resource's name and returns without calling the service if
    /// the user declines. Success shows a message and reloads the list; failure shows the service's
    /// error message.
    /// </summary>
    private async Task DeleteResource(BookingResourceDto resource)
    {
        var confirmed = await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(
            DialogService, L, resource.Name);

        if (!confirmed)
            return;

        var result = await ResourceService.DeleteResourceAsync(resource.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["ResourceDeleted"], Severity.Success);
            await LoadResources();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
