/*
 * Lists active payment plans at /payment-plans for signed-in users. Plans load from
 * IPaymentPlanService on init into _plans, and Visible filters them by patient name. The overdue
 * count in the toolbar covers every loaded plan, not only the visible ones. Each plan renders as a
 * PaymentPlanCard whose callbacks record an instalment payment with the selected method, or cancel
 * the plan after confirmation. Both actions reload the whole list on success, and the single
 * _paying flag goes to every card while any payment is pending.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.PatientRecord;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Billing;

[Authorize]
[Route("/payment-plans")]
public class PaymentPlans : ComponentBase
{
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string PaymentsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-2 0H3V6h14v8zm-7-7c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3zm13 0v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/></g>";

    /// <summary>
    /// Replaced as a whole by each LoadAsync call rather than updated in place.
    /// </summary>
    private List<PaymentPlanDto> _plans = new();
    /// <summary>
    /// The method chosen in the toolbar select, used for every instalment paid on this page. It
    /// defaults to Cash.
    /// </summary>
    private PaymentMethod _method = PaymentMethod.Cash;
    private string _search = string.Empty;
    /// <summary>
    /// Starts true so the first render shows the skeleton before OnInitializedAsync completes.
    /// </summary>
    private bool _isLoading = true;
    private bool _paying;

    [Inject] private Shared.UI.Services.AppSessionState Session { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPaymentPlanService PlanService { get; set; } = default!;

    /// <summary>
    /// A blank or whitespace search returns every plan. Otherwise it does a trimmed,
    /// case-insensitive substring match on PatientName, and null names never match. For example, "
    /// ann " matches "Joanna".
    /// </summary>
    private IEnumerable<PaymentPlanDto> Visible => string.IsNullOrWhiteSpace(_search)
        ? _plans
        : _plans.Where(p => p.PatientName?.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>
    /// Counts instalments not marked "Paid" whose due date falls before today, comparing dates
    /// only. For example, a plan with pending instalments due yesterday and today and a paid one
    /// from last week adds 1.
    /// </summary>
    private int OverdueCount => _plans.Sum(p => p.Installments.Count(i => i.Status != "Paid" && i.DueDate.Date < DateTime.Today));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["PaymentPlans"].Value);
        builder.AddComponentParameter(2, "Subtitle", L["PaymentPlansSubtitle"].Value);
        builder.AddComponentParameter(3, "Eyebrow", L["Billing"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(5);
        builder.AddComponentParameter(6, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(7, "Outlined", true);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(9);
            paper.AddComponentParameter(10, "Row", true);
            paper.AddComponentParameter(11, "Spacing", 3);
            paper.AddComponentParameter(12, "AlignItems", (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(13, "Wrap", (Wrap?)Wrap.Wrap);
            paper.AddAttribute(14, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudTextField<string>>(15);
                stack.AddComponentParameter(16, "Label", L["SearchPatients"].Value);
                stack.AddComponentParameter(17, "Adornment", Adornment.Start);
                stack.AddComponentParameter(18, "AdornmentIcon", SearchIcon);
                stack.AddComponentParameter(19, "Immediate", true);
                stack.AddComponentParameter(20, "Variant", Variant.Outlined);
                stack.AddComponentParameter(21, "Margin", Margin.Dense);
                stack.AddComponentParameter(22, "Style", "max-width: 320px");
                stack.AddComponentParameter(23, "Value", _search);
                stack.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
                stack.CloseComponent();

                stack.OpenComponent<MudSelect<PaymentMethod>>(26);
                stack.AddComponentParameter(27, "Label", L["PaymentMethod"].Value);
                stack.AddComponentParameter(28, "Variant", Variant.Outlined);
                stack.AddComponentParameter(29, "Margin", Margin.Dense);
                stack.AddComponentParameter(30, "Style", "min-width: 160px; max-width: 200px");
                stack.AddComponentParameter(31, "Value", _method);
                stack.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<PaymentMethod>(this, value => _method = value));
                stack.AddAttribute(33, "ChildContent", (RenderFragment)(items =>
                {
                    // One item per enum value, each labelled by localizing the value's name.
                    foreach (var method in Enum.GetValues<PaymentMethod>())
                    {
                        items.OpenComponent<MudSelectItem<PaymentMethod>>(34);
                        items.AddComponentParameter(35, "Value", method);
                        items.AddComponentParameter(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, L[method.ToString()].Value)));
                        items.CloseComponent();
                    }
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudText>(39);
                stack.AddComponentParameter(40, "Typo", Typo.body2);
                stack.AddAttribute(41, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(42, string.Format(L["OverdueInstalments"].Value, OverdueCount))));
                stack.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // Returns early while loading, so the search and method controls stay on screen above the
        // skeleton.
        if (_isLoading)
        {
            builder.OpenComponent<SkeletonLoader>(43);
            builder.AddComponentParameter(44, "Rows", 4);
            builder.CloseComponent();
            return;
        }

        // The same empty state covers both cases: no plans loaded, or a search that matches none.
        if (!Visible.Any())
        {
            builder.OpenComponent<EmptyState>(45);
            builder.AddComponentParameter(46, "Icon", PaymentsIcon);
            builder.AddComponentParameter(47, "Title", L["NoPaymentPlans"].Value);
            builder.AddComponentParameter(48, "Subtitle", L["NoPaymentPlansHint"].Value);
            builder.CloseComponent();
            return;
        }

        // Enumerating Visible reruns the filter here, the second pass in this render.
        foreach (var plan in Visible)
        {
            builder.OpenComponent<PaymentPlanCard>(49);
            builder.AddComponentParameter(50, "Plan", plan);
            builder.AddComponentParameter(51, "Title", plan.PatientName);
            builder.AddComponentParameter(52, "Paying", _paying);
            // Each iteration's plan is captured separately, so every card's pay and cancel act on
            // its own plan.
            builder.AddComponentParameter(53, "OnPay", EventCallback.Factory.Create<PaymentPlanInstallmentDto>(this, instalment => Pay(plan, instalment)));
            builder.AddComponentParameter(54, "OnCancel", EventCallback.Factory.Create(this, () => Cancel(plan)));
            // Keying by plan Id keeps each card tied to its plan as the filter adds or removes
            // cards.
            builder.SetKey(plan.Id);
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // No error handling: a null Response becomes an empty list, and an exception propagates to
        // the caller.
        _isLoading = true;
        var response = await PlanService.GetActivePlansAsync();
        _plans = response.Response?.ToList() ?? [];
        _isLoading = false;
    }

    /// <summary>
    /// Pays the instalment's full Amount with the current method. The user id is null when no one
    /// is signed in. _paying is cleared in finally on every path.
    /// </summary>
    private async Task Pay(PaymentPlanDto plan, PaymentPlanInstallmentDto instalment)
    {
        _paying = true;
        try
        {
            var result = await PlanService.RecordInstallmentPaymentAsync(plan.Id, instalment.Id, instalment.Amount, _method, Session.CurrentUser?.Id);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            Snackbar.Add(L["InstalmentPaid"], Severity.Success);
            // Reloads so instalment statuses and the overdue count reflect the payment. _paying
            // stays true until this reload finishes.
            await LoadAsync();
        }
        finally
        {
            _paying = false;
        }
    }

    private async Task Cancel(PaymentPlanDto plan)
    {
        // The confirmation names the plan by invoice number, falling back to the patient name when
        // that is null.
        if (!await Shared.UI.Services.DialogConfirmations.ConfirmCancelAsync(DialogService, L, plan.InvoiceNumber ?? plan.PatientName))
        {
            return;
        }

        var result = await PlanService.CancelPlanAsync(plan.Id);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        // Only a confirmed, successful cancellation reloads the list from the server.
        await LoadAsync();
    }
}
