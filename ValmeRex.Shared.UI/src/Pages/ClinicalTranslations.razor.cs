/*
 * Razor page for viewing and editing clinical translations of one entity, with all markup built in
 * code rather than in a .razor template. The user types an entity type and an id into the filter
 * fields, and Search loads that entity's translations from the injected service into a table. Add
 * and the per-row edit button fill a shared create/update DTO and open one dialog whose fields
 * bind to it. Save, and delete after a confirmation, both call the service and then reload the
 * table from the current filter values. Every handler is created with this component as receiver,
 * so Blazor re-renders the page after each one finishes.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages
{
    [Authorize]
    [Route("/clinical-translations")]
    public class ClinicalTranslations : ComponentBase
    {
        /// <summary>
        /// SVG path markup passed to MudBlazor as the Icon or StartIcon parameter of tabs, buttons
        /// and the table's empty state.
        /// </summary>
        private const string TranslateIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12.87 15.07l-2.54-2.51.03-.03c1.74-1.94 2.98-4.17 3.71-6.53H17V4h-7V2H8v2H1v1.99h11.17C11.5 7.92 10.44 9.75 9 11.35 8.07 10.32 7.3 9.19 6.69 8h-2c.73 1.63 1.73 3.17 2.98 4.56l-5.09 5.02L4 19l5-5 3.11 3.11.76-2.04zM18.5 10h-2L12 22h2l1.12-3h4.75L21 22h2l-4.5-12zm-2.62 7l1.62-4.33L19.12 17h-3.24z\"/>";
        private const string TranslateOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12.87 15.07l-2.54-2.51.03-.03c1.74-1.94 2.98-4.17 3.71-6.53H17V4h-7V2H8v2H1v1.99h11.17C11.5 7.92 10.44 9.75 9 11.35 8.07 10.32 7.3 9.19 6.69 8h-2c.73 1.63 1.73 3.17 2.98 4.56l-5.09 5.02L4 19l5-5 3.11 3.11.76-2.04zM18.5 10h-2L12 22h2l1.12-3h4.75L21 22h2l-4.5-12zm-2.62 7l1.62-4.33L19.12 17h-3.24z\"/>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private ValmeRexalTranslationService Service { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        /// <summary>
        /// Filter input for the entity type. LoadTranslations and New read it; the dialog never
        /// changes it.
        /// </summary>
        private string _entityType = string.Empty;
        /// <summary>
        /// Kept as a string so the user can type freely. It is parsed to a Guid only when loading
        /// or pre-filling a new record.
        /// </summary>
        private string _entityIdStr = string.Empty;
        /// <summary>
        /// Rows shown in the table. The list starts empty and is replaced only by LoadTranslations,
        /// because the page loads nothing on initialization.
        /// </summary>
        private List<ClinicalTranslationDto> _translations = new();
        /// <summary>
        /// Edit buffer that the dialog fields bind to. New and Edit replace it with a fresh
        /// instance, so unsaved edits never touch the row objects in _translations.
        /// </summary>
        private ClinicalTranslationCreateUpdateDto _dto = new();
        /// <summary>
        /// Two-way bound to the dialog's Visible/VisibleChanged pair, so closing the dialog from
        /// MudBlazor's side also clears it.
        /// </summary>
        private bool _showDialog = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // All page content, the dialog included, is passed to ModuleGuard as its ChildContent
            // under the "ClinicalTranslation" module key.
            builder.OpenComponent<ModuleGuard>(0);
            builder.AddComponentParameter(1, "Module", "ClinicalTranslation");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(3);
            builder.AddComponentParameter(4, "Title", L["ClinicalTranslations"].Value);
            builder.CloseComponent();

            builder.OpenComponent<MudTabs>(5);
            builder.AddComponentParameter(6, "Elevation", 2);
            builder.AddComponentParameter(7, "Rounded", true);
            builder.AddComponentParameter(8, "ApplyEffectsToContainer", true);
            builder.AddComponentParameter(9, "TabPanelsClass", "pa-4");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(11);
                tabs.AddComponentParameter(12, "Text", L["ClinicalTranslation"].Value);
                tabs.AddComponentParameter(13, "Icon", TranslateIcon);
                tabs.AddAttribute(14, "ChildContent", (RenderFragment)BuildTable);
                tabs.CloseComponent();
            }));
            builder.CloseComponent();

            // The dialog sits outside the tabs but inside the guarded content. It renders on every
            // pass, and _showDialog decides whether it is shown.
            BuildDialog(builder);
        }

        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataTable<ClinicalTranslationDto>>(20);
            builder.AddComponentParameter(21, "Items", (IEnumerable<ClinicalTranslationDto>)_translations);
            // The table's own search is off. Filtering happens through the Filters fragment below
            // and an explicit Search click.
            builder.AddComponentParameter(22, "ShowSearch", false);
            builder.AddComponentParameter(23, "CountLabel", L["ClinicalTranslation"].Value);
            builder.AddComponentParameter(24, "EmptyTitle", L["NoDataAvailable"].Value);
            builder.AddComponentParameter(25, "EmptyIcon", TranslateOutlinedIcon);
            builder.AddAttribute(26, "Filters", (RenderFragment)(filters =>
            {
                // Each field takes ten sequence numbers (30 and 40) because AddTextField uses up
                // to sequence + 7.
                AddTextField(filters, 30, L["EntityType"], _entityType, value => _entityType = value, style: "min-width:160px;");
                AddTextField(filters, 40, L["EntityId"], _entityIdStr, value => _entityIdStr = value, style: "min-width:220px;");

                filters.OpenComponent<MudButton>(50);
                filters.AddComponentParameter(51, "Variant", Variant.Filled);
                filters.AddComponentParameter(52, "Color", Color.Primary);
                // This is the only place a query is triggered from the UI. Typing in the filters
                // does not reload anything by itself.
                filters.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadTranslations));
                filters.AddAttribute(54, "ChildContent", (RenderFragment)(content => content.AddContent(55, L["Search"].Value)));
                filters.CloseComponent();
            }));
            builder.AddAttribute(27, "ToolbarActions", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(60);
                toolbar.AddComponentParameter(61, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(62, "Color", Color.Primary);
                toolbar.AddComponentParameter(63, "StartIcon", AddIcon);
                toolbar.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, New));
                toolbar.AddAttribute(65, "ChildContent", (RenderFragment)(content => content.AddContent(66, L["Add"].Value)));
                toolbar.CloseComponent();
            }));
            builder.AddAttribute(28, "HeaderContent", (RenderFragment)(header =>
            {
                // Header cells step by 3 because AddHeaderCell uses sequence, sequence + 1 and the
                // nested sequence + 2.
                AddHeaderCell(header, 70, L["EntityType"]);
                AddHeaderCell(header, 73, L["FieldName"]);
                AddHeaderCell(header, 76, L["LanguageCode"]);
                AddHeaderCell(header, 79, L["TranslatedValue"]);
                AddHeaderCell(header, 82, L["Actions"]);
            }));
            // A curried RenderFragment<T>: the DataTable supplies each row item as context, and
            // the inner lambda renders that row.
            builder.AddAttribute(29, "RowTemplate", (RenderFragment<ClinicalTranslationDto>)(context => row =>
            {
                // Data cells step by 4 because AddCell uses sequence through sequence + 3. The
                // label repeats the header text as the cell's data label.
                AddCell(row, 90, L["EntityType"], context.EntityType);
                AddCell(row, 94, L["FieldName"], context.FieldName);
                AddCell(row, 98, L["LanguageCode"], context.LanguageCode);
                AddCell(row, 102, L["TranslatedValue"], context.TranslatedValue);

                row.OpenComponent<MudTd>(106);
                row.AddComponentParameter(107, "DataLabel", L["Actions"].Value);
                row.AddAttribute(108, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(110);
                    cell.AddComponentParameter(111, "Icon", EditIcon);
                    cell.AddComponentParameter(112, "Size", Size.Small);
                    cell.AddComponentParameter(113, "aria-label", L["Edit"]);
                    // Each lambda captures its own row's context, so every button acts on the item
                    // it was rendered with.
                    cell.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                    cell.CloseComponent();

                    cell.OpenComponent<MudIconButton>(120);
                    cell.AddComponentParameter(121, "Icon", DeleteIcon);
                    cell.AddComponentParameter(122, "Color", Color.Error);
                    cell.AddComponentParameter(123, "Size", Size.Small);
                    cell.AddComponentParameter(124, "aria-label", L["Delete"]);
                    cell.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(200);
            builder.AddComponentParameter(201, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
            builder.AddComponentParameter(202, "Visible", _showDialog);
            // Writes the dialog's visibility change back into _showDialog. Without it the next
            // render would reopen or keep the dialog open.
            builder.AddComponentParameter(203, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDialog = value));
            builder.AddAttribute(204, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(210);
                title.AddComponentParameter(211, "Typo", Typo.h6);
                title.AddAttribute(212, "ChildContent", (RenderFragment)(content => content.AddContent(213, L["ClinicalTranslation"].Value)));
                title.CloseComponent();
            }));
            builder.AddAttribute(205, "DialogContent", (RenderFragment)(content =>
            {
                AddTextField(content, 220, L["EntityType"], _dto.EntityType, value => _dto.EntityType = value);
                // T is inferred from _dto.EntityId, so this MudTextField is typed to the DTO's id
                // type rather than to string.
                AddTextField(content, 230, L["EntityId"], _dto.EntityId, value => _dto.EntityId = value);
                AddTextField(content, 240, L["FieldName"], _dto.FieldName, value => _dto.FieldName = value);
                AddTextField(content, 250, L["LanguageCode"], _dto.LanguageCode, value => _dto.LanguageCode = value);
                AddTextField(content, 260, L["TranslatedValue"], _dto.TranslatedValue, value => _dto.TranslatedValue = value, lines: 3);
            }));
            builder.AddAttribute(206, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(270);
                actions.AddComponentParameter(271, "Variant", Variant.Text);
                // Cancel only hides the dialog. _dto keeps the typed values until New or Edit
                // replaces it.
                actions.AddComponentParameter(272, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDialog = false));
                actions.AddAttribute(273, "ChildContent", (RenderFragment)(text => text.AddContent(274, L["Cancel"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(280);
                actions.AddComponentParameter(281, "Variant", Variant.Filled);
                actions.AddComponentParameter(282, "Color", Color.Primary);
                actions.AddComponentParameter(283, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                actions.AddAttribute(284, "ChildContent", (RenderFragment)(text => text.AddContent(285, L["Save"].Value)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Generic so one helper can bind string and non-string DTO members. Sequence offsets 3 and
        /// 5 are fixed even when skipped, so Blazor's diff sees the same sequence at the same code
        /// location on every render.
        /// </summary>
        private void AddTextField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue, string? style = null, int? lines = null)
        {
            builder.OpenComponent<MudTextField<T>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(sequence + 2, "Label", label);
            if (lines.HasValue)
            {
                builder.AddComponentParameter(sequence + 3, "Lines", lines.Value);
            }
            builder.AddComponentParameter(sequence + 4, "Margin", Margin.Dense);
            if (style != null)
            {
                builder.AddComponentParameter(sequence + 5, "Style", style);
            }
            builder.AddComponentParameter(sequence + 6, "Value", value);
            // The callback's receiver is this component, so after setValue runs the page
            // re-renders and the new value comes back in through Value.
            builder.AddComponentParameter(sequence + 7, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.CloseComponent();
        }

        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenComponent<MudTh>(sequence);
            // The nested builder starts its own frame list, so sequence + 2 inside it cannot
            // collide with the outer sequence numbers.
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
            builder.CloseComponent();
        }

        private static void AddCell(RenderTreeBuilder builder, int sequence, string label, string? text)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataLabel", label);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 3, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs only when the entity type is not blank and the id text parses as a Guid. For
        /// example, the id "abc" makes no call and leaves the current list as it is. A call whose
        /// result is not Valid clears the table.
        /// </summary>
        private async Task LoadTranslations()
        {
            if (!string.IsNullOrWhiteSpace(_entityType) && Guid.TryParse(_entityIdStr, out var entityId))
            {
                var result = await Service.GetTranslationsAsync(_entityType, entityId);
                _translations = result.Valid ? result.Response.ToList() : new List<ClinicalTranslationDto>();
            }
        }

        /// <summary>
        /// Pre-fills the new record from the filters so it belongs to the entity being viewed. If
        /// the id text does not parse, EntityId keeps its default value.
        /// </summary>
        private void New()
        {
            _dto = new ClinicalTranslationCreateUpdateDto { EntityType = _entityType };
            if (Guid.TryParse(_entityIdStr, out var entityId))
            {
                _dto.EntityId = entityId;
            }
            _showDialog = true;
        }

        /// <summary>
        /// Copies the row field by field into a new DTO, including Id, so the service can treat the
        /// save as an update of that record.
        /// </summary>
        private void Edit(ClinicalTranslationDto t)
        {
            _dto = new ClinicalTranslationCreateUpdateDto
            {
                Id = t.Id,
                EntityType = t.EntityType,
                EntityId = t.EntityId,
                FieldName = t.FieldName,
                LanguageCode = t.LanguageCode,
                TranslatedValue = t.TranslatedValue
            };
            _showDialog = true;
        }

        /// <summary>
        /// On a result that is not Valid, the dialog stays open with the entered values, and
        /// nothing is reported to the user. The reload uses the filter fields, not _dto, so a
        /// record saved under another entity does not appear in the table.
        /// </summary>
        private async Task Save()
        {
            var result = await Service.CreateOrUpdateAsync(_dto);
            if (result.Valid)
            {
                _showDialog = false;
                await LoadTranslations();
            }
        }

        /// <summary>
        /// Nothing happens unless the confirmation returns true. The result of DeleteAsync is not
        /// checked, and the table is reloaded from the filters either way.
        /// </summary>
        private async Task Delete(Guid id)
        {
            if (await DialogConfirmations.ConfirmDeleteAsync(DialogService, L))
            {
                await Service.DeleteAsync(id);
                await LoadTranslations();
            }
        }
    }
}
