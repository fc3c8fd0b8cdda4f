/*
 * Shows a list of adverse events in a paged table and an inline form to add or edit one, built by
 * hand with RenderTreeBuilder calls instead of Razor markup. On start-up Load fills _items from
 * the service, and the table renders one row per item through BuildRow. Add and Edit set _editing
 * and _showForm, which make BuildCardContent draw the form above the table. The form writes
 * straight into the _editing object, so Edit keeps a snapshot that Cancel can roll back. Save and
 * Delete call the service, report the outcome in a snackbar and reload the whole list after a
 * success.
 */
using Microsoft.AspNetCore.Authorization;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Data.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Clinical;
    
[Authorize]
[Authorize]
[Route("/adverse-events")]
public class AdverseEvents : ComponentBase
{
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IAdverseEventService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// These strings are both the values stored in EventType and the localizer keys for their
    /// labels. Add uses the first one as the default for a new event.
    /// </summary>
    private static readonly string[] EventTypes = new[] { "Medication", "Procedure", "Device", "Immunization" };
    /// <summary>
    /// Each key is localized once for a header cell in BuildHeader. The same keys label the cells
    /// in BuildRow, so the two must stay in the same order.
    /// </summary>
    private static readonly string[] ColumnKeys = new[] { "Patient", "Category", "Severity", "Description", "Date", "Actions" };
    /// <summary>
    /// Replaced as a whole by each successful Load. A failed load leaves the old list in place.
    /// </summary>
    private List<AdverseEventDto> _items = new();
    /// <summary>
    /// The record bound to the form: a fresh object from Add, or the very instance from _items from
    /// Edit, so typing changes the table row before Save.
    /// </summary>
    private AdverseEventDto? _editing;
    /// <summary>
    /// Undo action set by Edit. It is cleared by Cancel and by a successful Save, so a later Cancel
    /// cannot revert values that were already saved.
    /// </summary>
    private Action? _restore;
    private bool _isLoading;
    private bool _showForm;

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
    /// renders; the card body is delegated to BuildCardContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["AdverseEvents"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(4);
            card.AddAttribute(5, "ChildContent", (RenderFragment)BuildCardContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildCardContent(RenderTreeBuilder builder)
    {
        // The form shows only when both flags agree. After a successful Save _editing stays set,
        // but _showForm is false, which hides the form.
        if (_showForm && _editing != null)
        {
            builder.OpenComponent<RevealOnChange>(10);
            // Keyed on the object being edited, so opening a different record gives this component
            // a new Key value.
            builder.AddComponentParameter(11, "Key", _editing);
            builder.AddComponentParameter(12, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(13);
            builder.AddComponentParameter(14, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(15, "Elevation", 2);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildForm);
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<AdverseEventDto>>(20);
        builder.AddComponentParameter(21, "Items", _items);
        builder.AddComponentParameter(22, "Loading", _isLoading);
        builder.AddComponentParameter(23, "ShowSearch", false);
        builder.AddComponentParameter(24, "CountLabel", L["AdverseEvents"].Value);
        builder.AddComponentParameter(25, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(26, "EmptyIcon", Icons.Material.Outlined.Warning);
        builder.AddComponentParameter(27, "PageSizeOptions", new[] { 10, 25, 50 });
        // The same add button fragment serves as the toolbar action and as the empty-state action,
        // so both call Add.
        builder.AddAttribute(28, "ToolbarActions", (RenderFragment)BuildAddButton);
        builder.AddAttribute(29, "HeaderContent", (RenderFragment)BuildHeader);
        builder.AddAttribute(30, "RowTemplate", (RenderFragment<AdverseEventDto>)BuildRow);
        builder.AddAttribute(31, "EmptyAction", (RenderFragment)BuildAddButton);
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            // Grid items are placed at sequences 0, 5, 10 and up. AddGridItem uses up to
            // sequence+3, so gaps of at least four keep the frames from clashing.
            AddGridItem(grid, 0, true, item =>
            {
                item.OpenComponent<MudSelect<string>>(0);
                item.AddComponentParameter(1, "Variant", Variant.Outlined);
                item.AddComponentParameter(2, "Label", L["EventType"].Value);
                item.AddComponentParameter(3, "Value", _editing!.EventType);
                item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editing!.EventType = value; }));
                item.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var type in EventTypes)
                    {
                        options.OpenComponent<MudSelectItem<string>>(0);
                        options.AddComponentParameter(1, "Value", type);
                        options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[type].Value)));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            });

            // A new event takes its patient from the picker; an update keeps the stored one.
            if (_editing!.Id == Guid.Empty)
            {
                AddGridItem(grid, 5, true, item =>
                {
                    item.OpenComponent<PatientPicker>(0);
                    item.AddComponentParameter(1, "PatientIdChanged", EventCallback.Factory.Create<Guid>(this, id => { _editing!.PatientId = id; }));
                    item.CloseComponent();
                });
            }

            // EnumSelect captures the current Severity when the form renders. The setter closure
            // writes the chosen value back into _editing.
            AddGridItem(grid, 10, true, EnumSelect(L["Severity"].Value, _editing!.Severity, value => { _editing!.Severity = value; }));

            AddGridItem(grid, 20, true, EnumSelect(L["Category"].Value, _editing!.Category, value => { _editing!.Category = value; }));

            AddGridItem(grid, 30, true, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "AutoFocus", true);
                item.AddComponentParameter(2, "Variant", Variant.Outlined);
                item.AddComponentParameter(3, "Label", L["Description"].Value);
                // Required only drives the field's own error display. Save repeats the check
                // before anything is sent.
                item.AddComponentParameter(4, "Required", true);
                item.AddComponentParameter(5, "RequiredError", L["Required"].Value);
                item.AddComponentParameter(6, "Value", _editing!.Description);
                item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editing!.Description = value; }));
                item.CloseComponent();
            });

            AddGridItem(grid, 40, true, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Variant", Variant.Outlined);
                item.AddComponentParameter(2, "Label", L["Outcome"].Value);
                item.AddComponentParameter(3, "Value", _editing!.Outcome);
                item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editing!.Outcome = value; }));
                item.CloseComponent();
            });

            AddGridItem(grid, 50, false, item =>
            {
                item.OpenComponent<MudButton>(0);
                item.AddComponentParameter(1, "Variant", Variant.Filled);
                item.AddComponentParameter(2, "Color", Color.Primary);
                // Created with this component as receiver, so the component re-renders after the
                // async Save finishes.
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
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every item is full width on extra-small screens (xs 12). When halfWidth is true it takes
    /// half the row from the sm breakpoint up. For example, sequence 30 gives MudItem 30, xs 31, sm
    /// 32 and ChildContent 33. When halfWidth is false, 32 is simply skipped.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int sequence, bool halfWidth, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        if (halfWidth)
        {
            builder.AddComponentParameter(sequence + 2, "sm", 6);
        }
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a select listing every member of TEnum, each labelled by localizing the member's
    /// name. The value shown is the one passed in at render time, so the caller must re-render to
    /// reflect a change.
    /// </summary>
    private RenderFragment EnumSelect<TEnum>(string label, TEnum value, Action<TEnum> setValue) where TEnum : struct, Enum => builder =>
    {
        builder.OpenComponent<MudSelect<TEnum>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Value", value);
        // Because the receiver is this component, choosing an option triggers a re-render, which
        // rebuilds the fragment with the new value.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var option in Enum.GetValues<TEnum>())
            {
                options.OpenComponent<MudSelectItem<TEnum>>(0);
                options.AddComponentParameter(1, "Value", option);
                options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[option.ToString()].Value)));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    private void BuildAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Add);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        // Each iteration reuses sequence 0, which is allowed because each loop pass closes its
        // MudTh before the next one opens.
        foreach (var key in ColumnKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[key].Value)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Returns a fragment per row. Edit receives the row object itself, while Delete receives only
    /// its Id.
    /// </summary>
    private RenderFragment BuildRow(AdverseEventDto item) => builder =>
    {
        AddCell(builder, 0, "Patient", cell => cell.AddContent(0, item.PatientName));

        // Category and severity are shown by localizing the enum member name, the same key scheme
        // EnumSelect uses for its options.
        AddCell(builder, 10, "Category", cell => cell.AddContent(0, L[item.Category.ToString()].Value));

        AddCell(builder, 20, "Severity", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", GetSeverityTone(item.Severity));
            cell.AddComponentParameter(2, "Label", L[item.Severity.ToString()].Value);
            cell.CloseComponent();
        });

        AddCell(builder, 30, "Description", cell => cell.AddContent(0, item.Description));

        // Shows only the date part in the current culture's short format; no time-zone conversion
        // is made here.
        AddCell(builder, 40, "Date", cell => cell.AddContent(0, item.EventDate.ToShortDateString()));

        AddCell(builder, 50, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
            cell.AddComponentParameter(2, "Size", Size.Small);
            cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(item)));
            cell.AddComponentParameter(4, "aria-label", L["Edit"].Value);
            cell.AddComponentParameter(5, "title", L["Edit"].Value);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "Icon", Icons.Material.Filled.Delete);
            cell.AddComponentParameter(8, "Size", Size.Small);
            cell.AddComponentParameter(9, "Color", Color.Error);
            cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item.Id)));
            cell.AddComponentParameter(11, "aria-label", L["Delete"].Value);
            cell.AddComponentParameter(12, "title", L["Delete"].Value);
            cell.CloseComponent();
        });
    };

    private void AddCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        // The cell label reuses the header key localized again, so each cell carries the same text
        // as its column heading.
        builder.AddComponentParameter(sequence + 1, "DataLabel", L[labelKey].Value);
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
        // Guid.Empty is passed as the argument. The results are copied into a new list only when
        // the call is valid and returned a response.
        var result = await Service.GetPatientAdverseEventsAsync(Guid.Empty);
        if (result.Valid && result.Response != null)
        {
            _items = result.Response.ToList();
        }
        // The flag is set before and cleared after the await, so the table shows its loading state
        // while the request is in flight.
        _isLoading = false;
    }

    private void Add()
    {
        // A new DTO keeps the default Id (Guid.Empty). Save relies on that to choose create over
        // update. The event date is set here and is not shown in the form.
        _editing = new AdverseEventDto { EventDate = DateTime.UtcNow, EventType = EventTypes[0] };
        _showForm = true;
    }

    private void Edit(AdverseEventDto item)
    {
        // Snapshots the five fields the form can change on an existing record, because the form
        // edits this list item in place.
        var (type, severity, category, description, outcome) = (item.EventType, item.Severity, item.Category, item.Description, item.Outcome);
        _restore = () =>
        {
            item.EventType = type;
            item.Severity = severity;
            item.Category = category;
            item.Description = description;
            item.Outcome = outcome;
        };
        _editing = item;
        _showForm = true;
    }

    private void Cancel()
    {
        // Rolls back in-place edits of an existing record. After Add, _restore is not set by Add,
        // so a new record is just dropped.
        _restore?.Invoke();
        _restore = null;
        _showForm = false;
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing == null) return;
        // Empty or whitespace-only descriptions are stopped here with a warning, and nothing is
        // sent to the service.
        if (string.IsNullOrWhiteSpace(_editing.Description))
        {
            Snackbar.Add(L["Required"], Severity.Warning);
            return;
        }

        // An Id of Guid.Empty means the record came from Add and is created. Any other Id updates
        // the existing record under that Id.
        var result = _editing.Id == Guid.Empty
            ? await Service.CreateAdverseEventAsync(_editing)
            : await Service.UpdateAdverseEventAsync(_editing.Id, _editing);

        // On failure the form stays open with the user's input and _restore is kept, so Cancel can
        // still revert an edit.
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _restore = null;
            _showForm = false;
            await Load();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // Asks the user to confirm through the shared dialog helper. A refusal leaves the list and
        // the service untouched.
        var confirmed = await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(DialogService, L);
        if (!confirmed) return;

        var result = await Service.DeleteAdverseEventAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            // Reloads from the service instead of removing the row locally, so the table matches
            // the stored data.
            await Load();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Life_Threatening and Severe both map to Danger and Moderate to Warning; every other
    /// severity, including any members added later, falls to Info.
    /// </summary>
    private StatusTone GetSeverityTone(AdverseEventSeverity severity) => severity switch
    {
        AdverseEventSeverity.Life_Threatening => StatusTone.Danger,
        AdverseEventSeverity.Severe => StatusTone.Danger,
        AdverseEventSeverity.Moderate => StatusTone.Warning,
        _ => StatusTone.Info
    };
}
