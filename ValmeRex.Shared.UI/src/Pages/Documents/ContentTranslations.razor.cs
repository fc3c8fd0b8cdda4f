/*
 * A page that lists content translations in a table and edits them in an inline form, with its
 * render tree built by hand in BuildRenderTree instead of markup. On init, Load fetches every
 * record from the content-translation service into _items, which the table renders. Add and Edit
 * set _editing and _showForm, and those two fields make the form appear above the table. Save
 * sends _editing to the upsert call and, on success, hides the form and reloads. Delete asks for
 * confirmation, deletes by Id and reloads, and any failure from either call appears as an error
 * snackbar.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Documents;

/// <summary>
/// The page is served at /content-translations and requires an authorized user.
/// </summary>
[Authorize]
[Route("/content-translations")]
public class ContentTranslations : ComponentBase
{
    /// <summary>
    /// Each icon constant is raw SVG path markup handed to MudBlazor Icon or StartIcon parameters;
    /// TranslateIcon decorates the table's empty state.
    /// </summary>
    private const string TranslateIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12.87 15.07l-2.54-2.51.03-.03c1.74-1.94 2.98-4.17 3.71-6.53H17V4h-7V2H8v2H1v1.99h11.17C11.5 7.92 10.44 9.75 9 11.35 8.07 10.32 7.3 9.19 6.69 8h-2c.73 1.63 1.73 3.17 2.98 4.56l-5.09 5.02L4 19l5-5 3.11 3.11.76-2.04zM18.5 10h-2L12 22h2l1.12-3h4.75L21 22h2l-4.5-12zm-2.62 7l1.62-4.33L19.12 17h-3.24z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string VerifiedIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string PendingIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 2v6h.01L6 8.01 10 12l-4 4 .01.01H6V22h12v-5.99h-.01L18 16l-4-4 4-3.99-.01-.01H18V2H6zm10 14.5V20H8v-3.5l4-4 4 4zm-4-5l-4-4V4h8v3.5l-4 4z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Starts empty, so the table shows no rows before the first load finishes; each successful
    /// Load replaces the whole list.
    /// </summary>
    private List<ContentTranslationDto> _items = new();
    /// <summary>
    /// The record the form is bound to: a fresh DTO after Add, a serialized copy after Edit, and
    /// null after Cancel. The form's setters write straight into whichever object this holds when
    /// an event fires.
    /// </summary>
    private ContentTranslationDto? _editing;
    /// <summary>
    /// _isLoading feeds the table's Loading parameter. _showForm must be true, and _editing
    /// non-null, for the form to render.
    /// </summary>
    private bool _isLoading, _showForm;

    [Inject] private IDialogService DialogService { get; set; } = default!;
    /// <summary>
    /// The localizer supplies every label, header and message, and is also passed to the shared
    /// delete-confirmation helper.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IContentTranslationService Service { get; set; } = default!;

    /// <summary>
    /// Each RenderFragment lambda receives its own builder, so its sequence numbers restart at 0
    /// without clashing with the outer builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["ContentTranslations"]);
        builder.CloseComponent();
        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                // After a successful Save, _showForm is false while _editing still holds the saved
                // object, so this check on both fields is what hides the form.
                if (_showForm && _editing != null)
                    RenderForm(content);
                // The table is always emitted into the same builder as the form. The form uses
                // sequences 10–16 and the table uses 100–110, so the two ranges never overlap.
                RenderTable(content);
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        // Add and Edit both create a new object, so each one passes RevealOnChange a different
        // Key.
        builder.OpenComponent<RevealOnChange>(10);
        builder.AddComponentParameter(11, "Key", _editing);
        builder.AddComponentParameter(12, "WhenShown", true);
        builder.CloseComponent();
        builder.OpenComponent<MudPaper>(13);
        builder.AddComponentParameter(14, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(15, "Elevation", 2);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(0);
            paper.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                // Bases step by 10 because RenderTextField claims up to four sequence numbers from
                // its base. Each setter reads the _editing field when it runs, not when it is
                // rendered.
                RenderTextField(grid, 0, L["EntityType"], _editing!.EntityType, v => _editing!.EntityType = v, true);
                RenderTextField(grid, 10, L["EntityId"], _editing!.EntityId, v => _editing!.EntityId = v, true);
                RenderTextField(grid, 20, L["FieldName"], _editing!.FieldName, v => _editing!.FieldName = v, true);
                RenderTextField(grid, 30, L["LanguageCode"], _editing!.LanguageCode, v => _editing!.LanguageCode = v, true);
                // halfWidth is false, so this field spans the full row on every screen size, and
                // it is given 3 lines.
                RenderTextField(grid, 40, L["TranslatedValue"], _editing!.TranslatedValue, v => _editing!.TranslatedValue = v, false, 3);

                grid.OpenComponent<MudItem>(50);
                grid.AddComponentParameter(51, "xs", 12);
                grid.AddComponentParameter(52, "sm", 6);
                grid.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudCheckBox<bool>>(0);
                    item.AddComponentParameter(1, "Label", (string)L["Verified"]);
                    item.AddComponentParameter(2, "Value", _editing!.IsVerified);
                    // Unlike the text fields, the checkbox is not marked Required; it writes
                    // IsVerified directly into the edited record.
                    item.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _editing!.IsVerified = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(60);
                grid.AddComponentParameter(61, "xs", 12);
                grid.AddAttribute(62, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Filled);
                    item.AddComponentParameter(2, "Color", Color.Primary);
                    // Save is awaited through the EventCallback, and the component re-renders when
                    // it completes, so the snackbar, the hidden form and the reloaded list all
                    // show together.
                    item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                    item.AddComponentParameter(4, "Class", "me-2");
                    item.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Save"])));
                    item.CloseComponent();
                    item.OpenComponent<MudButton>(6);
                    item.AddComponentParameter(7, "Variant", Variant.Text);
                    // Cancel only drops _editing. The table row was never bound to it, so the row
                    // keeps its shown values.
                    item.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    item.AddAttribute(9, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Cancel"])));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence numbers base through base+3, with inner components starting at 0 in their own
    /// builder. The "sm" slot at base+2 is skipped when halfWidth is false, and "Lines" is skipped
    /// when lines is 0. For example, base 40 with halfWidth false emits 40, 41 and 43. Every field
    /// gets the same localized Required error.
    /// </summary>
    private void RenderTextField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue, bool halfWidth, int lines = 0)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        if (halfWidth)
            builder.AddComponentParameter(sequence + 2, "sm", 6);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<T>>(0);
            item.AddComponentParameter(1, "FullWidth", true);
            item.AddComponentParameter(2, "Variant", Variant.Outlined);
            item.AddComponentParameter(3, "Label", label);
            if (lines > 0)
                item.AddComponentParameter(4, "Lines", lines);
            item.AddComponentParameter(5, "Required", true);
            item.AddComponentParameter(6, "RequiredError", (string)L["Required"]);
            item.AddComponentParameter(7, "Value", value);
            item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<ContentTranslationDto>>(100);
        // The cast is needed because the Items parameter is typed as
        // IEnumerable<ContentTranslationDto>, not List.
        builder.AddComponentParameter(101, "Items", (IEnumerable<ContentTranslationDto>)_items);
        builder.AddComponentParameter(102, "Loading", _isLoading);
        builder.AddComponentParameter(103, "ShowSearch", false);
        builder.AddComponentParameter(104, "CountLabel", (string)L["ContentTranslations"]);
        builder.AddComponentParameter(105, "EmptyTitle", (string)L["NoRecordsFound"]);
        builder.AddComponentParameter(106, "EmptyIcon", TranslateIcon);
        // The same add button fills both the toolbar slot and the EmptyAction slot, so a record
        // can be added whether or not any rows exist.
        builder.AddAttribute(107, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(108, "HeaderContent", (RenderFragment)(header =>
        {
            // The six header keys follow the same order as the six cells emitted by RowTemplate
            // below. If one is added or moved, the other must change with it.
            foreach (var key in new[] { "EntityType", "FieldName", "Language", "TranslatedValue", "Verified", "Actions" })
            {
                header.OpenComponent<MudTh>(0);
                header.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L[key])));
                header.CloseComponent();
            }
        }));
        // Runs once per row with context set to that row's DTO; the cells use bases 0, 10, 20, 30,
        // 40 and 50.
        builder.AddAttribute(109, "RowTemplate", (RenderFragment<ContentTranslationDto>)(context => row =>
        {
            RenderTextCell(row, 0, L["EntityType"], context.EntityType);
            RenderTextCell(row, 10, L["FieldName"], context.FieldName);
            RenderTextCell(row, 20, L["Language"], context.LanguageCode);
            RenderTextCell(row, 30, L["TranslatedValue"], context.TranslatedValue);

            row.OpenComponent<MudTd>(40);
            row.AddComponentParameter(41, "DataLabel", (string)L["Verified"]);
            row.AddAttribute(42, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIcon>(0);
                // Verified rows get the success-colored icon and unverified rows the
                // warning-colored one.
                cell.AddComponentParameter(1, "Icon", context.IsVerified ? VerifiedIcon : PendingIcon);
                cell.AddComponentParameter(2, "Color", context.IsVerified ? Color.Success : Color.Warning);
                cell.AddComponentParameter(3, "Size", Size.Small);
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(50);
            row.AddComponentParameter(51, "DataLabel", (string)L["Actions"]);
            row.AddAttribute(52, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", EditIcon);
                cell.AddComponentParameter(2, "Size", Size.Small);
                // Edit captures the whole row object, which Edit then copies. Delete captures only
                // the row's Id.
                cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                cell.AddComponentParameter(4, "aria-label", (string)L["Edit"]);
                cell.AddComponentParameter(5, "title", (string)L["Edit"]);
                cell.CloseComponent();
                cell.OpenComponent<MudIconButton>(6);
                cell.AddComponentParameter(7, "Icon", DeleteIcon);
                cell.AddComponentParameter(8, "Size", Size.Small);
                cell.AddComponentParameter(9, "Color", Color.Error);
                cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                cell.AddComponentParameter(11, "aria-label", (string)L["Delete"]);
                cell.AddComponentParameter(12, "title", (string)L["Delete"]);
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.AddAttribute(110, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it needs nothing from the instance; the cell label and text are passed in. It
    /// claims sequence through sequence+2.
    /// </summary>
    private static void RenderTextCell(RenderTreeBuilder builder, int sequence, string label, string? text)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", label);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Passed as a method-group RenderFragment, so each call draws a fresh button wired to Add.
    /// </summary>
    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Add"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once while Load is awaiting, so the first paint shows the table in its
    /// loading state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        // Set before the await so the render that happens during the call shows the loading
        // indicator.
        _isLoading = true;
        var res = await Service.GetTranslationsAsync();
        // The list is replaced only on a valid, non-null response. Otherwise the previous rows
        // stay, and no message is shown.
        if (res.Valid && res.Response != null) _items = res.Response.ToList();
        _isLoading = false;
    }

    /// <summary>
    /// Opening Add discards any edit in progress, because _editing is overwritten without a check.
    /// </summary>
    private void Add() { _editing = new ContentTranslationDto(); _showForm = true; }
    /// <summary>
    /// The form is bound to a copy of the list item. The table row keeps the stored values until a
    /// save reloads the list.
    /// </summary>
    private void Edit(ContentTranslationDto item) { _editing = JsonSerializer.Deserialize<ContentTranslationDto>(JsonSerializer.Serialize(item)); _showForm = true; }
    /// <summary>
    /// Clearing _editing as well as _showForm means a later render has no stale record to show.
    /// </summary>
    private void Cancel() { _showForm = false; _editing = null; }

    /// <summary>
    /// New and edited records go through the same upsert call. On failure the form stays open with
    /// the entered values and the service's error message is shown, so the user can correct and
    /// retry.
    /// </summary>
    private async Task Save()
    {
        if (_editing == null) return;
        var result = await Service.UpsertTranslationAsync(_editing);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            await Load();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // If the dialog is declined, nothing is sent and the list is left unchanged.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L))
            return;
        var result = await Service.DeleteTranslationAsync(id);
        // On success the list is reloaded from the service instead of the row being removed
        // locally, so the table reflects the stored data. The form is not touched here.
        if (result.Valid) 
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            await Load();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
