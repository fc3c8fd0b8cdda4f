/*
 * Shows queue display configurations in a table inside a single tab and edits them in a modal
 * form, building all markup in code through the render tree instead of Razor markup. _configs
 * feeds the table, and _showDialog and _dto feed the dialog. The button handlers change these
 * fields, and Blazor re-renders after each handler. New and Edit fill _dto and open the dialog.
 * Save sends _dto to IQueueDisplayService, and both Save and Delete call Load to refresh the table
 * from the service. Load first runs during initialization, so the table is populated from the
 * service rather than kept locally.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages
{
    /// <summary>
    /// Only authenticated users can reach this route. The page is further wrapped in ModuleGuard
    /// for the "QueueDisplay" module.
    /// </summary>
    [Authorize]
    [Route("/queue-display")]
    public class QueueDisplay : ComponentBase
    {
        /// <summary>
        /// SVG inner markup strings passed to the MudBlazor Icon and StartIcon parameters; the same
        /// edit and delete strings are reused for every table row.
        /// </summary>
        private const string DisplayIcon = "<path d=\"M20 3H4c-1.1 0-2 .9-2 2v11c0 1.1.9 2 2 2h3l-1 1v2h12v-2l-1-1h3c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 13H4V5h16v11z\"/>";
        private const string EmptyDisplayIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" y=\"0\"/></g><g><g><path d=\"M20,3H4C2.9,3,2,3.9,2,5v11c0,1.1,0.9,2,2,2h3l-1,1v2h12v-2l-1-1h3c1.1,0,2-0.9,2-2V5C22,3.9,21.1,3,20,3z M20,16H4V5h16 V16z\"/></g></g>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private IQueueDisplayService Service { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        /// <summary>
        /// Stays null until the first Load finishes. After that it is never null, because a failed
        /// fetch becomes an empty list.
        /// </summary>
        private List<QueueDisplayConfigDto>? _configs;
        /// <summary>
        /// Bound to the dialog's Visible parameter. Handlers set it, and the re-render that follows
        /// each EventCallback shows or hides the dialog.
        /// </summary>
        private bool _showDialog;
        /// <summary>
        /// Working copy edited by the dialog fields. It is always a fresh object, so typing in the
        /// form never alters a row in _configs.
        /// </summary>
        private QueueDisplayConfigCreateUpdateDto _dto = new();

        /// <summary>
        /// Sequence numbers must stay fixed per source position so the renderer can diff frames.
        /// Each RenderFragment lambda starts its own sequence space, which is why small numbers
        /// like 0 reappear inside nested fragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModuleGuard>(0);
            builder.AddComponentParameter(1, "Module", "QueueDisplay");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                // The tabs and the dialog are siblings inside the guard's child content, so the
                // dialog exists in the tree even while hidden.
                RenderTabs(content);
                RenderEditDialog(content);
            }));
            builder.CloseComponent();
        }

        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTabs>(3);
            builder.AddComponentParameter(4, "Elevation", 2);
            builder.AddComponentParameter(5, "Rounded", true);
            builder.AddComponentParameter(6, "ApplyEffectsToContainer", true);
            builder.AddComponentParameter(7, "TabPanelsClass", "pa-4");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(9);
                // The localizer returns a LocalizedString, so it is cast to string for a
                // string-typed parameter.
                tabs.AddComponentParameter(10, "Text", (string)L["QueueDisplay"]);
                tabs.AddComponentParameter(11, "Icon", DisplayIcon);
                // Method group conversion. The table is built lazily when MudTabPanel renders its
                // content, and it reads _configs at that time.
                tabs.AddAttribute(12, "ChildContent", (RenderFragment)RenderConfigTable);
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Header and row helpers receive base sequence numbers spaced apart. Each header uses two
        /// sequence numbers, each text cell three, and each check cell three plus an inner
        /// fragment, so the spacing must be kept when adding columns.
        /// </summary>
        private void RenderConfigTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataTable<QueueDisplayConfigDto>>(13);
            // Passed as the current list reference. Load replaces the list instead of mutating it,
            // and the following re-render hands the new list to the table.
            builder.AddComponentParameter(14, "Items", (IEnumerable<QueueDisplayConfigDto>?)_configs);
            builder.AddComponentParameter(15, "ShowSearch", false);
            builder.AddComponentParameter(16, "CountLabel", (string)L["QueueDisplay"]);
            builder.AddComponentParameter(17, "EmptyTitle", (string)L["NoDataAvailable"]);
            builder.AddComponentParameter(18, "EmptyIcon", EmptyDisplayIcon);
            // The same add button is used as the toolbar action and, at EmptyAction, as the call
            // to action when there are no rows.
            builder.AddAttribute(19, "ToolbarActions", (RenderFragment)RenderAddButton);
            // The column order here must match the cell order in RowTemplate below, or labels and
            // values fall under the wrong headings.
            builder.AddAttribute(27, "HeaderContent", (RenderFragment)(header =>
            {
                RenderHeaderCell(header, 28, "DisplayName");
                RenderHeaderCell(header, 32, "ResourceName");
                RenderHeaderCell(header, 36, "ShowEstimatedWait");
                RenderHeaderCell(header, 40, "AutoCallEnabled");
                RenderHeaderCell(header, 44, "SortOrder");
                RenderHeaderCell(header, 48, "Actions");
            }));
            // A RenderFragment<T> is called once per item. context is that row's DTO and row is
            // the builder for its cells.
            builder.AddAttribute(51, "RowTemplate", (RenderFragment<QueueDisplayConfigDto>)(context => row =>
            {
                RenderTextCell(row, 52, "DisplayName", context.DisplayName);
                RenderTextCell(row, 57, "ResourceName", context.ResourceName);
                RenderCheckCell(row, 62, "ShowEstimatedWait", context.ShowEstimatedWait);
                RenderCheckCell(row, 69, "AutoCallEnabled", context.AutoCallEnabled);
                // SortOrder is passed as object, so AddContent renders its text form.
                RenderTextCell(row, 76, "SortOrder", context.SortOrder);

                row.OpenComponent<MudTd>(81);
                row.AddComponentParameter(82, "DataLabel", (string)L["Actions"]);
                row.AddAttribute(83, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudIconButton>(84);
                    actions.AddComponentParameter(85, "Icon", EditIcon);
                    actions.AddComponentParameter(86, "Size", Size.Small);
                    actions.AddComponentParameter(87, "aria-label", L["Edit"]);
                    // Each lambda captures its own row's context, so a click edits or deletes the
                    // row it sits on, not the last rendered row.
                    actions.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                    actions.CloseComponent();

                    actions.OpenComponent<MudIconButton>(90);
                    actions.AddComponentParameter(91, "Icon", DeleteIcon);
                    actions.AddComponentParameter(92, "Color", Color.Error);
                    actions.AddComponentParameter(93, "Size", Size.Small);
                    actions.AddComponentParameter(94, "aria-label", L["Delete"]);
                    actions.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                    actions.CloseComponent();
                }));
                row.CloseComponent();
            }));
            // Also used as EmptyAction, so the add button shows both in the toolbar and in the
            // empty state.
            builder.AddAttribute(96, "EmptyAction", (RenderFragment)RenderAddButton);
            builder.CloseComponent();
        }

        private void RenderAddButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "StartIcon", AddIcon);
            // EventCallback with this as receiver re-renders this component after New runs, which
            // opens the dialog.
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, New));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, (string)L["Add"])));
            builder.CloseComponent();
        }

        private void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string key)
        {
            builder.OpenComponent<MudTh>(sequence);
            // Looks up the localized header text by key. For example, key "SortOrder" shows
            // L["SortOrder"], and sequence 44 yields 44 and 45.
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L[key])));
            builder.CloseComponent();
        }

        private void RenderTextCell(RenderTreeBuilder builder, int sequence, string key, object? value)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[key]);
            // value is captured by the closure, so each cell renders the value it was given for
            // its row.
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
            builder.CloseComponent();
        }

        private void RenderCheckCell(RenderTreeBuilder builder, int sequence, string key, bool value)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[key]);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell =>
            {
                // Read-only checkbox that shows the bool without letting the table edit the DTO;
                // changes go only through the dialog.
                cell.OpenComponent<MudCheckBox<bool>>(0);
                cell.AddComponentParameter(1, "Value", value);
                cell.AddComponentParameter(2, "ReadOnly", true);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderEditDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(105);
            builder.AddComponentParameter(106, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            // The MudDialog is always in the tree, and only this flag controls whether it is
            // visible.
            builder.AddComponentParameter(107, "Visible", _showDialog);
            // Keeps _showDialog in step when MudDialog itself reports a visibility change, so the
            // next render does not reopen it.
            builder.AddComponentParameter(108, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDialog = value));
            builder.AddAttribute(109, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(110);
                title.AddComponentParameter(111, "Typo", Typo.h6);
                title.AddAttribute(112, "ChildContent", (RenderFragment)(text => text.AddContent(113, (string)L["QueueDisplay"])));
                title.CloseComponent();
            }));
            builder.AddAttribute(114, "DialogContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudTextField<string>>(115);
                form.AddComponentParameter(116, "Variant", Variant.Outlined);
                form.AddComponentParameter(117, "Label", (string)L["DisplayName"]);
                form.AddComponentParameter(118, "Margin", Margin.Dense);
                // Each field shows a _dto property, and its ValueChanged writes the new value back
                // into that same _dto. Replacing _dto in New or Edit therefore resets the whole
                // form on the next render.
                form.AddComponentParameter(119, "Value", _dto.DisplayName);
                form.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dto.DisplayName = value));
                form.CloseComponent();

                form.OpenComponent<MudNumericField<int>>(122);
                form.AddComponentParameter(123, "Variant", Variant.Outlined);
                form.AddComponentParameter(124, "Label", (string)L["SortOrder"]);
                form.AddComponentParameter(125, "Margin", Margin.Dense);
                form.AddComponentParameter(126, "Value", _dto.SortOrder);
                form.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _dto.SortOrder = value));
                form.CloseComponent();

                form.OpenComponent<MudSwitch<bool>>(129);
                form.AddComponentParameter(130, "Label", (string)L["ShowEstimatedWait"]);
                form.AddComponentParameter(131, "Color", Color.Primary);
                form.AddComponentParameter(132, "Value", _dto.ShowEstimatedWait);
                form.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _dto.ShowEstimatedWait = value));
                form.CloseComponent();

                form.OpenComponent<MudSwitch<bool>>(135);
                form.AddComponentParameter(136, "Label", (string)L["AutoCallEnabled"]);
                form.AddComponentParameter(137, "Color", Color.Primary);
                form.AddComponentParameter(138, "Value", _dto.AutoCallEnabled);
                form.AddComponentParameter(139, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _dto.AutoCallEnabled = value));
                form.CloseComponent();

                form.OpenComponent<MudTextField<string>>(141);
                form.AddComponentParameter(142, "Variant", Variant.Outlined);
                form.AddComponentParameter(143, "Label", (string)L["AnnouncementText"]);
                form.AddComponentParameter(144, "Lines", 3);
                form.AddComponentParameter(145, "Margin", Margin.Dense);
                form.AddComponentParameter(146, "Value", _dto.AnnouncementText);
                form.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dto.AnnouncementText = value));
                form.CloseComponent();
            }));
            builder.AddAttribute(148, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(149);
                actions.AddComponentParameter(150, "Variant", Variant.Text);
                // Cancel only hides the dialog. _dto keeps its edits until New or Edit replaces
                // it, and nothing is sent to the service.
                actions.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDialog = false));
                actions.AddAttribute(152, "ChildContent", (RenderFragment)(text => text.AddContent(153, (string)L["Cancel"])));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(155);
                actions.AddComponentParameter(156, "Variant", Variant.Filled);
                actions.AddComponentParameter(157, "Color", Color.Primary);
                // Save is awaited by the EventCallback, and the component re-renders after Save
                // completes.
                actions.AddComponentParameter(158, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                actions.AddAttribute(159, "ChildContent", (RenderFragment)(text => text.AddContent(160, (string)L["Save"])));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The table's data is loaded once here. Later refreshes happen only after Save or Delete.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Load();
        }

        /// <summary>
        /// Replaces _configs with a new list built from the service response. Response is
        /// dereferenced only when Valid is true; an invalid result shows an empty table.
        /// </summary>
        private async Task Load()
        {
            var result = await Service.GetConfigsAsync();
            _configs = result.Valid
                ? result.Response!.ToList()
                : new List<QueueDisplayConfigDto>();
        }

        private void New()
        {
            // A new default DTO, so nothing from a previous edit carries into the form.
            _dto = new QueueDisplayConfigCreateUpdateDto();
            _showDialog = true;
        }

        private void Edit(QueueDisplayConfigDto c)
        {
            // Copies the row's fields into a create/update DTO. Id is carried over so the service
            // can treat the save as an update of that row. ResourceName is not copied because only
            // ResourceId belongs to this DTO.
            _dto = new QueueDisplayConfigCreateUpdateDto
            {
                Id = c.Id,
                DisplayName = c.DisplayName,
                ResourceId = c.ResourceId,
                ShowEstimatedWait = c.ShowEstimatedWait,
                AutoCallEnabled = c.AutoCallEnabled,
                AnnouncementText = c.AnnouncementText,
                SortOrder = c.SortOrder
            };
            // Set after _dto is filled so the dialog's first render shows this row's values.
            _showDialog = true;
        }

        private async Task Save()
        {
            var result = await Service.CreateOrUpdateConfigAsync(_dto);
            // On failure the dialog stays open with the user's input intact, and no message is
            // shown here.
            if (result.Valid)
            {
                _showDialog = false;
                // Reloads the list from the service so the table shows the saved row as stored.
                await Load();
            }
        }

        private async Task Delete(QueueDisplayConfigDto c)
        {
            // Asks for confirmation using the row's display name and stops if the user declines,
            // leaving the data unchanged.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, c.DisplayName))
                return;

            // The delete result is not inspected; the list is reloaded in either case, so the
            // table reflects whatever the service now returns.
            await Service.DeleteConfigAsync(c.Id);
            await Load();
        }
    }
}
