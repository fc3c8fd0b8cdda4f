/*
 * Provides the imaging orders page, built in code with RenderTreeBuilder rather than markup, with
 * two tabs: one picks a patient and hosts a PatientImagingOrdersPanel for that patient, the other
 * lists every pending order returned by the imaging service. The selected patient comes either
 * from the autocomplete or from the optional guid route segment, which OnParametersSetAsync
 * resolves through the patient service. The pending list is loaded on initialization, by the
 * Refresh button, whenever the child panel raises OnChanged, and after a successful status
 * advance. A status advance also reloads the child panel through the captured component reference,
 * so both tabs show the new status.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Requires an authenticated user; the two routes let the page open either empty or with a patient
/// preselected.
/// </summary>
[Authorize]
/// <summary>Provides provider's Imaging Orders page: search patient, view existing orders + record new ones.</summary>
[Route("/imaging-orders")]
[Route("/imaging-orders/{PatientIdParam:guid}")]
public class ImagingOrders : ComponentBase
{
    /// <summary>
    /// Raw SVG path markup passed as an icon string to MudBlazor components, which render it as
    /// given.
    /// </summary>
    private const string PersonIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string PendingQueueIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm16-4H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-1 9h-4v4h-2v-4H9V9h4V5h2v4h4v2z\"/>";
    private const string EmptyQueueIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm16-4H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm0 14H8V4h12v12zm-7-1h2v-4h4V9h-4V5h-2v4H9v2h4z\"/>";
    private const string RefreshIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string NextStatusIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4l-1.41 1.41L16.17 11H4v2h12.17l-5.58 5.59L12 20l8-8z\"/>";

    /// <summary>
    /// Set only by the second route, whose guid constraint means a segment that does not parse as a
    /// Guid does not match this route.
    /// </summary>
    [Parameter] public Guid? PatientIdParam { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private IImagingOrderService ImagingService { get; set; } = null!;

    /// <summary>
    /// The patient whose orders are shown; null hides the orders panel entirely (see
    /// RenderPatientOrdersTab).
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Null until a panel has been rendered and its reference captured, so AdvanceStatus skips the
    /// panel reload before any patient has been shown.
    /// </summary>
    private PatientImagingOrdersPanel? _panel; // tracks the child panel for coordinated reload
    /// <summary>
    /// Backs both the queue table and the tab badge count; replaced wholesale by LoadPendingOrders,
    /// never edited in place.
    /// </summary>
    private List<ImagingOrderDto> _pendingOrders = [];
    /// <summary>
    /// Drives the table's Loading flag while LoadPendingOrders is running.
    /// </summary>
    private bool _pendingLoading;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // All page content is handed to ModuleGuard as ChildContent, keyed by the module name
        // "ImagingOrders".
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "ImagingOrders");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageTitle>(0);
            content.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                // The browser title is the localized page name followed by the product suffix.
                title.AddContent(0, L["ImagingOrders"].Value);
                title.AddContent(1, " - ValmeRex");
            }));
            content.CloseComponent();

            content.OpenComponent<PageHeader>(2);
            content.AddComponentParameter(3, "Title", L["ImagingOrders"].Value);
            content.CloseComponent();

            content.OpenComponent<MudTabs>(4);
            content.AddComponentParameter(5, "Elevation", 2);
            content.AddComponentParameter(6, "Rounded", true);
            content.AddComponentParameter(7, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(8, "TabPanelsClass", "pa-4");
            content.AddAttribute(9, "ChildContent", (RenderFragment)(tabs =>
            {
                // Each tab is wrapped in its own region because both helper methods start their
                // sequence numbers at 0; regions give each call a separate sequence space so the
                // diff does not confuse the two tabs.
                tabs.OpenRegion(0);
                RenderPatientOrdersTab(tabs);
                tabs.CloseRegion();

                tabs.OpenRegion(1);
                RenderPendingQueueTab(tabs);
                tabs.CloseRegion();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Renders the tab with the patient picker and the selected patient's orders.</summary>
    private void RenderPatientOrdersTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", L["PatientOrders"].Value);
        builder.AddComponentParameter(2, "Icon", PersonIcon);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudPaper>(0);
            panel.AddComponentParameter(1, "Class", "pa-3 mb-3");
            panel.AddComponentParameter(2, "Outlined", true);
            panel.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudAutocomplete<PatientDto>>(0);
                paper.AddComponentParameter(1, "Label", L["SelectPatient"].Value);
                // Value is fed from _selectedPatient and ValueChanged writes it back through
                // OnPatientSelected, so the field stays the single source of the selection.
                paper.AddComponentParameter(2, "Value", _selectedPatient);
                // Searches run through SearchPatients, which passes the autocomplete's
                // cancellation token to the service.
                paper.AddComponentParameter(3, "SearchFunc",
                    new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                paper.AddComponentParameter(4, "ToStringFunc",
                    new Func<PatientDto?, string>(p => p?.Name ?? string.Empty));
                paper.AddComponentParameter(5, "Dense", true);
                paper.AddComponentParameter(6, "Variant", Variant.Outlined);
                paper.AddComponentParameter(7, "Style", "max-width: 400px;");
                paper.AddComponentParameter(8, "ResetValueOnEmptyText", true);
                // If the callback delivers null, _selectedPatient becomes null and the orders
                // panel below is dropped on the next render.
                paper.AddComponentParameter(9, "ValueChanged",
                    EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                paper.CloseComponent();
            }));
            panel.CloseComponent();

            // The orders panel exists only while a patient is selected, and it receives only the
            // patient's Id.
            if (_selectedPatient is not null)
            {
                panel.OpenComponent<PatientImagingOrdersPanel>(4);
                panel.AddComponentParameter(5, "PatientId", _selectedPatient.Id);
                // Any change made inside the panel reloads the pending queue, so the second tab
                // stays in step with edits on the first.
                panel.AddComponentParameter(6, "OnChanged",
                    EventCallback.Factory.Create(this, new Func<Task>(LoadPendingOrders)));
                // Stores the live panel instance so AdvanceStatus can ask it to reload after a
                // status change made from the queue.
                panel.AddComponentReferenceCapture(7, value => _panel = (PatientImagingOrdersPanel)value);
                panel.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>Renders the tab with the queue of all pending orders.</summary>
    private void RenderPendingQueueTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", L["PendingQueue"].Value);
        builder.AddComponentParameter(2, "Icon", PendingQueueIcon);
        // Passes null rather than 0 when the queue is empty, so the badge has no data to display;
        // with 3 pending orders the badge data is 3.
        builder.AddComponentParameter(3, "BadgeData", _pendingOrders.Count > 0 ? (object)_pendingOrders.Count : null);
        builder.AddComponentParameter(4, "BadgeColor", Color.Warning);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<DataTable<ImagingOrderDto>>(0);
            // The table receives the current list reference; because LoadPendingOrders assigns a
            // new list, each reload hands the table a new Items value.
            panel.AddComponentParameter(1, "Items", (IEnumerable<ImagingOrderDto>)_pendingOrders);
            panel.AddComponentParameter(2, "Loading", _pendingLoading);
            panel.AddComponentParameter(3, "ShowSearch", false);
            panel.AddComponentParameter(4, "CountLabel", L["PendingQueue"].Value);
            panel.AddComponentParameter(5, "EmptyTitle", L["NoDataAvailable"].Value);
            panel.AddComponentParameter(6, "EmptyIcon", EmptyQueueIcon);
            panel.AddAttribute(7, "ToolbarActions", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(0);
                toolbar.AddComponentParameter(1, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(2, "StartIcon", RefreshIcon);
                toolbar.AddComponentParameter(3, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadPendingOrders)));
                toolbar.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(0, L["Refresh"].Value)));
                toolbar.CloseComponent();
            }));
            panel.AddAttribute(8, "HeaderContent", (RenderFragment)(header =>
            {
                // Header keys and order mirror the AddCell keys in the row template, so each
                // header lines up with its column.
                AddHeaderCell(header, 0, "OrderNumber");
                AddHeaderCell(header, 1, "Patient");
                AddHeaderCell(header, 2, "Modality");
                AddHeaderCell(header, 3, "BodyPart");
                AddHeaderCell(header, 4, "Indication");
                AddHeaderCell(header, 5, "Priority");
                AddHeaderCell(header, 6, "Status");
                AddHeaderCell(header, 7, "Actions");
            }));
            // The row template is called once per order; each cell lambda closes over that row's
            // order.
            panel.AddAttribute(9, "RowTemplate", (RenderFragment<ImagingOrderDto>)(order => row =>
            {
                AddCell(row, 0, "OrderNumber", cell =>
                {
                    cell.OpenElement(0, "strong");
                    cell.AddContent(1, order.OrderNumber);
                    cell.CloseElement();
                });
                AddCell(row, 1, "Patient", cell => cell.AddContent(0, order.PatientName));
                AddCell(row, 2, "Modality", cell =>
                {
                    cell.OpenComponent<ImagingStudyLabel>(0);
                    cell.AddComponentParameter(1, "Order", order);
                    cell.CloseComponent();
                });
                AddCell(row, 3, "BodyPart", cell => cell.AddContent(0, order.BodyPart));
                AddCell(row, 4, "Indication", cell =>
                {
                    cell.OpenComponent<MudText>(0);
                    cell.AddComponentParameter(1, "Typo", Typo.body2);
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, order.ClinicalIndication)));
                    cell.CloseComponent();
                });
                AddCell(row, 5, "Priority", cell =>
                {
                    cell.OpenComponent<StatusPill>(0);
                    cell.AddComponentParameter(1, "Tone", GetPriorityTone(order.Priority));
                    // The localization key comes from the order's PriorityName; a key with no
                    // resource entry falls back to the key text itself, as IStringLocalizer does.
                    cell.AddComponentParameter(2, "Label", L[order.PriorityName].Value);
                    cell.CloseComponent();
                });
                AddCell(row, 6, "Status", cell =>
                {
                    cell.OpenComponent<StatusPill>(0);
                    cell.AddComponentParameter(1, "Tone", GetStatusTone(order.Status));
                    // Tone comes from the numeric status, and the label from the localized
                    // StatusName.
                    cell.AddComponentParameter(2, "Label", L[order.StatusName].Value);
                    cell.CloseComponent();
                });
                AddCell(row, 7, "Actions", cell =>
                {
                    cell.OpenComponent<MudIconButton>(0);
                    cell.AddComponentParameter(1, "Icon", NextStatusIcon);
                    cell.AddComponentParameter(2, "Size", Size.Small);
                    cell.AddComponentParameter(3, "Color", Color.Primary);
                    cell.AddComponentParameter(4, "Class", "rtl-mirror");
                    // The lambda captures this row's order, so each button advances only its own
                    // order.
                    cell.AddComponentParameter(5, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => AdvanceStatus(order))));
                    // The localized string object is passed directly as the value of both the
                    // accessible label and the tooltip.
                    cell.AddComponentParameter(6, "aria-label", (object)L["NextStatus"]);
                    cell.AddComponentParameter(7, "title", (object)L["NextStatus"]);
                    cell.CloseComponent();
                });
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Adds a localized table header cell.</summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        // The region isolates the header cell's internal sequence numbers, so calling this
        // repeatedly with 0..2 inside is safe as long as each call gets a distinct outer sequence.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, L[key].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>Adds a table cell with a localized data label and the given content.</summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        // Same region scheme as AddHeaderCell; DataLabel carries the localized column name for
        // each cell.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The queue is loaded once at startup, whether or not a patient is preselected.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // load all current pending orders
        await LoadPendingOrders();
    }

    /// <summary>
    /// Runs after every parameter change; the Id comparison skips the lookup when the route points
    /// at the patient already selected, e.g. reselecting the same /imaging-orders/{id} link.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Deep-link entry (/imaging-orders/{PatientIdParam}) — resolve + auto-select the patient.
        if (PatientIdParam is { } patientId
            && _selectedPatient?.Id != patientId)
        {
            // If the lookup fails or returns no patient, the current selection is left as it was
            // and no message is shown.
            var result = await PatientService.GetPatientByIdAsync(patientId);
            if (result.Valid && result.Response is not null)
            {
                _selectedPatient = result.Response;
            }
        }
    }
    /// <summary>Searches for a patient by name, used by the autocomplete</summary>
    /// <returns>List of patients matching the search value</returns>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace input returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return Enumerable.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(value, ct);
        // An invalid result and a valid result with a null response both yield an empty sequence,
        // so the autocomplete never receives null.
        return result.Valid ? result.Response ?? Enumerable.Empty<PatientDto>() : Enumerable.Empty<PatientDto>();
    }

    /// <summary>Handles the selection of a patient from the autocomplete, will trigger a load of their imaging orders.</summary>
    private void OnPatientSelected(PatientDto patient)
    {
        // Only the field changes; the re-render that follows the callback passes the new PatientId
        // to the panel, which is what brings up that patient's orders.
        _selectedPatient = patient;
    }

    /// <summary>Loads all pending imaging orders for the pending queue tab</summary>
    private async Task LoadPendingOrders()
    {
        // Set before the first await, so the render that happens while the call is pending shows
        // the table as loading.
        _pendingLoading = true;
        try
        {
            var result = await ImagingService.GetPendingOrdersAsync();
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                // On a service error the previous list is kept and only the error is shown.
                return;
            }
            // A null response clears the queue rather than keeping stale rows.
            _pendingOrders = result.Response?.ToList() ?? [];
        }
        catch (Exception ex)
        {
            // Any exception from the call is reported as a snackbar message instead of escaping to
            // the caller.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success, error return and exception alike, so the loading flag cannot stay
            // set.
            _pendingLoading = false;
        }
    }

    /// <summary>
    /// Advances an order to its next valid status and reloads both the pending queue and
    /// (if the panel is showing the same patient) that patient's list — so the queue reflects
    /// the change without a full page refresh.
    /// </summary>
    private async Task AdvanceStatus(ImagingOrderDto order)
    {
        // NextStatus returning the same status means there is no further step, and the method
        // stops without calling the service.
        var nextStatus = PatientImagingOrdersPanel.NextStatus(order.Status);
        if (nextStatus == order.Status) return;

        // The update is sent by order Id with the computed status; the local order object itself
        // is not modified.
        var result = await ImagingService.UpdateOrderStatusAsync(order.Id, nextStatus);
        if (result.Valid)
        {
            Snackbar.Add(L["StatusUpdated"], Severity.Success);
            // The queue is reloaded first, then the patient panel whenever a reference has been
            // captured, whichever patient it is showing.
            await LoadPendingOrders();
            if (_panel is not null) await _panel.ReloadAsync();
        }
        else
        {
            // On failure nothing is reloaded, and both lists keep showing the old status.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>Returns the status tone for the given priority.</summary>
    private static StatusTone GetPriorityTone(ImagingPriority priority) =>
        PatientImagingOrdersPanel.GetPriorityTone(priority);

    /// <summary>Returns the status tone for the given status.</summary>
    private static StatusTone GetStatusTone(ImagingOrderStatus status) =>
        PatientImagingOrdersPanel.GetStatusTone(status);
}
