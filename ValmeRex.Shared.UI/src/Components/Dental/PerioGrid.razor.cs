using ValmeRex.Services.DTOs;
using ValmeRex.Services.Dental;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Components.Dental;

/// <summary>
/// The periodontal six-point chart, drawn as the classic two strips.
/// </summary>
public class PerioGrid : ComponentBase
{
    private const string ModulePath = "./_content/ValmeRex.Shared.UI/js/perioGrid.js";

    private ElementReference _container;
    private IJSObjectReference? _module;

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// The chart's teeth, keyed by tooth number. A tooth the grid draws but
    /// cannot find here is added to this dictionary.
    /// </summary>
    [Parameter, EditorRequired] public Dictionary<string, PerioToothDto> Teeth { get; set; } = new();

    /// <summary>
    /// The previous visit, drawn behind the editable rows so a probing depth
    /// that got worse — or better — is seen without turning a page.
    /// </summary>
    [Parameter] public IReadOnlyDictionary<string, PerioToothDto>? Previous { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>Fires after any value changes, so the page can autosave.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script is imported only on the first render, and only if ReadOnly is false then. A
        // grid that later becomes editable never attaches.
        if (!firstRender || ReadOnly) return;
        try
        {
            // Only a lost circuit is swallowed; any other JS failure propagates.
            _module = await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            await _module.InvokeVoidAsync("attach", _container);
        }
        catch (JSDisconnectedException) { /* circuit went away first */ }
    }

    /// <summary>The rows, arch by arch: upper, then lower.</summary>
    private static readonly Arch[] Arches =
    [
        new(true, [..DentalTeeth.UpperRight, ..DentalTeeth.UpperLeft]),
        new(false, [..DentalTeeth.LowerRight, ..DentalTeeth.LowerLeft]),
    ];

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "perio-grid-wrap");
        // Forced left-to-right, because SitesOnScreen decides order by which side is on screen
        // right. A right-to-left page would otherwise mirror the teeth and put every mesial site
        // on the wrong side.
        __builder.AddAttribute(2, "dir", "ltr");
        __builder.AddElementReferenceCapture(3, __value => _container = (Microsoft.AspNetCore.Components.ElementReference)__value);
        foreach (var arch in Arches)
        {
            __builder.OpenElement(4, "table");
            __builder.AddAttribute(5, "class", "perio-grid");
            __builder.OpenElement(6, "tbody");
            // Mobility and furcation both share the grade ceiling of 3.
            __builder.AddContent(7, RowNumber(arch.Teeth, L["Mobility"], t => t.Mobility, (t, v) => t.Mobility = v, 3));
            __builder.AddMarkupContent(8, "\r\n                ");
            __builder.AddContent(9, RowNumber(arch.Teeth, L["Furcation"], t => t.Furcation, (t, v) => t.Furcation = v, 3));
            __builder.AddMarkupContent(10, "\r\n                ");
            __builder.AddContent(11, RowFlags(arch.Teeth, L["Bleeding"], buccal: true, bleeding: true));
            __builder.AddMarkupContent(12, "\r\n                ");
            __builder.AddContent(13, RowFlags(arch.Teeth, L["Plaque"], buccal: true, bleeding: false));
            __builder.AddMarkupContent(14, "\r\n                ");
            __builder.AddContent(15, RowSites(arch.Teeth, L["GingivalMargin"], buccal: true, depth: false));
            __builder.AddMarkupContent(16, "\r\n                ");
            __builder.AddContent(17, RowSites(arch.Teeth, L["ProbingDepth"], buccal: true, depth: true));
            __builder.AddMarkupContent(18, "\r\n                ");
            // The lingual rows below the tooth row repeat the buccal rows in reverse, so each side
            // reads outward from the tooth numbers.
            __builder.AddContent(19, RowAttachment(arch.Teeth, buccal: true));
            __builder.AddMarkupContent(20, "\r\n                ");
            __builder.OpenElement(21, "tr");
            __builder.AddAttribute(22, "class", "perio-grid__teeth");
            __builder.OpenElement(23, "th");
            __builder.AddMarkupContent(24, "↑ ");
            __builder.AddContent(25, L["Buccal"]);
            __builder.AddMarkupContent(26, " · ↓ ");
            // The upper arch's inner side is labelled palatal, and the lower arch's lingual.
            __builder.AddContent(27, arch.Upper ? L["Palatal"] : L["Lingual"]);
            __builder.CloseElement();
            foreach (var n in arch.Teeth)
            {
                // Tooth may add an entry to Teeth while rendering, so the parameter dictionary
                // grows during the first draw.
                var data = Tooth(n);
                __builder.OpenElement(28, "td");
                __builder.OpenElement(29, "button");
                __builder.AddAttribute(30, "type", "button");
                // Missing wins over implant if both are set.
                __builder.AddAttribute(31, "class", "perio-grid__tooth " + (data.IsMissing ? "is-missing" : data.IsImplant ? "is-implant" : null));
                __builder.AddAttribute(32, "disabled", ReadOnly);
                __builder.AddAttribute(33, "title", ToothTitle(data));
                __builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CycleTooth(data)));
                __builder.AddContent(35, n);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n                ");
            __builder.AddContent(37, RowAttachment(arch.Teeth, buccal: false));
            __builder.AddMarkupContent(38, "\r\n                ");
            __builder.AddContent(39, RowSites(arch.Teeth, L["ProbingDepth"], buccal: false, depth: true));
            __builder.AddMarkupContent(40, "\r\n                ");
            __builder.AddContent(41, RowSites(arch.Teeth, L["GingivalMargin"], buccal: false, depth: false));
            __builder.AddMarkupContent(42, "\r\n                ");
            __builder.AddContent(43, RowFlags(arch.Teeth, L["Bleeding"], buccal: false, bleeding: true));
            __builder.AddMarkupContent(44, "\r\n                ");
            __builder.AddContent(45, RowFlags(arch.Teeth, L["Plaque"], buccal: false, bleeding: false));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>A tooth not on the chart is created, not skipped — the caller's
    /// dictionary is the page's state, and a row it refuses to invent is a
    /// dead input.</summary>
    private PerioToothDto Tooth(string number)
        => Teeth.TryGetValue(number, out var t) ? t : Teeth[number] = new PerioToothDto { ToothNumber = number };

    /// <summary>
    /// The three screen positions for one tooth's three buccal (or three
    /// lingual) sites. Where the mesial side is not on the right, the order
    /// is reversed, so "middle" is always under the tooth.
    /// </summary>
    private static int[] SitesOnScreen(string tooth, bool buccal)
    {
        var offset = buccal ? 0 : 3;
        // Sites 0–2 are buccal and 3–5 lingual. The middle index (1 or 4) always stays in the
        // centre, and only the two ends swap. For example, buccal with mesial on the right gives
        // [0, 1, 2], otherwise [2, 1, 0]; lingual gives [3, 4, 5] or [5, 4, 3].
        return DentalTeeth.MesialOnRight(tooth) ? [offset, offset + 1, offset + 2] : [offset + 2, offset + 1, offset];
    }

    /// <summary>Three numeric inputs per tooth: probing depth or gingival
    /// margin, one per site.</summary>
    private RenderFragment RowSites(IReadOnlyList<string> teeth, string label, bool buccal, bool depth)
        => __builder =>
        {
            __builder.OpenElement(46, "tr");
            __builder.AddAttribute(47, "class", depth ? "perio-grid__pd" : "perio-grid__gm");
            __builder.OpenElement(48, "th");
            __builder.AddContent(49, label);
            __builder.CloseElement();
            foreach (var n in teeth)
            {
                var tooth = Tooth(n);
                __builder.OpenElement(50, "td");
                __builder.AddAttribute(51, "class", tooth.IsMissing ? "is-missing" : null);
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "perio-grid__sites");
                foreach (var site in SitesOnScreen(n, buccal))
                {
                    var values = depth ? tooth.Depths : tooth.Recessions;
                    // Site runs 0 to 5, so Depths and Recessions must each hold at least six
                    // entries.
                    var value = values[site];
                    __builder.OpenElement(54, "input");
                    __builder.AddAttribute(55, "class", "perio-in " + (depth ? DepthClass(value) : null) + " " + (depth ? ChangeClass(n, site, value) : null));
                    __builder.AddAttribute(56, "inputmode", "numeric");
                    __builder.AddAttribute(57, "maxlength", "3");
                    // The label shows the stored site plus one (1–6), not the position on screen.
                    __builder.AddAttribute(58, "aria-label", $"{n} {label} {site + 1}");
                    // This holds the stored index, not the screen position, so a site keeps the
                    // same key whichever way its tooth is ordered.
                    __builder.AddAttribute(59, "data-site", $"{n}-{site}");
                    // Only gingival-margin inputs are marked signed. Parse accepts a leading minus
                    // for either row.
                    __builder.AddAttribute(60, "data-signed", depth ? null : "1");
                    __builder.AddAttribute(61, "value", value);
                    // A missing tooth's values stay stored but cannot be edited.
                    __builder.AddAttribute(62, "disabled", ReadOnly || tooth.IsMissing);
                    __builder.AddAttribute(63, "title", PreviousTitle(n, site, depth));
                    // This writes straight into the tooth's own array, so the change is in the
                    // page's state before OnChanged fires.
                    __builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSite(values, site, e.Value)));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };

    /// <summary>Calculated, never typed, drawn in a row of its own so it
    /// reads as a result and not an input.</summary>
    private RenderFragment RowAttachment(IReadOnlyList<string> teeth, bool buccal)
        => __builder =>
        {
            __builder.OpenElement(65, "tr");
            __builder.AddAttribute(66, "class", "perio-grid__cal");
            __builder.OpenElement(67, "th");
            __builder.AddContent(68, L["AttachmentLoss"]);
            __builder.CloseElement();
            foreach (var n in teeth)
            {
                var tooth = Tooth(n);
                __builder.OpenElement(69, "td");
                __builder.AddAttribute(70, "class", tooth.IsMissing ? "is-missing" : null);
                __builder.OpenElement(71, "div");
                __builder.AddAttribute(72, "class", "perio-grid__sites");
                foreach (var site in SitesOnScreen(n, buccal))
                {
                    __builder.OpenElement(73, "span");
                    __builder.AddContent(74, tooth.AttachmentLoss(site));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };

    /// <summary>Bleeding and plaque: on-or-off pips. A tap, not a keystroke —
    /// there is no value to type.</summary>
    private RenderFragment RowFlags(IReadOnlyList<string> teeth, string label, bool buccal, bool bleeding)
        => __builder =>
        {
            __builder.OpenElement(75, "tr");
            __builder.AddAttribute(76, "class", "perio-grid__flags");
            __builder.OpenElement(77, "th");
            __builder.AddContent(78, label);
            __builder.CloseElement();
            foreach (var n in teeth)
            {
                var tooth = Tooth(n);
                var flags = bleeding ? tooth.Bleeding : tooth.Plaque;
                __builder.OpenElement(79, "td");
                __builder.AddAttribute(80, "class", tooth.IsMissing ? "is-missing" : null);
                __builder.OpenElement(81, "div");
                __builder.AddAttribute(82, "class", "perio-grid__sites");
                foreach (var site in SitesOnScreen(n, buccal))
                {
                    var on = flags[site];
                    var data = $"{n}-{site}";
                    __builder.OpenElement(83, "button");
                    __builder.AddAttribute(84, "type", "button");
                    // Kept out of the tab order, so Tab moves between numeric inputs only and
                    // flags are set by tapping.
                    __builder.AddAttribute(85, "tabindex", "-1");
                    __builder.AddAttribute(86, "class", "perio-grid__flag " + (bleeding ? "perio-grid__flag--bleed" : "perio-grid__flag--plaque") + " " + (on ? "is-on" : null));
                    __builder.AddAttribute(87, "data-bleed", bleeding ? data : null);
                    __builder.AddAttribute(88, "data-plaque", bleeding ? null : data);
                    __builder.AddAttribute(89, "aria-pressed", on ? "true" : "false");
                    __builder.AddAttribute(90, "aria-label", $"{n} {label} {site + 1}");
                    __builder.AddAttribute(91, "disabled", ReadOnly || tooth.IsMissing);
                    __builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(flags, site)));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };

    /// <summary>Mobility and furcation: whole-tooth grades, so one input per
    /// tooth rather than per site.</summary>
    private RenderFragment RowNumber(
        IReadOnlyList<string> teeth, string label,
        Func<PerioToothDto, int?> get, Action<PerioToothDto, int?> set, int max)
        => __builder =>
        {
            __builder.OpenElement(93, "tr");
            __builder.AddAttribute(94, "class", "perio-grid__grade");
            __builder.OpenElement(95, "th");
            __builder.AddContent(96, label);
            __builder.CloseElement();
            foreach (var n in teeth)
            {
                var tooth = Tooth(n);
                __builder.OpenElement(97, "td");
                __builder.AddAttribute(98, "class", tooth.IsMissing ? "is-missing" : null);
                __builder.OpenElement(99, "input");
                __builder.AddAttribute(100, "class", "perio-in perio-in--grade");
                __builder.AddAttribute(101, "inputmode", "numeric");
                // One character allows only 0–9. A lone "-" fails to parse and clears the grade.
                __builder.AddAttribute(102, "maxlength", "1");
                __builder.AddAttribute(103, "value", get(tooth));
                __builder.AddAttribute(104, "aria-label", n + " " + label);
                __builder.AddAttribute(105, "data-site", n + "-g");
                __builder.AddAttribute(106, "disabled", ReadOnly || tooth.IsMissing);
                // The tooth is captured per cell, so the handler writes to the tooth that was
                // drawn even if Teeth is replaced later.
                __builder.AddAttribute(107, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetGrade(tooth, set, e.Value, max)));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };

    /// <summary>A depth of four or more is a pocket; six or more is deep.
    /// Colour grades, not diagnoses — the number still decides, and the
    /// number is what is typed.</summary>
    private static string? DepthClass(int? depth)
        => depth switch { >= 6 => "is-deep", >= 4 => "is-pocket", _ => null };

    /// <summary>Against the previous visit for the same position. A change of
    /// two or more either way gets a class of its own.</summary>
    private string? ChangeClass(string number, int site, int? depth)
    {
        if (depth is not { } d) return null;
        // No previous chart, or no such tooth in it, means no class. A previous tooth found here
        // must have a Depths array covering this site.
        if (Previous?.GetValueOrDefault(number)?.Depths[site] is not { } earlier) return null;
        // The change is measured in whole units. For example, 3 then 5 is +2, giving "is-worse"; 3
        // then 4 is +1, giving no class; 6 then 4 is -2, giving "is-better".
        return (d - earlier) switch { >= 2 => "is-worse", <= -2 => "is-better", _ => null };
    }

    /// <summary>The number last visit — the <c>title</c> is what puts it under
    /// the cursor without a grid taking over the screen.</summary>
    private string? PreviousTitle(string number, int site, bool depth)
    {
        var tooth = Previous?.GetValueOrDefault(number);
        // The previous value for the same stored site, from the same row kind.
        if ((depth ? tooth?.Depths[site] : tooth?.Recessions[site]) is not { } value) return null;
        return string.Format(L["PreviousValue"], value);
    }

    private string ToothTitle(PerioToothDto tooth)
        => tooth.IsMissing ? L["ToothCondition_Missing"]
         : tooth.IsImplant ? L["Implant"]
         : L["PerioToothToggleHint"];

    /// <summary>A tap cycles the tooth: present, then missing, then implant,
    /// then present again.</summary>
    private Task CycleTooth(PerioToothDto tooth)
    {
        (tooth.IsMissing, tooth.IsImplant) = tooth.IsMissing ? (false, true) : tooth.IsImplant ? (false, false) : (true, false);
        // The flags are already swapped together, so after a tap a tooth is never both missing and
        // implant. One that arrives with both set moves to implant.
        return OnChanged.InvokeAsync();
    }

    private static int? Parse(object? value)
    {
        var text = value?.ToString();
        // An empty or non-numeric entry becomes null, so clearing a box stores "no value", not
        // zero.
        return int.TryParse(text, out var n) ? n : null;
    }

    private Task SetSite(int?[] values, int site, object? value)
    {
        // Site values are not clamped; any integer that parses is kept, limited only by the box's
        // three characters.
        values[site] = Parse(value);
        return OnChanged.InvokeAsync();
    }

    private Task SetGrade(PerioToothDto tooth, Action<PerioToothDto, int?> set, object? value, int max)
    {
        // Out-of-range grades are clamped, not rejected. With max 3, an entered 7 is stored as 3.
        // Text that does not parse clears the grade to null.
        var n = Parse(value);
        set(tooth, n is { } g ? Math.Clamp(g, 0, max) : null);
        return OnChanged.InvokeAsync();
    }

    private Task Toggle(bool[] flags, int site)
    {
        // Flips the stored flag in the tooth's own array; OnChanged then reports it.
        flags[site] = !flags[site];
        return OnChanged.InvokeAsync();
    }

    /// <summary>A named pair of strips, so the two rows a dentist reads as one
    /// arch are drawn as one.</summary>
    private sealed record Arch(bool Upper, IReadOnlyList<string> Teeth);
}
