/*
 * Renders an encounter's patient header as a hand-built Blazor render tree. It shows an initials
 * avatar, the name with an optional code, a meta line (age, gender, blood type, phone), count
 * pills for allergies, chronic conditions and active medications, and a row of action buttons.
 * PatientDetails supplies nearly all displayed data, and Patient is used only as a name fallback
 * and to gate the print button. Each button only forwards its click to the matching EventCallback
 * parameter, so the behaviour lives in the parent. No state is kept beyond parameters, so every
 * render rebuilds the bar from them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValmeRex.Services.DTOs;
using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Components.Encounters;

public class PatientBar : ComponentBase
{
    /// <summary>
    /// Raw markup emitted before gender, blood type and phone whenever each is present, regardless
    /// of whether age was rendered before it.
    /// </summary>
    private const string Separator = "<span class=\"enc-sep\">·</span>\n                    ";

    /// <summary>
    /// Each lookup below reads .Value, so the localized string is added as text content or an
    /// attribute value, not markup.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// Patient and PatientDetails may each be null. Every member read through them below is guarded
    /// by a null check or the ?. operator.
    /// </summary>
    [Parameter] public ExaminationDto? Patient { get; set; }
    [Parameter] public PatientDto? PatientDetails { get; set; }
    /// <summary>
    /// The three counts only control pill visibility: a pill renders only when its count is above
    /// zero, so zero or negative hides it.
    /// </summary>
    [Parameter] public int AllergyCount { get; set; }
    [Parameter] public int ChronicCount { get; set; }
    [Parameter] public int ActiveMedCount { get; set; }
    /// <summary>
    /// Unlike OnOpenChart, the Save, Pause, Command palette and Tweaks buttons render whether or
    /// not the parent assigned these callbacks.
    /// </summary>
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnPause { get; set; }
    [Parameter] public EventCallback OnPrint { get; set; }
    [Parameter] public EventCallback OnOpenChart { get; set; }
    [Parameter] public EventCallback OnCommandPalette { get; set; }
    [Parameter] public EventCallback OnTweaks { get; set; }

    /// <summary>
    /// Resolved on each read. For example, PatientDetails null and Patient.PatientName "Ana Ruiz"
    /// gives "Ana Ruiz". Both null gives "", leaving the heading empty.
    /// </summary>
    private string PatientName => PatientDetails?.Name ?? Patient?.PatientName ?? "";
    private string Code => PatientDetails?.Code ?? "";
    /// <summary>
    /// Built from the same resolved name as the heading, so avatar and heading stay consistent.
    /// NameInitials.From receives "?" as its second argument.
    /// </summary>
    private string Initials => NameInitials.From(PatientName, "?");

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position so Blazor's diff can match
    /// frames across renders. Conditional blocks keep their numbers whether or not they render. Any
    /// added frame needs its own unique number that keeps the ascending order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer bar holding three children in order: avatar, main column, actions. Every
        // OpenElement needs a matching CloseElement or later elements nest in the wrong parent.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "enc-patient-bar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "enc-pt-avatar");
        builder.AddAttribute(4, "aria-hidden", "true");
        builder.AddContent(5, Initials);
        builder.CloseElement();
        // Whitespace-only markup frames keep the spacing between inline-block children that a
        // template would produce.
        builder.AddMarkupContent(6, "\n\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "enc-pt-main");

        builder.OpenElement(9, "h1");
        builder.AddAttribute(10, "class", "enc-pt-name");
        builder.AddContent(11, PatientName);
        // The code span is nested inside the h1, after the name text. It is skipped when Code is
        // null or empty, which includes whenever PatientDetails is null.
        if (!string.IsNullOrEmpty(Code))
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "enc-pt-code");
            builder.AddContent(14, Code);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n        ");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "enc-pt-meta");
        // The meta div is always emitted, even when empty, so the main column keeps the same
        // structure with or without details.
        if (PatientDetails != null)
        {
            // Shown only for a positive age. Age 42 renders "42", a space, then the localized
            // short-years label.
            if (PatientDetails.Age > 0)
            {
                builder.OpenElement(18, "span");
                builder.AddContent(19, PatientDetails.Age);
                builder.AddContent(20, " ");
                builder.AddContent(21, L["EncYearsShort"].Value);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(PatientDetails.GenderName))
            {
                builder.AddMarkupContent(22, Separator);
                builder.OpenElement(23, "span");
                // Unlike blood type and phone, the stored gender name is passed through
                // LocalizerExtensions.Lookup with the localizer before display.
                builder.AddContent(24, LocalizerExtensions.Lookup(L, PatientDetails.GenderName));
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(PatientDetails.BloodTypeName))
            {
                builder.AddMarkupContent(25, Separator);
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "enc-pill outline");
                builder.AddAttribute(28, "style", "font-size:10px;padding:1px 5px;");
                builder.AddContent(29, PatientDetails.BloodTypeName);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(PatientDetails.Phone))
            {
                builder.AddMarkupContent(30, Separator);
                builder.OpenElement(31, "span");
                // Forces left-to-right direction so the phone's characters keep their order inside
                // a right-to-left page.
                builder.AddAttribute(32, "dir", "ltr");
                builder.AddAttribute(33, "style", "font-family:var(--enc-font-mono);font-size:11.5px;");
                builder.AddContent(34, PatientDetails.Phone);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n        ");

        // Flags container inside the main column. Each pill below is decided independently, so any
        // combination of the three can appear.
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "enc-pt-flags");
        if (AllergyCount > 0)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "enc-pill");
            builder.AddAttribute(40, "style", "background:var(--enc-danger-bg,#fef2f2);color:var(--enc-danger);font-size:10px;padding:1px 6px;");
            // Icon is added as raw markup with aria-hidden, so assistive technology reads only the
            // count and its label.
            builder.AddMarkupContent(41, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" style=\"vertical-align:middle;margin-inline-end:3px;\"><path d=\"M10.29 3.86L1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\"></path>\n                        <line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>\n                    ");
            builder.AddContent(42, AllergyCount);
            builder.AddContent(43, " ");
            builder.AddContent(44, L["EncAllergyAlert"].Value);
            builder.CloseElement();
        }
        if (ChronicCount > 0)
        {
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "enc-pill warn");
            builder.AddAttribute(47, "style", "font-size:10px;padding:1px 6px;");
            builder.AddMarkupContent(48, "<span style=\"display:inline-block;width:6px;height:6px;border-radius:50%;background:currentColor;vertical-align:middle;margin-inline-end:3px;\"></span>\n                    ");
            builder.AddContent(49, ChronicCount);
            builder.AddContent(50, " ");
            builder.AddContent(51, L["ChronicConditions"].Value);
            builder.CloseElement();
        }
        if (ActiveMedCount > 0)
        {
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "enc-pill");
            builder.AddAttribute(54, "style", "background:var(--enc-info-bg,#eff6ff);color:var(--enc-info);font-size:10px;padding:1px 6px;");
            builder.AddMarkupContent(55, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" style=\"vertical-align:middle;margin-inline-end:3px;\"><path d=\"M10.5 20H4a2 2 0 0 1-2-2V5c0-1.1.9-2 2-2h3.93a2 2 0 0 1 1.66.9l.82 1.2a2 2 0 0 0 1.66.9H20a2 2 0 0 1 2 2v3\"></path>\n                        <circle cx=\"18\" cy=\"18\" r=\"3\"></circle>\n                        <path d=\"M22 22l-1.5-1.5\"></path></svg>\n                    ");
            builder.AddContent(56, ActiveMedCount);
            builder.AddContent(57, " ");
            builder.AddContent(58, L["EncActiveRx"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Closes the main column; the flags div was closed just before.
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n\n    ");

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "enc-pt-actions");

        // Printing requires an examination with a non-empty Id; a missing Patient or Guid.Empty
        // hides the button.
        if (Patient != null && Patient.Id != Guid.Empty)
        {
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "enc-btn ghost icon sm");
            builder.AddAttribute(64, "title", L["PrintVisitSummary"].Value);
            builder.AddAttribute(65, "aria-label", L["PrintVisitSummary"].Value);
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPrint.InvokeAsync()));
            builder.AddMarkupContent(67, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" aria-hidden=\"true\"><polyline points=\"6 9 6 2 18 2 18 9\"></polyline>\n                    <path d=\"M6 18H4a2 2 0 0 1-2-2v-5a2 2 0 0 1 2-2h16a2 2 0 0 1 2 2v5a2 2 0 0 1-2 2h-2\"></path>\n                    <rect x=\"6\" y=\"14\" width=\"12\" height=\"8\"></rect></svg>");
            builder.CloseElement();
        }

        // Rendered only when the parent bound a handler, so the chart button disappears when there
        // is no chart action.
        if (OnOpenChart.HasDelegate)
        {
            builder.OpenElement(68, "button");
            builder.AddAttribute(69, "class", "enc-btn ghost sm");
            builder.AddAttribute(70, "title", L["EncPatientChart"].Value);
            builder.AddAttribute(71, "aria-label", L["EncPatientChart"].Value);
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenChart.InvokeAsync()));
            builder.AddMarkupContent(73, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" aria-hidden=\"true\"><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\"></path>\n                    <polyline points=\"14 2 14 8 20 8\"></polyline>\n                    <line x1=\"16\" y1=\"13\" x2=\"8\" y2=\"13\"></line>\n                    <line x1=\"16\" y1=\"17\" x2=\"8\" y2=\"17\"></line>\n                    <polyline points=\"10 9 9 9 8 9\"></polyline></svg>\n                ");
            builder.AddContent(74, L["EncPatientChart"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(75, "button");
        builder.AddAttribute(76, "class", "enc-btn ghost icon sm");
        // The title adds the "(Ctrl K)" hint while the aria-label stays the plain label. No key
        // handler is registered in this component.
        builder.AddAttribute(77, "title", $"{L["CommandPalette"].Value} (Ctrl K)");
        builder.AddAttribute(78, "aria-label", L["CommandPalette"].Value);
        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCommandPalette.InvokeAsync()));
        builder.AddMarkupContent(80, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" aria-hidden=\"true\"><circle cx=\"11\" cy=\"11\" r=\"7\"></circle>\n                <line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(81, "\n        ");

        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "class", "enc-btn ghost icon sm");
        builder.AddAttribute(84, "title", L["EncTweaksTitle"].Value);
        builder.AddAttribute(85, "aria-label", L["EncTweaksTitle"].Value);
        // The Tweaks icon markup carries no aria-hidden, unlike the other icons; the button's
        // accessible name still comes from the aria-label.
        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTweaks.InvokeAsync()));
        builder.AddMarkupContent(87, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"><line x1=\"4\" y1=\"6\" x2=\"20\" y2=\"6\"></line>\n                <line x1=\"4\" y1=\"12\" x2=\"14\" y2=\"12\"></line>\n                <line x1=\"4\" y1=\"18\" x2=\"20\" y2=\"18\"></line>\n                <circle cx=\"18\" cy=\"6\" r=\"2\" fill=\"var(--enc-surface)\" stroke=\"currentColor\"></circle>\n                <circle cx=\"10\" cy=\"12\" r=\"2\" fill=\"var(--enc-surface)\" stroke=\"currentColor\"></circle>\n                <circle cx=\"16\" cy=\"18\" r=\"2\" fill=\"var(--enc-surface)\" stroke=\"currentColor\"></circle></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(88, "\n        ");

        // Pause and Save show visible localized text, so they set no title or aria-label.
        builder.OpenElement(89, "button");
        builder.AddAttribute(90, "class", "enc-btn ghost");
        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPause.InvokeAsync()));
        builder.AddMarkupContent(92, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" aria-hidden=\"true\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle>\n                <polyline points=\"12 6 12 12 16 14\"></polyline></svg>\n            ");
        builder.AddContent(93, L["EncPauseVisit"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n        ");

        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "class", "enc-btn primary");
        builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSave.InvokeAsync()));
        builder.AddMarkupContent(98, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>\n            ");
        builder.AddContent(99, L["EncSaveVisit"].Value);
        builder.AddMarkupContent(100, "\n            ");
        // The "Ctrl S" badge is display text only; this component wires no keyboard shortcut to
        // OnSave.
        builder.AddMarkupContent(101, "<span class=\"enc-kbd\">Ctrl S</span>");
        builder.CloseElement();

        // Closes the actions div; the final CloseElement below ends the outer bar opened first.
        builder.CloseElement();

        builder.CloseElement();
    }
}
