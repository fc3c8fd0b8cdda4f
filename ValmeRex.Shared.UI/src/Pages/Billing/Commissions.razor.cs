/*
 * Shows a doctor-commission report for a date range, with an admin-only settings area for default
 * rates and per-service rules. The page builds its whole render tree in code, and every Render
 * method only reads fields. OnInitializedAsync loads the report, then the settings for
 * administrators. Period pickers and shortcut buttons route through OnPeriodChanged into
 * LoadReportAsync. Each settings edit calls the commission service and then reloads the settings
 * lists, the report, or both. Shared state is the period bounds, the current report, the loading
 * flag, the set of expanded doctor rows and the draft fields of the add-rule form.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Pages.Billing;

/// <summary>
/// The doctor-commission report: for a period, what was collected,
/// how much of it is each doctor's commission, which lab costs are
/// netted out, and the settings behind the numbers.
/// Settings are administrator-only — the page hides them from
/// everyone else.
/// </summary>
[Authorize]
[Authorize]
[Route("/commissions")]
public class Commissions : ComponentBase
{
    /// <summary>
    /// Markup passed as the EmptyState icon when the chosen period has no doctors.
    /// </summary>
    private const string PercentIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M7.5,4C5.57,4,4,5.57,4,7.5S5.57,11,7.5,11S11,9.43,11,7.5S9.43,4,7.5,4z M7.5,9C6.67,9,6,8.33,6,7.5S6.67,6,7.5,6 S9,6.67,9,7.5S8.33,9,7.5,9z M16.5,13c-1.93,0-3.5,1.57-3.5,3.5s1.57,3.5,3.5,3.5s3.5-1.57,3.5-3.5S18.43,13,16.5,13z M16.5,18 c-0.83,0-1.5-0.67-1.5-1.5s0.67-1.5,1.5-1.5s1.5,0.67,1.5,1.5S17.33,18,16.5,18z M5.41,20L4,18.59L18.59,4L20,5.41L5.41,20z\"/></g></g></g>";

    /// <summary>
    /// The framework sets these before OnInitializedAsync runs; the null! initialisers only quiet
    /// nullable warnings.
    /// </summary>
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IMedicalServicesService MedicalServices { get; set; } = null!;
    [Inject] private ICommissionService CommissionService { get; set; } = null!;

    /// <summary>
    /// The default period runs from midnight on day 1 of the current month to today. On the 17th of
    /// a month, for example, it covers the 1st to the 17th.
    /// </summary>
    private DateTime? _from = MonthStart(DateTime.Today);
    private DateTime? _to = DateTime.Today;
    /// <summary>
    /// Stays null until the first load returns, and becomes null again whenever the service result
    /// carries no Response. BuildRenderTree keeps showing the skeleton while it is null.
    /// </summary>
    private CommissionReportDto? _report;
    /// <summary>
    /// Holds the EmployeeIds whose detail rows are open. Because it is keyed by id rather than by
    /// row position, open rows stay open across report reloads.
    /// </summary>
    private readonly HashSet<Guid> _expanded = new();

    /// <summary>
    /// These three lists are filled only by LoadSettingsAsync, which runs only for administrators.
    /// For everyone else they stay empty.
    /// </summary>
    private List<CommissionClinicianDto> _clinicians = new();
    private List<CommissionRuleDto> _rules = new();
    private List<MedicalServiceDto> _services = new();
    /// <summary>
    /// Draft values for the add-rule form, bound directly to its two selects and its number field.
    /// Nothing reaches the server until Add is clicked.
    /// </summary>
    private Guid? _ruleEmployee;
    private Guid? _ruleService;
    private decimal? _rulePercent;
    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync finishes, shows the
    /// skeleton instead of an empty report.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// False when there is no current user. This flag decides both whether settings are loaded and
    /// whether they are rendered.
    /// </summary>
    private bool IsAdministrator =>
        Session.CurrentUser?.Roles.Contains("Administrator") ?? false;

    /// <summary>
    /// Keeps the year and month, sets the day to 1 and drops the time of day. Any date in a month
    /// therefore maps to midnight on that month's first day.
    /// </summary>
    private static DateTime MonthStart(DateTime date) => new(date.Year, date.Month, 1);

    /// <summary>
    /// The header and period picker render before the loading check, so the period can be changed
    /// while a report is still loading. The rest follows in a fixed order: totals, then either the
    /// empty state or the doctor table, then settings for administrators.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderHeader(builder);
        RenderPeriodPicker(builder);

        // A failed load leaves _report null, so the skeleton stays in place and the error reaches
        // the user only through the snackbar.
        if (_isLoading || _report is null)
        {
            builder.OpenComponent<SkeletonLoader>(60);
            builder.AddComponentParameter(61, "Rows", 5);
            builder.CloseComponent();
            return;
        }

        RenderTotals(builder, _report);

        if (_report.Doctors.Count == 0)
            RenderEmpty(builder);
        else
            RenderDoctors(builder, _report);

        if (IsAdministrator)
            RenderSettings(builder);
    }

    /// <summary>
    /// Wraps a string as a RenderFragment so it can be passed as ChildContent. Localized strings
    /// reach it through their implicit string conversion.
    /// </summary>
    private static RenderFragment Text(string text) => content => content.AddContent(0, text);

    /// <summary>
    /// Emits one element with optional text. A null cssClass omits the class attribute, and null
    /// text gives an empty cell. The doctor table uses it for the blank cells that keep every row
    /// at five columns.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string tag, string? cssClass, string? text)
    {
        builder.OpenElement(0, tag);
        if (cssClass is not null)
            builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the page header. Its Actions slot holds the Print button.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["Commissions"]);
        builder.AddComponentParameter(2, "Subtitle", (string)L["CommissionsSubtitle"]);
        builder.AddComponentParameter(3, "Eyebrow", (string)L["Billing"]);
        builder.AddAttribute(4, "Actions", (RenderFragment)(actions =>
        {
            // Returning here leaves the Actions slot empty. No Print button appears in hybrid mode
            // or before a report exists.
            if (HostMode.IsHybrid || _report is null)
                return;

            actions.OpenComponent<MudButton>(5);
            actions.AddComponentParameter(6, "Variant", Variant.Outlined);
            actions.AddComponentParameter(7, "StartIcon", Icons.Material.Filled.Print);
            actions.AddComponentParameter(8, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Print));
            actions.AddAttribute(9, "ChildContent", Text(L["Print"]));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The period controls render inside a paper marked no-print. Every control ends in
    /// OnPeriodChanged, so a reload always follows.
    /// </summary>
    private void RenderPeriodPicker(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(20);
        builder.AddComponentParameter(21, "Class", "pa-3 mb-3 no-print");
        builder.AddComponentParameter(22, "Outlined", true);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(24);
            paper.AddComponentParameter(25, "Row", true);
            paper.AddComponentParameter(26, "Spacing", 3);
            paper.AddComponentParameter(27, "AlignItems", (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(28, "Wrap", (Wrap?)Wrap.Wrap);
            paper.AddAttribute(29, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudDatePicker>(30);
                row.AddComponentParameter(31, "Date", _from);
                // The lambda reads _to when the date changes, not when the picker rendered, so it
                // always pairs the new From with the current To.
                row.AddComponentParameter(32, "DateChanged",
                    EventCallback.Factory.Create<DateTime?>(this, d => OnPeriodChanged(d, _to)));
                row.AddComponentParameter(33, "Label", (string)L["From"]);
                row.AddComponentParameter(34, "Variant", Variant.Outlined);
                row.AddComponentParameter(35, "Margin", Margin.Dense);
                row.AddComponentParameter(36, "Style", "max-width: 180px");
                row.CloseComponent();

                row.OpenComponent<MudDatePicker>(37);
                row.AddComponentParameter(38, "Date", _to);
                // Mirrors the From picker: the new To is paired with whatever _from holds when the
                // change fires.
                row.AddComponentParameter(39, "DateChanged",
                    EventCallback.Factory.Create<DateTime?>(this, d => OnPeriodChanged(_from, d)));
                row.AddComponentParameter(40, "Label", (string)L["To"]);
                row.AddComponentParameter(41, "Variant", Variant.Outlined);
                row.AddComponentParameter(42, "Margin", Margin.Dense);
                row.AddComponentParameter(43, "Style", "max-width: 180px");
                row.CloseComponent();

                row.OpenComponent<MudButton>(44);
                row.AddComponentParameter(45, "Variant", Variant.Text);
                // Resets to the same range the fields start with, from day 1 of this month to
                // today.
                row.AddComponentParameter(46, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => OnPeriodChanged(MonthStart(DateTime.Today), DateTime.Today)));
                row.AddAttribute(47, "ChildContent", Text(L["ThisMonth"]));
                row.CloseComponent();

                row.OpenComponent<MudButton>(48);
                row.AddComponentParameter(49, "Variant", Variant.Text);
                row.AddComponentParameter(50, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, LastMonth));
                row.AddAttribute(51, "ChildContent", Text(L["LastMonth"]));
                row.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a print-only title with the report's own From and To in the current culture's short
    /// date format, followed by two metric cards. The cards take half the width on extra-small
    /// screens and a quarter from md up.
    /// </summary>
    private void RenderTotals(RenderTreeBuilder builder, CommissionReportDto report)
    {
        builder.OpenComponent<MudText>(70);
        builder.AddComponentParameter(71, "Typo", Typo.h6);
        builder.AddComponentParameter(72, "Class", "mb-2 print-only");
        builder.AddAttribute(73, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(74, (string)L["Commissions"]);
            title.AddContent(75, " — ");
            title.AddContent(76, report.From.ToString("d"));
            title.AddContent(77, " – ");
            title.AddContent(78, report.To.ToString("d"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(79);
        builder.AddComponentParameter(80, "Spacing", 3);
        builder.AddComponentParameter(81, "Class", "mb-3");
        builder.AddAttribute(82, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(83);
            grid.AddComponentParameter(84, "xs", 6);
            grid.AddComponentParameter(85, "md", 3);
            grid.AddAttribute(86, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MetricCard>(87);
                item.AddComponentParameter(88, "Label", (string)L["Collected"]);
                item.AddComponentParameter(89, "Value", Money.Format(report.TotalCollected));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(90);
            grid.AddComponentParameter(91, "xs", 6);
            grid.AddComponentParameter(92, "md", 3);
            grid.AddAttribute(93, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MetricCard>(94);
                item.AddComponentParameter(95, "Label", (string)L["Commission"]);
                item.AddComponentParameter(96, "Value", Money.Format(report.TotalCommission));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderEmpty(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EmptyState>(100);
        builder.AddComponentParameter(101, "Icon", PercentIcon);
        builder.AddComponentParameter(102, "Title", (string)L["NoCommissionsInPeriod"]);
        builder.AddComponentParameter(103, "Subtitle", (string)L["NoCommissionsHint"]);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a five-column table. Each doctor gets a summary row and, when expanded, a second row
    /// whose single cell spans all five columns and holds a nested line table. After the doctors
    /// comes an optional row for money collected without a doctor.
    /// </summary>
    private void RenderDoctors(RenderTreeBuilder builder, CommissionReportDto report)
    {
        builder.OpenComponent<MudSimpleTable>(110);
        builder.AddComponentParameter(111, "Dense", true);
        builder.AddComponentParameter(112, "Class", "mb-3");
        builder.AddAttribute(113, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(114, "thead");
            table.OpenElement(115, "tr");
            // The fifth header cell is left blank and sits above the expand buttons.
            AddCell(table, "th", null, L["Doctor"]);
            AddCell(table, "th", "text-end", L["Collected"]);
            AddCell(table, "th", "text-end", L["LabFees"]);
            AddCell(table, "th", "text-end", L["Commission"]);
            AddCell(table, "th", "no-print", null);
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(116, "tbody");
            foreach (var doctor in report.Doctors)
            {
                // Computed once per doctor so the icon and the detail row below it always agree.
                var expanded = _expanded.Contains(doctor.EmployeeId);

                table.OpenElement(117, "tr");
                table.OpenElement(118, "td");
                table.OpenElement(119, "b");
                table.AddContent(120, doctor.Name);
                table.CloseElement();
                // The default rate appears only when the doctor has one. The 0.## format drops
                // trailing zeros, so 10 shows as (10%), 12.5 as (12.5%) and 33.333 as (33.33%).
                if (doctor.DefaultPercent is decimal percent)
                {
                    table.OpenElement(121, "span");
                    table.AddAttribute(122, "class", "mud-text-secondary");
                    table.AddContent(123, "(" + percent.ToString("0.##") + "%)");
                    table.CloseElement();
                }
                table.CloseElement();

                AddCell(table, "td", "text-end", Money.Format(doctor.Collected));
                AddCell(table, "td", "text-end",
                    doctor.LabFees == 0 ? "" : Money.Format(doctor.LabFees));

                table.OpenElement(124, "td");
                table.AddAttribute(125, "class", "text-end");
                table.OpenElement(126, "b");
                table.AddContent(127, Money.Format(doctor.Commission));
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(128, "td");
                table.AddAttribute(129, "class", "text-end no-print");
                table.OpenComponent<MudIconButton>(130);
                table.AddComponentParameter(131, "Size", Size.Small);
                table.AddComponentParameter(132, "Icon",
                    expanded ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
                table.AddComponentParameter(133, "aria-label", L["Details"]);
                table.AddComponentParameter(134, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(doctor.EmployeeId)));
                table.CloseComponent();
                table.CloseElement();
                table.CloseElement();

                if (expanded)
                {
                    table.OpenElement(135, "tr");
                    table.OpenElement(136, "td");
                    // Five matches the header column count, so the nested table spans the full
                    // width.
                    table.AddAttribute(137, "colspan", "5");
                    table.OpenComponent<MudSimpleTable>(138);
                    table.AddComponentParameter(139, "Dense", true);
                    table.AddAttribute(140, "ChildContent",
                        (RenderFragment)(lines => RenderLines(lines, doctor)));
                    table.CloseComponent();
                    table.CloseElement();
                    table.CloseElement();
                }
            }

            // Shown for any nonzero amount, negative included. The last three cells stay blank so
            // the row still has five columns.
            if (report.UnassignedCollected != 0)
            {
                table.OpenElement(141, "tr");
                AddCell(table, "td", "mud-text-secondary", L["NoDoctor"]);
                AddCell(table, "td", "text-end", Money.Format(report.UnassignedCollected));
                AddCell(table, "td", null, null);
                AddCell(table, "td", null, null);
                AddCell(table, "td", "no-print", null);
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes only a tbody with seven cells per line: payment date, invoice number in a monospace
    /// span, patient, tooth and description, collected, percent and commission.
    /// </summary>
    private void RenderLines(RenderTreeBuilder builder, CommissionDoctorDto doctor)
    {
        builder.OpenElement(0, "tbody");
        foreach (var line in doctor.Lines)
        {
            builder.OpenElement(1, "tr");
            AddCell(builder, "td", null, line.PaymentDate.ToString("d"));

            builder.OpenElement(2, "td");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "ds-mono");
            builder.AddContent(5, line.InvoiceNumber);
            builder.CloseElement();
            builder.CloseElement();

            AddCell(builder, "td", null, line.PatientName);
            AddCell(builder, "td", null,
                (line.ToothNumber is int tooth ? $"#{tooth} " : "") + line.Description);
            AddCell(builder, "td", "text-end", Money.Format(line.Collected));
            // Uses the same 0.## format as the doctor's default rate, so 15.00 shows as 15%.
            AddCell(builder, "td", "text-end", line.Percent.ToString("0.##") + "%");
            AddCell(builder, "td", "text-end", Money.Format(line.Commission));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Places the two settings sections side by side from md up, with widths 5 and 7 that sum to
    /// the 12-column grid. On extra-small screens each takes all 12 columns and they stack.
    /// </summary>
    private void RenderSettings(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(200);
        builder.AddComponentParameter(201, "Spacing", 3);
        builder.AddComponentParameter(202, "Class", "no-print");
        builder.AddAttribute(203, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(204);
            grid.AddComponentParameter(205, "xs", 12);
            grid.AddComponentParameter(206, "md", 5);
            grid.AddAttribute(207, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Section>(208);
                item.AddComponentParameter(209, "Title", (string)L["CommissionRates"]);
                item.AddComponentParameter(210, "Description", (string)L["CommissionRatesHint"]);
                // A method group converts straight to RenderFragment, so the section renders
                // RenderDefaultRates with its own builder.
                item.AddAttribute(211, "ChildContent", (RenderFragment)RenderDefaultRates);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(212);
            grid.AddComponentParameter(213, "xs", 12);
            grid.AddComponentParameter(214, "md", 7);
            grid.AddAttribute(215, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Section>(216);
                item.AddComponentParameter(217, "Title", (string)L["ServiceCommissionRules"]);
                item.AddComponentParameter(218, "Description", (string)L["ServiceCommissionRulesHint"]);
                item.AddAttribute(219, "ChildContent", (RenderFragment)RenderServiceRules);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a short message when there are no clinicians. Otherwise it renders one row per
    /// clinician: the name plus a 0 to 100 percent field bound to that clinician's
    /// CommissionPercent.
    /// </summary>
    private void RenderDefaultRates(RenderTreeBuilder builder)
    {
        if (_clinicians.Count == 0)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddAttribute(2, "ChildContent", Text(L["NoCliniciansYet"]));
            builder.CloseComponent();
        }

        foreach (var clinician in _clinicians)
        {
            builder.OpenComponent<MudStack>(3);
            builder.AddComponentParameter(4, "Row", true);
            builder.AddComponentParameter(5, "AlignItems", (AlignItems?)AlignItems.Center);
            builder.AddComponentParameter(6, "Spacing", 2);
            builder.AddComponentParameter(7, "Class", "mb-1");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudText>(9);
                row.AddComponentParameter(10, "Style", "flex: 1");
                row.AddAttribute(11, "ChildContent", Text(clinician.Name));
                row.CloseComponent();

                row.OpenComponent<MudNumericField<decimal?>>(12);
                row.AddComponentParameter(13, "Value", clinician.CommissionPercent);
                row.AddComponentParameter(14, "ValueChanged",
                    EventCallback.Factory.Create<decimal?>(this, v => SetDefault(clinician, v)));
                // With a 600 ms debounce, typing "12.5" produces a single save after the user
                // pauses rather than one save per keystroke.
                row.AddComponentParameter(15, "DebounceInterval", 600d);
                row.AddComponentParameter(16, "Min", (decimal?)0m);
                row.AddComponentParameter(17, "Max", (decimal?)100m);
                row.AddComponentParameter(18, "HideSpinButtons", true);
                row.AddComponentParameter(19, "Adornment", Adornment.End);
                row.AddComponentParameter(20, "AdornmentText", "%");
                row.AddComponentParameter(21, "Variant", Variant.Outlined);
                row.AddComponentParameter(22, "Margin", Margin.Dense);
                row.AddComponentParameter(23, "Style", "max-width: 120px");
                row.AddComponentParameter(24, "aria-label", L["Commission"]);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders the add-rule form above the list of existing rules. The form's selects draw their
    /// options from _clinicians and _services.
    /// </summary>
    private void RenderServiceRules(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 2);
        builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(4, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddComponentParameter(5, "Class", "mb-2");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudSelect<Guid?>>(7);
            row.AddComponentParameter(8, "Label", (string)L["Doctor"]);
            row.AddComponentParameter(9, "Variant", Variant.Outlined);
            row.AddComponentParameter(10, "Margin", Margin.Dense);
            row.AddComponentParameter(11, "Style", "min-width: 160px");
            row.AddComponentParameter(12, "Value", _ruleEmployee);
            row.AddComponentParameter(13, "ValueChanged",
                EventCallback.Factory.Create<Guid?>(this, v => _ruleEmployee = v));
            row.AddAttribute(14, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var clinician in _clinicians)
                {
                    options.OpenComponent<MudSelectItem<Guid?>>(15);
                    options.AddComponentParameter(16, "Value", (Guid?)clinician.EmployeeId);
                    options.AddAttribute(17, "ChildContent", Text(clinician.Name));
                    options.CloseComponent();
                }
            }));
            row.CloseComponent();

            row.OpenComponent<MudSelect<Guid?>>(18);
            row.AddComponentParameter(19, "Label", (string)L["Service"]);
            row.AddComponentParameter(20, "Variant", Variant.Outlined);
            row.AddComponentParameter(21, "Margin", Margin.Dense);
            row.AddComponentParameter(22, "Style", "min-width: 200px");
            row.AddComponentParameter(23, "Value", _ruleService);
            row.AddComponentParameter(24, "ValueChanged",
                EventCallback.Factory.Create<Guid?>(this, v => _ruleService = v));
            row.AddAttribute(25, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var service in _services)
                {
                    options.OpenComponent<MudSelectItem<Guid?>>(26);
                    options.AddComponentParameter(27, "Value", (Guid?)service.Id);
                    options.AddAttribute(28, "ChildContent",
                        Text(LocalizerExtensions.Lookup(L, service.Name)));
                    options.CloseComponent();
                }
            }));
            row.CloseComponent();

            row.OpenComponent<MudNumericField<decimal?>>(29);
            row.AddComponentParameter(30, "Label", "%");
            row.AddComponentParameter(31, "Min", (decimal?)0m);
            row.AddComponentParameter(32, "Max", (decimal?)100m);
            row.AddComponentParameter(33, "HideSpinButtons", true);
            row.AddComponentParameter(34, "Variant", Variant.Outlined);
            row.AddComponentParameter(35, "Margin", Margin.Dense);
            row.AddComponentParameter(36, "Style", "max-width: 100px");
            row.AddComponentParameter(37, "Value", _rulePercent);
            row.AddComponentParameter(38, "ValueChanged",
                EventCallback.Factory.Create<decimal?>(this, v => _rulePercent = v));
            row.CloseComponent();

            row.OpenComponent<MudButton>(39);
            row.AddComponentParameter(40, "Variant", Variant.Filled);
            row.AddComponentParameter(41, "Color", Color.Primary);
            // This condition is what SaveRule relies on when it unwraps all three draft values
            // with !.
            row.AddComponentParameter(42, "Disabled",
                _ruleEmployee is null || _ruleService is null || _rulePercent is null);
            row.AddComponentParameter(43, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, SaveRule));
            row.AddAttribute(44, "ChildContent", Text(L["Add"]));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSimpleTable>(45);
        builder.AddComponentParameter(46, "Dense", true);
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(48, "tbody");
            // One row per saved rule: doctor, service, percent and a delete button.
            foreach (var rule in _rules)
            {
                table.OpenElement(49, "tr");
                AddCell(table, "td", null, rule.EmployeeName);
                // A null ServiceName is passed to Lookup as an empty string.
                AddCell(table, "td", null, LocalizerExtensions.Lookup(L, rule.ServiceName ?? ""));
                AddCell(table, "td", "text-end", rule.Percent.ToString("0.##") + "%");

                table.OpenElement(50, "td");
                table.AddAttribute(51, "class", "text-end");
                table.OpenComponent<MudIconButton>(52);
                table.AddComponentParameter(53, "Size", Size.Small);
                table.AddComponentParameter(54, "Icon", Icons.Material.Filled.Delete);
                table.AddComponentParameter(55, "Color", Color.Error);
                table.AddComponentParameter(56, "aria-label", L["Delete"]);
                table.AddComponentParameter(57, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteRule(rule)));
                table.CloseComponent();
                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads the report first, then the settings for administrators. Non-administrators never call
    /// the settings endpoints.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadReportAsync();
        if (IsAdministrator)
            await LoadSettingsAsync();
    }

    /// <summary>
    /// A cleared picker sends null, which falls back to the default bound. Clearing From, for
    /// example, gives day 1 of the current month. The report then reloads for the new range.
    /// </summary>
    private async Task OnPeriodChanged(DateTime? from, DateTime? to)
    {
        _from = from ?? MonthStart(DateTime.Today);
        _to = to ?? DateTime.Today;
        await LoadReportAsync();
    }

    /// <summary>
    /// First is day 1 of the previous month, and the end is the day before day 1 of the current
    /// month. Month lengths of 28 to 31 days therefore come out right, and on a January date
    /// DateTime rolls back to December of the prior year.
    /// </summary>
    private Task LastMonth()
    {
        var first = MonthStart(DateTime.Today).AddMonths(-1);
        return OnPeriodChanged(first,
            first.AddMonths(1).AddDays(-1));
    }

    /// <summary>
    /// Sets the loading flag before awaiting. When called from an event, the component re-renders
    /// at that await, so the skeleton appears during the fetch.
    /// </summary>
    private async Task LoadReportAsync()
    {
        _isLoading = true;
        // Both bounds are non-null here: they start set, and OnPeriodChanged substitutes defaults
        // for null.
        var result = await CommissionService.GetReportAsync(_from!.Value, _to!.Value);
        if (!result.Valid)
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        // Response is assigned even when the result is invalid. An error therefore replaces the
        // previous report, often with null.
        _report = result.Response;
        _isLoading = false;
    }

    /// <summary>
    /// Runs three service calls one after another. A null Response becomes an empty list, so the
    /// settings area still renders.
    /// </summary>
    private async Task LoadSettingsAsync()
    {
        var clinicians = await CommissionService.GetCliniciansAsync();
        _clinicians = clinicians.Response ?? new List<CommissionClinicianDto>();

        var rules = await CommissionService.GetRulesAsync();
        _rules = rules.Response ?? new List<CommissionRuleDto>();

        var services = await MedicalServices.GetActiveServicesAsync();
        // Sorts by the raw Name, not by the looked-up display text shown in the select.
        _services = services.Response?.OrderBy(s => s.Name).ToList() ?? new();
    }

    private void Toggle(Guid employeeId)
    {
        // Remove returns false when the id is absent, and only then is it added. A single call
        // therefore flips the row's state.
        if (!_expanded.Remove(employeeId))
            _expanded.Add(employeeId);
    }

    /// <summary>
    /// Writes the new value into the clinician DTO before the call, so the field keeps showing it
    /// during the save. A null percent comes from a cleared field and is sent as is. On failure the
    /// error shows and the report is not reloaded.
    /// </summary>
    private async Task SetDefault(CommissionClinicianDto clinician, decimal? percent)
    {
        clinician.CommissionPercent = percent;
        var result = await CommissionService.SetDefaultPercentAsync(
            clinician.EmployeeId, percent);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        // Rates move everything — re-read rather than patch locally.
        await LoadReportAsync();
    }

    /// <summary>
    /// Runs only when all three draft values are set, which the Add button's Disabled check
    /// enforces.
    /// </summary>
    private async Task SaveRule()
    {
        var result = await CommissionService.SaveRuleAsync(new CommissionRuleDto
        {
            EmployeeId = _ruleEmployee!.Value,
            MedicalServiceId = _ruleService!.Value,
            Percent = _rulePercent!.Value,
        });
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        // Clears the service and percent but leaves the doctor selected, ready for the next rule.
        _ruleService = null;
        _rulePercent = null;
        // A new rule changes both the rule list and the computed commissions, so both reload in
        // that order.
        await LoadSettingsAsync();
        await LoadReportAsync();
    }

    /// <summary>
    /// Asks for confirmation first, naming the service or, when that is null, the doctor. If the
    /// user cancels, no service call is made.
    /// </summary>
    private async Task DeleteRule(CommissionRuleDto rule)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L,
                rule.ServiceName ?? rule.EmployeeName))
            return;

        var result = await CommissionService.DeleteRuleAsync(rule.Id!.Value);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        // As after saving a rule, the settings reload first, then the report.
        await LoadSettingsAsync();
        await LoadReportAsync();
    }

    /// <summary>
    /// A native print dialog. The report is meant on paper too — a
    /// doctor wants his own statement, not a screenshot of a browser
    /// window chrome.
    /// </summary>
    private async Task Print() => await JS.InvokeVoidAsync("print");
}
