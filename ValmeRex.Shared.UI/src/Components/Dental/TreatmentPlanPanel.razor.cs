/*
 * Shows one patient's treatment plans as cards under a toolbar. It also offers an inline editor
 * for one plan at a time and an inline signing area for accepting a plan or one of its lettered
 * alternatives. OnParametersSetAsync loads the plans for PatientId into _plans through
 * ITreatmentPlanService. Buttons either set local state (_editing or _signing), which the next
 * render picks up, or call the service and then LoadAsync to replace the list. The editor works on
 * a copied save DTO that SaveEditing sends back. Acceptance passes the signature pad image and
 * signer name to the service, reloads, and then raises OnChartChanged so the parent can refresh.
 * The render tree is built by hand in C#, with one fixed sequence number per source position,
 * including inside loops.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Signature;
using ValmeRex.Shared.UI.Services;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Dental;

/// <summary>
/// Component that builds its markup directly in BuildRenderTree rather than from a template. Its
/// state lives in a few fields that the event handlers change; Blazor re-renders after each handler
/// created through EventCallback.Factory.
/// </summary>
public class TreatmentPlanPanel : ComponentBase
{
    /// <summary>
    /// Read only in Accept, where the current user's Id (or null when there is no user) is recorded
    /// with the acceptance.
    /// </summary>
    [Inject] AppSessionState Session { get; set; } = default!;
    /// <summary>
    /// Formats every amount shown on the cards and in the signing prompt.
    /// </summary>
    [Inject] CurrencyFormatter Money { get; set; } = default!;
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] NavigationManager NavigationManager { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] ISnackbar Snackbar { get; set; } = default!;
    /// <summary>
    /// Backs the procedure autocomplete in the editor; see SearchServices.
    /// </summary>
    [Inject] IMedicalServicesService PriceList { get; set; } = default!;
    /// <summary>
    /// Every load, create, save, status change, acceptance and delete goes through this service.
    /// </summary>
    [Inject] ITreatmentPlanService Plans { get; set; } = default!;

    /// <summary>The active doctors — a plan belongs to one of them, and a single doctor is the sensible default.</summary>
    [Parameter] public IReadOnlyList<EmployeeDto> Doctors { get; set; } = Array.Empty<EmployeeDto>();

    /// <summary>
    /// Changing this value is what triggers a reload in OnParametersSetAsync; other parameter
    /// updates with the same patient do not reload.
    /// </summary>
    [Parameter, EditorRequired] public Guid PatientId { get; set; }

    /// <summary>Fires after a plan is accepted — the chart just got new planned rows.</summary>
    [Parameter] public EventCallback OnChartChanged { get; set; }

    /// <summary>
    /// Replaced as a whole by LoadAsync after each server call rather than patched locally, so the
    /// cards always show what the service last returned.
    /// </summary>
    List<TreatmentPlanDto> _plans = new();
    /// <summary>
    /// Non-null while the editor is open. StartEmptyPlan leaves Id unset for a new plan, while Edit
    /// copies the existing plan's Id so the save targets that plan.
    /// </summary>
    TreatmentPlanSaveDto? _editing;
    /// <summary>
    /// Set during create, save and accept so the buttons bound to it are disabled until the awaited
    /// call finishes, even if it throws.
    /// </summary>
    bool _busy;
    /// <summary>
    /// The patient whose plans are loaded. It starts as Guid.Empty, so a PatientId of Guid.Empty
    /// matches it on the first call and no load happens.
    /// </summary>
    Guid _loadedFor;

    // The signing moment: one entered at a time, shown under its plan's card.
    (TreatmentPlanDto Plan, string? Option)? _signing;
    /// <summary>
    /// Filled by the component reference capture in RenderSigning once the pad has rendered.
    /// ConfirmAcceptance treats null as no signature.
    /// </summary>
    SignaturePad? _pad;
    /// <summary>
    /// Shared by whichever plan is being signed; StartSigning overwrites it each time, so a name
    /// typed for one plan does not carry over.
    /// </summary>
    string? _signerName;

    /// <summary>
    /// Wraps a plain string as child content. A null string adds nothing visible, which suits the
    /// optional labels used below.
    /// </summary>
    static RenderFragment Text(string? text) => content => content.AddContent(0, text);

    /// <summary>
    /// Render order is toolbar, then the editor if open, then an empty-state text only when there
    /// are neither plans nor an open editor, then one card per plan in the order LoadAsync returned
    /// them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 2);
        builder.AddComponentParameter(3, "Wrap", Wrap.Wrap);
        builder.AddComponentParameter(4, "Class", "mb-3");
        // Toolbar holding the two ways to start a plan: from the chart through the service, or
        // locally as a blank editor.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(6);
            toolbar.AddComponentParameter(7, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(8, "Color", Color.Primary);
            toolbar.AddComponentParameter(9, "StartIcon", Icons.Material.Filled.PlaylistAdd);
            toolbar.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateFromChart));
            // Disabled while _busy so a second click cannot start a second CreateFromChart while
            // the first is still awaiting the service.
            toolbar.AddComponentParameter(11, "Disabled", _busy);
            toolbar.AddAttribute(12, "ChildContent", Text(L["PlanFromChart"]));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudButton>(13);
            toolbar.AddComponentParameter(14, "Variant", Variant.Outlined);
            toolbar.AddComponentParameter(15, "StartIcon", Icons.Material.Filled.Add);
            toolbar.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEmptyPlan));
            // StartEmptyPlan makes no server call, but it is still blocked while _busy so it
            // cannot open an editor that CreateFromChart's Edit would then replace.
            toolbar.AddComponentParameter(17, "Disabled", _busy);
            toolbar.AddAttribute(18, "ChildContent", Text(L["NewTreatmentPlan"]));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        if (_editing is not null)
            RenderEditor(builder, _editing);

        // An open editor for a new plan hides this text even though _plans is still empty.
        if (_plans.Count == 0 && _editing is null)
        {
            builder.OpenComponent<MudText>(200);
            builder.AddComponentParameter(201, "Typo", Typo.body2);
            builder.AddAttribute(202, "ChildContent", Text(L["NoTreatmentPlans"]));
            builder.CloseComponent();
        }

        foreach (var plan in _plans)
            RenderPlan(builder, plan);
    }

    /// <summary>
    /// Every field is bound by a ValueChanged lambda that writes straight into the editing DTO.
    /// Nothing here validates or saves; the values stay in the copy until SaveEditing sends it or
    /// Cancel discards it.
    /// </summary>
    void RenderEditor(RenderTreeBuilder builder, TreatmentPlanSaveDto editing)
    {
        builder.OpenComponent<MudPaper>(20);
        builder.AddComponentParameter(21, "Outlined", true);
        builder.AddComponentParameter(22, "Class", "pa-3 mb-3");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(24);
            paper.AddComponentParameter(25, "Spacing", 2);
            paper.AddAttribute(26, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(27);
                grid.AddComponentParameter(28, "xs", 12);
                grid.AddComponentParameter(29, "sm", 6);
                grid.AddAttribute(30, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(31);
                    item.AddComponentParameter(32, "Label", L["Title"].Value);
                    item.AddComponentParameter(33, "Variant", Variant.Outlined);
                    item.AddComponentParameter(34, "Margin", Margin.Dense);
                    item.AddComponentParameter(35, "Value", editing.Title);
                    // Each lambda captures the DTO passed in, which is the same _editing object on
                    // every render, so typed values survive re-renders.
                    item.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Title = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(37);
                grid.AddComponentParameter(38, "xs", 12);
                grid.AddComponentParameter(39, "sm", 6);
                grid.AddAttribute(40, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<Guid?>>(41);
                    item.AddComponentParameter(42, "Label", L["Doctor"].Value);
                    item.AddComponentParameter(43, "Variant", Variant.Outlined);
                    item.AddComponentParameter(44, "Margin", Margin.Dense);
                    // Clearing the selection sets DoctorEmployeeId to null, leaving the plan
                    // without a doctor.
                    item.AddComponentParameter(45, "Clearable", true);
                    item.AddComponentParameter(46, "Value", editing.DoctorEmployeeId);
                    item.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => editing.DoctorEmployeeId = value));
                    item.AddAttribute(48, "ChildContent", (RenderFragment)(select =>
                    {
                        foreach (var doctor in Doctors)
                        {
                            select.OpenComponent<MudSelectItem<Guid?>>(49);
                            // Cast to Guid? so each item's value type matches MudSelect<Guid?>;
                            // with a plain Guid the selected value would not match an item.
                            select.AddComponentParameter(50, "Value", (Guid?)doctor.Id);
                            select.AddAttribute(51, "ChildContent", Text(doctor.Name));
                            select.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();

            paper.OpenElement(60, "div");
            paper.AddAttribute(61, "class", "treatment-plan__lines");
            paper.OpenComponent<MudSimpleTable>(62);
            paper.AddComponentParameter(63, "Dense", true);
            paper.AddAttribute(64, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenElement(65, "thead");
                table.OpenElement(66, "tr");
                // These words serve both as localization keys and as the fallback text, and they
                // match the seven value columns rendered for each line below.
                foreach (var header in new[] { "Phase", "Alternative", "Tooth", "Surfaces", "Procedure", "Price", "Discount" })
                {
                    table.OpenElement(67, "th");
                    table.AddContent(68, L[header].Value);
                    table.CloseElement();
                }
                // Empty heading over the column of per-line delete buttons.
                table.AddMarkupContent(69, "<th></th>");
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(70, "tbody");
                // Each row's ValueChanged lambdas capture that row's own line object, so editing
                // one row never writes into another.
                foreach (var line in editing.Items)
                {
                    table.OpenElement(71, "tr");

                    table.OpenElement(72, "td");
                    table.OpenComponent<MudNumericField<int>>(73);
                    table.AddComponentParameter(74, "Variant", Variant.Outlined);
                    // The field limits phase input to 1–20; Add line picks its default phase from
                    // the last row.
                    table.AddComponentParameter(75, "Min", 1);
                    table.AddComponentParameter(76, "Max", 20);
                    table.AddComponentParameter(77, "HideSpinButtons", true);
                    table.AddComponentParameter(78, "Margin", Margin.Dense);
                    table.AddComponentParameter(79, "Style", "width: 56px");
                    table.AddComponentParameter(80, "Value", line.Phase);
                    table.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<int>(this, value => line.Phase = value));
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(82, "td");
                    table.OpenComponent<MudSelect<string>>(83);
                    table.AddComponentParameter(84, "Variant", Variant.Outlined);
                    table.AddComponentParameter(85, "Margin", Margin.Dense);
                    table.AddComponentParameter(86, "Clearable", true);
                    table.AddComponentParameter(87, "Style", "width: 72px");
                    table.AddComponentParameter(88, "Value", line.Option);
                    // A cleared selection leaves Option null. A null option marks a line shared by
                    // every alternative: on the card it is never struck out, whichever option is
                    // chosen.
                    table.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, value => line.Option = value));
                    table.AddAttribute(90, "ChildContent", (RenderFragment)(select =>
                    {
                        // The alternatives offered are the letters A, B and C; the plan's Options
                        // list shown on its card comes back from the service.
                        foreach (var option in new[] { "A", "B", "C" })
                        {
                            select.OpenComponent<MudSelectItem<string>>(91);
                            select.AddComponentParameter(92, "Value", option);
                            select.AddAttribute(93, "ChildContent", Text(option));
                            select.CloseComponent();
                        }
                    }));
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(94, "td");
                    table.OpenComponent<MudTextField<string>>(95);
                    table.AddComponentParameter(96, "Variant", Variant.Outlined);
                    table.AddComponentParameter(97, "Margin", Margin.Dense);
                    // Tooth number input is capped at two characters and surfaces at six.
                    table.AddComponentParameter(98, "MaxLength", 2);
                    table.AddComponentParameter(99, "Style", "width: 56px");
                    table.AddComponentParameter(100, "Value", line.ToothNumber);
                    table.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, value => line.ToothNumber = value));
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(102, "td");
                    table.OpenComponent<MudTextField<string>>(103);
                    table.AddComponentParameter(104, "Variant", Variant.Outlined);
                    table.AddComponentParameter(105, "Margin", Margin.Dense);
                    table.AddComponentParameter(106, "MaxLength", 6);
                    table.AddComponentParameter(107, "Style", "width: 72px");
                    table.AddComponentParameter(108, "Value", line.Surfaces);
                    table.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => line.Surfaces = value));
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(110, "td");
                    table.AddAttribute(111, "style", "min-width: 220px");
                    // The autocomplete's value is the synthetic DTO from ServiceFor, while its
                    // text is bound to Description. With CoerceText and CoerceValue off, free text
                    // the user types is kept as the description even when no service is picked, so
                    // a line can have a description without a MedicalServiceId.
                    table.OpenComponent<MudAutocomplete<MedicalServiceDto>>(112);
                    table.AddComponentParameter(113, "Variant", Variant.Outlined);
                    table.AddComponentParameter(114, "Value", ServiceFor(line));
                    // Picking a service copies its id, name, code and possibly price into the
                    // line; see ChooseService.
                    table.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<MedicalServiceDto>(this, service => ChooseService(line, service)));
                    // Called with the typed text on each search; results come from the clinic
                    // price list and are capped at 30.
                    table.AddComponentParameter(116, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<MedicalServiceDto>>>(SearchServices));
                    table.AddComponentParameter(117, "ToStringFunc", new Func<MedicalServiceDto, string>(ServiceName));
                    table.AddComponentParameter(118, "CoerceText", false);
                    table.AddComponentParameter(119, "CoerceValue", false);
                    table.AddComponentParameter(120, "Text", line.Description);
                    table.AddComponentParameter(121, "TextChanged", EventCallback.Factory.Create<string>(this, text => line.Description = text));
                    table.AddComponentParameter(122, "Margin", Margin.Dense);
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(123, "td");
                    // Price and discount are only limited to non-negative input here; how Total is
                    // computed from them is up to the service's DTO.
                    table.OpenComponent<MudNumericField<decimal>>(124);
                    table.AddComponentParameter(125, "Variant", Variant.Outlined);
                    table.AddComponentParameter(126, "Min", 0m);
                    table.AddComponentParameter(127, "HideSpinButtons", true);
                    table.AddComponentParameter(128, "Margin", Margin.Dense);
                    table.AddComponentParameter(129, "Style", "width: 96px");
                    table.AddComponentParameter(130, "Value", line.Price);
                    table.AddComponentParameter(131, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => line.Price = value));
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(132, "td");
                    table.OpenComponent<MudNumericField<decimal>>(133);
                    table.AddComponentParameter(134, "Variant", Variant.Outlined);
                    table.AddComponentParameter(135, "Min", 0m);
                    table.AddComponentParameter(136, "HideSpinButtons", true);
                    table.AddComponentParameter(137, "Margin", Margin.Dense);
                    table.AddComponentParameter(138, "Style", "width: 88px");
                    table.AddComponentParameter(139, "Value", line.Discount);
                    table.AddComponentParameter(140, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => line.Discount = value));
                    table.CloseComponent();
                    table.CloseElement();

                    table.OpenElement(141, "td");
                    table.OpenComponent<MudIconButton>(142);
                    table.AddComponentParameter(143, "Icon", Icons.Material.Filled.Close);
                    table.AddComponentParameter(144, "Size", Size.Small);
                    table.AddComponentParameter(145, "aria-label", L["Delete"].Value);
                    // Removes this exact line object from the list; the next render no longer
                    // draws its row.
                    table.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => editing.Items.Remove(line)));
                    table.CloseComponent();
                    table.CloseElement();

                    table.CloseElement();
                }
                table.CloseElement();
            }));
            paper.CloseComponent();
            paper.CloseElement();

            paper.OpenComponent<MudButton>(150);
            paper.AddComponentParameter(151, "Variant", Variant.Text);
            paper.AddComponentParameter(152, "StartIcon", Icons.Material.Filled.Add);
            paper.AddComponentParameter(153, "Class", "mt-1");
            // A new line copies the last row's phase. For example, if the last row is in phase 2,
            // the new row starts in phase 2. With no rows it starts in phase 1.
            paper.AddComponentParameter(154, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                editing.Items.Add(new TreatmentPlanItemDto
                {
                    Phase = editing.Items.Count != 0 ? editing.Items[^1].Phase : 1
                })));
            paper.AddAttribute(155, "ChildContent", Text(L["AddLine"]));
            paper.CloseComponent();

            paper.OpenComponent<MudTextField<string>>(156);
            paper.AddComponentParameter(157, "Label", L["Notes"].Value);
            paper.AddComponentParameter(158, "Lines", 2);
            paper.AddComponentParameter(159, "Variant", Variant.Outlined);
            paper.AddComponentParameter(160, "Class", "mt-2");
            paper.AddComponentParameter(161, "Value", editing.Notes);
            paper.AddComponentParameter(162, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Notes = value));
            paper.CloseComponent();

            paper.OpenComponent<MudStack>(163);
            paper.AddComponentParameter(164, "Row", true);
            paper.AddComponentParameter(165, "Justify", Justify.FlexEnd);
            paper.AddComponentParameter(166, "Spacing", 2);
            paper.AddComponentParameter(167, "Class", "mt-2");
            paper.AddAttribute(168, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(169);
                actions.AddComponentParameter(170, "Variant", Variant.Text);
                // Simply drops the copy; because Edit built new objects, the loaded plan in _plans
                // keeps its original values.
                actions.AddComponentParameter(171, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editing = null));
                actions.AddAttribute(172, "ChildContent", Text(L["Cancel"]));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(173);
                actions.AddComponentParameter(174, "Variant", Variant.Filled);
                actions.AddComponentParameter(175, "Color", Color.Primary);
                // SaveEditing removes empty lines before sending, then closes the editor only on
                // success.
                actions.AddComponentParameter(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEditing));
                actions.AddComponentParameter(177, "Disabled", _busy);
                actions.AddAttribute(178, "ChildContent", Text(L["Save"]));
                actions.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each card shows a header (title, date, doctor, status), the lines grouped by phase, the
    /// totals, the action buttons, and the signing area when this plan is the one being signed.
    /// </summary>
    void RenderPlan(RenderTreeBuilder builder, TreatmentPlanDto plan)
    {
        builder.OpenComponent<MudPaper>(300);
        builder.AddComponentParameter(301, "Outlined", true);
        builder.AddComponentParameter(302, "Class", "pa-3 mb-2 treatment-plan");
        builder.AddAttribute(303, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudStack>(304);
            card.AddComponentParameter(305, "Row", true);
            card.AddComponentParameter(306, "Justify", Justify.SpaceBetween);
            card.AddComponentParameter(307, "AlignItems", AlignItems.Center);
            card.AddComponentParameter(308, "Wrap", Wrap.Wrap);
            card.AddAttribute(309, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenElement(310, "div");
                header.OpenComponent<MudText>(311);
                header.AddComponentParameter(312, "Typo", Typo.subtitle1);
                header.AddAttribute(313, "ChildContent", (RenderFragment)(title =>
                {
                    title.OpenElement(314, "b");
                    title.AddContent(315, plan.Title);
                    title.CloseElement();
                }));
                header.CloseComponent();

                header.OpenComponent<MudText>(316);
                header.AddComponentParameter(317, "Typo", Typo.caption);
                header.AddAttribute(318, "ChildContent", (RenderFragment)(caption =>
                {
                    // The creation time is converted to local time and shown with the current
                    // culture's short date pattern "d".
                    caption.AddContent(319, plan.CreatedAt.ToLocalTime().ToString("d"));
                    // The separator and doctor name are added only when a name is present, so a
                    // plan without a doctor shows just the date.
                    if (!string.IsNullOrEmpty(plan.DoctorName))
                    {
                        caption.OpenElement(320, "span");
                        caption.AddContent(321, " · ");
                        caption.AddContent(322, plan.DoctorName);
                        caption.CloseElement();
                    }
                }));
                header.CloseComponent();
                header.CloseElement();

                header.OpenComponent<StatusPill>(323);
                header.AddComponentParameter(324, "Tone", ToneFor(plan.Status));
                // The label key is built from the enum name, for example PlanStatus_Draft, so each
                // status needs a matching localized string.
                header.AddComponentParameter(325, "Label", L[$"PlanStatus_{plan.Status}"].Value);
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudSimpleTable>(330);
            card.AddComponentParameter(331, "Dense", true);
            card.AddComponentParameter(332, "Class", "mt-2");
            card.AddAttribute(333, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenElement(334, "tbody");
                // GroupBy keeps phases in the order they first appear rather than sorting them.
                // Lines in phases 2, 1, 2 produce a phase 2 group with two lines, then a phase 1
                // group.
                foreach (var phase in plan.Items.GroupBy(i => i.Phase))
                {
                    table.OpenElement(335, "tr");
                    table.AddAttribute(336, "class", "treatment-plan__phase");
                    table.OpenElement(337, "td");
                    // Spans the four columns each line row uses: alternative, tooth, procedure and
                    // total.
                    table.AddAttribute(338, "colspan", "4");
                    // The PhaseN string takes the phase number as its {0} argument.
                    table.AddContent(339, string.Format(L["PhaseN"].Value, phase.Key));
                    table.CloseElement();
                    table.CloseElement();

                    foreach (var item in phase)
                    {
                        // A line is struck out only when the plan has a chosen option and the line
                        // belongs to a different one. With ChosenOption "B", an "A" line is
                        // dropped, a "B" line is kept, and a line with no option is kept. With no
                        // chosen option nothing is dropped.
                        var dropped = plan.ChosenOption != null && item.Option != null && item.Option != plan.ChosenOption;

                        table.OpenElement(340, "tr");
                        // A null value makes Blazor omit the class attribute, so kept lines render
                        // without a class.
                        table.AddAttribute(341, "class", dropped ? "treatment-plan__line--dropped" : null);

                        table.OpenElement(342, "td");
                        table.AddContent(343, item.Option == null ? string.Empty : $"{L["Alternative"]} {item.Option}");
                        table.CloseElement();

                        table.OpenElement(344, "td");
                        // The bdi element set to left-to-right keeps the tooth number and surface
                        // letters in order when the surrounding page runs right to left.
                        table.OpenElement(345, "bdi");
                        table.AddAttribute(346, "dir", "ltr");
                        table.AddContent(347, item.ToothNumber);
                        table.AddContent(348, " ");
                        table.AddContent(349, item.Surfaces);
                        table.CloseElement();
                        table.CloseElement();

                        table.OpenElement(350, "td");
                        // The description is passed through L.Lookup rather than shown raw, the
                        // same as service names in the autocomplete.
                        table.AddContent(351, L.Lookup(item.Description));
                        table.CloseElement();

                        table.OpenElement(352, "td");
                        table.AddAttribute(353, "class", "text-end");
                        table.AddContent(354, Money.Format(item.Total));
                        table.CloseElement();

                        table.CloseElement();
                    }
                }
                table.CloseElement();
            }));
            card.CloseComponent();

            card.OpenComponent<MudStack>(360);
            card.AddComponentParameter(361, "Row", true);
            card.AddComponentParameter(362, "Spacing", 3);
            card.AddComponentParameter(363, "Class", "mt-2");
            card.AddComponentParameter(364, "Wrap", Wrap.Wrap);
            card.AddAttribute(365, "ChildContent", (RenderFragment)(totals =>
            {
                // Plans without alternatives show a single total from TotalFor(null). The return
                // leaves only this child-content lambda, skipping the per-option loop.
                if (plan.Options.Count == 0)
                {
                    totals.OpenComponent<MudText>(366);
                    totals.AddComponentParameter(367, "Typo", Typo.body2);
                    totals.AddAttribute(368, "ChildContent", (RenderFragment)(text =>
                    {
                        text.OpenElement(369, "b");
                        text.AddContent(370, L["Total"].Value);
                        text.AddContent(371, ": ");
                        text.AddContent(372, Money.Format(plan.TotalFor(null)));
                        text.CloseElement();
                    }));
                    totals.CloseComponent();
                    return;
                }

                // One total per alternative, each from TotalFor with that option's letter.
                foreach (var option in plan.Options)
                {
                    totals.OpenComponent<MudText>(373);
                    totals.AddComponentParameter(374, "Typo", Typo.body2);
                    totals.AddAttribute(375, "ChildContent", (RenderFragment)(text =>
                    {
                        text.OpenElement(376, "b");
                        text.AddContent(377, L["Alternative"].Value);
                        text.AddContent(378, " ");
                        text.AddContent(379, option);
                        text.AddContent(380, ": ");
                        text.AddContent(381, Money.Format(plan.TotalFor(option)));
                        text.CloseElement();
                    }));
                    totals.CloseComponent();
                }
            }));
            card.CloseComponent();

            card.OpenComponent<MudStack>(390);
            card.AddComponentParameter(391, "Row", true);
            card.AddComponentParameter(392, "Spacing", 1);
            card.AddComponentParameter(393, "Wrap", Wrap.Wrap);
            card.AddComponentParameter(394, "Class", "mt-2");
            card.AddAttribute(395, "ChildContent", (RenderFragment)(actions => RenderPlanActions(actions, plan)));
            card.CloseComponent();

            // Only the card whose Id matches the plan being signed gets the signature area, so at
            // most one card shows it.
            if (_signing is { } signing && signing.Plan.Id == plan.Id)
                RenderSigning(card, plan, signing.Option);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Print is offered in every status. Edit, accept and decline appear only for Draft or
    /// PresentedToPatient plans, Mark presented only for Draft, and Delete for every status except
    /// Accepted.
    /// </summary>
    void RenderPlanActions(RenderTreeBuilder actions, TreatmentPlanDto plan)
    {
        actions.OpenComponent<MudButton>(400);
        actions.AddComponentParameter(401, "Size", Size.Small);
        actions.AddComponentParameter(402, "Variant", Variant.Text);
        actions.AddComponentParameter(403, "StartIcon", Icons.Material.Filled.Print);
        actions.AddComponentParameter(404, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            NavigationManager.NavigateTo($"/print/TreatmentPlan/{plan.Id}")));
        actions.AddAttribute(405, "ChildContent", Text(L["PrintEstimate"]));
        actions.CloseComponent();

        if (plan.Status is TreatmentPlanStatus.Draft or TreatmentPlanStatus.PresentedToPatient)
        {
            actions.OpenComponent<MudButton>(410);
            actions.AddComponentParameter(411, "Size", Size.Small);
            actions.AddComponentParameter(412, "Variant", Variant.Text);
            actions.AddComponentParameter(413, "StartIcon", Icons.Material.Filled.Edit);
            actions.AddComponentParameter(414, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(plan)));
            actions.AddAttribute(415, "ChildContent", Text(L["Edit"]));
            actions.CloseComponent();

            if (plan.Status == TreatmentPlanStatus.Draft)
            {
                actions.OpenComponent<MudButton>(420);
                actions.AddComponentParameter(421, "Size", Size.Small);
                actions.AddComponentParameter(422, "Variant", Variant.Text);
                // The service call starts as the lambda runs; Run awaits it, reports a failure and
                // reloads. These buttons do not set _busy.
                actions.AddComponentParameter(423, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Run(Plans.MarkPresentedAsync(plan.Id))));
                actions.AddAttribute(424, "ChildContent", Text(L["MarkPresented"]));
                actions.CloseComponent();
            }

            // Without alternatives there is one accept button. Otherwise there is one per option,
            // each opening the signing area for that letter.
            if (plan.Options.Count == 0)
            {
                actions.OpenComponent<MudButton>(430);
                actions.AddComponentParameter(431, "Size", Size.Small);
                actions.AddComponentParameter(432, "Variant", Variant.Filled);
                actions.AddComponentParameter(433, "Color", Color.Success);
                actions.AddComponentParameter(434, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartSigning(plan, null)));
                actions.AddAttribute(435, "ChildContent", Text(L["PatientAccepted"]));
                actions.CloseComponent();
            }
            else
            {
                foreach (var option in plan.Options)
                {
                    actions.OpenComponent<MudButton>(440);
                    actions.AddComponentParameter(441, "Size", Size.Small);
                    actions.AddComponentParameter(442, "Variant", Variant.Filled);
                    actions.AddComponentParameter(443, "Color", Color.Success);
                    // Each iteration of the foreach has its own option variable, so each button's
                    // lambda passes its own letter.
                    actions.AddComponentParameter(444, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartSigning(plan, option)));
                    actions.AddAttribute(445, "ChildContent", Text(string.Format(L["PatientAcceptedOption"].Value, option)));
                    actions.CloseComponent();
                }
            }

            actions.OpenComponent<MudButton>(450);
            actions.AddComponentParameter(451, "Size", Size.Small);
            actions.AddComponentParameter(452, "Variant", Variant.Text);
            actions.AddComponentParameter(453, "Color", Color.Error);
            // Decline goes straight to the service without a confirmation dialog, unlike Delete.
            actions.AddComponentParameter(454, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Run(Plans.DeclineAsync(plan.Id))));
            actions.AddAttribute(455, "ChildContent", Text(L["PatientDeclined"]));
            actions.CloseComponent();
        }

        if (plan.Status != TreatmentPlanStatus.Accepted)
        {
            actions.OpenComponent<MudIconButton>(460);
            actions.AddComponentParameter(461, "Icon", Icons.Material.Filled.Delete);
            actions.AddComponentParameter(462, "Size", Size.Small);
            actions.AddComponentParameter(463, "Color", Color.Error);
            actions.AddComponentParameter(464, "aria-label", L["Delete"].Value);
            actions.AddComponentParameter(465, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(plan)));
            actions.CloseComponent();
        }
    }

    /// <summary>
    /// Draws the signing area under a plan card: a prompt stating the amount being accepted, an
    /// editable signer name, the signature pad, and confirm and cancel buttons.
    /// </summary>
    void RenderSigning(RenderTreeBuilder card, TreatmentPlanDto plan, string? option)
    {
        // The prompt quotes the whole-plan total when there are no alternatives, or the chosen
        // option's letter and its total otherwise, so the patient signs against the figure shown.
        var prompt = option == null
            ? string.Format(L["PlanSignPrompt"].Value, Money.Format(plan.TotalFor(null)))
            : string.Format(L["PlanSignPromptOption"].Value, option, Money.Format(plan.TotalFor(option)));

        card.OpenElement(500, "div");
        card.AddAttribute(501, "class", "mt-3");

        card.OpenComponent<MudText>(502);
        card.AddComponentParameter(503, "Typo", Typo.body2);
        card.AddComponentParameter(504, "Class", "mb-2");
        card.AddAttribute(505, "ChildContent", Text(prompt));
        card.CloseComponent();

        card.OpenComponent<MudTextField<string>>(506);
        card.AddComponentParameter(507, "Label", L["SignedBy"].Value);
        card.AddComponentParameter(508, "Variant", Variant.Outlined);
        card.AddComponentParameter(509, "Margin", Margin.Dense);
        card.AddComponentParameter(510, "Class", "mb-2");
        card.AddComponentParameter(511, "Style", "max-width: 320px");
        card.AddComponentParameter(512, "Value", _signerName);
        card.AddComponentParameter(513, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _signerName = value));
        card.CloseComponent();

        card.OpenComponent<SignaturePad>(514);
        card.AddComponentParameter(515, "Label", L["PatientSignature"].Value);
        // Stores the rendered pad instance in _pad so ConfirmAcceptance can read the drawn
        // signature.
        card.AddComponentReferenceCapture(516, reference => _pad = (SignaturePad)reference);
        card.CloseComponent();

        card.OpenComponent<MudStack>(517);
        card.AddComponentParameter(518, "Row", true);
        card.AddComponentParameter(519, "Spacing", 2);
        card.AddComponentParameter(520, "Class", "mt-2");
        card.AddComponentParameter(521, "Wrap", Wrap.Wrap);
        card.AddAttribute(522, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<MudButton>(523);
            buttons.AddComponentParameter(524, "Variant", Variant.Filled);
            buttons.AddComponentParameter(525, "Color", Color.Success);
            // Both buttons are disabled while an acceptance is in flight, so the same plan cannot
            // be accepted twice by repeated clicks.
            buttons.AddComponentParameter(526, "Disabled", _busy);
            buttons.AddComponentParameter(527, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAcceptance));
            buttons.AddAttribute(528, "ChildContent", Text(L["ConfirmAcceptance"]));
            buttons.CloseComponent();

            buttons.OpenComponent<MudButton>(529);
            buttons.AddComponentParameter(530, "Variant", Variant.Text);
            buttons.AddComponentParameter(531, "Disabled", _busy);
            // Closing the area clears only _signing; _signerName is reset the next time
            // StartSigning runs.
            buttons.AddComponentParameter(532, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _signing = null));
            buttons.AddAttribute(533, "ChildContent", Text(L["Cancel"]));
            buttons.CloseComponent();
        }));
        card.CloseComponent();

        card.CloseElement();
    }

    /// <summary>
    /// Blazor calls this on every parameter update, including when only the doctors list or the
    /// callback changes. The guard limits reloads to a real patient change.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The records page reuses one component across patients.
        if (_loadedFor == PatientId) return;

        _loadedFor = PatientId;
        // An open editor belongs to the previous patient, so it is closed before the new list
        // loads.
        _editing = null;
        await LoadAsync();
    }

    /// <summary>Reload after the chart changes elsewhere.</summary>
    public async Task LoadAsync()
    {
        // Captured before the await so the check below can tell whether PatientId changed while
        // the request was running.
        var patientId = PatientId;
        var result = await Plans.GetPatientPlansAsync(patientId);
        // A response for a patient who is no longer shown is ignored.
        if (patientId != PatientId) return;
        // A result without a payload leaves an empty list, which brings up the empty-state text;
        // failures are not reported here.
        _plans = result.Response ?? new();
    }

    /// <summary>
    /// Asks the service to build a plan from the patient's charted work, then reloads the list and
    /// opens the editor on the returned plan so it can be reviewed before saving.
    /// </summary>
    async Task CreateFromChart()
    {
        _busy = true;
        try
        {
            // With a single active doctor the new plan starts as theirs.
            var chartDoctor = Doctors.Count == 1 ? Doctors[0].Id : (Guid?)null;
            var result = await Plans.CreateFromChartAsync(PatientId, chartDoctor);
            if (!result.Valid)
            {
                // A failed create is shown as a warning, and the editor stays closed.
                Snackbar.Add(result.GetErrorMessage(), Severity.Warning);
                return;
            }

            await LoadAsync();
            // Relies on a valid result carrying the created plan.
            Edit(result.Response!);
        }
        finally
        {
            // Reset in finally so the toolbar re-enables even if the service call throws.
            _busy = false;
        }
    }

    /// <summary>
    /// Opens the editor locally with one blank line; nothing reaches the service until Save.
    /// </summary>
    void StartEmptyPlan()
    {
        // The default title is the localized word followed by today's date as day, month and year,
        // using the culture's date separator for each "/".
        _editing = new TreatmentPlanSaveDto
        {
            PatientId = PatientId,
            Title = $"{L["TreatmentPlan"]} {DateTime.Today:dd/MM/yyyy}",
            Items = [new TreatmentPlanItemDto()]
        };
    }

    /// <summary>
    /// Replaces any edit already in progress without asking, so unsaved changes to another plan are
    /// discarded.
    /// </summary>
    void Edit(TreatmentPlanDto plan)
    {
        // Lines are copied so cancelling the edit leaves the record untouched.
        _editing = new TreatmentPlanSaveDto
        {
            Id = plan.Id,
            PatientId = plan.PatientId,
            DoctorEmployeeId = plan.DoctorEmployeeId,
            Title = plan.Title,
            Notes = plan.Notes,
            Items = plan.Items.Select(i => new TreatmentPlanItemDto
            {
                Id = i.Id,
                Phase = i.Phase,
                Option = i.Option,
                ToothNumber = i.ToothNumber,
                Surfaces = i.Surfaces,
                MedicalServiceId = i.MedicalServiceId,
                Code = i.Code,
                Description = i.Description,
                Price = i.Price,
                Discount = i.Discount,
                DentalProcedureId = i.DentalProcedureId
            }).ToList()
        };
    }

    /// <summary>
    /// Sends the open editor to the service. On success it closes the editor and reloads; on
    /// failure it leaves the editor open with the error shown.
    /// </summary>
    async Task SaveEditing()
    {
        if (_editing is null) return;

        // A half-filled line with no work and no price is dropped instead of blocking the save.
        _editing.Items.RemoveAll(i => string.IsNullOrWhiteSpace(i.Description) && i.Price == 0);

        _busy = true;
        try
        {
            var result = await Plans.SavePlanAsync(_editing);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _editing = null;
            await LoadAsync();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Only one signing session exists at a time; starting another replaces the previous plan and
    /// option.
    /// </summary>
    void StartSigning(TreatmentPlanDto plan, string? option)
    {
        // Defaults to the patient's name — usually it is them, adults signing for children
        // or elderly carers being the exception worth retyping.
        _signing = (plan, option);
        _signerName = plan.PatientName;
    }

    async Task ConfirmAcceptance()
    {
        // Does nothing when no signing area is open.
        if (_signing is not { } signing) return;

        // When the pad has not been captured, the acceptance goes ahead with no signature.
        // Otherwise whatever GetPngAsync returns is passed on as the signature.
        var dataUrl = _pad is null ? null : await _pad.GetPngAsync();
        await Accept(signing.Plan, signing.Option, dataUrl);
    }

    /// <summary>
    /// Records the acceptance with the chosen option, signature, typed signer name and current
    /// user. It then closes the signing area, reloads the plans and raises OnChartChanged, in that
    /// order.
    /// </summary>
    async Task Accept(TreatmentPlanDto plan, string? option, string? signature = null)
    {
        _busy = true;
        try
        {
            // A null option accepts a plan without alternatives; a letter accepts that
            // alternative.
            var result = await Plans.AcceptAsync(plan.Id, option, signature, _signerName,
                Session.CurrentUser?.Id);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                // On failure the signing area stays open, so the user can retry without redrawing
                // the signature.
                return;
            }

            Snackbar.Add(L["PlanAcceptedCharted"], Severity.Success);
            _signing = null;
            // The reload finishes before the parent is notified, so this list shows the accepted
            // status before any refresh that OnChartChanged triggers elsewhere.
            await LoadAsync();
            await OnChartChanged.InvokeAsync();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Used for one-step status changes. The reload runs whether the call succeeded or not, so the
    /// card always reflects the server's current state.
    /// </summary>
    async Task Run(Task<OperationResult<TreatmentPlanDto>> action)
    {
        var result = await action;
        if (!result.Valid) Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        await LoadAsync();
    }

    async Task Delete(TreatmentPlanDto plan)
    {
        // The message box returns true for Yes, false for No and null when dismissed; anything but
        // true cancels the delete.
        bool? confirm = await DialogService.ShowMessageBoxAsync(L["Confirm"], L["DeleteConfirmation"], L["Yes"], L["No"]);
        if (confirm != true) return;

        var result = await Plans.DeletePlanAsync(plan.Id);
        if (!result.Valid)
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        // Reloads even after a failed delete so the list matches the server.
        await LoadAsync();
    }

    /// <summary>Code-or-name match against the active clinic services — a plan is priced in them.</summary>
    async Task<IEnumerable<MedicalServiceDto>> SearchServices(string? value, CancellationToken token)
    {
        var result = string.IsNullOrWhiteSpace(value)
            ? await PriceList.GetActiveServicesAsync(token)
            : await PriceList.SearchServicesAsync(value, token);

        return (result.Response ?? Array.Empty<MedicalServiceDto>()).Take(30);
    }

    /// <summary>
    /// Null, which the autocomplete passes when nothing is selected, displays as empty text.
    /// </summary>
    string ServiceName(MedicalServiceDto? service) =>
        service is null ? string.Empty : L.Lookup(service.Name);

    /// <summary>
    /// Rebuilds a display value from the line itself so the autocomplete shows the current
    /// description, including free text that never matched a service. A line with no
    /// MedicalServiceId gets Guid.Empty, and one with no description gets null.
    /// </summary>
    static MedicalServiceDto? ServiceFor(TreatmentPlanItemDto line)
    {
        return string.IsNullOrEmpty(line.Description)
            ? null
            : new MedicalServiceDto { Id = line.MedicalServiceId ?? Guid.Empty, Name = line.Description };
    }

    /// <summary>
    /// Applies a picked price-list service to a line. A null selection is ignored, so clearing the
    /// box does not wipe the line's fields.
    /// </summary>
    static void ChooseService(TreatmentPlanItemDto line, MedicalServiceDto? service)
    {
        if (service is null) return;

        line.MedicalServiceId = service.Id;
        line.Description = service.Name;
        line.Code = service.Code;
        // A price the user already entered is kept. With price 0 and a service priced 120, the
        // line becomes 120; with price 90 it stays 90.
        if (line.Price == 0) line.Price = service.Price;
    }

    /// <summary>
    /// Maps each plan status to a pill colour; any status not listed falls back to Neutral.
    /// </summary>
    static StatusTone ToneFor(TreatmentPlanStatus status) => status switch
    {
        TreatmentPlanStatus.Draft => StatusTone.Neutral,
        TreatmentPlanStatus.PresentedToPatient => StatusTone.Info,
        TreatmentPlanStatus.Accepted => StatusTone.Success,
        TreatmentPlanStatus.Declined => StatusTone.Danger,
        TreatmentPlanStatus.Completed => StatusTone.Brand,
        _ => StatusTone.Neutral
    };
}
