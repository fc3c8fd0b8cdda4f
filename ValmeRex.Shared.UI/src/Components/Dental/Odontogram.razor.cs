/*
 * Draws a dental chart as SVG. Each quadrant is one svg holding a row of teeth, and each tooth is
 * a square crown split into five clickable polygons, with extra marks for whole-tooth work,
 * absence, implants and canal treatment. OnParametersSet rebuilds a per-tooth lookup from Records
 * and lays the current selection over it, so the chart previews a condition before it is saved.
 * Quadrant, Tooth and Surface are nested render fragments that read that lookup. SurfaceClass and
 * WholeToothMark choose colour classes, ranking procedure status ahead of the tooth's condition.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.Dental;
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Dental;

public partial class Odontogram : ComponentBase
{
    /// <summary>
    /// Cell is the horizontal slot per tooth in SVG units, and every quadrant svg is 64 units tall.
    /// Crown is the side of the outer square. Inset is the gap between the outer and inner squares.
    /// </summary>
    private const int Cell = 48;
    private const int Crown = 40;
    private const int Inset = 12;
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Parameter]
    public IReadOnlyList<ToothRecordDto> Records { get; set; } = Array.Empty<ToothRecordDto>();
    [Parameter]
    public Dentition Dentition { get; set; }
    [Parameter]
    public string? SelectedTooth { get; set; }
    [Parameter]
    public ToothCondition? SelectedCondition { get; set; }
    [Parameter]
    public string? SelectedSurfaces { get; set; }
    [Parameter]
    public EventCallback<string> OnToothClick { get; set; }
    [Parameter]
    public EventCallback<(string Tooth, char Surface)> OnSurfaceClick { get; set; }
    /// <summary>
    /// Holds at most one record per tooth number. Every render fragment below reads it rather than
    /// Records.
    /// </summary>
    private Dictionary<string, ToothRecordDto> _byTooth = new();
    protected override void OnParametersSet()
    {
        // Rebuilt from scratch on each parameter change, so a preview from an earlier selection
        // does not linger. When tooth numbers repeat, only the first record is kept.
        _byTooth = Records.GroupBy(r => r.ToothNumber).ToDictionary(g => g.Key, g => g.First());
        // The preview takes its condition and surfaces from the selection but keeps the stored
        // record's procedures, so procedure colours and rings still show.
        if (SelectedTooth != null && SelectedCondition is { } condition)
        {
            var existing = _byTooth.GetValueOrDefault(SelectedTooth);
            _byTooth[SelectedTooth] = new ToothRecordDto
            {
                ToothNumber = SelectedTooth,
                Condition = condition,
                AffectedSurfaces = SelectedSurfaces,
                Procedures = existing?.Procedures ?? new List<DentalProcedureDto>()
            };
        }
    }
    private RenderFragment Quadrant(IReadOnlyList<string> teeth, bool leftOfMidline) => tb =>
    {
        var width = teeth.Count * Cell;
        tb.OpenElement(0, "div");
        tb.AddAttribute(1, "class", "odontogram__quadrant " + (leftOfMidline ? "odontogram__quadrant--left" : "odontogram__quadrant--right"));
        tb.OpenElement(2, "svg");
        tb.AddAttribute(3, "viewBox", $"0 0 {width} 64");
        // A full quadrant of 8 teeth gets 100%, and 5 teeth get 62.5%, so every tooth is the same
        // size on screen. Invariant formatting keeps the decimal point as '.' whatever the
        // culture.
        tb.AddAttribute(4, "style", FormattableString.Invariant($"width: {teeth.Count * 100.0 / 8}%"));
        tb.AddAttribute(5, "role", "group");
        // Teeth are placed left to right in the order the caller passes them, each at i * Cell.
        for (var i = 0; i < teeth.Count; i++)
        {
            tb.AddContent(6, Tooth(teeth[i], i * Cell));
        }
        tb.CloseElement();
        tb.CloseElement();
    };
    private RenderFragment Tooth(string tooth, int x) => tb =>
    {
        // Worked example for x = 96 on an upper tooth: ix = 100, iy = 18, jx = 112, jy = 30. The
        // outer square spans 100..140 by 18..58, and the inner square is 16 units wide. The number
        // is drawn at y 13. A lower tooth uses a crown at y 4..44 and puts its number at y 61.
        var upper = DentalTeeth.IsUpper(tooth);
        var rec = _byTooth.GetValueOrDefault(tooth);
        const int Gap = 4;
        // Upper teeth sit on the lower edge of their cell, lower teeth on the upper edge.
        var top = upper ? 18 : Gap;
        var ix = x + Gap;
        var iy = top;
        var jx = ix + Inset;
        var jy = iy + Inset;
        const int Crown2 = Crown - 2 * Inset; // inner square
        // The top trapezoid is B on upper teeth and L on lower ones, and the bottom trapezoid gets
        // the other letter. The left and right trapezoids get D and M, swapped according to
        // MesialOnRight.
        var surf = upper ? 'B' : 'L';
        var lin = upper ? 'L' : 'B';
        var face = DentalTeeth.MesialOnRight(tooth) ? 'D' : 'M'; // mesial is the quadrant's midline side
        var confacet = DentalTeeth.MesialOnRight(tooth) ? 'M' : 'D';
        var selected = tooth == SelectedTooth;
        var gone = rec?.Condition is ToothCondition.Missing or ToothCondition.Extracted;

        // The condition label is looked up under a key built from the enum name, such as
        // ToothCondition_Decayed.
        var aria = $"{L["Tooth"]} {tooth}" + (rec is null ? "" : $", {L[$"ToothCondition_{rec.Condition}"]}");

        tb.OpenElement(0, "g");
        tb.AddAttribute(1, "class", ToothClass(rec, selected));
        tb.AddAttribute(2, "role", "button");
        tb.AddAttribute(3, "tabindex", "0");
        tb.AddAttribute(4, "aria-label", aria);
        tb.AddAttribute(5, "aria-pressed", selected ? "true" : "false");
        // The whole group is the tooth's button. Surface polygons stop click propagation, so a
        // surface click raises only OnSurfaceClick.
        tb.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => OnToothClick.InvokeAsync(tooth)));
        tb.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnToothKey(e, tooth)));
        tb.OpenElement(8, "title"); tb.AddContent(9, aria); tb.CloseElement();
        // This invisible rect covers the full 48 by 64 cell, so clicks on the gaps or on the
        // number still reach the group.
        tb.AddContent(10, (RenderFragment)(t => { t.OpenElement(0, "rect"); t.AddAttribute(1, "class", "odontogram__hit"); t.AddAttribute(2, "x", x); t.AddAttribute(3, "y", 0); t.AddAttribute(4, "width", Cell); t.AddAttribute(5, "height", 64); t.CloseElement(); }));
        tb.AddContent(11, (RenderFragment)(t =>
        {
            t.OpenElement(0, "text");
            t.AddAttribute(1, "class", "odontogram__number");
            t.AddAttribute(2, "x", x + Cell / 2);
            t.AddAttribute(3, "y", upper ? 13 : 61);
            t.AddAttribute(4, "text-anchor", "middle");
            t.AddContent(5, tooth);
            t.CloseElement();
        }));

        // Five surfaces: facial/labial, lingual/palatal, mesial, distal, occluding/incising.
        tb.AddContent(12, Surface(tooth, surf, rec, $"{ix},{iy} {ix + Crown},{iy} {jx + Crown2},{jy} {jx},{jy}"));
        tb.AddContent(13, Surface(tooth, lin, rec, $"{ix},{iy + Crown} {ix + Crown},{iy + Crown} {jx + Crown2},{jy + Crown2} {jx},{jy + Crown2}"));
        tb.AddContent(14, Surface(tooth, face, rec, $"{ix},{iy} {jx},{jy} {jx},{jy + Crown2} {ix},{iy + Crown}"));
        tb.AddContent(15, Surface(tooth, confacet, rec, $"{ix + Crown},{iy} {jx + Crown2},{jy} {jx + Crown2},{jy + Crown2} {ix + Crown},{iy + Crown}"));
        tb.AddContent(16, Surface(tooth, DentalTeeth.IsAnterior(tooth) ? 'I' : 'O', rec, $"{jx},{jy} {jx + Crown2},{jy} {jx + Crown2},{jy + Crown2} {jx},{jy + Crown2}"));

        // Whole-tooth procedures (no surfaces), shown as a ring.
        var whole = WholeToothMark(rec);
        // The ring sits 2 units outside the crown on every side, making a 44 by 44 box. Its
        // modifier class comes straight from WholeToothMark.
        if (whole != null)
        {
            tb.OpenElement(17, "rect");
            tb.AddAttribute(18, "class", "odontogram__ring odontogram__ring--" + whole);
            tb.AddAttribute(19, "x", ix - 2);
            tb.AddAttribute(20, "y", iy - 2);
            tb.AddAttribute(21, "width", Crown + 4);
            tb.AddAttribute(22, "height", Crown + 4);
            tb.AddAttribute(23, "rx", "5");
            tb.CloseElement();
        }
        // Extraction/absence drawn as a cross, implant as a threaded post, RCT with a canal line.
        if (gone)
        {
            tb.OpenElement(24, "path");
            tb.AddAttribute(25, "class", "odontogram__cross");
            // Two diagonals run corner to corner across the outer square.
            tb.AddAttribute(26, "d", $"M{ix},{iy} L{ix + Crown},{iy + Crown} M{ix + Crown},{iy} L{ix},{iy + Crown}");
            tb.CloseElement();
        }
        if (rec?.Condition == ToothCondition.Implant)
        {
            tb.OpenElement(27, "path");
            tb.AddAttribute(28, "class", "odontogram__implant");
            // Three 12-unit horizontal strokes, 8 units apart, are centred on the crown.
            tb.AddAttribute(29, "d", $"M{x + Cell / 2 - 6},{iy + Crown / 2 - 8} h12 M{x + Cell / 2 - 6},{iy + Crown / 2} h12 M{x + Cell / 2 - 6},{iy + Crown / 2 + 8} h12");
            tb.CloseElement();
        }
        if (rec?.Condition == ToothCondition.Root_Canal)
        {
            tb.OpenElement(30, "path");
            tb.AddAttribute(31, "class", "odontogram__rct");
            // A vertical line runs down the crown's centre, 3 units in from its top and bottom.
            tb.AddAttribute(32, "d", $"M{x + Cell / 2},{iy + 3} V{iy + Crown - 3}");
            tb.CloseElement();
        }
        tb.CloseElement();
    };
    private RenderFragment Surface(string tooth, char surface, ToothRecordDto? record, string points) => tb =>
    {
        tb.OpenElement(0, "polygon");
        tb.AddAttribute(1, "class", SurfaceClass(record, surface));
        tb.AddAttribute(2, "points", points);
        tb.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, () => OnSurfaceClick.InvokeAsync((tooth, surface))));
        // Without this, a surface click would also trigger the enclosing tooth's onclick.
        tb.AddEventStopPropagationAttribute(4, "onclick", true);
        tb.OpenElement(5, "title"); tb.AddContent(6, $"{tooth} {surface}"); tb.CloseElement();
        tb.CloseElement();
    };
    /// <summary>
    /// Unerupted teeth get the impacted modifier, and Missing or Extracted teeth get the gone
    /// modifier.
    /// </summary>
    private static string ToothClass(ToothRecordDto? record, bool selected) =>
        "odontogram__tooth" + (selected ? " odontogram__tooth--selected" : "")
        + (record?.Condition is ToothCondition.Missing or ToothCondition.Extracted ? " odontogram__tooth--gone" : "")
        + (record?.Condition == ToothCondition.Unerupted ? " odontogram__tooth--impacted" : "");

    /// <summary>
    /// Checks run in priority order: a planned procedure on the surface, then a completed one, then
    /// a condition tone if the surface is among AffectedSurfaces, then an existing procedure.
    /// Example: a Decayed tooth with O affected and a planned procedure covering O shows planned,
    /// not decayed.
    /// </summary>
    private static string SurfaceClass(ToothRecordDto? record, char surface)
    {
        if (record is null) return "odontogram__surface";
        var procs = record.Procedures.Where(p => DentalSurfaces.Contains(p.Surfaces, surface)).ToList();
        if (procs.Any(p => p.Status == DentalProcedureStatus.Planned)) return "odontogram__surface odontogram__surface--planned";
        if (procs.Any(p => p.Status == DentalProcedureStatus.Completed)) return "odontogram__surface odontogram__surface--done";
        if (DentalSurfaces.Contains(record.AffectedSurfaces, surface))
        {
            // Conditions without a tone fall through, so the existing-procedure check still
            // applies to them.
            var tone = record.Condition switch
            {
                ToothCondition.Decayed or ToothCondition.Residual => "decayed",
                ToothCondition.Fractured => "fractured",
                ToothCondition.Restored or ToothCondition.Sealant => "existing",
                _ => null
            };
            if (tone != null) return $"odontogram__surface odontogram__surface--{tone}";
        }
        if (procs.Any(p => p.Status == DentalProcedureStatus.Existing)) return "odontogram__surface odontogram__surface--existing";
        return "odontogram__surface";
    }

    /// <summary>
    /// Only procedures with no surfaces that are not Cancelled count as whole-tooth work. Planned
    /// outranks Completed.
    /// </summary>
    private static string? WholeToothMark(ToothRecordDto? record)
    {
        if (record is null) return null;
        var whole = record.Procedures.Where(p => string.IsNullOrEmpty(p.Surfaces) && p.Status != DentalProcedureStatus.Cancelled).ToList();
        if (whole.Any(p => p.Status == DentalProcedureStatus.Planned)) return "planned";
        if (whole.Any(p => p.Status == DentalProcedureStatus.Completed)) return "done";
        // Crown and Bridge show an existing ring, and Residual shows a planned ring even with no
        // procedures at all. Any other condition gets an existing ring only if whole-tooth
        // procedures remain, and no ring otherwise.
        return record.Condition switch
        {
            ToothCondition.Crown or ToothCondition.Bridge => "existing",
            ToothCondition.Residual => "planned",
            _ => whole.Count > 0 ? "existing" : null
        };
    }

    /// <summary>
    /// Enter and Space act like a click on the focused tooth, and other keys are ignored.
    /// </summary>
    private Task OnToothKey(KeyboardEventArgs e, string tooth) =>
        e.Key is "Enter" or " " ? OnToothClick.InvokeAsync(tooth) : Task.CompletedTask;
}
