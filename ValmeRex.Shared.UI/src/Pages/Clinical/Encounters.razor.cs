/*
 * Renders an authorized, routed Blazor page that lists encounters in a table and edits them in an
 * inline form, with all markup built by hand through RenderTreeBuilder. OnInitializedAsync calls
 * Load, which fills _items from the encounter service. The table's buttons call Add, Edit and
 * Delete, and the form's buttons call Save and Cancel. Those handlers share the form state in
 * _editing, _original and _showForm, and the form is drawn only while _showForm is true and
 * _editing is set. Save and Delete report their outcome in a snackbar and call Load again on
 * success, so the table shows the service's current data.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// All encounters list with add, edit and delete.
/// </summary>
[Authorize]
[Route("/encounters")]
public class Encounters : ComponentBase
{
    /// <summary>
    /// Inline SVG markup strings, passed as the Icon, StartIcon and EmptyIcon parameters of the
    /// buttons and the table below.
    /// </summary>
    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string EmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M20,20H4V8h16V20z\"/><polygon points=\"13,10 11,10 11,13 8,13 8,15 11,15 11,18 13,18 13,15 16,15 16,13 13,13\"/></g></g>";

    /// <summary>
    /// Dependency injection sets these before OnInitializedAsync runs; the null! initializers only
    /// keep nullable warnings quiet until then.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = null!;
    /// <summary>
    /// Each lookup returns a LocalizedString, which is cast to string wherever a component
    /// parameter expects plain text.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IEncounterService EncounterService { get; set; } = null!;

    /// <summary>
    /// The rows the table shows; Load replaces the whole list and leaves it as it was when the
    /// service result is not valid.
    /// </summary>
    private List<ValmeRex.Services.DTOs.EncounterDto> _items = [];
    /// <summary>
    /// The object bound to the form: a fresh DTO after Add, or the very row object from _items
    /// after Edit, so edits show in the table while the user types.
    /// </summary>
    private EncounterDto? _editing;
    /// <summary>
    /// A copy of the five editable fields, taken by Edit so that Cancel can undo in-place changes;
    /// null after Add, because a new DTO is dropped rather than restored.
    /// </summary>
    private EncounterDto? _original;
    private bool _isLoading;
    private bool _showForm;

    /// <summary>
    /// Draws the header, then the form section if one is open, then the table. Sequence numbers are
    /// literals, fixed per call site, so the diff can match frames between renders; the table
    /// starts at 100, leaving room for the form's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["Encounters"]);
        builder.AddComponentParameter(2, "Eyebrow", (string)L["Clinical"]);
        builder.CloseComponent();

        // Both checks are needed because RenderForm dereferences _editing with the null-forgiving
        // operator.
        if (_showForm && _editing != null)
        {
            // The current _editing instance is passed as Key, so opening Add or another row's Edit
            // supplies a different Key value.
            builder.OpenComponent<RevealOnChange>(3);
            builder.AddComponentParameter(4, "Key", (object)_editing);
            builder.AddComponentParameter(5, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<Section>(7);
            // The verb comes from the Id. An Id of Guid.Empty gives the localized "New" followed
            // by the localized "Encounters"; any other Id gives "Edit" instead.
            builder.AddComponentParameter(8, "Title", $"{(_editing.Id == Guid.Empty ? L["New"] : L["Edit"])} {L["Encounters"]}");
            builder.AddComponentParameter(9, "Bordered", true);
            builder.AddAttribute(10, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudIconButton>(11);
                actions.AddComponentParameter(12, "Icon", CloseIcon);
                actions.AddComponentParameter(13, "Size", Size.Small);
                // The close icon calls the same Cancel as the form's Cancel button, so both paths
                // restore the snapshot.
                actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddComponentParameter(15, "aria-label", L["Close"]);
                actions.AddComponentParameter(16, "title", L["Close"]);
                actions.CloseComponent();
            }));
            // RenderForm runs as a separate fragment, so its own numbers (18–99) do not clash with
            // this method's numbers.
            builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<EncounterDto>>(100);
        builder.AddComponentParameter(101, "Items", (IEnumerable<EncounterDto>)_items);
        builder.AddComponentParameter(102, "Loading", _isLoading);
        builder.AddComponentParameter(103, "ShowSearch", false);
        builder.AddComponentParameter(104, "CountLabel", (string)L["Encounters"]);
        builder.AddComponentParameter(105, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(106, "EmptyIcon", EmptyIcon);
        builder.AddAttribute(107, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(108);
            toolbar.AddComponentParameter(109, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(110, "Color", Color.Primary);
            toolbar.AddComponentParameter(111, "StartIcon", AddIcon);
            toolbar.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            toolbar.AddAttribute(113, "ChildContent", (RenderFragment)(text => text.AddContent(114, (string)L["Add"])));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(115, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, 116, "Patient");
            AddHeaderCell(header, 120, "Class");
            AddHeaderCell(header, 124, "Status");
            AddHeaderCell(header, 128, "Reason");
            AddHeaderCell(header, 132, "StartDate");
            AddHeaderCell(header, 136, "Actions");
        }));
        // context is the row's DTO itself, and the lambdas below capture it, so Edit receives the
        // same instance that is held in _items.
        builder.AddAttribute(139, "RowTemplate", (RenderFragment<EncounterDto>)(context => row =>
        {
            AddCell(row, 140, "Patient", cell => cell.AddContent(143, context.PatientName));
            // The enum member name is the localization key; a status of InProgress, for example,
            // looks up the key "InProgress".
            AddCell(row, 145, "Class", cell => cell.AddContent(148, (string)L[context.EncounterClass.ToString()]));
            AddCell(row, 150, "Status", cell =>
            {
                cell.OpenComponent<StatusPill>(153);
                // The tone comes from GetEncounterStatusTone, so each status gets a consistent
                // pill color.
                cell.AddComponentParameter(154, "Tone", GetEncounterStatusTone(context.Status));
                cell.AddComponentParameter(155, "Label", (string)L[context.Status.ToString()]);
                cell.CloseComponent();
            });
            AddCell(row, 157, "Reason", cell => cell.AddContent(160, context.ReasonForVisit));
            // StartTime is nullable; a null value passes null here, and the cell is left without
            // text.
            AddCell(row, 162, "StartDate", cell => cell.AddContent(165, context.StartTime?.ToShortDateString()));
            AddCell(row, 167, "Actions", cell =>
            {
                cell.OpenComponent<MudIconButton>(170);
                cell.AddComponentParameter(171, "Icon", EditIcon);
                cell.AddComponentParameter(172, "Size", Size.Small);
                cell.AddComponentParameter(173, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                cell.AddComponentParameter(174, "aria-label", L["Edit"]);
                cell.AddComponentParameter(175, "title", L["Edit"]);
                cell.CloseComponent();

                cell.OpenComponent<MudIconButton>(177);
                cell.AddComponentParameter(178, "Icon", DeleteIcon);
                cell.AddComponentParameter(179, "Size", Size.Small);
                cell.AddComponentParameter(180, "Color", Color.Error);
                // Only the Id is passed; Delete asks for confirmation before it calls the service.
                cell.AddComponentParameter(181, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                cell.AddComponentParameter(182, "aria-label", L["Delete"]);
                cell.AddComponentParameter(183, "title", L["Delete"]);
                cell.CloseComponent();
            });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds five fields and the Save/Cancel buttons. The base numbers are spaced by each helper's
    /// span: AddEnumSelect uses base to base+14, hence 20 then 36, and AddTextField uses base to
    /// base+9, hence 52, 63, 74 and finally 84.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(18);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(grid =>
        {
            // Each setter writes into _editing, the same object the table row shows, so a change
            // shows in the list at once.
            AddEnumSelect(grid, 20, L["Class"], _editing!.EncounterClass, value => _editing!.EncounterClass = value);
            AddEnumSelect(grid, 36, L["Status"], _editing!.Status, value => _editing!.Status = value);
            AddTextField(grid, 52, L["Reason"], _editing!.ReasonForVisit, value => _editing!.ReasonForVisit = value, true);
            AddTextField(grid, 63, L["Type"], _editing!.EncounterType, value => _editing!.EncounterType = value, true);
            // halfWidth is false, so this field takes the full row at every breakpoint.
            AddTextField(grid, 74, L["DischargeDisposition"], _editing!.DischargeDisposition, value => _editing!.DischargeDisposition = value, false);

            grid.OpenComponent<MudItem>(84);
            grid.AddComponentParameter(85, "xs", 12);
            grid.AddAttribute(86, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(87);
                item.AddComponentParameter(88, "Variant", Variant.Filled);
                item.AddComponentParameter(89, "Color", Color.Primary);
                item.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                item.AddComponentParameter(91, "Class", "me-2");
                item.AddAttribute(92, "ChildContent", (RenderFragment)(text => text.AddContent(93, (string)L["Save"])));
                item.CloseComponent();

                item.OpenComponent<MudButton>(95);
                item.AddComponentParameter(96, "Variant", Variant.Text);
                item.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                item.AddAttribute(98, "ChildContent", (RenderFragment)(text => text.AddContent(99, (string)L["Cancel"])));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Options come from Enum.GetValues in declaration order, and each is labelled with its
    /// localized member name. Every option reuses sequence+11 to +14 because they all come from one
    /// source position inside the loop.
    /// </summary>
    private void AddEnumSelect<TEnum>(RenderTreeBuilder builder, int sequence, string label, TEnum value, Action<TEnum> setValue)
        where TEnum : struct, Enum
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddComponentParameter(sequence + 2, "sm", 6);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<TEnum>>(sequence + 4);
            item.AddComponentParameter(sequence + 5, "Label", label);
            item.AddComponentParameter(sequence + 6, "Variant", Variant.Outlined);
            item.AddComponentParameter(sequence + 7, "Margin", Margin.Dense);
            item.AddComponentParameter(sequence + 8, "Value", value);
            // Passing this as the receiver makes the component re-render after the value is set.
            item.AddComponentParameter(sequence + 9, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            item.AddComponentParameter(sequence + 10, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var option in Enum.GetValues<TEnum>())
                {
                    options.OpenComponent<MudSelectItem<TEnum>>(sequence + 11);
                    options.AddComponentParameter(sequence + 12, "Value", option);
                    options.AddComponentParameter(sequence + 13, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 14, (string)L[option.ToString()])));
                    options.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// When halfWidth is false, sequence+2 is skipped; that is allowed, because sequence numbers
    /// only need to increase, not to be consecutive.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string?> setValue, bool halfWidth)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        if (halfWidth)
            builder.AddComponentParameter(sequence + 2, "sm", 6);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(sequence + 4);
            item.AddComponentParameter(sequence + 5, "Label", label);
            item.AddComponentParameter(sequence + 6, "Variant", Variant.Outlined);
            item.AddComponentParameter(sequence + 7, "Margin", Margin.Dense);
            item.AddComponentParameter(sequence + 8, "Value", value);
            item.AddComponentParameter(sequence + 9, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses base to base+2, which is why the header calls step by 4 (116 to 136) and end at 138,
    /// before RowTemplate at 139.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 2, (string)L[key])));
        builder.CloseComponent();
    }

    /// <summary>
    /// DataLabel gets the localized column name. The caller's content fragment uses its own
    /// numbers, starting at base+3, which is why the row calls step by 5 to 7.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[labelKey]);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        var result = await EncounterService.GetPatientEncountersAsync(Guid.Empty);
        // On an invalid result or a null Response, no message is shown and the previous rows stay
        // in place.
        if (result.Valid && result.Response != null)
            _items = result.Response!.ToList();
        _isLoading = false;
    }

    private void Add()
    {
        // The new DTO keeps its default Id, which Save reads as "create". StartTime is set here
        // because the form has no field for it.
        _editing = new EncounterDto { StartTime = DateTime.UtcNow };
        _original = null;
        _showForm = true;
    }

    private void Edit(ValmeRex.Services.DTOs.EncounterDto item)
    {
        // The row object itself is edited, not a copy; that is why _original is needed.
        _editing = item;
        // Only the five fields the form can change are copied. Id, patient and start time are not
        // captured, since the form never touches them.
        _original = new EncounterDto
        {
            EncounterClass = item.EncounterClass,
            Status = item.Status,
            ReasonForVisit = item.ReasonForVisit,
            EncounterType = item.EncounterType,
            DischargeDisposition = item.DischargeDisposition
        };
        _showForm = true;
    }

    private void Cancel()
    {
        // Restoring has to happen before _editing is cleared below. After Add, _original is null,
        // so the new DTO is simply dropped.
        if (_original != null && _editing != null)
        {
            _editing.EncounterClass = _original.EncounterClass;
            _editing.Status = _original.Status;
            _editing.ReasonForVisit = _original.ReasonForVisit;
            _editing.EncounterType = _original.EncounterType;
            _editing.DischargeDisposition = _original.DischargeDisposition;
        }
        _original = null;
        _showForm = false;
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing == null) return;
        // An Id of Guid.Empty (set by Add) leads to CreateEncounterAsync; an Id taken from an
        // existing row leads to UpdateEncounterAsync with that Id.
        var result = _editing.Id == Guid.Empty
            ? await EncounterService.CreateEncounterAsync(_editing)
            : await EncounterService.UpdateEncounterAsync(_editing.Id, _editing);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // Hiding the form and then reloading replaces _items with the service's objects. When
            // saving fails, the form stays open and the error is shown.
            _showForm = false;
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // If the dialog is declined, nothing is called and the list is left unchanged.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L))
            return;

        var result = await EncounterService.DeleteEncounterAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Maps each status to a pill tone. For example, InProgress gives Warning, and both Cancelled
    /// and EnteredInError give Danger; any value not listed falls through to Muted.
    /// </summary>
    private static StatusTone GetEncounterStatusTone(EncounterStatus status) => status switch
    {
        EncounterStatus.Planned => StatusTone.Info,
        EncounterStatus.Arrived => StatusTone.Brand,
        EncounterStatus.Triaged => StatusTone.Info,
        EncounterStatus.InProgress => StatusTone.Warning,
        EncounterStatus.OnLeave => StatusTone.Neutral,
        EncounterStatus.Finished => StatusTone.Success,
        EncounterStatus.Cancelled => StatusTone.Danger,
        EncounterStatus.EnteredInError => StatusTone.Danger,
        _ => StatusTone.Muted
    };
}
