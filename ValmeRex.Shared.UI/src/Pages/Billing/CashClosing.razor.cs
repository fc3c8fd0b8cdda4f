/*
 * Lets a user reconcile one day's takings for a branch: it fetches the day's expected amounts and
 * the last 30 days of closings, takes counted amounts and notes, and closes the day or, for
 * administrators, reopens it through ICashClosingService. The render tree is built by hand.
 * BuildRenderTree draws the header and date filter, then delegates to render methods that all read
 * the shared _day, _counted, _notes and _history fields. LoadAsync is the single place that
 * refreshes that state. It runs on first initialization, on a date pick, when the branch scope
 * signals a change, and after a successful close or reopen, and each run discards counts that were
 * typed but not saved.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Billing;

[Authorize]
[Route("/cash-closing")]
public class CashClosing : ComponentBase
{
    /// <summary>
    /// Icons are inline SVG path markup, passed as plain strings to MudButton.StartIcon.
    /// </summary>
    private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    private const string LockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";

    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    /// <summary>
    /// Only IsHybrid is read here, and it hides the print button.
    /// </summary>
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// Used to resolve BranchSelection lazily; GetService returns null when that service isn't
    /// registered, which leaves BranchId null.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private ICashClosingService ClosingService { get; set; } = null!;

    /// <summary>
    /// Nullable because the date picker binds DateTime?. OnDateChanged and LoadAsync both treat
    /// null as today.
    /// </summary>
    private DateTime? _date = DateTime.Today;
    /// <summary>
    /// Null until the first load finishes, or when the service returns no response. While it is
    /// null, the page shows only the skeleton below the filter.
    /// </summary>
    private CashDayDto? _day;
    private List<CashClosingSummaryDto> _history = [];
    /// <summary>
    /// Amounts the user has typed for an open day, keyed by method. A missing key or a null value
    /// means nothing was entered. LoadAsync replaces it with an empty dictionary, and Close sends
    /// only the non-null entries.
    /// </summary>
    private Dictionary<PaymentMethod, decimal?> _counted = [];
    private string? _notes;
    /// <summary>
    /// Set while a close or reopen request is pending, and bound to the Disabled state of both
    /// buttons so the request can't be sent twice.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Starts true so the render before OnInitializedAsync completes shows the skeleton.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// False when there is no current user, because the null-conditional yields null and null ==
    /// true is false.
    /// </summary>
    private bool IsAdministrator => Session.CurrentUser?.Roles.Contains("Administrator") == true;

    /// <summary>
    /// A closed day uses the stored total, with null read as 0. An open day sums the typed values
    /// and counts blanks as zero, so Cash 120 with Card left blank gives 120.
    /// </summary>
    private decimal TotalCounted => _day?.IsClosed == true
        ? _day.TotalCounted ?? 0
        : _counted.Values.Sum(v => v ?? 0);

    /// <summary>
    /// Sequence numbers are hard-coded per call site and must stay constant and unique within each
    /// builder, because the diff matches frames by them. Don't compute them or reuse them when
    /// adding elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BranchScope>(0);
        // LoadAsync is handed to BranchScope as its OnChanged callback, so each time BranchScope
        // raises it, the day and history are fetched again for the current BranchId.
        builder.AddComponentParameter(1, "OnChanged", EventCallback.Factory.Create(this, new Func<Task>(LoadAsync)));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "Title", L["CashClosing"].Value);
        builder.AddComponentParameter(5, "Subtitle", L["CashClosingSubtitle"].Value);
        builder.AddComponentParameter(6, "Eyebrow", L["Billing"].Value);
        // Actions is supplied as a RenderFragment attribute, so RenderActions runs inside
        // PageHeader's render and sees current state each time.
        builder.AddAttribute(7, "Actions", (RenderFragment)RenderActions);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(15);
        builder.AddComponentParameter(16, "Class", "pa-3 mb-3 no-print");
        builder.AddComponentParameter(17, "Outlined", true);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(19);
            paper.AddComponentParameter(20, "Row", true);
            paper.AddComponentParameter(21, "Spacing", 3);
            paper.AddComponentParameter(22, "AlignItems", (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(23, "Wrap", (Wrap?)Wrap.Wrap);
            paper.AddAttribute(24, "ChildContent", (RenderFragment)RenderFilter);
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // The early return guarantees that every section rendered under the grid can dereference
        // _day with the null-forgiving operator.
        if (_isLoading || _day is null)
        {
            builder.OpenComponent<SkeletonLoader>(42);
            builder.AddComponentParameter(43, "Rows", 5);
            builder.CloseComponent();
            return;
        }

        // A local copy is captured by the title lambda, so the fragment reads the day as it was at
        // this render.
        var day = _day;
        builder.OpenComponent<MudText>(44);
        builder.AddComponentParameter(45, "Typo", Typo.h6);
        builder.AddComponentParameter(46, "Class", "mb-2 print-only");
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(48, L["CashClosing"].Value);
            title.AddContent(49, " — ");
            // The "d" format prints the short date of the current culture.
            title.AddContent(50, day.Date.ToString("d"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(52);
        builder.AddComponentParameter(53, "Spacing", 6);
        builder.AddAttribute(54, "ChildContent", (RenderFragment)RenderGrid);
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        // The print button is left out in hybrid hosts and before any day has loaded.
        if (HostMode.IsHybrid || _day is null)
            return;

        builder.OpenComponent<MudButton>(8);
        builder.AddComponentParameter(9, "Variant", Variant.Outlined);
        builder.AddComponentParameter(10, "StartIcon", PrintIcon);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Print)));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, L["Print"].Value)));
        builder.CloseComponent();
    }

    private void RenderFilter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(25);
        builder.AddComponentParameter(26, "Date", _date);
        builder.AddComponentParameter(27, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, new Func<DateTime?, Task>(OnDateChanged)));
        builder.AddComponentParameter(28, "Label", L["Date"].Value);
        // MaxDate stops the user from picking a future day.
        builder.AddComponentParameter(29, "MaxDate", (DateTime?)DateTime.Today);
        builder.AddComponentParameter(30, "Variant", Variant.Outlined);
        builder.AddComponentParameter(31, "Margin", Margin.Dense);
        builder.AddComponentParameter(32, "Style", "max-width: 200px");
        builder.CloseComponent();

        // The order of the checks matters. A day that is closed again after an earlier reopen
        // still has IsClosed true, so it shows the success pill rather than the reopened one.
        if (_day?.IsClosed == true)
        {
            // The closer's name falls back to a dash, and the time uses the "t" short-time format.
            // A null ClosedAt passes a null argument, which string.Format renders as empty text.
            var closedBy = string.Format(L["DayClosedBy"].Value, _day.ClosedByName ?? "—", _day.ClosedAt?.ToString("t"));
            builder.OpenComponent<StatusPill>(33);
            builder.AddComponentParameter(34, "Tone", StatusTone.Success);
            builder.AddComponentParameter(35, "Label", closedBy);
            builder.CloseComponent();
        }
        else if (_day?.ReopenedAt is not null)
        {
            builder.OpenComponent<StatusPill>(36);
            builder.AddComponentParameter(37, "Tone", StatusTone.Warning);
            builder.AddComponentParameter(38, "Label", L["DayReopened"].Value);
            builder.CloseComponent();
        }
        else if (_day is not null)
        {
            builder.OpenComponent<StatusPill>(39);
            builder.AddComponentParameter(40, "Tone", StatusTone.Neutral);
            builder.AddComponentParameter(41, "Label", L["DayOpen"].Value);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Four grid items: methods (7 of 12 columns from md up) and doctors (5) share a row, while
    /// payments and history take the full width. History carries no-print, so it drops out of the
    /// printed sheet.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(55);
        builder.AddComponentParameter(56, "xs", 12);
        builder.AddComponentParameter(57, "md", 7);
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Section>(59);
            item.AddComponentParameter(60, "Title", L["ByPaymentMethod"].Value);
            item.AddComponentParameter(61, "Bordered", true);
            item.AddAttribute(62, "ChildContent", (RenderFragment)RenderMethodsSection);
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(165);
        builder.AddComponentParameter(166, "xs", 12);
        builder.AddComponentParameter(167, "md", 5);
        builder.AddAttribute(168, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Section>(169);
            item.AddComponentParameter(170, "Title", L["ByDoctor"].Value);
            item.AddComponentParameter(171, "Bordered", true);
            item.AddAttribute(172, "ChildContent", (RenderFragment)RenderDoctorsSection);
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(189);
        builder.AddComponentParameter(190, "xs", 12);
        builder.AddAttribute(191, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Section>(192);
            item.AddComponentParameter(193, "Title", L["Payments"].Value);
            item.AddComponentParameter(194, "Bordered", true);
            item.AddAttribute(195, "ChildContent", (RenderFragment)RenderPaymentsSection);
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(241);
        builder.AddComponentParameter(242, "xs", 12);
        builder.AddComponentParameter(243, "Class", "no-print");
        builder.AddAttribute(244, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Section>(245);
            item.AddComponentParameter(246, "Title", L["RecentClosings"].Value);
            item.AddComponentParameter(247, "Bordered", true);
            item.AddAttribute(248, "ChildContent", (RenderFragment)RenderHistorySection);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A closed day shows its stored notes and, for administrators only, a reopen button. An open
    /// day shows a notes field and the close button. Both buttons stay disabled while _saving is
    /// set.
    /// </summary>
    private void RenderMethodsSection(RenderTreeBuilder builder)
    {
        var day = _day!;

        builder.OpenComponent<MudSimpleTable>(63);
        builder.AddComponentParameter(64, "Dense", true);
        builder.AddAttribute(65, "ChildContent", (RenderFragment)RenderMethodsTable);
        builder.CloseComponent();

        if (day.IsClosed)
        {
            if (!string.IsNullOrEmpty(day.Notes))
            {
                builder.OpenComponent<MudText>(133);
                builder.AddComponentParameter(134, "Typo", Typo.body2);
                builder.AddComponentParameter(135, "Class", "mt-3");
                builder.AddAttribute(136, "ChildContent", (RenderFragment)(notes => notes.AddContent(137, day.Notes)));
                builder.CloseComponent();
            }
            if (IsAdministrator)
            {
                builder.OpenComponent<MudButton>(138);
                builder.AddComponentParameter(139, "Class", "mt-3 no-print");
                builder.AddComponentParameter(140, "Variant", Variant.Text);
                builder.AddComponentParameter(141, "Color", Color.Warning);
                builder.AddComponentParameter(142, "Disabled", _saving);
                builder.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Reopen)));
                builder.AddAttribute(144, "ChildContent", (RenderFragment)(content => content.AddContent(145, L["ReopenDay"].Value)));
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenComponent<MudTextField<string>>(146);
            builder.AddComponentParameter(147, "Label", L["Notes"].Value);
            builder.AddComponentParameter(148, "Lines", 2);
            builder.AddComponentParameter(149, "Variant", Variant.Outlined);
            builder.AddComponentParameter(150, "Class", "mt-3");
            builder.AddComponentParameter(151, "MaxLength", 1000);
            builder.AddComponentParameter(152, "Value", _notes);
            // This only stores the text, and nothing is sent until Close builds its DTO.
            builder.AddComponentParameter(153, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _notes = value; }));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(155);
            builder.AddComponentParameter(156, "Class", "mt-3");
            builder.AddComponentParameter(157, "Variant", Variant.Filled);
            builder.AddComponentParameter(158, "Color", Color.Primary);
            builder.AddComponentParameter(159, "StartIcon", LockIcon);
            builder.AddComponentParameter(160, "Disabled", _saving);
            builder.AddComponentParameter(161, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Close)));
            builder.AddAttribute(162, "ChildContent", (RenderFragment)(content => content.AddContent(163, L["CloseDay"].Value)));
            builder.CloseComponent();
        }
    }

    private void RenderMethodsTable(RenderTreeBuilder builder)
    {
        var day = _day!;

        builder.OpenElement(66, "thead");
        builder.OpenElement(67, "tr");
        builder.OpenElement(68, "th");
        builder.AddContent(69, L["PaymentMethod"].Value);
        builder.CloseElement();
        builder.OpenElement(71, "th");
        builder.AddAttribute(72, "class", "text-end");
        builder.AddContent(73, L["Expected"].Value);
        builder.CloseElement();
        builder.OpenElement(75, "th");
        builder.AddAttribute(76, "class", "text-end");
        builder.AddContent(77, L["Counted"].Value);
        builder.CloseElement();
        builder.OpenElement(79, "th");
        builder.AddAttribute(80, "class", "text-end");
        builder.AddContent(81, L["Difference"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(83, "tbody");
        foreach (var line in day.Methods)
        {
            // A closed day takes the stored count. An open day takes the typed value, and
            // GetValueOrDefault returns null for a method the user hasn't touched.
            var counted = day.IsClosed ? line.Counted : _counted.GetValueOrDefault(line.Method);
            // Lifted decimal subtraction, so the result is null whenever counted is null. For
            // example, expected 250 and counted 240 gives -10.
            var difference = counted - line.Expected;

            builder.OpenElement(84, "tr");

            builder.OpenElement(85, "td");
            builder.AddContent(86, L[line.Method.ToString()].Value);
            builder.AddContent(87, " ");
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "mud-text-secondary");
            builder.AddContent(90, "(");
            builder.AddContent(91, line.PaymentCount);
            builder.AddContent(92, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(94, "td");
            builder.AddAttribute(95, "class", "text-end");
            builder.AddContent(96, Money.Format(line.Expected));
            builder.CloseElement();

            builder.OpenElement(98, "td");
            builder.AddAttribute(99, "class", "text-end");
            builder.AddAttribute(100, "style", "min-width: 130px");
            if (day.IsClosed)
            {
                builder.AddContent(101, Money.Format(line.Counted ?? 0));
            }
            else
            {
                builder.OpenComponent<MudNumericField<decimal?>>(102);
                builder.AddComponentParameter(103, "Value", _counted.GetValueOrDefault(line.Method));
                // The lambda captures this iteration's line, so each field writes only its own
                // method key. Because the callback is created with this as receiver, the component
                // re-renders after each change, and the differences and totals follow the input.
                builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? v) => { _counted[line.Method] = v; }));
                builder.AddComponentParameter(105, "Min", (decimal?)0m);
                builder.AddComponentParameter(106, "HideSpinButtons", true);
                builder.AddComponentParameter(107, "Variant", Variant.Outlined);
                builder.AddComponentParameter(108, "Margin", Margin.Dense);
                builder.AddComponentParameter(109, "aria-label", L["Counted"].Value);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Negative differences render as errors and positive ones as warnings. Zero or null
            // adds no class, which leaves the string "text-end ".
            var differenceClass = difference < 0 ? "mud-error-text" : difference > 0 ? "mud-warning-text" : null;
            builder.OpenElement(111, "td");
            builder.AddAttribute(112, "class", "text-end " + differenceClass);
            // Rows with nothing counted show a dash instead of an amount.
            builder.AddContent(113, difference.HasValue ? Money.Format(difference.Value) : "—");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(114, "tr");
        builder.OpenElement(115, "td");
        builder.OpenElement(116, "b");
        builder.AddContent(117, L["Total"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(119, "td");
        builder.AddAttribute(120, "class", "text-end");
        builder.OpenElement(121, "b");
        builder.AddContent(122, Money.Format(day.TotalExpected));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(124, "td");
        builder.AddAttribute(125, "class", "text-end");
        builder.OpenElement(126, "b");
        builder.AddContent(127, Money.Format(TotalCounted));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(129, "td");
        builder.AddAttribute(130, "class", "text-end");
        builder.OpenElement(131, "b");
        // Unlike the per-line cells, the total treats blanks as zero. With 500 expected and
        // nothing typed, this cell shows -500 while each line shows a dash.
        builder.AddContent(132, Money.Format(TotalCounted - day.TotalExpected));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// An empty doctor list shows the no-payments message instead of a table. A null doctor name is
    /// labelled with the NoDoctor string.
    /// </summary>
    private void RenderDoctorsSection(RenderTreeBuilder builder)
    {
        var day = _day!;

        if (day.Doctors.Count == 0)
        {
            builder.OpenComponent<MudText>(173);
            builder.AddComponentParameter(174, "Typo", Typo.body2);
            builder.AddAttribute(175, "ChildContent", (RenderFragment)(content => content.AddContent(176, L["NoPaymentsThisDay"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSimpleTable>(177);
        builder.AddComponentParameter(178, "Dense", true);
        builder.AddAttribute(179, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(180, "tbody");
            foreach (var doctor in day.Doctors)
            {
                table.OpenElement(181, "tr");
                table.OpenElement(182, "td");
                table.AddContent(183, doctor.Name ?? L["NoDoctor"].Value);
                table.CloseElement();
                table.OpenElement(185, "td");
                table.AddAttribute(186, "class", "text-end");
                table.AddContent(187, Money.Format(doctor.Collected));
                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists each payment of the day with time, invoice, method, receiver and amount. The method's
    /// enum name doubles as the localization key, as it does in the methods table.
    /// </summary>
    private void RenderPaymentsSection(RenderTreeBuilder builder)
    {
        var day = _day!;

        if (day.Payments.Count == 0)
        {
            builder.OpenComponent<MudText>(196);
            builder.AddComponentParameter(197, "Typo", Typo.body2);
            builder.AddAttribute(198, "ChildContent", (RenderFragment)(content => content.AddContent(199, L["NoPaymentsThisDay"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSimpleTable>(200);
        builder.AddComponentParameter(201, "Dense", true);
        builder.AddAttribute(202, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(203, "thead");
            table.OpenElement(204, "tr");
            table.OpenElement(205, "th");
            table.AddContent(206, L["Time"].Value);
            table.CloseElement();
            table.OpenElement(208, "th");
            table.AddContent(209, L["Invoice"].Value);
            table.CloseElement();
            table.OpenElement(211, "th");
            table.AddContent(212, L["PaymentMethod"].Value);
            table.CloseElement();
            table.OpenElement(214, "th");
            table.AddContent(215, L["ReceivedBy"].Value);
            table.CloseElement();
            table.OpenElement(217, "th");
            table.AddAttribute(218, "class", "text-end");
            table.AddContent(219, L["Amount"].Value);
            table.CloseElement();
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(221, "tbody");
            foreach (var payment in day.Payments)
            {
                table.OpenElement(222, "tr");
                table.OpenElement(223, "td");
                // The "t" format prints the time only; the date is implied by the selected day.
                table.AddContent(224, payment.PaymentDate.ToString("t"));
                table.CloseElement();
                table.OpenElement(226, "td");
                table.OpenElement(227, "span");
                table.AddAttribute(228, "class", "ds-mono");
                table.AddContent(229, payment.InvoiceNumber);
                table.CloseElement();
                table.CloseElement();
                table.OpenElement(231, "td");
                table.AddContent(232, L[payment.Method.ToString()].Value);
                table.CloseElement();
                table.OpenElement(234, "td");
                table.AddContent(235, payment.ReceivedByUserName);
                table.CloseElement();
                table.OpenElement(237, "td");
                table.AddAttribute(238, "class", "text-end");
                table.AddContent(239, Money.Format(payment.Amount));
                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each history row is clickable and loads that closing's date through the same path as the
    /// date picker. Reopened closings carry a warning pill, and only negative differences are
    /// coloured here.
    /// </summary>
    private void RenderHistorySection(RenderTreeBuilder builder)
    {
        if (_history.Count == 0)
        {
            builder.OpenComponent<MudText>(249);
            builder.AddComponentParameter(250, "Typo", Typo.body2);
            builder.AddAttribute(251, "ChildContent", (RenderFragment)(content => content.AddContent(252, L["NoClosingsYet"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSimpleTable>(253);
        builder.AddComponentParameter(254, "Dense", true);
        builder.AddAttribute(255, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(256, "thead");
            table.OpenElement(257, "tr");
            table.OpenElement(258, "th");
            table.AddContent(259, L["Date"].Value);
            table.CloseElement();
            table.OpenElement(261, "th");
            table.AddAttribute(262, "class", "text-end");
            table.AddContent(263, L["Expected"].Value);
            table.CloseElement();
            table.OpenElement(265, "th");
            table.AddAttribute(266, "class", "text-end");
            table.AddContent(267, L["Counted"].Value);
            table.CloseElement();
            table.OpenElement(269, "th");
            table.AddAttribute(270, "class", "text-end");
            table.AddContent(271, L["Difference"].Value);
            table.CloseElement();
            table.OpenElement(273, "th");
            table.AddContent(274, L["ClosedBy"].Value);
            table.CloseElement();
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(276, "tbody");
            foreach (var closing in _history)
            {
                table.OpenElement(277, "tr");
                table.AddAttribute(278, "style", "cursor: pointer");
                // Each row's handler captures its own closing, so clicking a row loads that row's
                // date.
                table.AddAttribute(279, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OnDateChanged(closing.Date))));

                table.OpenElement(280, "td");
                table.AddContent(281, closing.Date.ToString("d"));
                if (closing.Reopened)
                {
                    table.OpenComponent<StatusPill>(282);
                    table.AddComponentParameter(283, "Tone", StatusTone.Warning);
                    table.AddComponentParameter(284, "Label", L["DayReopened"].Value);
                    table.CloseComponent();
                }
                table.CloseElement();

                table.OpenElement(286, "td");
                table.AddAttribute(287, "class", "text-end");
                table.AddContent(288, Money.Format(closing.Expected));
                table.CloseElement();
                table.OpenElement(290, "td");
                table.AddAttribute(291, "class", "text-end");
                table.AddContent(292, Money.Format(closing.Counted));
                table.CloseElement();
                table.OpenElement(294, "td");
                // A non-negative difference adds no class, which leaves "text-end ".
                table.AddAttribute(295, "class", "text-end " + (closing.Difference < 0 ? "mud-error-text" : null));
                table.AddContent(296, Money.Format(closing.Difference));
                table.CloseElement();
                table.OpenElement(298, "td");
                table.AddContent(299, closing.ClosedByName);
                table.CloseElement();

                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// First load for today's date, since _date starts as DateTime.Today.
    /// </summary>
    protected override async Task OnInitializedAsync() => await LoadAsync();

    private async Task OnDateChanged(DateTime? date)
    {
        // A cleared picker yields null, which falls back to today before reloading.
        _date = date ?? DateTime.Today;
        await LoadAsync();
    }

    /// <summary>
    /// Read on each access, so every service call uses the branch selected at that moment. It is
    /// null when no BranchSelection is registered or it reports none.
    /// </summary>
    private Guid? BranchId => Services.GetService<BranchSelection>()?.SelectedBranchId;

    /// <summary>
    /// The day is fetched first, then the history. An invalid result still has its Response
    /// assigned, so a null response leaves the skeleton showing under the error snackbar. Resetting
    /// _counted and _notes means switching date or branch throws away unsaved input.
    /// </summary>
    private async Task LoadAsync()
    {
        _isLoading = true;
        // Time of day is stripped, so the service always receives midnight of the chosen date.
        var day = (_date ?? DateTime.Today).Date;
        var result = await ClosingService.GetDayAsync(day, BranchId);
        if (!result.Valid)
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        _day = result.Response;
        _counted = new Dictionary<PaymentMethod, decimal?>();
        _notes = null;

        // The history window is always the 30 days ending today, whatever date is selected. A null
        // response becomes an empty list, and the section then shows the no-closings message.
        var history = await ClosingService.GetClosingsAsync(DateTime.Today.AddDays(-30), DateTime.Today, BranchId);
        _history = history.Response ?? [];
        _isLoading = false;
    }

    /// <summary>
    /// Builds the save request from the typed counts, skipping null entries rather than sending
    /// zero: {Cash: 120, Card: null} is sent as {Cash: 120}. On failure it returns before
    /// reloading, so the typed values stay in place for another try. The finally block clears
    /// _saving on every path.
    /// </summary>
    private async Task Close()
    {
        if (_day is null)
            return;

        _saving = true;
        try
        {
            var result = await ClosingService.CloseDayAsync(new CashClosingSaveDto
            {
                BranchId = BranchId,
                Date = _day.Date,
                Counted = _counted
                    .Where(c => c.Value.HasValue)
                    .ToDictionary(c => c.Key, c => c.Value!.Value),
                Notes = _notes,
            }, Session.CurrentUser?.Id);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }
            Snackbar.Add(L["DayClosed"], Severity.Success);
            // Reloading re-fetches the now-closed day, which switches the section to read-only and
            // clears the typed counts.
            await LoadAsync();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Administrator-only from the UI, since the button is rendered only for that role. On success
    /// it reloads without a snackbar, and the day returns to its editable state with empty counts.
    /// </summary>
    private async Task Reopen()
    {
        if (_day is null)
            return;

        _saving = true;
        try
        {
            var result = await ClosingService.ReopenDayAsync(_day.Date, BranchId, Session.CurrentUser?.Id);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }
            await LoadAsync();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// JS interop resolves "print" on the window, which opens the browser's print dialog for the
    /// current page.
    /// </summary>
    private async Task Print() => await JS.InvokeVoidAsync("print");
}
