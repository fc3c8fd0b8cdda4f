/*
 * Loads one patient's imaging orders and lets the user view, create, advance, report and delete
 * them, with each action shown in a dialog driven by a visibility flag and a DTO field.
 * OnInitialized decides once whether the panel is offline, and OnParametersSetAsync loads orders
 * only when PatientId changes. Each successful change goes through Changed, which reloads the list
 * and then raises OnChanged. Report attachments are uploaded as patient documents tagged with the
 * order number, and the detail view finds them again by matching that tag.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// Embeds the patient's imaging orders inside the Patient Record area, shown
/// with the shared data table. Orders can be created, advanced, reported and
/// deleted; report attachments are stored as patient documents through the
/// <see cref="IDocumentService"/> API.
/// </summary>
public partial class PatientImagingOrdersPanel : ComponentBase
{
    [Parameter, EditorRequired] public Guid PatientId { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    [Inject] private ValmeRex.Shared.UI.Services.AppSessionState Session { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IDocumentService DocumentService { get; set; } = null!;
    [Inject] private IImagingOrderService ImagingService { get; set; } = null!;

    private List<ImagingOrderDto> _patientOrders = new();
    /// <summary>
    /// Patient whose orders were last loaded; compared against PatientId so that re-rendering with
    /// the same parameter does not fetch the orders again.
    /// </summary>
    private Guid _loadedFor;
    /// <summary>
    /// Set only in OnInitialized; while true, neither parameter changes nor ReloadAsync fetch
    /// anything.
    /// </summary>
    private bool _offline;
    private string? _error;
    private bool _isLoading;

    // Imaging report state (order details, new order, attachments upload)
    private bool _showDetailDialog;
    private ImagingOrderDto? _viewOrder;
    private bool _showNewOrderDialog;
    private ImagingOrderCreateDto? _newOrder;
    private bool _showReportDialog;
    private ImagingResultUpdateDto? _reportDto;
    private ImagingOrderDto? _reportOrder;
    private IReadOnlyList<IBrowserFile> _reportFiles = Array.Empty<IBrowserFile>();
    private List<PatientDocumentDto> _viewAttachments = new();
    private bool _savingReport;
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes, used both for the pre-save size check and as the read
    /// limit passed to OpenReadStream.
    /// </summary>
    private const long MaxAttachmentBytes = 10 * 1024 * 1024;

    /// <summary>
    /// The panel is offline only in hybrid mode when a connectivity service is registered and
    /// reports no network; a missing service fails the pattern and leaves the panel online.
    /// </summary>
    protected override void OnInitialized()
        => _offline = HostMode.IsHybrid
            && Services.GetService<ValmeRex.Sync.Client.Abstractions.IClientConnectivity>() is { HasNetwork: false };

    protected override async Task OnParametersSetAsync()
    {
        if (_offline || PatientId == _loadedFor)
            return;

        // The id is recorded and the old list cleared before awaiting, so the previous patient's
        // orders are not shown while the new load runs.
        _loadedFor = PatientId;
        _patientOrders = new List<ImagingOrderDto>();
        await LoadPatientOrders();
    }

    /// <summary>Reloads the patient's orders unless the panel is offline.</summary>
    public async Task ReloadAsync()
    {
        if (_offline)
            return;

        await LoadPatientOrders();
        StateHasChanged();
    }

    /// <summary>
    /// Runs the query through the gate; a null Response becomes an empty list, and any exception is
    /// kept in _error with the list cleared. It does not call StateHasChanged itself, which is why
    /// ReloadAsync calls it after the load.
    /// </summary>
    private async Task LoadPatientOrders()
    {
        _isLoading = true;
        try
        {
            var result = await Gate.RunAsync(() => ImagingService.GetOrdersByPatientAsync(PatientId));
            _patientOrders = result.Response?.ToList() ?? new List<ImagingOrderDto>();
            _error = null;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            _patientOrders = new List<ImagingOrderDto>();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Reloads before notifying the parent so that the panel's list is already current when
    /// OnChanged handlers run.
    /// </summary>
    private async Task Changed()
    {
        await LoadPatientOrders();
        await OnChanged.InvokeAsync();
    }

    #region Order detail

    private async Task ViewOrder(ImagingOrderDto order)
    {
        // The dialog opens before the document fetch, so it appears at once with no attachments;
        // if the fetch fails, the list stays empty and only a snackbar reports the error.
        _viewOrder = order;
        _viewAttachments = new List<PatientDocumentDto>();
        _showDetailDialog = true;
        try
        {
            var docs = await DocumentService.GetPatientDocumentsAsync(order.PatientId);
            _viewAttachments = docs.Where(d => IsAttachmentOf(d, order)).ToList();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Tags is a comma list, and each entry is trimmed and compared case-insensitively, so Tags
    /// "CT-1, ct-2" matches OrderNumber "CT-2"; null tags match nothing. SaveReport writes the
    /// order number as the tag this looks for.
    /// </summary>
    private static bool IsAttachmentOf(PatientDocumentDto document, ImagingOrderDto order)
    {
        var tags = document.Tags;
        if (tags is null)
            return false;

        return tags.Split(',').Any(t => string.Equals(t.Trim(), order.OrderNumber, StringComparison.OrdinalIgnoreCase));
    }

    private async Task DownloadAttachment(PatientDocumentDto document)
    {
        try
        {
            var data = await DocumentService.GetDocumentDataAsync(document.Id);
            // If no data comes back, nothing is downloaded and no message appears; otherwise the
            // bytes go to the JS helper as base64, under the original file name when present.
            if (data != null)
                await JS.InvokeVoidAsync("downloadFile", document.OriginalFileName ?? document.FileName,
                    document.ContentType, Convert.ToBase64String(data));
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorDownloading", ex.Message], Severity.Error);
        }
    }

    #endregion

    #region New order

    private void ShowNewOrder()
    {
        // A fresh DTO on each open keeps earlier input from carrying over; priority starts at
        // Routine.
        _newOrder = new ImagingOrderCreateDto
        {
            PatientId = PatientId,
            Priority = ImagingPriority.Routine
        };
        _showNewOrderDialog = true;
    }

    private async Task SaveNewOrder()
    {
        if (_newOrder is null)
            return;

        try
        {
            var result = await ImagingService.CreateOrderAsync(_newOrder);
            // The dialog closes only on a valid result, so on a validation error the user's input
            // stays in place for correction.
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                _showNewOrderDialog = false;
                await Changed();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private async Task AdvanceStatus(ImagingOrderDto order)
    {
        // For statuses with no successor, NextStatus returns the same value, and the method
        // returns without calling the service.
        var next = NextStatus(order.Status);
        if (next == order.Status)
            return;

        try
        {
            var result = await ImagingService.UpdateOrderStatusAsync(order.Id, next);
            if (result.Valid)
            {
                Snackbar.Add(L["StatusUpdated"], Severity.Success);
                await Changed();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    #endregion

    #region Reporting & attachments

    private void ShowReportResult(ImagingOrderDto order)
    {
        // Pre-filled with the order's current findings, impression and study UID, so reporting
        // again edits the existing values; the file selection is reset.
        _reportDto = new ImagingResultUpdateDto
        {
            OrderId = order.Id,
            Findings = order.Findings,
            Impression = order.Impression,
            DicomStudyUid = order.DicomStudyUid
        };
        _reportOrder = order;
        _reportFiles = Array.Empty<IBrowserFile>();
        _showReportDialog = true;
    }

    private void OnReportFilesChanged(IReadOnlyList<IBrowserFile>? files)
        => _reportFiles = files ?? Array.Empty<IBrowserFile>();

    private async Task SaveReport()
    {
        // _savingReport stops a second click from starting another save while one is still
        // running.
        if (_reportDto is null || _reportOrder is null || _savingReport)
            return;

        // The size check runs before anything is saved, so one oversized file blocks both the
        // result and every attachment.
        var oversized = _reportFiles.FirstOrDefault(f => f.Size > MaxAttachmentBytes);
        if (oversized is not null)
        {
            Snackbar.Add($"{oversized.Name}: {L["FileTooLarge"]}", Severity.Warning);
            return;
        }

        _savingReport = true;
        try
        {
            // The result is saved first, and attachments are uploaded only after it is accepted.
            var result = await ImagingService.ReportResultAsync(_reportDto);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            // Files upload one at a time, each read fully into memory; if one throws, the result
            // and any earlier files are already saved and the dialog stays open.
            foreach (var file in _reportFiles)
            {
                await using var stream = file.OpenReadStream(MaxAttachmentBytes);
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);

                // Tags holds the order number so IsAttachmentOf can link the document back to this
                // order. The description falls back to the localized modality name, giving for
                // example "<localized modality> - IMG-7" when StudyName is null.
                await DocumentService.UploadDocumentAsync(new DocumentUploadDto
                {
                    PatientId = _reportOrder.PatientId,
                    ExaminationId = _reportOrder.ExaminationId,
                    FileName = file.Name,
                    ContentType = string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType,
                    FileData = buffer.ToArray(),
                    Category = "Imaging",
                    Description = (_reportOrder.StudyName ?? L[_reportOrder.ModalityName]) + " - " + _reportOrder.OrderNumber,
                    Tags = _reportOrder.OrderNumber
                });
            }

            Snackbar.Add(L["ReportSaved"], Severity.Success);
            _showReportDialog = false;
            await Changed();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _savingReport = false;
        }
    }

    #endregion

    private async Task DeleteOrder(Guid id)
    {
        var confirmed = await DialogService.ShowMessageBoxAsync(L["Confirm"], L["DeleteConfirmation"], L["Yes"], L["No"]);
        // Only an explicit Yes (true) deletes; No (false) or a dismissed box (null) does nothing.
        if (confirmed == true)
        {
            try
            {
                var result = await ImagingService.DeleteOrderAsync(id);
                if (result.Valid)
                {
                    Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                    await Changed();
                }
                else
                {
                    Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }
    }

    /// <summary>
    /// Moves forward one step: Ordered to Scheduled, to InProgress, to Reported. Any other status
    /// maps to itself, which AdvanceStatus treats as nothing to do.
    /// </summary>
    internal static ImagingOrderStatus NextStatus(ImagingOrderStatus status) => status switch
    {
        ImagingOrderStatus.Ordered => ImagingOrderStatus.Scheduled,
        ImagingOrderStatus.Scheduled => ImagingOrderStatus.InProgress,
        ImagingOrderStatus.InProgress => ImagingOrderStatus.Reported,
        _ => status
    };

    /// <summary>
    /// Only Urgent and Stat get a colored tone; Routine and any other priority show as neutral.
    /// </summary>
    internal static StatusTone GetPriorityTone(ImagingPriority priority) => priority switch
    {
        ImagingPriority.Urgent => StatusTone.Warning,
        ImagingPriority.Stat => StatusTone.Danger,
        _ => StatusTone.Neutral
    };

    /// <summary>
    /// Each known status has its own tone, and any unlisted value falls back to neutral.
    /// </summary>
    internal static StatusTone GetStatusTone(ImagingOrderStatus status) => status switch
    {
        ImagingOrderStatus.Ordered => StatusTone.Info,
        ImagingOrderStatus.Scheduled => StatusTone.Warning,
        ImagingOrderStatus.InProgress => StatusTone.Brand,
        ImagingOrderStatus.Reported => StatusTone.Success,
        ImagingOrderStatus.Cancelled => StatusTone.Muted,
        ImagingOrderStatus.Rejected => StatusTone.Danger,
        _ => StatusTone.Neutral
    };
}
