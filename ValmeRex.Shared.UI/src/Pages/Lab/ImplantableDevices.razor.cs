/*
 * Serves an authorized page at /implantable-devices that lists implantable devices in a table and
 * lets the user add, edit and delete them through an inline form shown above the table. The markup
 * is built by hand with RenderTreeBuilder calls, and the form appears only while both _showForm
 * and _editing are set. Load fills _items when the page initializes and again after each
 * successful save or delete. Add and Edit put a new or copied record into _editing. Save then
 * creates or updates it depending on whether its Id is Guid.Empty, and every outcome is reported
 * through a snackbar.
 */
#pragma warning disable 1998 // async method without await

#pragma warning disable 0219 // assigned but unused variables

#pragma warning disable 0169 // unused private fields

#pragma warning disable 0414 // assigned but unread

namespace ValmeRex.Shared.UI.Pages.Lab
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    #nullable restore
    using ValmeRex.Data.Models;
    using ValmeRex.Services;
    using ValmeRex.Services.DTOs;
    using ValmeRex.Services.Interfaces;
    using ValmeRex.Shared.UI;
    using ValmeRex.Shared.UI.Services;
    using ValmeRex.Shared.UI.Components.Primitives;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.JSInterop;
    using Microsoft.Extensions.Localization;
    using MudBlazor;
    using MudBlazor.Utilities;
    using MudBlazor.Interfaces;

    /// <summary>
    /// The page can only be reached by an authenticated user, and the route attribute registers it
    /// at the address given below.
    /// </summary>
    [Authorize]
    [Route("/implantable-devices")]
    public class ImplantableDevices : ComponentBase
    {
        /// <summary>
        /// This markup is passed to the table as EmptyIcon, so it is only drawn when _items has no
        /// rows.
        /// </summary>
        private const string DevicesIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 6h18V4H4c-1.1 0-2 .9-2 2v11H0v3h14v-3H4V6zm19 2h-6c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h6c.55 0 1-.45 1-1V9c0-.55-.45-1-1-1zm-1 9h-4v-7h4v7z\"/>";

        /// <summary>
        /// Every visible text, including header and cell labels and status names, is looked up
        /// through this localizer by key.
        /// </summary>
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IImplantableDeviceService Service { get; set; } = default!;

        /// <summary>
        /// This list is replaced as a whole by Load; it is never modified in place, so the table
        /// always shows the last successful fetch.
        /// </summary>
        private List<ImplantableDeviceDto> _items = new();
        /// <summary>
        /// This is the record bound to the form; it is null whenever no form is open, and it is
        /// never a row object from _items itself.
        /// </summary>
        private ImplantableDeviceDto? _editing;
        private bool _isLoading;
        private bool _showForm;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", L["ImplantableDevices"].Value);
            builder.CloseComponent();

            builder.OpenComponent<MudCard>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(4);
                card.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                {
                    // Both flags are checked, so clearing either one hides the form; the table
                    // renders in every case.
                    if(_showForm && _editing != null)
                        RenderForm(content);
                    RenderTable(content);
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RevealOnChange>(100);
            // The record currently being edited is passed as Key, so opening a different record
            // hands the component a different key.
            builder.AddComponentParameter(101, "Key", (object)_editing!);
            builder.AddComponentParameter(102, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(103);
            builder.AddComponentParameter(104, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(105, "Elevation", 2);
            builder.AddAttribute(106, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(107);
                paper.AddAttribute(108, "ChildContent", (RenderFragment)(grid =>
                {
                    // Each field reads from _editing and writes back to it through its setter
                    // lambda, so typing mutates only the working copy and never the table rows.
                    // Only PatientId and DeviceName pass required as true.
                    RenderItem(grid, 10, TextField(L["PatientId"], _editing!.PatientId, v => _editing!.PatientId = v, true));
                    RenderItem(grid, 20, TextField(L["DeviceName"], _editing!.DeviceName, v => _editing!.DeviceName = v, true));
                    RenderItem(grid, 30, TextField(L["UDI"], _editing!.UniqueDeviceIdentifier, v => _editing!.UniqueDeviceIdentifier = v));
                    RenderItem(grid, 40, TextField(L["Manufacturer"], _editing!.Manufacturer, v => _editing!.Manufacturer = v));
                    RenderItem(grid, 50, TextField(L["ModelNumber"], _editing!.ModelNumber, v => _editing!.ModelNumber = v));
                    RenderItem(grid, 60, TextField(L["SerialNumber"], _editing!.SerialNumber, v => _editing!.SerialNumber = v));
                    RenderItem(grid, 70, TextField(L["BodySite"], _editing!.BodySite, v => _editing!.BodySite = v));
                    RenderItem(grid, 80, StatusSelect());

                    grid.OpenComponent<MudItem>(90);
                    grid.AddComponentParameter(91, "xs", 12);
                    grid.AddAttribute(92, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<MudButton>(0);
                        buttons.AddComponentParameter(1, "Variant", Variant.Filled);
                        buttons.AddComponentParameter(2, "Color", Color.Primary);
                        // Creating the callback with this as receiver makes Blazor re-render this
                        // component after Save finishes.
                        buttons.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                        buttons.AddComponentParameter(4, "Class", "me-2");
                        buttons.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
                        buttons.CloseComponent();

                        buttons.OpenComponent<MudButton>(6);
                        buttons.AddComponentParameter(7, "Variant", Variant.Text);
                        buttons.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        buttons.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
                        buttons.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The method uses four sequence numbers, from sequence to sequence + 3, so callers space
        /// them by ten. For example, sequence 20 gives MudItem 20, xs 21, sm 22 and ChildContent
        /// 23, which stays clear of the next item at 30.
        /// </summary>
        private static void RenderItem(RenderTreeBuilder builder, int sequence, RenderFragment field)
        {
            // Each field takes the full row on extra-small screens (xs 12) and half a row from
            // small screens up (sm 6).
            builder.OpenComponent<MudItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "xs", 12);
            builder.AddComponentParameter(sequence + 2, "sm", 6);
            builder.AddAttribute(sequence + 3, "ChildContent", field);
            builder.CloseComponent();
        }

        /// <summary>
        /// This returns a deferred fragment; label, value and setter are captured now and used when
        /// the grid renders the item. The generic T lets the same builder produce typed
        /// MudTextField instances.
        /// </summary>
        private RenderFragment TextField<T>(string label, T value, Action<T> setValue, bool required = false) => builder =>
        {
            builder.OpenComponent<MudTextField<T>>(0);
            // Only required fields get Immediate and the Required/RequiredError pair. Optional
            // fields simply skip sequence numbers 1, 4 and 5, which Blazor allows as long as the
            // numbers stay in ascending order.
            if(required)
                builder.AddComponentParameter(1, "Immediate", true);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Label", label);
            if(required)
            {
                builder.AddComponentParameter(4, "Required", true);
                builder.AddComponentParameter(5, "RequiredError", L["Required"].Value);
            }
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.CloseComponent();
        };

        private RenderFragment StatusSelect() => builder =>
        {
            builder.OpenComponent<MudSelect<ImplantableDeviceStatus>>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "Label", L["Status"].Value);
            builder.AddComponentParameter(3, "Value", _editing!.Status);
            // The selected value is written straight into _editing, so a status change is kept
            // only if Save succeeds.
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<ImplantableDeviceStatus>(this, v => _editing!.Status = v));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
            {
                // The select gets one option for every value of the enum. Each option's text comes
                // from the localizer keyed by the enum member's name. Reusing the same sequence
                // numbers on each loop pass is the normal Blazor pattern for loops.
                foreach(var status in Enum.GetValues<ImplantableDeviceStatus>())
                {
                    items.OpenComponent<MudSelectItem<ImplantableDeviceStatus>>(6);
                    items.AddComponentParameter(7, "Value", status);
                    items.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, L[status.ToString()].Value)));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataTable<ImplantableDeviceDto>>(200);
            // The table receives the current list reference, and each Load assigns a new list,
            // which passes a new Items value on the next render.
            builder.AddComponentParameter(201, "Items", (IEnumerable<ImplantableDeviceDto>)_items);
            builder.AddComponentParameter(202, "Loading", _isLoading);
            builder.AddComponentParameter(203, "ShowSearch", false);
            builder.AddComponentParameter(204, "CountLabel", L["ImplantableDevices"].Value);
            builder.AddComponentParameter(205, "EmptyTitle", L["NoDataAvailable"].Value);
            builder.AddComponentParameter(206, "EmptyIcon", DevicesIcon);
            // Three page sizes are offered; which one is preselected is left to DataTable.
            builder.AddComponentParameter(207, "PageSizeOptions", new[] { 10, 25, 50 });
            builder.AddAttribute(208, "ToolbarActions", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(0);
                toolbar.AddComponentParameter(1, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(2, "Color", Color.Primary);
                // The Add button only opens an empty form; nothing is sent to the service until
                // Save.
                toolbar.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                toolbar.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Add);
                toolbar.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Add"].Value)));
                toolbar.CloseComponent();
            }));
            builder.AddAttribute(209, "HeaderContent", (RenderFragment)(header =>
            {
                // Header keys double as localizer keys, and the same keys label the cells through
                // RenderCell, which keeps headers and DataLabel values in step.
                RenderHeader(header, 0, "DeviceName");
                RenderHeader(header, 10, "UDI");
                RenderHeader(header, 20, "Manufacturer");
                RenderHeader(header, 30, "Status");
                RenderHeader(header, 40, "BodySite");
                RenderHeader(header, 50, "Actions");
            }));
            // The row template is called once per device; item is captured by each cell and action
            // lambda, so the buttons act on that row's record.
            builder.AddAttribute(210, "RowTemplate", (RenderFragment<ImplantableDeviceDto>)(item => row =>
            {
                RenderCell(row, 0, "DeviceName", text => text.AddContent(0, item.DeviceName));
                RenderCell(row, 10, "UDI", text => text.AddContent(0, item.UniqueDeviceIdentifier));
                RenderCell(row, 20, "Manufacturer", text => text.AddContent(0, item.Manufacturer));
                RenderCell(row, 30, "Status", pill =>
                {
                    pill.OpenComponent<StatusPill>(0);
                    // Only Active maps to the success tone; every other status value falls through
                    // to neutral.
                    pill.AddComponentParameter(1, "Tone", item.Status == ImplantableDeviceStatus.Active ? StatusTone.Success : StatusTone.Neutral);
                    pill.AddComponentParameter(2, "Label", L[item.Status.ToString()].Value);
                    pill.CloseComponent();
                });
                RenderCell(row, 40, "BodySite", text => text.AddContent(0, item.BodySite));
                RenderCell(row, 50, "Actions", actions =>
                {
                    actions.OpenComponent<MudIconButton>(0);
                    actions.AddComponentParameter(1, "aria-label", L["Edit"].Value);
                    actions.AddComponentParameter(2, "title", L["Edit"].Value);
                    actions.AddComponentParameter(3, "Icon", Icons.Material.Filled.Edit);
                    actions.AddComponentParameter(4, "Size", Size.Small);
                    // Edit receives the row object, but it copies it before any change, so edits
                    // never touch _items directly.
                    actions.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(item)));
                    actions.CloseComponent();

                    actions.OpenComponent<MudIconButton>(6);
                    actions.AddComponentParameter(7, "aria-label", L["Delete"].Value);
                    actions.AddComponentParameter(8, "title", L["Delete"].Value);
                    actions.AddComponentParameter(9, "Icon", Icons.Material.Filled.Delete);
                    actions.AddComponentParameter(10, "Size", Size.Small);
                    actions.AddComponentParameter(11, "Color", Color.Error);
                    // Wrapping the lambda in Func<Task> selects the asynchronous factory overload,
                    // so the callback awaits Delete and the component re-renders after it
                    // completes.
                    actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(item.Id))));
                    actions.CloseComponent();
                });
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The header uses sequence and sequence + 1, so the caller's steps of ten leave room.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, int sequence, string key)
        {
            builder.OpenComponent<MudTh>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[key].Value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// DataLabel carries the localized column name on each cell, while content supplies the
        /// cell body. The cell uses sequence through sequence + 2.
        /// </summary>
        private void RenderCell(RenderTreeBuilder builder, int sequence, string key, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "DataLabel", L[key].Value);
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
            => await Load();

        private async Task Load()
        {
            _isLoading = true;
            // The fetch passes Guid.Empty as its argument, so the page's list depends on how the
            // service handles that value.
            var result = await Service.GetPatientDevicesAsync(Guid.Empty);
            // When the call is not valid or returns no response, _items keeps its previous
            // contents rather than being cleared. _isLoading is reset in both cases.
            if(result.Valid && result.Response != null)
                _items = result.Response.ToList();
            _isLoading = false;
        }

        private void Add()
        {
            // A fresh record starts with status Active. Its Id keeps the default value, and Save
            // relies on that to choose create.
            _editing = new ImplantableDeviceDto { Status = ImplantableDeviceStatus.Active };
            _showForm = true;
        }

        private void Edit(ImplantableDeviceDto item)
        {
            // The form edits a copy, so the table row keeps its saved values until a save
            // succeeds and the list is reloaded.
            _editing = Copy(item);
            _showForm = true;
        }

        /// <summary>
        /// This copies every public instance property that can be both read and written and takes
        /// no index. The copy is shallow: a reference-typed property ends up pointing at the same
        /// object in source and copy. The copy keeps the source's Id, so saving it takes the update
        /// path.
        /// </summary>
        private static ImplantableDeviceDto Copy(ImplantableDeviceDto source)
        {
            var copy = new ImplantableDeviceDto();
            foreach(var property in typeof(ImplantableDeviceDto).GetProperties())
                if(property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(copy, property.GetValue(source));
            return copy;
        }

        /// <summary>
        /// Clearing both fields closes the form and drops any unsaved edits; the table still shows
        /// its unchanged rows.
        /// </summary>
        private void Cancel() { _showForm = false; _editing = null; }

        private async Task Save()
        {
            // This guard makes a click that arrives after the form has already been closed do
            // nothing.
            if(_editing == null) return;
            OperationResult<ImplantableDeviceDto> result;
            // The Id decides the call: Guid.Empty, as set by Add, creates a record, and any other
            // Id updates the existing record with that Id.
            if(_editing.Id == Guid.Empty)
                result = await Service.CreateDeviceAsync(_editing);
            else
                result = await Service.UpdateDeviceAsync(_editing.Id, _editing);
            if(result.Valid)
            {
                Snackbar.Add(L["Saved"], Severity.Success);
                // On success the form is hidden through _showForm alone; BuildRenderTree needs
                // both flags, so this is enough. The list is then reloaded so the table shows the
                // saved values.
                _showForm = false;
                await Load();
            }
            else
            {
                // On failure the form stays open with the user's input intact, so the error can be
                // corrected and saved again.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task Delete(Guid id)
        {
            // The device name is looked up in the current list for the confirmation dialog. When
            // no row has that id, the lookup yields null and null is passed on. Nothing is deleted
            // unless the dialog reports confirmation.
            var confirmed = await DialogService.ConfirmDeleteAsync(L, _items.FirstOrDefault(x => x.Id == id)?.DeviceName);
            if (!confirmed)
                return;

            var result = await Service.DeleteDeviceAsync(id);
            if(result.Valid)
            {
                Snackbar.Add(L["Deleted"], Severity.Success);
                // The list is reloaded only after a successful delete; after a failure the row
                // stays and the error text is shown.
                await Load();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }
}
