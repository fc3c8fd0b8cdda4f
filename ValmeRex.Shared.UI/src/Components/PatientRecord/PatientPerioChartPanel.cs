/*
 * Builds, in code rather than markup, a panel for viewing and editing a patient's periodontal
 * exams: a row of chips (one per stored exam), an editor for the open exam, and save, delete and
 * print actions. On first render it works out whether the host is offline and, if not, loads
 * active employees as examiner choices. Each time PatientId changes it reloads the exam summaries
 * and opens the first one. Every service call goes through Gate.RunAsync. The open exam lives in
 * _exam, its per-tooth rows in _teeth, and the next-older visit's rows in _previous. Save copies
 * the edited date and teeth back into _exam before sending it, then reloads the list and reopens
 * the exam.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Dental;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Shared.UI.Services;
namespace ValmeRex.Shared.UI.Components.PatientRecord;
public class PatientPerioChartPanel : ComponentBase
{
    /// <summary>
    /// These markup constants are passed unchanged as the Icon or StartIcon parameter of the alert,
    /// the buttons and the empty state.
    /// </summary>
    const string CloudOffIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4c-1.48 0-2.85.43-4.01 1.17l1.46 1.46C10.21 6.23 11.08 6 12 6c3.04 0 5.5 2.46 5.5 5.5v.5H19c1.66 0 3 1.34 3 3 0 1.13-.64 2.11-1.56 2.62l1.45 1.45C23.16 18.16 24 16.68 24 15c0-2.64-2.05-4.78-4.65-4.96zM3 5.27l2.75 2.74C2.56 8.15 0 10.77 0 14c0 3.31 2.69 6 6 6h11.73l2 2L21 20.73 4.27 4 3 5.27zM7.73 10l8 8H6c-2.21 0-4-1.79-4-4s1.79-4 4-4h1.73z\"/>";
    const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    const string RulerIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M21 6H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h18c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 10H3V8h2v4h2V8h2v4h2V8h2v4h2V8h2v4h2V8h2v8z\"/>";

    /// <summary>
    /// Services is used only for an optional GetService lookup of IClientConnectivity. If that
    /// service is not registered, the lookup returns null and the host does not count as offline.
    /// </summary>
    [Inject]private IServiceProvider Services { get; set; }=default!;[Inject]private CircuitDataGate Gate { get;
        set; }=default!;[Inject]private HostMode HostMode { get; set; }=default!;[Inject]private IStringLocalizer<AppStrings> L { get; set; }=default!;[Inject]private IJSRuntime JS { get; set; }=default!;[Inject]private IDialogService DialogService { get;
        set; }=default!;[Inject]private ISnackbar Snackbar { get; set; }=default!;[Inject]private IEmployeeService EmployeeService { get; set; }=default!;[Inject]private IPerioChartService PerioService { get; set; }=default!;[Parameter][EditorRequired]
    public Guid PatientId { get; set; }

    /// <summary>
    /// Only read for the name in the heading rendered above the chart.
    /// </summary>
    [Parameter] public PatientDto? Patient { get; set; }
    /// <summary>
    /// Summaries behind the chips. Their order matters: OpenExam takes index + 1 as the older
    /// visit, and NewExam and Delete take index 0.
    /// </summary>
    List<PerioSummaryDto> _exams = [];
    List<EmployeeDto> _doctors = [];
    /// <summary>
    /// PatientId whose exams were last loaded. OnParametersSetAsync compares against it so that a
    /// re-render with the same patient does not refetch.
    /// </summary>
    Guid _loadedFor;
    bool _offline;
    string? _error;
    PerioExamDto? _exam;
    DateTime? _examDate;
    /// <summary>
    /// Editable rows keyed by ToothNumber. PerioGrid receives this same instance and changes it in
    /// place. Rows without data may be present, so Summary and Save filter on HasData.
    /// </summary>
    Dictionary<string, PerioToothDto> _teeth = [];
    /// <summary>
    /// Teeth of the visit shown as the previous-value overlay. It is null when there is no older
    /// exam or when the fetch returned no response.
    /// </summary>
    Dictionary<string, PerioToothDto>? _previous;
    /// <summary>
    /// True while a save or delete is in flight; it disables both action buttons.
    /// </summary>
    bool _saving;
    /// <summary>
    /// Recomputed on every access from the live _teeth, so the statistics follow grid edits before
    /// any save. An unsaved exam falls back to Guid.Empty as its id, and a cleared date falls back
    /// to today.
    /// </summary>
    PerioSummaryDto? Summary => _exam is null
        ? null
        : PerioSummaryDto.From(
            _exam.Id ?? Guid.Empty,
            _examDate ?? DateTime.Today,
            null,
            [.. _teeth.Values.Where(t => t.HasData)]);

    /// <summary>
    /// Each render takes one of three exclusive branches. Offline shows only an alert, and an error
    /// shows only its message. Otherwise it draws the heading and the chip row, then either the
    /// editor for an open exam or, when no exams exist, the empty state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_offline)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Icon", CloudOffIcon);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, L["ConnectionRequiredMessage"].Value)));
            builder.CloseComponent();
            return;
        }
        if (_error is not null)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddComponentParameter(7, "Dense", true);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(9, _error)));
            builder.CloseComponent();
            return;
        }

        // Heading carrying the patient name and the open exam's stored date. The "d" format is the
        // current culture's short date.
        builder.OpenComponent<MudText>(10);
        builder.AddComponentParameter(11, "Typo", Typo.h6);
        builder.AddComponentParameter(12, "Class", "print-only");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(14, Patient?.Name);
            b.AddMarkupContent(15, " · ");
            b.AddContent(16, _exam?.ExamDate.ToString("d"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(17);
        builder.AddComponentParameter(18, "Row", true);
        builder.AddComponentParameter(19, "Spacing", 2);
        builder.AddComponentParameter(20, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(21, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddComponentParameter(22, "Class", "mb-3 no-print");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(b =>
        {
            // A chip is highlighted when its ExamId equals the open exam's Id. A new, unsaved exam
            // has a null Id, so no chip is highlighted while it is open.
            foreach (var summary in _exams)
            {
                var selected = _exam?.Id == summary.ExamId;
                b.OpenComponent<MudChip<string>>(24);
                b.AddComponentParameter(25, "Color", (Color?)(selected ? Color.Primary : Color.Default));
                b.AddComponentParameter(26, "Variant", (Variant?)(selected ? Variant.Filled : Variant.Outlined));
                b.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenExam(summary.ExamId)));
                b.AddAttribute(28, "ChildContent", (RenderFragment)(c =>
                {
                    c.AddContent(29, summary.ExamDate.ToString("d"));
                    c.AddMarkupContent(30, " · ");
                    // The localized pattern receives SitesAtLeast4 as argument 0 and
                    // BleedingPercent as argument 1.
                    c.AddContent(31, string.Format(L["PerioChipSummary"].Value, summary.SitesAtLeast4, summary.BleedingPercent));
                }));
                b.CloseComponent();
            }

            b.OpenComponent<MudButton>(32);
            b.AddComponentParameter(33, "Variant", Variant.Outlined);
            b.AddComponentParameter(34, "Color", Color.Primary);
            b.AddComponentParameter(35, "StartIcon", AddIcon);
            b.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewExam));
            b.AddAttribute(37, "ChildContent", (RenderFragment)(c => c.AddContent(38, L["NewPerioExam"].Value)));
            b.CloseComponent();

            // Printing is offered only outside the hybrid host, and only while an exam is open.
            if (!HostMode.IsHybrid && _exam is not null)
            {
                b.OpenComponent<MudButton>(39);
                b.AddComponentParameter(40, "Variant", Variant.Outlined);
                b.AddComponentParameter(41, "StartIcon", PrintIcon);
                b.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Print));
                b.AddAttribute(43, "ChildContent", (RenderFragment)(c => c.AddContent(44, L["Print"].Value)));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (_exam is not null)
        {
            builder.OpenComponent<MudPaper>(45);
            builder.AddComponentParameter(46, "Class", "pa-3 mb-3");
            builder.AddComponentParameter(47, "Outlined", true);
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudStack>(49);
                b.AddComponentParameter(50, "Row", true);
                b.AddComponentParameter(51, "Spacing", 3);
                b.AddComponentParameter(52, "AlignItems", (AlignItems?)AlignItems.Center);
                b.AddComponentParameter(53, "Wrap", (Wrap?)Wrap.Wrap);
                b.AddAttribute(54, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<MudDatePicker>(55);
                    c.AddComponentParameter(56, "Label", L["Date"].Value);
                    c.AddComponentParameter(57, "MaxDate", (DateTime?)DateTime.Today);
                    c.AddComponentParameter(58, "Variant", Variant.Outlined);
                    c.AddComponentParameter(59, "Margin", Margin.Dense);
                    c.AddComponentParameter(60, "Style", "max-width: 180px");
                    // Picking a date changes only _examDate. _exam.ExamDate, which the heading
                    // shows, keeps its old value until Save copies the picked date across.
                    c.AddComponentParameter(61, "Date", _examDate);
                    c.AddComponentParameter(62, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _examDate = value));
                    c.CloseComponent();

                    c.OpenComponent<MudSelect<Guid?>>(64);
                    c.AddComponentParameter(65, "Label", L["Examiner"].Value);
                    c.AddComponentParameter(66, "Clearable", true);
                    c.AddComponentParameter(67, "Variant", Variant.Outlined);
                    c.AddComponentParameter(68, "Margin", Margin.Dense);
                    c.AddComponentParameter(69, "Style", "min-width: 200px");
                    c.AddComponentParameter(70, "Value", _exam.ExaminerEmployeeId);
                    // The examiner choice is written straight into the open exam object. Clearing
                    // the select stores null.
                    c.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _exam.ExaminerEmployeeId = value));
                    c.AddAttribute(72, "ChildContent", (RenderFragment)(d =>
                    {
                        foreach (var doctor in _doctors)
                        {
                            d.OpenComponent<MudSelectItem<Guid?>>(73);
                            d.AddComponentParameter(74, "Value", (Guid?)doctor.Id);
                            d.AddAttribute(75, "ChildContent", (RenderFragment)(e => e.AddContent(76, doctor.Name)));
                            d.CloseComponent();
                        }
                    }));
                    c.CloseComponent();

                    // Binds Summary once, so all five figures below come from the same
                    // computation.
                    if (Summary is { } summary)
                    {
                        c.OpenElement(77, "div");
                        c.AddAttribute(78, "class", "perio-summary");

                        c.OpenElement(79, "span");
                        c.OpenElement(80, "b");
                        c.AddContent(81, summary.SitesAtLeast4);
                        c.CloseElement();
                        c.AddContent(82, " ");
                        c.AddContent(83, L["SitesAtLeast4"].Value);
                        c.CloseElement();

                        c.OpenElement(85, "span");
                        c.OpenElement(86, "b");
                        c.AddContent(87, summary.SitesAtLeast6);
                        c.CloseElement();
                        c.AddContent(88, " ");
                        c.AddContent(89, L["SitesAtLeast6"].Value);
                        c.CloseElement();

                        c.OpenElement(91, "span");
                        c.OpenElement(92, "b");
                        // "0.#" drops a trailing zero, so 12.34 shows as "12.3" and 40 shows as
                        // "40".
                        c.AddContent(93, summary.BleedingPercent.ToString("0.#"));
                        c.AddContent(94, "%");
                        c.CloseElement();
                        c.AddContent(95, " ");
                        c.AddContent(96, L["BleedingOnProbing"].Value);
                        c.CloseElement();

                        c.OpenElement(98, "span");
                        c.OpenElement(99, "b");
                        c.AddContent(100, summary.PlaquePercent.ToString("0.#"));
                        c.AddContent(101, "%");
                        c.CloseElement();
                        c.AddContent(102, " ");
                        c.AddContent(103, L["Plaque"].Value);
                        c.CloseElement();

                        c.OpenElement(105, "span");
                        c.OpenElement(106, "b");
                        // "0.0" always keeps one decimal, so a mean of 3 shows as "3.0".
                        c.AddContent(107, summary.MeanDepth.ToString("0.0"));
                        c.CloseElement();
                        c.AddContent(108, " ");
                        c.AddContent(109, L["MeanDepthMm"].Value);
                        c.CloseElement();

                        c.CloseElement();
                    }
                }));
                b.CloseComponent();

                b.OpenComponent<MudText>(111);
                b.AddComponentParameter(112, "Typo", Typo.caption);
                b.AddComponentParameter(113, "Class", "mt-2 d-block no-print");
                b.AddAttribute(114, "ChildContent", (RenderFragment)(c => c.AddContent(115, L["PerioKeyboardHint"].Value)));
                b.CloseComponent();
            }));
            builder.CloseComponent();

            // The grid shares the _teeth dictionary. Its OnChanged callback re-renders this panel
            // so the summary figures refresh. Keying on the _exam instance makes Blazor build a
            // new grid whenever a different exam object is shown, so the grid's own state does not
            // carry over between exams.
            builder.OpenComponent<PerioGrid>(116);
            builder.AddComponentParameter(117, "Teeth", _teeth);
            builder.AddComponentParameter(118, "Previous", (IReadOnlyDictionary<string, PerioToothDto>?)_previous);
            builder.AddComponentParameter(119, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
            builder.SetKey(_exam);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(120);
            builder.AddComponentParameter(121, "Label", L["Notes"].Value);
            builder.AddComponentParameter(122, "Lines", 2);
            builder.AddComponentParameter(123, "Variant", Variant.Outlined);
            builder.AddComponentParameter(124, "Class", "mt-3");
            builder.AddComponentParameter(125, "MaxLength", 2000);
            builder.AddComponentParameter(126, "Value", _exam.Notes);
            // Notes, like the examiner, are written straight into _exam and go out with the next
            // Save.
            builder.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _exam.Notes = value));
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(129);
            builder.AddComponentParameter(130, "Row", true);
            builder.AddComponentParameter(131, "Spacing", 2);
            builder.AddComponentParameter(132, "Class", "mt-3 no-print");
            builder.AddAttribute(133, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudButton>(134);
                b.AddComponentParameter(135, "Variant", Variant.Filled);
                b.AddComponentParameter(136, "Color", Color.Primary);
                b.AddComponentParameter(137, "StartIcon", SaveIcon);
                b.AddComponentParameter(138, "Disabled", _saving);
                b.AddComponentParameter(139, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                b.AddAttribute(140, "ChildContent", (RenderFragment)(c => c.AddContent(141, L["Save"].Value)));
                b.CloseComponent();

                // Delete appears only for an exam that already has a stored Id.
                if (_exam.Id.HasValue)
                {
                    b.OpenComponent<MudButton>(142);
                    b.AddComponentParameter(143, "Variant", Variant.Text);
                    b.AddComponentParameter(144, "Color", Color.Error);
                    b.AddComponentParameter(145, "Disabled", _saving);
                    b.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
                    b.AddAttribute(147, "ChildContent", (RenderFragment)(c => c.AddContent(148, L["Delete"].Value)));
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
            return;
        }

        // Reached only when no exam is open. The empty state appears only when there are also no
        // stored exams.
        if (_exams.Count == 0)
        {
            builder.OpenComponent<EmptyState>(149);
            builder.AddComponentParameter(150, "Icon", RulerIcon);
            builder.AddComponentParameter(151, "Title", L["NoPerioExams"].Value);
            builder.AddComponentParameter(152, "Subtitle", L["NoPerioExamsHint"].Value);
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The host counts as offline only in hybrid mode, and only when a registered connectivity
        // service reports HasNetwork false. In that case neither loading method does anything.
        _offline = HostMode.IsHybrid
                   && Services.GetService<IClientConnectivity>() is { HasNetwork: false };
        if (_offline) return;
        try
        {
            // A null Response gives an empty examiner list. An exception sets _error, which
            // replaces the whole panel until a later successful exam load clears it.
            _doctors = (await Gate.RunAsync(() => EmployeeService.GetActiveEmployeesAsync())).Response?.ToList() ?? [];
        }
        catch (Exception e)
        {
            _error = e.Message;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Only a change of PatientId triggers a reload.
        if (_offline || PatientId == _loadedFor) return;
        _loadedFor = PatientId;
        // Clears the previous patient's state first, so a failed load cannot leave that patient's
        // chart on screen.
        _exam = null;
        _previous = null;
        _exams = [];
        try
        {
            await LoadExamsAsync();
            // The first summary is opened automatically. _error is cleared only once loading and
            // opening have both finished without throwing.
            if (_exams.Count > 0) await OpenExam(_exams[0].ExamId);
            _error = null;
        }
        catch (Exception e)
        {
            _error = e.Message;
            // After an exception the list is emptied again, since a partial assignment may have
            // happened before the throw.
            _exams = [];
        }
    }

    /// <summary>
    /// An invalid result still replaces _exams, with an empty list when Response is null, after the
    /// error snackbar has been shown.
    /// </summary>
    async Task LoadExamsAsync()
    {
        var result = await Gate.RunAsync(() => PerioService.GetExamsAsync(PatientId));
        if (!result.Valid) Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        _exams = result.Response ?? [];
    }

    /// <summary>
    /// On an invalid result the currently shown exam and overlay stay as they were. For an open
    /// exam at index 0 of three, the overlay comes from index 1. For the last index there is no
    /// older visit, so _previous becomes null.
    /// </summary>
    async Task OpenExam(Guid id)
    {
        var result = await Gate.RunAsync(() => PerioService.GetExamAsync(id));
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        Show(result.Response!);
        // the older visit sits right after it in the desc-ordered list
        var index = _exams.FindIndex(e => e.ExamId == id);
        _previous = index >= 0 && index + 1 < _exams.Count
            ? await TeethOfAsync(_exams[index + 1].ExamId)
            : null;
    }

    /// <summary>
    /// Unlike OpenExam, the overlay here is the newest stored exam, because the new visit will come
    /// before it.
    /// </summary>
    async Task NewExam()
    {
        // seed from the most recent visit so only changed sites need editing
        _previous = _exams.Count > 0 ? await TeethOfAsync(_exams[0].ExamId) : null;
        // Show rebuilds _teeth from the new DTO before the missing and implant flags are copied
        // into it.
        Show(new PerioExamDto { PatientId = PatientId, ExamDate = DateTime.Today });
        // Only the IsMissing and IsImplant flags carry over; depths and other measurements start
        // blank. Without an earlier exam, the coalesce to an empty sequence makes this loop a
        // no-op.
        foreach (var t in _previous?.Values.Where(t => t.IsMissing || t.IsImplant) ?? [])
        {
            _teeth[t.ToothNumber] = new PerioToothDto
            {
                ToothNumber = t.ToothNumber,
                IsMissing = t.IsMissing,
                IsImplant = t.IsImplant,
            };
        }
    }

    /// <summary>
    /// Replaces the open exam, its date and its rows in one step. ToDictionary throws if two teeth
    /// share a ToothNumber.
    /// </summary>
    void Show(PerioExamDto exam)
    {
        _exam = exam;
        _examDate = exam.ExamDate;
        _teeth = exam.Teeth.ToDictionary(t => t.ToothNumber);
    }

    /// <summary>One visit's chart, for the previous-value overlay (null if it
    /// vanished meanwhile).</summary>
    async Task<Dictionary<string, PerioToothDto>?> TeethOfAsync(Guid examId)
    {
        // Valid is not checked and no snackbar is shown here. Any result without a Response simply
        // yields null.
        var result = await Gate.RunAsync(() => PerioService.GetExamAsync(examId));
        return result.Response?.Teeth.ToDictionary(t => t.ToothNumber);
    }

    /// <summary>
    /// Does nothing when no exam is open. After a valid save, the reload brings the new or changed
    /// exam into the chips. Reopening by the returned Id then replaces _exam with the stored copy
    /// and recomputes the overlay.
    /// </summary>
    async Task Save()
    {
        if (_exam is null) return;
        _saving = true;
        try
        {
            // Pending edits held outside the DTO are copied in here. Only rows with data are sent,
            // and a cleared date is saved as today.
            _exam.ExamDate = _examDate ?? DateTime.Today;
            _exam.Teeth = [.. _teeth.Values.Where(t => t.HasData)];
            var result = await Gate.RunAsync(() => PerioService.SaveExamAsync(_exam));
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }
            // The localized string is passed where the snackbar takes text.
            Snackbar.Add(L["PerioExamSaved"], Severity.Success);
            await LoadExamsAsync();
            await OpenExam(result.Response!.Id!.Value);
        }
        finally { _saving = false; }
    }

    /// <summary>
    /// Returns early when the open exam has no Id or the user declines the confirmation, so nothing
    /// is sent in either case.
    /// </summary>
    async Task Delete()
    {
        if (_exam?.Id is not { } id || !await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, null))
            return;
        _saving = true;
        try
        {
            var result = await Gate.RunAsync(() => PerioService.DeleteExamAsync(id));
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }
            // The open exam is cleared before reloading. If no exams remain, the next render shows
            // the empty state; otherwise the first remaining exam opens.
            _exam = null;
            await LoadExamsAsync();
            if (_exams.Count > 0) await OpenExam(_exams[0].ExamId);
        }
        finally { _saving = false; }
    }

    /// <summary>
    /// Calls the browser's print function through JS interop.
    /// </summary>
    async Task Print() => await JS.InvokeVoidAsync("print");
}
