using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// The payments tab of the patient record.
/// <para>
/// Lists every payment plan this patient has, each rendered through
/// <see cref="PaymentPlanCard"/>. An instalment is paid from the card with the
/// payment method chosen above the list, and a plan can be cancelled after
/// confirmation.
/// </para>
/// </summary>
public partial class PatientPaymentPlansPanel
{
    [Parameter, EditorRequired]
    public Guid PatientId { get; set; }

    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private IPaymentPlanService PlanService { get; set; } = null!;

    private List<PaymentPlanDto> _plans = new();
    private bool _isLoading = true;
    private PaymentMethod _method;
    private Guid _loadedFor;
    private bool _paying;
    private bool _offline;
    private string? _error;

    /// <summary>
    /// How many unpaid instalments of active plans are past their due date.
    /// </summary>
    private int OverdueCount => _plans
        .Where(p => p.Status == "Active")
        .Sum(p => p.Installments.Count(i => i.Status != "Paid" && i.DueDate.Date < DateTime.Today));

    protected override async Task OnParametersSetAsync()
    {
        // Parameters are set again on every parent render, so plans reload only when the patient
        // changes.
        if (PatientId == _loadedFor)
        {
            return;
        }

        // Recorded before any await so that a repeated parameter set for the same patient does not
        // start a second load.
        _loadedFor = PatientId;
        _plans = new();
        // Only the hybrid host checks connectivity; if no connectivity service is registered, the
        // panel counts as online.
        _offline = HostMode.IsHybrid
                   && Services.GetService<ValmeRex.Sync.Client.Abstractions.IClientConnectivity>() is { HasNetwork: false };

        // _isLoading stays true here, but the markup checks _offline first, so the notice shows
        // instead of the skeleton.
        if (_offline)
        {
            return;
        }

        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _isLoading = true;
        try
        {
            var result = await Gate.RunAsync(() => PlanService.GetPatientPlansAsync(PatientId));

            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }

            // An invalid result still replaces the list; a null response gives an empty list.
            _plans = result.Response?.ToList() ?? new();
            // The markup checks _error before anything else, so it must be cleared for the list to
            // show again.
            _error = null;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            _plans = new();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Records the instalment with the selected payment method and reloads so
    /// the card reflects the new state.
    /// </summary>
    private async Task Pay(PaymentPlanDto plan, PaymentPlanInstallmentDto instalment)
    {
        _paying = true;
        try
        {
            // Always records the full instalment amount with the currently selected method.
            var result = await PlanService.RecordInstallmentPaymentAsync(
                plan.Id, instalment.Id, instalment.Amount, _method, Session.CurrentUser?.Id);

            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            Snackbar.Add(L["InstalmentPaid"], Severity.Success);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _paying = false;
        }
    }

    /// <summary>Cancels the plan after the user confirms.</summary>
    private async Task Cancel(PaymentPlanDto plan)
    {
        // Falls back to the patient name when the plan has no invoice number.
        if (!await DialogConfirmations.ConfirmCancelAsync(DialogService, L, plan.InvoiceNumber ?? plan.PatientName))
        {
            return;
        }

        try
        {
            var result = await PlanService.CancelPlanAsync(plan.Id);

            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            await LoadAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }
}
