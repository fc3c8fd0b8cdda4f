/*
 * Renders a payment plan as an outlined card built directly on a render tree: a summary row with
 * the heading, the paid-versus-total amounts and either a cancel button or a status pill, then a
 * dense table of instalments sorted by number. The paid amount, the active state and each row's
 * overdue flag are recomputed from Plan on every render, so the card always reflects the Plan it
 * currently holds. Clicks reach the parent only through OnCancel and OnPay, and the Paying flag it
 * passes back disables the pay buttons.
 */
namespace ValmeRex.Shared.UI.Components.PatientRecord;

using System;
using System.Linq;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

/// <summary>
/// Read-only view of one payment plan nested under a treatment: the summary
/// (total, paid, status) and its instalment schedule. It holds no data or
/// mutation logic — everything arrives through parameters and callbacks.
/// </summary>
public class PaymentPlanCard : ComponentBase
{
    /// <summary>
    /// Every computed member and the render tree dereference Plan, so it has to be set before the
    /// first render.
    /// </summary>
    [Parameter, EditorRequired]
    public PaymentPlanDto Plan { get; set; } = null!;

    /// <summary>The summary heading (the billing item description).</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>True while an instalment payment is in flight.</summary>
    [Parameter]
    public bool Paying { get; set; }

    /// <summary>Invoked with a pending instalment when "Pay" is clicked.</summary>
    [Parameter]
    public EventCallback<PaymentPlanInstallmentDto> OnPay { get; set; }

    /// <summary>Invoked when the plan is cancelled. Plan-level, never per instalment.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Plain string equality, so it is ordinal and case-sensitive: only exactly "Active" unlocks
    /// the cancel and pay buttons and the overdue highlighting.
    /// </summary>
    private bool IsActive => Plan.Status == "Active";

    /// <summary>The amount already paid, summed from the instalment schedule.</summary>
    private decimal Paid =>
        Plan.Installments.Where(i => i.Status == "Paid").Sum(i => i.Amount);

    [Inject]
    private CurrencyFormatter Money { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, not counters, so the
    /// renderer can match frames between renders; every table row inside the loop reuses the same
    /// numbers 39 to 72.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3 mb-2");
        builder.AddComponentParameter(2, "Outlined", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            // Summary row: title, paid / total, and the cancel action or the final status.
            paper.OpenComponent<MudStack>(4);
            paper.AddComponentParameter(5, "Row", true);
            paper.AddComponentParameter(6, "Justify", (Justify?)Justify.SpaceBetween);
            paper.AddComponentParameter(7, "AlignItems", (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(8, "Wrap", (Wrap?)Wrap.Wrap);
            paper.AddAttribute(9, "ChildContent", (RenderFragment)(summary =>
            {
                summary.OpenElement(10, "div");

                summary.OpenComponent<MudText>(11);
                summary.AddComponentParameter(12, "Typo", Typo.subtitle1);
                summary.AddAttribute(13, "ChildContent", (RenderFragment)(heading =>
                {
                    heading.OpenElement(14, "b");
                    // A null Title adds no text, leaving an empty bold element.
                    heading.AddContent(15, Title);
                    heading.CloseElement();
                }));
                summary.CloseComponent();

                // Literal whitespace between the two text blocks, kept as inline spacing between
                // them.
                summary.AddMarkupContent(16, "\n            ");

                summary.OpenComponent<MudText>(17);
                summary.AddComponentParameter(18, "Typo", Typo.caption);
                summary.AddAttribute(19, "ChildContent", (RenderFragment)(amounts =>
                {
                    amounts.AddContent(20, Money.Format(Paid));
                    amounts.AddContent(21, " / ");
                    amounts.AddContent(22, Money.Format(Plan.TotalAmount));
                }));
                summary.CloseComponent();

                summary.CloseElement();

                if (IsActive)
                {
                    summary.OpenComponent<MudButton>(23);
                    summary.AddComponentParameter(24, "Size", Size.Small);
                    summary.AddComponentParameter(25, "Variant", Variant.Text);
                    summary.AddComponentParameter(26, "Color", Color.Error);
                    // Adapts the parameterless OnCancel to the button's MouseEventArgs callback;
                    // the click arguments are dropped and no instalment is passed.
                    summary.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                    summary.AddAttribute(28, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(29, L["CancelPlan"].Value);
                    }));
                    summary.CloseComponent();
                    // Leaves the summary fragment early, so an active plan shows the cancel button
                    // and never the status pill below.
                    return;
                }

                summary.OpenComponent<StatusPill>(30);
                // Only "Completed" gets the success tone; any other non-active status falls back
                // to neutral.
                summary.AddComponentParameter(31, "Tone", Plan.Status == "Completed" ? StatusTone.Success : StatusTone.Neutral);
                summary.AddComponentParameter(32, "Label", L.Lookup(Plan.Status));
                summary.CloseComponent();
            }));
            paper.CloseComponent();

            paper.AddMarkupContent(33, "\n    ");

            // Instalment schedule.
            paper.OpenComponent<MudSimpleTable>(34);
            paper.AddComponentParameter(35, "Dense", true);
            paper.AddComponentParameter(36, "Class", "mt-2");
            paper.AddAttribute(37, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenElement(38, "tbody");

                // Rows are sorted by InstallmentNumber whatever order the schedule arrives in.
                foreach (var instalment in Plan.Installments.OrderBy(i => i.InstallmentNumber))
                {
                    // Overdue needs all three: an active plan, an unpaid instalment and a due date
                    // strictly before today's local date. Example: a pending instalment due
                    // yesterday is overdue while the plan is Active, but once the plan is no
                    // longer Active the same row shows Pending; one due today is never overdue.
                    var overdue = IsActive
                        && instalment.Status != "Paid"
                        && instalment.DueDate.Date < DateTime.Today;

                    table.OpenElement(39, "tr");
                    // A null attribute value leaves the class off the row entirely rather than
                    // rendering an empty class.
                    table.AddAttribute(40, "class", overdue ? "payment-plan__row--overdue" : null);

                    table.OpenElement(41, "td");
                    table.AddContent(42, "#");
                    table.AddContent(43, instalment.InstallmentNumber);
                    table.CloseElement();

                    table.AddMarkupContent(44, "\n                    ");

                    table.OpenElement(45, "td");
                    // The "d" format is the current culture's short date pattern.
                    table.AddContent(46, instalment.DueDate.ToString("d"));
                    table.CloseElement();

                    table.AddMarkupContent(47, "\n                    ");

                    table.OpenElement(48, "td");
                    table.AddAttribute(49, "class", "text-end");
                    table.AddContent(50, Money.Format(instalment.Amount));
                    table.CloseElement();

                    table.AddMarkupContent(51, "\n                    ");

                    table.OpenElement(52, "td");
                    // The pill is chosen in order Paid, then Overdue, then Pending; overdue is
                    // already false for paid rows, so each row gets exactly one pill.
                    if (instalment.Status == "Paid")
                    {
                        table.OpenComponent<StatusPill>(53);
                        table.AddComponentParameter(54, "Tone", StatusTone.Success);
                        table.AddComponentParameter(55, "Label", L["Paid"].Value);
                        table.CloseComponent();
                    }
                    else if (overdue)
                    {
                        table.OpenComponent<StatusPill>(56);
                        table.AddComponentParameter(57, "Tone", StatusTone.Danger);
                        table.AddComponentParameter(58, "Label", L["Overdue"].Value);
                        table.CloseComponent();
                    }
                    else
                    {
                        table.OpenComponent<StatusPill>(59);
                        table.AddComponentParameter(60, "Tone", StatusTone.Neutral);
                        table.AddComponentParameter(61, "Label", L["Pending"].Value);
                        table.CloseComponent();
                    }
                    table.CloseElement();

                    table.AddMarkupContent(62, "\n                    ");

                    table.OpenElement(63, "td");
                    table.AddAttribute(64, "class", "text-end");
                    // Same guard as the overdue flag minus the date check, so every unpaid row of
                    // an active plan gets a button, overdue or not.
                    if (IsActive && instalment.Status != "Paid")
                    {
                        table.OpenComponent<MudButton>(65);
                        table.AddComponentParameter(66, "Size", Size.Small);
                        table.AddComponentParameter(67, "Variant", Variant.Filled);
                        table.AddComponentParameter(68, "Color", Color.Success);
                        // Paying is one flag for the whole card, so while any payment is in flight
                        // every pay button is disabled, not just the clicked one.
                        table.AddComponentParameter(69, "Disabled", Paying);
                        // The foreach variable is a fresh variable per iteration, so each button's
                        // lambda sends its own row's instalment; passing this as the receiver
                        // makes this component re-render after the callback runs.
                        table.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPay.InvokeAsync(instalment)));
                        table.AddAttribute(71, "ChildContent", (RenderFragment)(label =>
                        {
                            label.AddContent(72, L["Pay"].Value);
                        }));
                        table.CloseComponent();
                    }
                    // The cell is emitted even without a button so every row keeps the same column
                    // count.
                    table.CloseElement();

                    table.CloseElement();
                }

                table.CloseElement();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
