/*
 * Renders the vital-signs entry card of an examination form as a hand-built Blazor render tree,
 * with one VitalCell per enabled vital and one per configured custom vital. Each cell is given the
 * value held in Dto, the newest non-zero reading from History, range flags and a trend, plus an
 * OnCommit callback that parses the typed text and writes it back into Dto. A successful commit
 * fires Committed, which stamps the capture time shown in the header. OnParametersSet refreshes
 * the config and the previous blood pressure before each render, and it clears the capture time
 * and the history toggle whenever a different Dto instance arrives.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Patient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Encounters;

public class EncounterVitals : ComponentBase
{
    /// <summary>
    /// Commit callbacks write straight into this instance. OnParametersSet uses reference identity,
    /// not contents, to decide whether a new form is bound.
    /// </summary>
    [Parameter, EditorRequired] public ExaminationCreateUpdateDto Dto { get; set; } = new();
    [Parameter] public ValmeRex.Services.DTOs.VitalSignsConfig? Config { get; set; }
    [Parameter] public Guid? PatientId { get; set; }
    /// <summary>
    /// Prev and _prevBp both take the first matching entry, so the order of this list decides which
    /// exam counts as the previous one.
    /// </summary>
    [Parameter] public IReadOnlyList<ExaminationDto> History { get; set; } = Array.Empty<ExaminationDto>();

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// Never null after OnParametersSet, which falls back to a default config when Config is not
    /// given.
    /// </summary>
    private ValmeRex.Services.DTOs.VitalSignsConfig _config = new();
    /// <summary>
    /// Holds one whole exam so that the previous systolic and diastolic values come from the same
    /// reading, not from two different exams.
    /// </summary>
    private ExaminationDto? _prevBp;
    /// <summary>
    /// Null until a cell commits after the last reset; it holds local time and is shown as HH:mm.
    /// </summary>
    private DateTime? _capturedAt;
    private bool _showHistory;

    private int CellCount => 2
        + (_config.ShowBloodPressure ? 1 : 0)
        + (_config.ShowTemperature ? 1 : 0)
        + (_config.ShowRespiratoryRate ? 1 : 0)
        + (_config.ShowWeight ? 1 : 0)
        + _config.CustomVitals.Count;
    /// <summary>
    /// The last Dto instance seen, kept only for the reference check in OnParametersSet.
    /// </summary>
    private ValmeRex.Services.DTOs.ExaminationCreateUpdateDto? _shownDto;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "enc-card enc-vitals-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "enc-card-hd");
        builder.OpenElement(4, "h4");
        builder.AddContent(5, L["VitalSigns"].Value);
        // The time is appended only after some cell has committed since the last reset.
        if (_capturedAt is DateTime capturedAt)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "sub");
            builder.AddMarkupContent(8, "· ");
            builder.AddContent(9, L["EncCapturedAt"].Value);
            builder.AddContent(10, " ");
            // The bdi element with dir=ltr keeps the HH:mm time in left-to-right order inside
            // right-to-left translated text.
            builder.OpenElement(11, "bdi");
            builder.AddAttribute(12, "dir", "ltr");
            builder.AddContent(13, capturedAt.ToString("HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The toggle button appears only when there is a patient and at least one earlier exam.
        if (PatientId.HasValue && History.Count > 0)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "enc-btn ghost sm");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "aria-expanded", _showHistory ? "true" : "false");
            // Passing this as the receiver makes Blazor re-render the component after the click,
            // so the flipped flag takes effect at once.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showHistory = !_showHistory; }));
            builder.AddContent(19, L["EncVitalsHistory"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(20, "\r\n    ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "enc-vitals-grid");
        // The column count reaches the stylesheet through a CSS custom property, clamped to the
        // range 1 to 6.
        builder.AddAttribute(23, "style", "--enc-vital-cols:" + Math.Clamp(CellCount, 1, 6).ToString());

        if (_config.ShowBloodPressure)
        {
            builder.OpenComponent<VitalCell>(24);
            builder.AddComponentParameter(25, "Label", L["BloodPressure"].Value);
            builder.AddComponentParameter(26, "Unit", L["EncMmHg"].Value);
            builder.AddComponentParameter(27, "Placeholder", "120/80");
            builder.AddComponentParameter(28, "Value", Bp(Dto.BloodPressureHigh, Dto.BloodPressureLow));
            builder.AddComponentParameter(29, "PreviousValue", _prevBp != null ? Bp(_prevBp.BloodPressureHigh, _prevBp.BloodPressureLow) : "");
            builder.AddComponentParameter(30, "IsOutOfRange", VitalSignLimits.IsBloodPressureAbnormal(Dto.BloodPressureHigh, Dto.BloodPressureLow));
            builder.AddComponentParameter(31, "IsHigh", VitalSignLimits.IsBloodPressureSevere(Dto.BloodPressureHigh, Dto.BloodPressureLow));
            // The trend for blood pressure compares the systolic value only. With no previous
            // exam, the previous value is 0 and Trend returns 0.
            builder.AddComponentParameter(32, "Trend", Trend(Dto.BloodPressureHigh, _prevBp?.BloodPressureHigh ?? 0d));
            // Returns false after showing a warning when the text does not parse, and in that case
            // Dto is left unchanged.
            builder.AddComponentParameter(33, "OnCommit", new Func<string, bool>(CommitBp));
            builder.AddComponentParameter(34, "Committed", EventCallback.Factory.Create(this, OnCommitted));
            builder.CloseComponent();
        }

        // Heart rate is rendered whatever the config says, and the same goes for SpO2 below.
        builder.OpenComponent<VitalCell>(35);
        builder.AddComponentParameter(36, "Label", L["EncHrLabel"].Value);
        builder.AddComponentParameter(37, "Unit", "bpm");
        builder.AddComponentParameter(38, "Value", Num(Dto.HeartRate, "0"));
        builder.AddComponentParameter(39, "PreviousValue", Num(Prev(e => e.HeartRate), "0"));
        builder.AddComponentParameter(40, "IsOutOfRange", VitalSignLimits.IsHeartRateAbnormal(Dto.HeartRate));
        builder.AddComponentParameter(41, "Trend", Trend(Dto.HeartRate, Prev(e => e.HeartRate)));
        // A typed heart rate must parse within 20 to 300. A value such as "350" produces the range
        // warning from Set instead.
        builder.AddComponentParameter(42, "OnCommit", new Func<string, bool>(v => Set(v, 20d, 300d, x => Dto.HeartRate = x)));
        builder.AddComponentParameter(43, "Committed", EventCallback.Factory.Create(this, OnCommitted));
        builder.CloseComponent();

        if (_config.ShowTemperature)
        {
            builder.OpenComponent<VitalCell>(44);
            builder.AddComponentParameter(45, "Label", L["Temperature"].Value);
            builder.AddComponentParameter(46, "Unit", "°C");
            builder.AddComponentParameter(47, "Value", Num(Dto.Temperature, "0.0"));
            builder.AddComponentParameter(48, "PreviousValue", Num(Prev(e => e.Temperature), "0.0"));
            builder.AddComponentParameter(49, "IsOutOfRange", VitalSignLimits.IsTemperatureAbnormal(Dto.Temperature));
            builder.AddComponentParameter(50, "Trend", Trend(Dto.Temperature, Prev(e => e.Temperature)));
            builder.AddComponentParameter(51, "OnCommit", new Func<string, bool>(v => Set(v, 30d, 45d, x => Dto.Temperature = x)));
            builder.AddComponentParameter(52, "Committed", EventCallback.Factory.Create(this, OnCommitted));
            builder.CloseComponent();
        }

        if (_config.ShowRespiratoryRate)
        {
            builder.OpenComponent<VitalCell>(53);
            builder.AddComponentParameter(54, "Label", L["EncRrLabel"].Value);
            builder.AddComponentParameter(55, "Unit", "/min");
            builder.AddComponentParameter(56, "Value", Num(Dto.RespiratoryRate, "0"));
            builder.AddComponentParameter(57, "PreviousValue", Num(Prev(e => e.RespiratoryRate), "0"));
            builder.AddComponentParameter(58, "IsOutOfRange", VitalSignLimits.IsRespiratoryRateAbnormal(Dto.RespiratoryRate));
            builder.AddComponentParameter(59, "Trend", Trend(Dto.RespiratoryRate, Prev(e => e.RespiratoryRate)));
            builder.AddComponentParameter(60, "OnCommit", new Func<string, bool>(v => Set(v, 1d, 100d, x => Dto.RespiratoryRate = x)));
            builder.AddComponentParameter(61, "Committed", EventCallback.Factory.Create(this, OnCommitted));
            builder.CloseComponent();
        }

        builder.OpenComponent<VitalCell>(62);
        builder.AddComponentParameter(63, "Label", L["EncSpO2Label"].Value);
        builder.AddComponentParameter(64, "Unit", "%");
        builder.AddComponentParameter(65, "Value", Num(Dto.SpO2, "0"));
        builder.AddComponentParameter(66, "PreviousValue", Num(Prev(e => e.SpO2), "0"));
        builder.AddComponentParameter(67, "IsOutOfRange", VitalSignLimits.IsSpO2Abnormal(Dto.SpO2));
        builder.AddComponentParameter(68, "Trend", Trend(Dto.SpO2, Prev(e => e.SpO2)));
        builder.AddComponentParameter(69, "OnCommit", new Func<string, bool>(v => Set(v, 50d, 100d, x => Dto.SpO2 = x)));
        builder.AddComponentParameter(70, "Committed", EventCallback.Factory.Create(this, OnCommitted));
        builder.CloseComponent();

        if (_config.ShowWeight)
        {
            // The weight cell gets no IsOutOfRange or IsHigh parameter, so no range flag is
            // computed for it.
            builder.OpenComponent<VitalCell>(71);
            builder.AddComponentParameter(72, "Label", L["WeightLabel"].Value);
            builder.AddComponentParameter(73, "Unit", "kg");
            builder.AddComponentParameter(74, "Value", Num(Dto.Weight, "0.0"));
            builder.AddComponentParameter(75, "PreviousValue", Num(Prev(e => e.Weight), "0.0"));
            builder.AddComponentParameter(76, "Trend", Trend(Dto.Weight, Prev(e => e.Weight)));
            builder.AddComponentParameter(77, "OnCommit", new Func<string, bool>(v => Set(v, 0.2, 500d, x => Dto.Weight = x)));
            builder.AddComponentParameter(78, "Committed", EventCallback.Factory.Create(this, OnCommitted));
            builder.CloseComponent();
        }

        foreach (var vital in _config.CustomVitals)
        {
            var name = vital.Name;
            // The cast makes the IReadOnlyDictionary GetValueOrDefault extension available. A name
            // with no stored value reads as 0, and Num renders 0 as an empty cell.
            var current = ((IReadOnlyDictionary<string, double>)Dto.CustomVitalValues).GetValueOrDefault(name);
            var previous = Prev(e => ((IReadOnlyDictionary<string, double>)e.CustomVitalValues).GetValueOrDefault(name));

            builder.OpenComponent<VitalCell>(79);
            builder.AddComponentParameter(80, "Label", LocalizerExtensions.TemplateText(L, vital.Label));
            builder.AddComponentParameter(81, "Unit", vital.Unit);
            builder.AddComponentParameter(82, "Value", Num(current, "0.#"));
            builder.AddComponentParameter(83, "PreviousValue", Num(previous, "0.#"));
            builder.AddComponentParameter(84, "Trend", Trend(current, previous));
            // When a custom vital has no Min the lower limit is 0, and when it has no Max the
            // upper limit is 9999. Because name is a fresh local on each pass, each lambda writes
            // to its own key.
            builder.AddComponentParameter(85, "OnCommit", new Func<string, bool>(v =>
                Set(v, vital.Min.GetValueOrDefault(), vital.Max.GetValueOrDefault(9999d), x => Dto.CustomVitalValues[name] = x)));
            builder.AddComponentParameter(86, "Committed", EventCallback.Factory.Create(this, OnCommitted));
            // Keying by name lets Blazor keep each cell's identity when the custom list changes.
            // Blazor rejects duplicate keys among siblings, so names must be unique.
            builder.SetKey(name);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The panel needs both the toggle and a PatientId, and it hands the same History list to
        // PatientVitalsCard.
        if (_showHistory && PatientId is Guid patientId)
        {
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "enc-vitals-history");
            builder.OpenComponent<PatientVitalsCard>(89);
            builder.AddComponentParameter(90, "PatientId", patientId);
            builder.AddComponentParameter(91, "Examinations", (IEnumerable<ExaminationDto>)History);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        _config = Config ?? new ValmeRex.Services.DTOs.VitalSignsConfig();
        // Takes the first exam whose systolic value is above zero, so exams with no blood pressure
        // are skipped.
        _prevBp = History.FirstOrDefault(e => e.BloodPressureHigh > 0);

        // A new form DTO is bound per exam — reset the "captured" clock and the
        // history toggle so the next patient starts clean.
        if (!ReferenceEquals(_shownDto, Dto))
        {
            _shownDto = Dto;
            _capturedAt = null;
            _showHistory = false;
        }
    }

    // Latest non-zero value across history.
    private double Prev(Func<ExaminationDto, double> read)
        => History.Select(read).FirstOrDefault(v => v > 0);

    /// <summary>
    /// Both blood pressure fields are written together, and only when the whole "high/low" text
    /// parses.
    /// </summary>
    private bool CommitBp(string text)
    {
        if (!VitalSignInput.TryParseBloodPressure(text, out var high, out var low))
        {
            Snackbar.Add(L["EncInvalidBloodPressure"], Severity.Warning);
            return false;
        }

        Dto.BloodPressureHigh = high;
        Dto.BloodPressureLow = low;
        return true;
    }

    /// <summary>
    /// The min and max limits are passed both to the parser and as arguments of the localized
    /// warning, so the message shows the same range that was checked.
    /// </summary>
    private bool Set(string text, double min, double max, Action<double> assign)
    {
        if (!VitalSignInput.TryParseNumber(text, min, max, out var value))
        {
            Snackbar.Add(L["EncInvalidVital", min, max], Severity.Warning);
            return false;
        }

        assign(value);
        return true;
    }

    /// <summary>
    /// Each commit overwrites the stamp, so the header shows the time of the most recent commit.
    /// </summary>
    private void OnCommitted() => _capturedAt = DateTime.Now;

    /// <summary>
    /// For example, 120 and 80 give "120/80", and 0 and 0 give an empty string, which shows the
    /// placeholder.
    /// </summary>
    private static string Bp(double high, double low)
        => high > 0 || low > 0 ? $"{high:0}/{low:0}" : "";

    /// <summary>
    /// Zero and negative values count as missing and render as empty. Invariant culture keeps the
    /// decimal point as "." whatever the UI language; for example, 72.5 with "0.#" gives "72.5" and
    /// 70 gives "70".
    /// </summary>
    private static string Num(double value, string format)
        => value > 0 ? value.ToString(format, System.Globalization.CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// Returns 1 for a rise, -1 for a fall and 0 when either reading is missing or the change is
    /// under 0.01. For example, a current 36.8 against a previous 37.2 gives a delta of -0.4, so
    /// the result is -1.
    /// </summary>
    private static int Trend(double current, double previous)
    {
        if (current <= 0 || previous <= 0) return 0;
        var delta = current - previous;
        return Math.Abs(delta) < 0.01 ? 0 : delta > 0 ? 1 : -1;
    }
}
