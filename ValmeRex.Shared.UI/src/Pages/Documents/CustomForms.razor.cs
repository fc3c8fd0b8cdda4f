/*
 * An authorized page at /custom-forms that lists custom forms in a table and lets the user create
 * new ones inline or delete existing ones. The render tree is built by hand: BuildRenderTree lays
 * out a page header, an optional editor panel and a DataTable, and BuildEditor, BuildAddButton,
 * BuildHeader and BuildRow supply the fragments it plugs in. Shared state is _forms, _isLoading,
 * _showForm and _editDto. AddForm creates _editDto and opens the editor, SaveForm sends it to the
 * form service, and both SaveForm and Delete refresh the list through LoadData once the service
 * reports success.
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

namespace ValmeRex.Shared.UI.Pages.Documents;

[Authorize]
[Route("/custom-forms")]
public class CustomForms : ComponentBase
{
    /// <summary>
    /// Raw SVG inner markup handed to the Icon, StartIcon and EmptyIcon parameters in place of a
    /// named icon constant.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string PublishedIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string UnpublishedIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";
    private const string EmptyFormsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M13,11H4c-1.1,0-2-0.9-2-2V6c0-1.1,0.9-2,2-2h9V11z M4,9h7V6H4V9z M15,20H4c-1.1,0-2-0.9-2-2v-3c0-1.1,0.9-2,2-2h11V20z M4,18h9v-3H4V18z M22,9h-2l2-5h-7v7h2v9L22,9z M4.75,17.25h1.5v-1.5h-1.5V17.25z M4.75,8.25h1.5v-1.5h-1.5V8.25z\"/></g>";

    [Inject] private MudBlazor.IDialogService DialogService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ICustomFormService FormService { get; set; } = null!;

    /// <summary>
    /// Starts empty so the table can render before the first fetch. LoadData replaces it wholesale
    /// on a successful fetch and leaves the previous list in place otherwise.
    /// </summary>
    private List<CustomFormDto> _forms = new();
    /// <summary>
    /// Starts true so the first render shows the table's loading state before OnInitializedAsync
    /// completes.
    /// </summary>
    private bool _isLoading = true;
    private bool _showForm;
    /// <summary>
    /// Declared non-null but stays null until AddForm runs; the null checks in the content fragment
    /// and in SaveForm cover that window.
    /// </summary>
    private CustomFormCreateDto _editDto = null!;

    /// <summary>
    /// Sequence numbers are fixed literals at each call site so the diff can match frames between
    /// renders. The conditional editor branch owns its own numbers, so showing or hiding it does
    /// not shift the table's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["CustomForms"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(4);
            card.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                // After Cancel, _editDto still holds the old object, so _showForm alone decides
                // whether the editor appears.
                if (_showForm && _editDto != null)
                {
                    // Keyed on the current _editDto instance, and AddForm always supplies a new
                    // object, so each Add passes a different key.
                    content.OpenComponent<RevealOnChange>(6);
                    content.AddComponentParameter(7, "Key", _editDto);
                    content.AddComponentParameter(8, "WhenShown", true);
                    content.CloseComponent();

                    content.OpenComponent<MudPaper>(9);
                    content.AddComponentParameter(10, "Class", "pa-4 mb-4");
                    content.AddComponentParameter(11, "Elevation", 2);
                    // Method group converted to a RenderFragment, so BuildEditor runs on every
                    // render of this paper and reads whatever _editDto holds at that moment.
                    content.AddAttribute(12, "ChildContent", (RenderFragment)BuildEditor);
                    content.CloseComponent();
                }

                content.OpenComponent<DataTable<CustomFormDto>>(13);
                content.AddComponentParameter(14, "Items", (IEnumerable<CustomFormDto>)_forms);
                content.AddComponentParameter(15, "Loading", _isLoading);
                content.AddComponentParameter(16, "ShowSearch", false);
                content.AddComponentParameter(17, "CountLabel", (string)L["CustomForms"]);
                content.AddComponentParameter(18, "EmptyTitle", (string)L["NoRecordsFound"]);
                content.AddComponentParameter(19, "EmptyIcon", EmptyFormsIcon);
                // The same fragment serves as the toolbar button and as the empty-state action, so
                // both call AddForm.
                content.AddAttribute(20, "ToolbarActions", (RenderFragment)BuildAddButton);
                content.AddAttribute(21, "HeaderContent", (RenderFragment)BuildHeader);
                // For each item the table receives a fragment that calls BuildRow. The lambda
                // takes the item first and the builder second, while BuildRow takes them in the
                // opposite order.
                content.AddAttribute(22, "RowTemplate", (RenderFragment<CustomFormDto>)(context => row => BuildRow(row, context)));
                content.AddAttribute(23, "EmptyAction", (RenderFragment)BuildAddButton);
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each field binds by hand through Value and ValueChanged, writing straight into _editDto.
    /// Required only drives the field's own error message; SaveForm does its own blank-name check.
    /// </summary>
    private void BuildEditor(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(2);
            grid.AddComponentParameter(3, "xs", 12);
            grid.AddComponentParameter(4, "sm", 4);
            grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(6);
                item.AddComponentParameter(7, "FullWidth", true);
                item.AddComponentParameter(8, "Variant", Variant.Outlined);
                item.AddComponentParameter(9, "Label", (string)L["Name"]);
                item.AddComponentParameter(10, "Required", true);
                item.AddComponentParameter(11, "RequiredError", (string)L["Required"]);
                item.AddComponentParameter(12, "Value", _editDto.Name);
                // Created with this as receiver so the page re-renders after the value is stored.
                item.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _editDto.Name = value; }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(14);
            grid.AddComponentParameter(15, "xs", 12);
            grid.AddComponentParameter(16, "sm", 4);
            grid.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(18);
                item.AddComponentParameter(19, "Variant", Variant.Outlined);
                item.AddComponentParameter(20, "Label", (string)L["Category"]);
                item.AddComponentParameter(21, "Value", _editDto.Category);
                item.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _editDto.Category = value; }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(23);
            grid.AddComponentParameter(24, "xs", 12);
            grid.AddAttribute(25, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(26);
                item.AddComponentParameter(27, "Variant", Variant.Outlined);
                item.AddComponentParameter(28, "Label", (string)L["Description"]);
                item.AddComponentParameter(29, "Lines", 2);
                item.AddComponentParameter(30, "Value", _editDto.Description);
                item.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _editDto.Description = value; }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "d-flex justify-end mt-4");

        builder.OpenComponent<MudButton>(34);
        builder.AddComponentParameter(35, "Variant", Variant.Outlined);
        // Only hides the editor. The typed values remain in _editDto, but the next AddForm
        // replaces it with a fresh object.
        builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showForm = false; }));
        builder.AddComponentParameter(37, "Class", "me-2");
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(button => button.AddContent(39, (string)L["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(40);
        builder.AddComponentParameter(41, "Variant", Variant.Filled);
        builder.AddComponentParameter(42, "Color", Color.Primary);
        // SaveForm returns a Task, which the EventCallback awaits before the page re-renders.
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveForm));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(button => button.AddContent(45, (string)L["Save"])));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Used both as the toolbar action and as the empty-table action, so the two buttons behave the
    /// same.
    /// </summary>
    private void BuildAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddForm));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(button => button.AddContent(6, (string)L["Add"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// AddHeaderCell uses three consecutive sequence numbers per cell, so starting values ten apart
    /// cannot collide. These six headers must stay in the same order as the six cells BuildRow
    /// emits.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        AddHeaderCell(builder, 0, "Name");
        AddHeaderCell(builder, 10, "Category");
        AddHeaderCell(builder, 20, "Version");
        AddHeaderCell(builder, 30, "Published");
        AddHeaderCell(builder, 40, "Fields");
        AddHeaderCell(builder, 50, "Actions");
    }

    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        // The lambda captures sequence and key, so a header added at 20 for "Version" uses 20, 21
        // and 22, and its text is looked up through L each time it renders.
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, (string)L[key])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one MudTd per header column, in the header order. Each cell's DataLabel is localized
    /// with the same key used by the matching header.
    /// </summary>
    private void BuildRow(RenderTreeBuilder builder, CustomFormDto context)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", (string)L["Name"]);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(3, context.Name)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(4);
        builder.AddComponentParameter(5, "DataLabel", (string)L["Category"]);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudChip<string>>(7);
            cell.AddComponentParameter(8, "Size", (Size?)Size.Small);
            cell.AddAttribute(9, "ChildContent", (RenderFragment)(chip => chip.AddContent(10, context.Category)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(11);
        builder.AddComponentParameter(12, "DataLabel", (string)L["Version"]);
        // Cast to object so the AddContent(object) overload renders the version's string form.
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(cell => cell.AddContent(14, (object)context.Version)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(15);
        builder.AddComponentParameter(16, "DataLabel", (string)L["Published"]);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIcon>(18);
            // IsPublished selects both the icon and the colour: published rows get Color.Success,
            // others Color.Default.
            cell.AddComponentParameter(19, "Icon", context.IsPublished ? PublishedIcon : UnpublishedIcon);
            cell.AddComponentParameter(20, "Color", context.IsPublished ? Color.Success : Color.Default);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(21);
        builder.AddComponentParameter(22, "DataLabel", (string)L["Fields"]);
        // A null Fields collection shows 0 rather than throwing.
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(cell => cell.AddContent(24, (object)(context.Fields?.Count ?? 0))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(25);
        builder.AddComponentParameter(26, "DataLabel", (string)L["Actions"]);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(28);
            cell.AddComponentParameter(29, "Icon", DeleteIcon);
            cell.AddComponentParameter(30, "Size", Size.Small);
            cell.AddComponentParameter(31, "Color", Color.Error);
            // The lambda captures this row's context, so each button deletes its own form.
            cell.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
            cell.AddComponentParameter(33, "aria-label", L["Delete"]);
            cell.AddComponentParameter(34, "title", L["Delete"]);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads once, when the component is first initialized; later changes reach the list only
    /// through SaveForm and Delete.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The finally resets _isLoading even if GetFormsAsync throws, but the exception still
    /// propagates to the caller. An invalid result or a null Response leaves _forms unchanged and
    /// shows no message.
    /// </summary>
    private async Task LoadData()
    {
        _isLoading = true;
        try
        {
            var res = await FormService.GetFormsAsync();
            if (res.Valid && res.Response != null)
            {
                // Copies the response into a new list, so the table receives a new reference on
                // each successful load.
                _forms = res.Response.ToList();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// A fresh DTO each time keeps earlier input from carrying over. No service call happens until
    /// SaveForm.
    /// </summary>
    private void AddForm()
    {
        _editDto = new CustomFormCreateDto();
        _showForm = true;
    }

    private async Task SaveForm()
    {
        // A blank or whitespace-only name returns silently, with no message, and the editor stays
        // open.
        if (_editDto == null || string.IsNullOrWhiteSpace(_editDto.Name)) return;

        // On success the editor closes and the list is fetched again. On failure the editor stays
        // open with the input intact, and the service's error text appears in a snackbar.
        var result = await FormService.CreateFormAsync(_editDto);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showForm = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation first; declining returns without calling the service.
    /// </summary>
    private async Task Delete(CustomFormDto item)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.Name)) return;

        // Deletes by Id, then reloads the whole list instead of removing the row locally. A
        // failure leaves the list as it was and shows the service's error text.
        var result = await FormService.DeleteFormAsync(item.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
