/*
 * Renders a page that lists medication statements in a table and edits one at a time in an inline
 * form above it, building the whole tree by hand with RenderTreeBuilder. The list in _items is
 * loaded from the statement service on first render and reloaded after each successful save or
 * delete. _editing is the object the form binds to, and _showForm controls whether the form is
 * visible; the form appears only when both are set. Add binds a new DTO, so Save takes the create
 * path, while Edit binds a copy of a row whose Id is set, so Save takes the update path. Outcomes
 * are reported through snackbar messages.
 */
using ValmeRex.Shared.UI;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Text.Json;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Clinical
{
    [Authorize]
    [Authorize]
    [Route("/medication-statements")]
    public class MedicationStatements : ComponentBase
    {
        /// <summary>
        /// Inline SVG path markup, passed as the Icon or StartIcon parameter of MudBlazor buttons
        /// and as the empty-state icon of the table.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
        private const string EmptyIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M10.5,15H8v-3h2.5V9.5h3V12H16v3h-2.5v2.5h-3V15z M19,8v11c0,1.1-0.9,2-2,2H7c-1.1,0-2-0.9-2-2V8c0-1.1,0.9-2,2-2h10 C18.1,6,19,6.9,19,8z M17,8H7v11h10V8z M18,3H6v2h12V3z\"/></g></g>";

        /// <summary>
        /// The form's working object. It is null when no form is open. Every field's ValueChanged
        /// writes straight into it, so its values are never copied back into _items.
        /// </summary>
        private MedicationStatementDto? _editing;
        /// <summary>
        /// Replaced as a whole on each successful load. A failed or empty response keeps the
        /// previous list.
        /// </summary>
        private List<MedicationStatementDto> _items = new();
        /// <summary>
        /// Passed to the table as Loading. It is true only for the duration of the service call in
        /// Load.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Cleared by Cancel and after a successful save. Save leaves _editing set, so the form
        /// stays hidden because both flags must hold for it to render.
        /// </summary>
        private bool _showForm;
        
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IMedicationStatementService Service { get; set; } = default!;

        /// <summary>
        /// The page header and the card are siblings at the root. The card content holds the
        /// optional form followed by the table.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", (string)L["MedicationStatements"]);
            builder.CloseComponent();
            builder.OpenComponent<MudCard>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(4);
                card.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                {
                    // Both checks are needed. Edit can leave _editing null if deserialization
                    // returns null, and Save hides the form without clearing _editing.
                    if (_showForm && _editing != null)
                    {
                        // BuildForm uses sequence numbers 0 to 6 and BuildTable uses 20 to 31 on
                        // this same builder. Because the ranges are distinct, the diff still
                        // matches the table's frames when the form appears or disappears.
                        BuildForm(content);
                    }
                    BuildTable(content);
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RevealOnChange>(0);
            // Add and Edit each create a new object, so opening the form for another row or a new
            // entry hands this component a different Key.
            builder.AddComponentParameter(1, "Key", _editing);
            builder.AddComponentParameter(2, "WhenShown", true);
            builder.CloseComponent();
            builder.OpenComponent<MudPaper>(3);
            builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(5, "Elevation", 2);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(7);
                paper.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
                {
                    // MudItem is given xs 12 and sm 6. Each field spans the full 12-column row on
                    // extra-small screens and half a row from the small breakpoint up.
                    AddGridItem(grid, 6, field =>
                    {
                        // The patient is entered as a Guid in a typed text field, so the field's
                        // own conversion parses the text. A new DTO starts at its default value.
                        field.OpenComponent<MudTextField<Guid>>(0);
                        field.AddComponentParameter(1, "Immediate", true);
                        field.AddComponentParameter(2, "Variant", Variant.Outlined);
                        field.AddComponentParameter(3, "Label", (string)L["PatientId"]);
                        field.AddComponentParameter(4, "Required", true);
                        field.AddComponentParameter(5, "RequiredError", (string)L["Required"]);
                        // The null-forgiving operator rests on the render condition in
                        // BuildRenderTree, which only calls BuildForm while _editing is non-null.
                        field.AddComponentParameter(6, "Value", _editing!.PatientId);
                        field.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { _editing!.PatientId = value; }));
                        field.CloseComponent();
                    });
                    AddGridItem(grid, 6, field => AddTextField(field, "Medication", _editing!.MedicationName, value => { _editing!.MedicationName = value; }, required: true));
                    AddGridItem(grid, 6, field =>
                    {
                        field.OpenComponent<MudSelect<MedicationStatementStatus>>(0);
                        field.AddComponentParameter(1, "Variant", Variant.Outlined);
                        field.AddComponentParameter(2, "Label", (string)L["Status"]);
                        field.AddComponentParameter(3, "Value", _editing!.Status);
                        field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<MedicationStatementStatus>(this, value => { _editing!.Status = value; }));
                        field.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
                        {
                            // An option is listed for every enum value, in declaration order. Each
                            // caption is localized using the enum member's name as the resource
                            // key.
                            foreach (var status in Enum.GetValues<MedicationStatementStatus>())
                            {
                                options.OpenComponent<MudSelectItem<MedicationStatementStatus>>(6);
                                options.AddComponentParameter(7, "Value", status);
                                options.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, (string)L[status.ToString()])));
                                options.CloseComponent();
                            }
                        }));
                        field.CloseComponent();
                    });
                    AddGridItem(grid, 6, field => AddTextField(field, "Dosage", _editing!.Dosage, value => { _editing!.Dosage = value; }));
                    AddGridItem(grid, 6, field => AddTextField(field, "Route", _editing!.Route, value => { _editing!.Route = value; }));
                    AddGridItem(grid, 6, field => AddTextField(field, "Frequency", _editing!.Frequency, value => { _editing!.Frequency = value; }));
                    AddGridItem(grid, 6, field => AddTextField(field, "InformationSource", _editing!.InformationSource, value => { _editing!.InformationSource = value; }));
                    // A null sm leaves only xs 12, so the two-line Reason field and the button row
                    // always span the full width.
                    AddGridItem(grid, null, field => AddTextField(field, "Reason", _editing!.ReasonForUse, value => { _editing!.ReasonForUse = value; }, lines: 2));
                    AddGridItem(grid, null, buttons =>
                    {
                        buttons.OpenComponent<MudButton>(0);
                        buttons.AddComponentParameter(1, "Variant", Variant.Filled);
                        buttons.AddComponentParameter(2, "Color", Color.Primary);
                        // Save is async, and EventCallback awaits it before re-rendering. The
                        // snackbar and the reloaded table therefore show up after the service call
                        // finishes.
                        buttons.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                        buttons.AddComponentParameter(4, "Class", "me-2");
                        buttons.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, (string)L["Save"])));
                        buttons.CloseComponent();
                        buttons.OpenComponent<MudButton>(7);
                        buttons.AddComponentParameter(8, "Variant", Variant.Text);
                        buttons.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        buttons.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, (string)L["Cancel"])));
                        buttons.CloseComponent();
                    });
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataTable<MedicationStatementDto>>(20);
            // The current list instance is passed as-is. Because Load assigns a new list, the
            // table sees a new reference after each reload.
            builder.AddComponentParameter(21, "Items", (IEnumerable<MedicationStatementDto>)_items);
            builder.AddComponentParameter(22, "Loading", _isLoading);
            builder.AddComponentParameter(23, "ShowSearch", false);
            builder.AddComponentParameter(24, "CountLabel", (string)L["MedicationStatements"]);
            builder.AddComponentParameter(25, "EmptyTitle", (string)L["NoDataAvailable"]);
            builder.AddComponentParameter(26, "EmptyIcon", EmptyIcon);
            // The page sizes offered to the user. Search is switched off in the line above, so the
            // table has no search box.
            builder.AddComponentParameter(27, "PageSizeOptions", new[] { 10, 25, 50 });
            // The same Add button is used both in the toolbar and as the empty-state action, so a
            // new entry can be started whether or not rows exist.
            builder.AddAttribute(28, "ToolbarActions", (RenderFragment)AddAddButton);
            builder.AddAttribute(29, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, "Medication");
                AddHeaderCell(header, "Status");
                AddHeaderCell(header, "Dosage");
                AddHeaderCell(header, "Frequency");
                AddHeaderCell(header, "Route");
                AddHeaderCell(header, "Actions");
            }));
            // RowTemplate receives one DTO per row as context. Each cell's DataLabel, set in
            // AddCell, repeats the localized column header for MudBlazor's stacked small-screen
            // layout.
            builder.AddAttribute(30, "RowTemplate", (RenderFragment<MedicationStatementDto>)(context => row =>
            {
                AddCell(row, "Medication", cell => cell.AddContent(0, context.MedicationName));
                AddCell(row, "Status", cell =>
                {
                    cell.OpenComponent<StatusPill>(0);
                    cell.AddComponentParameter(1, "Tone", GetStatusTone(context.Status));
                    cell.AddComponentParameter(2, "Label", (string)L[context.Status.ToString()]);
                    cell.CloseComponent();
                });
                AddCell(row, "Dosage", cell => cell.AddContent(0, context.Dosage));
                AddCell(row, "Frequency", cell => cell.AddContent(0, context.Frequency));
                AddCell(row, "Route", cell => cell.AddContent(0, context.Route));
                AddCell(row, "Actions", cell =>
                {
                    // Edit gets the row object itself and copies it. Print and Delete only get the
                    // Id, and Delete looks the row up again in _items.
                    AddIconButton(cell, EditIcon, null, EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)), "Edit");
                    AddIconButton(cell, PrintIcon, Color.Primary, EventCallback.Factory.Create<MouseEventArgs>(this, () => Print(context.Id)), "Print");
                    AddIconButton(cell, DeleteIcon, Color.Error, EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)), "Delete");
                });
            }));
            builder.AddAttribute(31, "EmptyAction", (RenderFragment)AddAddButton);
            builder.CloseComponent();
        }

        /// <summary>
        /// The sequence numbers stay fixed whether or not sm is added, so the diff lines up frames
        /// between renders where sm changes.
        /// </summary>
        private static void AddGridItem(RenderTreeBuilder builder, int? sm, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            if (sm.HasValue)
            {
                builder.AddComponentParameter(2, "sm", sm.Value);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// The value is read once, at render time, and setter writes each change back into
        /// _editing. Required fields also get Immediate, so the value and the required check update
        /// on every keystroke instead of on blur.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, string labelKey, string? value, Action<string> setter, int lines = 1, bool required = false)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            if (required)
            {
                builder.AddComponentParameter(1, "Immediate", true);
            }
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Label", (string)L[labelKey]);
            // Lines is sent only for multi-line fields. The default of 1 leaves the text field
            // single-line.
            if (lines > 1)
            {
                builder.AddComponentParameter(4, "Lines", lines);
            }
            if (required)
            {
                builder.AddComponentParameter(5, "Required", true);
                builder.AddComponentParameter(6, "RequiredError", (string)L["Required"]);
            }
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.CloseComponent();
        }

        private void AddAddButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            builder.AddComponentParameter(4, "StartIcon", AddIcon);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, (string)L["Add"])));
            builder.CloseComponent();
        }

        private void AddHeaderCell(RenderTreeBuilder builder, string labelKey)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(2, (string)L[labelKey])));
            builder.CloseComponent();
        }

        private void AddCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", (string)L[labelKey]);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// A null color leaves the button's default color, as Edit does. The localized title serves
        /// as both the tooltip and the accessible name.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, string icon, Color? color, EventCallback<MouseEventArgs> onClick, string titleKey)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "Icon", icon);
            builder.AddComponentParameter(2, "Size", Size.Small);
            if (color.HasValue)
            {
                builder.AddComponentParameter(3, "Color", color.Value);
            }
            builder.AddComponentParameter(4, "OnClick", onClick);
            builder.AddComponentParameter(5, "aria-label", L[titleKey]);
            builder.AddComponentParameter(6, "title", L[titleKey]);
            builder.CloseComponent();
        }

        /// <summary>
        /// The table renders with _isLoading false before Load starts, then shows the loading state
        /// while the first fetch awaits.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Load();
        }

        private async Task Load()
        {
            _isLoading = true;
            // The statements are fetched with Guid.Empty as the patient argument, and the result
            // is copied into a new list.
            var response = await Service.GetPatientStatementsAsync(Guid.Empty);
            if (response.Valid && response.Response != null)
            {
                _items = response.Response.ToList();
            }
            _isLoading = false;
        }

        private void Add()
        {
            // A new DTO has an empty Id, assuming the DTO's default. That empty Id is what routes
            // the next Save to CreateStatementAsync.
            _editing = new MedicationStatementDto();
            _showForm = true;
        }

        private void Edit(MedicationStatementDto item)
        {
            // A copy of the row object is bound, so the row itself changes only after a reload.
            _editing = JsonSerializer.Deserialize<MedicationStatementDto>(JsonSerializer.Serialize(item));
            _showForm = true;
        }

        /// <summary>
        /// Clearing _editing drops any unsaved changes. The rows are unaffected because the form
        /// never bound to them.
        /// </summary>
        private void Cancel()
        {
            _showForm = false;
            _editing = null;
        }

        private void Print(Guid id)
        {
            // The id is formatted into the path in the standard hyphenated Guid form. This leaves
            // the page, so any open form is discarded.
            Navigation.NavigateTo($"/print/MedicationStatement/{id}");
        }

        private async Task Save()
        {
            // A Save click can only arrive from the rendered form. The null check still guards the
            // dereferences below.
            if (_editing == null) return;

            // For example, an object from Add with Id 00000000-0000-0000-0000-000000000000 is
            // created. A copy from Edit keeps the row's Id and is updated under that Id.
            var result = _editing.Id == Guid.Empty
                ? await Service.CreateStatementAsync(_editing)
                : await Service.UpdateStatementAsync(_editing.Id, _editing);

            if (result.Valid)
            {
                Snackbar.Add(L["Saved"], Severity.Success);
                // On success the form closes and the list is reloaded, so the table shows the
                // stored values. On failure the form stays open with the user's input, and the
                // service's error message is shown.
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
            // The lookup only supplies a name for the confirmation dialog. If the id is not in
            // _items, null is passed as the name and the delete still goes ahead once confirmed.
            var item = _items.FirstOrDefault(x => x.Id == id);
            // Declining the dialog returns before any service call, so nothing is deleted and
            // nothing is reloaded.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item?.MedicationName)) return;
            
            var result = await Service.DeleteStatementAsync(id);
            if (result.Valid)
            {
                Snackbar.Add(L["Deleted"], Severity.Success);
                // The deleted row disappears only through this reload. _items is never edited
                // locally, and a failed delete leaves the list as it was.
                await Load();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        /// <summary>
        /// Maps each status to a pill color. Stopped and Unknown share the Danger tone, and any
        /// value not listed, such as a cast integer, falls back to Neutral.
        /// </summary>
        private StatusTone GetStatusTone(MedicationStatementStatus status) => status switch
        {
            MedicationStatementStatus.Active => StatusTone.Success,
            MedicationStatementStatus.Intended => StatusTone.Info,
            MedicationStatementStatus.OnHold => StatusTone.Warning,
            MedicationStatementStatus.Stopped => StatusTone.Danger,
            MedicationStatementStatus.Completed => StatusTone.Muted,
            MedicationStatementStatus.Unknown => StatusTone.Danger,
            _ => StatusTone.Neutral
        };
    }
}
