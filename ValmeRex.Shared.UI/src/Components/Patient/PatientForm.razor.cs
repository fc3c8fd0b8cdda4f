/*
 * Builds a patient create/edit card by hand in BuildRenderTree and saves it through
 * IPatientService plus optional services taken from the service provider. Initialization loads the
 * gender, blood type and chronic lookups, then either loads the patient (PatientId set) or fetches
 * a new code and applies InitialPhone. Both paths then load custom fields and history before
 * _loaded arms the unsaved-changes guard. Birth date and age parts stay in step through
 * OnBirthDateChanged, OnAgePartChanged and SetAgeParts. Save writes the core record first and only
 * then, with the returned id, writes custom values, history and any ID document, before marking
 * the guard clean and raising OnSaved.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Data.Models;

namespace ValmeRex.Shared.UI.Components.Patient;

/// <summary>
/// Component state lives in private fields that the render methods read and the event callbacks
/// write; every callback is created with this as receiver, so Blazor re-renders the form after each
/// change.
/// </summary>
public class PatientForm : ComponentBase
{
    [Inject]
    private AppSessionState Session { get; set; } = default!;

    [Inject]
    private HostMode HostMode { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Optional services are fetched with GetService instead of being injected, so an unregistered
    /// one comes back null and its step (custom fields, history, ID upload) is skipped instead of
    /// failing.
    /// </summary>
    [Inject]
    private IServiceProvider Services { get; set; } = default!;           // resolves IPatientMedicalHistoryService

    [Inject]
    private ILookupService LookupService { get; set; } = default!;

    [Inject]
    private IPatientService PatientService { get; set; } = default!;

    /// <summary>
    /// When set, IsEditMode is true and the form loads and updates this patient; when null it
    /// creates a new one.
    /// </summary>
    [Parameter]
    public Guid? PatientId { get; set; }

    /// <summary>New-patient registration only: pre-fills the phone number when opening this form
    /// to create a patient.</summary>
    [Parameter]
    public string? InitialPhone { get; set; }

    /// <summary>
    /// Raised after a successful create or update with the PatientDto the service returned, once
    /// custom fields and history have also been attempted.
    /// </summary>
    [Parameter]
    public EventCallback<PatientDto> OnSaved { get; set; }

    /// <summary>
    /// Raised only by the Cancel button; the component itself resets nothing.
    /// </summary>
    [Parameter]
    public EventCallback OnCancelled { get; set; }

    /// <summary>
    /// Captured by reference in RenderFormContent; Save calls Validate on it when present so every
    /// field rule runs before _isValid is checked.
    /// </summary>
    private MudForm? _form;
    /// <summary>
    /// Filled by reference capture on first render, so it is null before then, hence the
    /// null-conditional MarkClean in Save.
    /// </summary>
    private UnsavedChangesGuard? _guard;          // unsaved-changes guard over Model + selection

    // The guard is armed only once the record has loaded.
    private bool _loaded;
    /// <summary>
    /// Builds a fresh anonymous snapshot on each call for the guard's Watch function, covering
    /// state kept outside Model. The ID file is reduced to a HasIdFile flag so the file bytes are
    /// not carried along; _selectedChronicIds is swapped for a new collection on each selection
    /// change, while _customFieldValues is one dictionary changed in place.
    /// </summary>
    private object WatchedState() => new
    {
        _birthDate,
        _selectedChronicIds,
        _customFieldValues,
        _history,
        HasIdFile = _idFile.HasValue
    };

    /// <summary>
    /// DTO sent to the service; in edit mode LoadPatient replaces the whole instance, which is why
    /// RenderFormContent hands the current Model to the guard on every render.
    /// </summary>
    private PatientCreateUpdateDto Model { get; set; } = new();
    private IEnumerable<GenderDto> _genders = [];
    private IEnumerable<BloodTypeDto> _bloodTypes = [];
    private IEnumerable<ChronicDto> _chronics = [];
    /// <summary>
    /// Mirrors MudForm's IsValid through IsValidChanged; both Save and the Save button's Disabled
    /// flag read it.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True while Save runs, disabling Save and showing the spinner; reset in finally so a thrown
    /// error still re-enables the button.
    /// </summary>
    private bool _isSaving;
    /// <summary>
    /// Holds the chronic selection while editing; it is copied into Model.ChronicIds only at save
    /// time.
    /// </summary>
    private IReadOnlyCollection<Guid> _selectedChronicIds = [];
    /// <summary>
    /// Loaded definitions with their stored values; the editable values live apart in
    /// _customFieldValues keyed by DefinitionId.
    /// </summary>
    private List<CustomFieldValueDto> _customFields = [];
    private readonly Dictionary<Guid, string?> _customFieldValues = [];

    // ── Birth date (always) / age (optional alternative) ──
    private DateTime? _birthDate;
    /// <summary>
    /// Chooses which input RenderFields shows; both inputs edit the same _birthDate, so switching
    /// modes loses nothing.
    /// </summary>
    private bool _enterAge;
    /// <summary>
    /// Age parts shown in age mode, recomputed from _birthDate whenever a full date is known.
    /// </summary>
    private int? _ageYears, _ageMonths, _ageDays;

    /// <summary>
    /// Date-picker path: stores the date and derives the age parts from it so age mode shows the
    /// same value.
    /// </summary>
    private void OnBirthDateChanged(DateTime? date)
    {
        _birthDate = date;
        SetAgeParts(date);
    }

    /// <summary>
    /// Age-entry path: rebuilds _birthDate from the three parts, then recomputes the parts from
    /// that date.
    /// </summary>
    private void OnAgePartChanged(int? years, int? months, int? days)
    {
        // Clearing all three parts also clears the birth date.
        if (years is null && months is null && days is null)
        {
            _birthDate = null;
            // Sync the parts so the UI doesn't keep stale values.
            SetAgeParts(null);
            return;
        }

        // Without years no date is formed; the typed months and days stay visible but _birthDate
        // is null, which Save turns into today's date.
        if (years is null)
        {
            // partial — can't compute a birth date; keep parts, null birth date
            _ageYears = null; _ageMonths = months; _ageDays = days;
            _birthDate = null; // must set a full age first
            return;
        }

        // Counts back from today, with years clamped to 0..130 and negative months or days treated
        // as 0. Example: 5 years, 2 months, no days gives today minus 5 years minus 2 months.
        // Months above 11 are not clamped here, so 5 years 14 months lands 6 years 2 months back.
        var birth = DateTime.Today
            .AddYears(-Math.Clamp(years.Value, 0, 130))
            .AddMonths(-Math.Max(months ?? 0, 0))
            .AddDays(-Math.Max(days ?? 0, 0));
        _birthDate = birth;
        // Recomputing the parts from the new date normalises them, so the 5 years 14 months case
        // above typically redisplays as 6 years 2 months.
        SetAgeParts(birth);
    }

    /// <summary>
    /// Splits the span from birthDate to today into whole years, whole months after those years,
    /// and leftover days. Example: someone born 14 years, 3 months and 5 days ago gets 14 from
    /// AgeOn, the month loop stops at 3, and the remaining span is 5 days.
    /// </summary>
    private void SetAgeParts(DateTime? birthDate)
    {
        if (birthDate is null)
        {
            _ageYears = null; _ageMonths = null; _ageDays = null;
            return;
        }

        var birth = birthDate.Value;
        var today = DateTime.Today;
        var years = AgeOn(birth, today);
        var afterYears = birth.AddYears(years);
        var months = 0;
        while (afterYears.AddMonths(months + 1) <= today) months++;
        // Days are measured from the month boundary the loop stopped at, so they are always less
        // than one month.
        var days = (today - afterYears.AddMonths(months)).Days;

        _ageYears = years;
        _ageMonths = months;
        _ageDays = days;
    }

    /// <summary>
    /// Calendar age: the year difference, minus one when this year's anniversary is still ahead.
    /// Example: a birth 30 calendar years back whose anniversary falls next week gives 30 - 1 = 29.
    /// </summary>
    private static int AgeOn(DateTime birthDate, DateTime today)
        => today.Year - birthDate.Year - (today < birthDate.AddYears(today.Year - birthDate.Year) ? 1 : 0);

    /// <summary>
    /// Lookups are awaited one after another; a render that happens between awaits sees empty
    /// lists, which IsMale and ChronicName treat as no match.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _genders = await LookupService.GetGendersAsync();
        _bloodTypes = await LookupService.GetBloodTypesAsync();
        _chronics = await LookupService.GetChronicsAsync();

        if (IsEditMode)
        {
            await LoadPatient();   // builds Model (ChronicIds) + _selectedChronicIds
            // PatientId is non-null here because IsEditMode is exactly PatientId.HasValue.
            await LoadCustomFields(PatientId!.Value);
            await LoadMedicalHistoryAsync();
        }
        else
        {
            // The service supplies the next code; the user can fetch another one from the code
            // field's refresh icon.
            await GenerateNewCode();
            _birthDate = null; // new patient — no prefilled date
            // A whitespace-only InitialPhone is ignored; otherwise its trimmed value pre-fills
            // Phone01.
            if (!string.IsNullOrWhiteSpace(InitialPhone))
            {
                Model.Phone01 = InitialPhone.Trim();
            }
            // Loads custom field definitions for a patient that has not been created yet.
            await LoadCustomFields(Guid.Empty);
            // For a new patient this only sets _historyAvailable; nothing is fetched.
            await LoadMedicalHistoryAsync();
        }

        // Baseline is in place (Model bound, selection loaded, fields defaulted) — arm the guard.
        _loaded = true;
    }

    private async Task LoadPatient()
    {
        // Defensive return; OnInitializedAsync only calls this in edit mode.
        if (PatientId is null) return;

        // On failure Model stays the empty default and only a snackbar is shown, so the form still
        // renders.
        var result = await PatientService.GetPatientByIdAsync(PatientId.Value);
        if (result.Valid && result.Response is not null)
        {
            var p = result.Response;
            // Builds a fresh edit DTO from the loaded patient instead of editing the returned
            // object.
            Model = new PatientCreateUpdateDto
            {
                Id = p.Id,
                Code = p.Code,
                Name = p.Name,
                BirthDate = p.BirthDate,
                Address = p.Address,
                Phone01 = p.Phone01,
                Phone02 = p.Phone02,
                GenderId = p.GenderId,
                BloodTypeId = p.BloodTypeId,
                ChronicIds = p.Chronics.Select(c => c.Id).ToList()
            };
            // Birth date, age parts and chronic selection are seeded from the loaded record so the
            // watched state starts from stored values.
            _birthDate = p.BirthDate;
            SetAgeParts(p.BirthDate);
            _selectedChronicIds = Model.ChronicIds;
        }
        else
        {
            Snackbar.Add(L["FailedToLoadPatient"], Severity.Error);
        }
    }

    private async Task GenerateNewCode()
    {
        Model.Code = await PatientService.GetNextPatientCodeAsync();
    }

    /// <summary>
    /// Order: validate, guardian check, write the core record, then dependent data using the saved
    /// id, then notify the parent.
    /// </summary>
    private async Task Save()
    {
        // Validate runs the MudForm rules; the form then reports validity back into _isValid
        // through IsValidChanged.
        if (_form is not null)
            await _form.Validate();

        if (!_isValid)
            return;

        // The guardian name is demanded only when history is shown, the age parts say under 18,
        // and GuardianRequired holds.
        if (_historyAvailable && IsMinor && GuardianRequired && string.IsNullOrWhiteSpace(_history.GuardianName))
        {
            Snackbar.Add(L["GuardianRequired"], Severity.Warning);
            return;
        }

        _isSaving = true;
        try
        {
            // A missing birth date (for example age mode with years empty) is saved as today.
            Model.BirthDate = _birthDate ?? DateTime.Today;
            // Copies the selection into a new list so later UI changes do not alter the DTO that
            // was sent.
            Model.ChronicIds = [.. _selectedChronicIds];

            // IsEditMode picks update versus create; the returned PatientDto's Id drives the
            // follow-up saves.
            var result = IsEditMode
                ? await PatientService.UpdatePatientAsync(Model)
                : await PatientService.CreatePatientAsync(Model);

            // Follow-up saves run only after the core record succeeds; their own failures show
            // warnings but do not undo the save or stop the success message.
            if (result.Valid && result.Response is not null)
            {
                // custom fields — host-only table: skipped in hybrid builds
                await SaveCustomFields(result.Response.Id);

                // medical history + ID document
                await SaveMedicalHistoryAsync(result.Response.Id);

                Snackbar.Add(
                    IsEditMode ? L["PatientUpdatedSuccess"] : L["PatientCreatedSuccess"],
                    Severity.Success);
                // The guard is marked clean before OnSaved is raised, so the parent's handler runs
                // with the form already clean.
                _guard?.MarkClean();
                await OnSaved.InvokeAsync(result.Response);
            }
            else
            {
                // On failure the form stays open with everything entered.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Only raises OnCancelled; nothing is saved or reset.
    /// </summary>
    private async Task Cancel() => await OnCancelled.InvokeAsync();

    // ── Custom fields ─────────────────────────────────────────────────────────

    private async Task LoadCustomFields(Guid entityId)
    {
        // Returning here leaves _customFields empty, so no custom section renders and
        // SaveCustomFields does nothing.
        if (HostMode.IsHybrid)
            return;

        // The profile service is optional; without it the form has no custom fields.
        var svc = Services.GetService<ValmeRexProfileService>();
        if (svc is null)
            return;

        var fields = await svc.GetCustomFieldValuesAsync(CustomFieldEntityType.Patient, entityId);
        _customFields = fields.ToList();
        // The values dictionary is rebuilt with one entry per DefinitionId; a repeated
        // DefinitionId keeps the last value.
        _customFieldValues.Clear();
        foreach (var f in _customFields)
            _customFieldValues[f.DefinitionId] = f.Value;
    }

    private async Task SaveCustomFields(Guid patientId)
    {
        // Nothing to save in hybrid mode or when no definitions were loaded.
        if (HostMode.IsHybrid || _customFields.Count == 0)
            return;

        // One save row per loaded definition, using the edited value if present and null
        // otherwise; the query is deferred until it is enumerated.
        var values = _customFields.Select(f => new CustomFieldValueSaveDto
        {
            DefinitionId = f.DefinitionId,
            EntityId = patientId,
            Value = _customFieldValues.GetValueOrDefault(f.DefinitionId),
        });

        var svc = Services.GetService<ValmeRexProfileService>();
        if (svc is null)
            return;

        // A failed custom-field save is only a warning, since the patient record is already
        // stored.
        var result = await svc.SaveCustomFieldValuesAsync(values);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Warning);
        }
    }

    /// <summary>
    /// Null when the definition has no entry yet.
    /// </summary>
    private string? GetFieldValue(Guid definitionId)
        => _customFieldValues.GetValueOrDefault(definitionId);

    private void SetFieldValue(Guid definitionId, string? value)
        => _customFieldValues[definitionId] = value;

    /// <summary>
    /// Missing or unparseable text gives null, which leaves the picker empty.
    /// </summary>
    private DateTime? GetDateFieldValue(Guid definitionId)
        => DateTime.TryParse(_customFieldValues.GetValueOrDefault(definitionId), out var d) ? d : null;

    /// <summary>
    /// Dates are stored as yyyy-MM-dd text; clearing the picker stores null.
    /// </summary>
    private void SetDateFieldValue(Guid definitionId, DateTime? value)
        => _customFieldValues[definitionId] = value?.ToString("yyyy-MM-dd");

    /// <summary>
    /// Missing or unparseable text reads as false; bool.TryParse ignores case, so "True" also reads
    /// as true.
    /// </summary>
    private bool GetBoolFieldValue(Guid definitionId)
        => bool.TryParse(_customFieldValues.GetValueOrDefault(definitionId), out var b) && b;

    /// <summary>
    /// Stored as lower-case true/false text, which GetBoolFieldValue parses back.
    /// </summary>
    private void SetBoolFieldValue(Guid definitionId, bool value)
        => _customFieldValues[definitionId] = value ? "true" : "false";

    /// <summary>
    /// Multi-select values are one '|'-joined string; for example "A|B||C" reads back as A, B and C
    /// because empty entries are dropped, and null or blank reads as none.
    /// </summary>
    private IReadOnlyCollection<string> GetMultiValues(Guid definitionId)
    {
        var raw = _customFieldValues.GetValueOrDefault(definitionId);
        if (string.IsNullOrWhiteSpace(raw))
            return [];
        return raw.Split('|', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// An empty selection is stored as an empty string, which GetMultiValues reads back as no
    /// values.
    /// </summary>
    private void SetMultiValues(Guid definitionId, IReadOnlyCollection<string> values)
        => _customFieldValues[definitionId] = string.Join("|", values);

    // ── Medical history + ID document ────────────────────────────────────────

    private PatientMedicalHistoryDto _history = new();
    // False when medical history can't be loaded here; hides every history path.
    private bool _historyAvailable;
    /// <summary>
    /// The chosen ID document, held in memory until SaveMedicalHistoryAsync uploads it; null when
    /// none is pending.
    /// </summary>
    private (string FileName, string ContentType, byte[] Data)? _idFile;

    private bool IsEditMode => PatientId.HasValue;
    /// <summary>
    /// Depends on the age parts; null years (no full date) does not match the &lt; 18 pattern, so
    /// it counts as not a minor.
    /// </summary>
    private bool IsMinor => _ageYears is < 18;
    /// <summary>
    /// True when the clinic profile requires guardians or is a home-care clinic; a null profile
    /// matches neither pattern and gives false.
    /// </summary>
    private bool GuardianRequired => Session.ClinicProfile is { RequiresGuardian: true } or { ClinicType: ClinicType.HomeCare };
    /// <summary>Pregnancy fields are hidden when the selected Gender is male.</summary>
    private bool IsMale
    {
        // Compares the selected gender's stored Name with "Male"; no selection or no match means
        // not male, so pregnancy fields stay visible.
        get
        {
            var gender = _genders.FirstOrDefault(g => g.Id == Model.GenderId);
            return gender is not null && gender.Name == "Male";
        }
    }

    private async Task OnIdFileChosen(IBrowserFile file)
    {
        // A null file returns early and leaves any earlier pick in place.
        if (file is null) return;
        // The same 10,485,760-byte limit is also passed to OpenReadStream, which caps how much it
        // will read.
        const long MaxFileBytes = 10 * 1024 * 1024; // 10 MB
        if (file.Size > MaxFileBytes)
        {
            Snackbar.Add(L["FileTooLarge"], Severity.Warning);
            return;
        }

        // The whole file is buffered in memory so it can be uploaded after the patient exists; a
        // new pick replaces the previous one.
        using var stream = new MemoryStream();
        await file.OpenReadStream(MaxFileBytes).CopyToAsync(stream);
        _idFile = (file.Name, file.ContentType, stream.ToArray());
    }

    private async Task LoadMedicalHistoryAsync()
    {
        // History is always available outside hybrid hosts and in hybrid hosts only when editing;
        // a new patient outside hybrid gets the empty default history to fill in.
        _historyAvailable = !HostMode.IsHybrid || IsEditMode;
        // Only edit mode fetches existing history.
        if (!_historyAvailable || !IsEditMode) return;

        try
        {
            var historyService = Services.GetService<IPatientMedicalHistoryService>();
            // A missing service yields null, which, like a failed result, hides history.
            var result = historyService is not null
                ? await historyService.GetMedicalHistoryAsync(PatientId!.Value)
                : null;
            if (result is not null && result.Valid && result.Response is not null)
            {
                _history = result.Response;
            }
            else
            {
                _historyAvailable = false;
            }
        }
        catch (Exception)
        {
            _historyAvailable = false; // hide history features
        }
    }

    private async Task SaveMedicalHistoryAsync(Guid patientId)
    {
        // When history is hidden nothing here runs, including the ID upload.
        if (!_historyAvailable) return;

        try
        {
            // Stamps the saved patient's id, which for a new patient exists only after create.
            _history.PatientId = patientId;
            var historyService = Services.GetService<IPatientMedicalHistoryService>();
            // A missing history service skips the history write but still lets the ID upload below
            // run.
            if (historyService is not null)
            {
                var result = await historyService.SaveMedicalHistoryAsync(_history);
                if (!result.Valid)
                    Snackbar.Add(result.GetErrorMessage(), Severity.Warning);
            }

            // Upload runs after the history write, marked confidential with category IdDocument
            // and the current user's name, which may be null.
            if (_idFile.HasValue)
            {
                var (fileName, contentType, data) = _idFile.Value;
                var fileService = Services.GetService<ValmeRex.Services.Interfaces.IDocumentService>();
                if (fileService is not null)
                {
                    await fileService.UploadDocumentAsync(new DocumentUploadDto
                    {
                        PatientId = patientId,
                        FileName = fileName,
                        ContentType = contentType,
                        FileData = data,
                        Category = "IdDocument",
                        Description = L["IdDocument"],
                        IsConfidential = true,
                        UploadedBy = Session.CurrentUser?.Username
                    });
                    // Cleared only after the upload call returns, so when no document service is
                    // registered the file stays pending.
                    _idFile = null;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the history write or the upload becomes a warning; the core
            // patient save has already succeeded.
            Snackbar.Add(ex.Message, Severity.Warning);
        }
    }

    /// <summary>Localized name of a chronic condition by id, for the multi-select chips.</summary>
    private string ChronicName(Guid id)
    {
        // An unknown id gives an empty string for its chip.
        var chronic = _chronics.FirstOrDefault(c => c.Id == id);
        return chronic is not null ? L.Lookup(chronic.Name) : string.Empty;
    }

    // ── Layout ────────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Card with header, form content and actions built from fixed sequence numbers. Blazor's
        // diff matches frames by these literal numbers across renders, so new frames need their
        // own constant numbers, never computed ones.
        builder.OpenComponent<MudCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(2);
            card.AddAttribute(3, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(4);
                header.AddComponentParameter(5, "Typo", Typo.h5);
                header.AddAttribute(6, "ChildContent", (RenderFragment)(title =>
                    title.AddContent(7, IsEditMode ? L["EditPatient"].Value : L["NewPatient"].Value)));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(8);
            card.AddAttribute(9, "ChildContent", (RenderFragment)RenderFormContent);
            card.CloseComponent();

            card.OpenComponent<MudCardActions>(10);
            card.AddAttribute(11, "ChildContent", (RenderFragment)RenderActions);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderFormContent(RenderTreeBuilder b)
    {
        // The guard gets the current Model instance on every render, which matters because
        // LoadPatient replaces Model.
        b.OpenComponent<UnsavedChangesGuard>(0);
        b.AddComponentParameter(1, "Model", Model);
        b.AddComponentParameter(2, "Watch", new Func<object>(WatchedState));
        b.AddComponentParameter(3, "Enabled", _loaded);
        // Reference capture fills _guard for Save's MarkClean call.
        b.AddComponentReferenceCapture(4, r => _guard = (UnsavedChangesGuard)r);
        b.CloseComponent();

        b.OpenComponent<MudForm>(5);
        // Two-way validity binding: the form reports changes and the callback stores them in
        // _isValid.
        b.AddComponentParameter(6, "IsValid", _isValid);
        b.AddComponentParameter(7, "IsValidChanged", EventCallback.Factory.Create<bool>(this, v => _isValid = v));
        b.AddAttribute(8, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<MudGrid>(9);
            form.AddAttribute(10, "ChildContent", (RenderFragment)RenderFields);
            form.CloseComponent();
        }));
        b.AddComponentReferenceCapture(11, r => _form = (MudForm)r);
        b.CloseComponent();
    }

    private void RenderFields(RenderTreeBuilder b)
    {
        // Patient code
        b.OpenComponent<MudItem>(0);
        b.AddComponentParameter(1, "xs", 12);
        b.AddComponentParameter(2, "sm", 4);
        b.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(4);
            item.AddComponentParameter(5, "Variant", Variant.Outlined);
            item.AddComponentParameter(6, "Label", L["PatientCode"].Value);
            item.AddComponentParameter(7, "Immediate", true);
            item.AddComponentParameter(8, "Required", true);
            item.AddComponentParameter(9, "RequiredError", L["CodeIsRequired"].Value);
            item.AddComponentParameter(10, "Adornment", Adornment.End);
            item.AddComponentParameter(11, "AdornmentIcon", Icons.Material.Filled.Refresh);
            // The refresh icon fetches a new code from the service and overwrites whatever was
            // typed.
            item.AddComponentParameter(12, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateNewCode));
            item.AddComponentParameter(13, "Value", Model.Code);
            // Each field pairs Value with a ValueChanged callback writing straight into Model, the
            // hand-built form of two-way binding.
            item.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.Code = v));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // Patient name
        b.OpenComponent<MudItem>(15);
        b.AddComponentParameter(16, "xs", 12);
        b.AddComponentParameter(17, "sm", 8);
        b.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(19);
            item.AddComponentParameter(20, "Variant", Variant.Outlined);
            item.AddComponentParameter(21, "Label", L["PatientName"].Value);
            item.AddComponentParameter(22, "Immediate", true);
            item.AddComponentParameter(23, "Required", true);
            item.AddComponentParameter(24, "RequiredError", L["NameIsRequired"].Value);
            item.AddComponentParameter(25, "Value", Model.Name);
            item.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.Name = v));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // Birth date or age
        b.OpenComponent<MudItem>(27);
        b.AddComponentParameter(28, "xs", 12);
        b.AddComponentParameter(29, "sm", 4);
        b.AddAttribute(30, "ChildContent", (RenderFragment)(item =>
        {
            // Toggles between date entry (false) and age entry (true); only _enterAge changes, so
            // the stored date is kept.
            item.OpenComponent<MudToggleGroup<bool>>(31);
            item.AddComponentParameter(32, "Color", Color.Primary);
            item.AddComponentParameter(33, "CheckMark", false);
            item.AddComponentParameter(34, "Size", Size.Small);
            item.AddComponentParameter(35, "Class", "patient-age-toggle mb-1");
            item.AddComponentParameter(36, "Value", _enterAge);
            item.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _enterAge = v));
            item.AddAttribute(38, "ChildContent", (RenderFragment)(toggle =>
            {
                toggle.OpenComponent<MudToggleItem<bool>>(39);
                toggle.AddComponentParameter(40, "Value", false);
                toggle.AddComponentParameter(41, "Text", L["BirthDate"].Value);
                toggle.CloseComponent();

                toggle.OpenComponent<MudToggleItem<bool>>(42);
                toggle.AddComponentParameter(43, "Value", true);
                toggle.AddComponentParameter(44, "Text", L["Age"].Value);
                toggle.CloseComponent();
            }));
            item.CloseComponent();

            // Age mode: three numeric fields, of which only years is required.
            if (_enterAge)
            {
                item.OpenElement(45, "div");
                item.AddAttribute(46, "class", "patient-age-parts");

                item.OpenComponent<MudNumericField<int?>>(47);
                item.AddComponentParameter(48, "Variant", Variant.Outlined);
                item.AddComponentParameter(49, "Value", _ageYears);
                // Each part's callback passes the other two current parts, so OnAgePartChanged
                // always receives the full triple.
                item.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => OnAgePartChanged(v, _ageMonths, _ageDays)));
                item.AddComponentParameter(51, "Label", L["AgeYears"].Value);
                // These Min/Max bounds act in the field; OnAgePartChanged still clamps years
                // itself.
                item.AddComponentParameter(52, "Min", (int?)0);
                item.AddComponentParameter(53, "Max", (int?)130);
                item.AddComponentParameter(54, "HideSpinButtons", true);
                item.AddComponentParameter(55, "Immediate", true);
                item.AddComponentParameter(56, "Required", true);
                item.AddComponentParameter(57, "RequiredError", L["Required"].Value);
                item.CloseComponent();

                item.OpenComponent<MudNumericField<int?>>(58);
                item.AddComponentParameter(59, "Variant", Variant.Outlined);
                item.AddComponentParameter(60, "Value", _ageMonths);
                item.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => OnAgePartChanged(_ageYears, v, _ageDays)));
                item.AddComponentParameter(62, "Label", L["AgeMonths"].Value);
                item.AddComponentParameter(63, "Min", (int?)0);
                item.AddComponentParameter(64, "Max", (int?)11);
                item.AddComponentParameter(65, "HideSpinButtons", true);
                item.CloseComponent();

                item.OpenComponent<MudNumericField<int?>>(66);
                item.AddComponentParameter(67, "Variant", Variant.Outlined);
                item.AddComponentParameter(68, "Value", _ageDays);
                item.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => OnAgePartChanged(_ageYears, _ageMonths, v)));
                item.AddComponentParameter(70, "Label", L["AgeDays"].Value);
                item.AddComponentParameter(71, "Min", (int?)0);
                item.AddComponentParameter(72, "Max", (int?)31);
                item.AddComponentParameter(73, "HideSpinButtons", true);
                item.CloseComponent();

                item.CloseElement();
            }
            else
            {
                // Date mode: editable picker in dd/MM/yyyy, with MaxDate ruling out dates after
                // today.
                item.OpenComponent<MudDatePicker>(74);
                item.AddComponentParameter(75, "Variant", Variant.Outlined);
                item.AddComponentParameter(76, "Date", _birthDate);
                item.AddComponentParameter(77, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnBirthDateChanged));
                item.AddComponentParameter(78, "Label", L["BirthDate"].Value);
                item.AddComponentParameter(79, "Required", true);
                item.AddComponentParameter(80, "RequiredError", L["Required"].Value);
                item.AddComponentParameter(81, "DateFormat", "dd/MM/yyyy");
                item.AddComponentParameter(82, "Editable", true);
                item.AddComponentParameter(83, "Placeholder", "dd/mm/yyyy");
                item.AddComponentParameter(84, "MaxDate", (DateTime?)DateTime.Today);
                item.CloseComponent();
            }
        }));
        b.CloseComponent();

        // Gender
        b.OpenComponent<MudItem>(85);
        b.AddComponentParameter(86, "xs", 12);
        b.AddComponentParameter(87, "sm", 4);
        b.AddComponentParameter(88, "Class", "align-self-end");
        b.AddAttribute(89, "ChildContent", (RenderFragment)(item =>
        {
            // Clearable select; clearing sets GenderId to null, which IsMale reads as not male.
            item.OpenComponent<MudSelect<Guid?>>(90);
            item.AddComponentParameter(91, "Variant", Variant.Outlined);
            item.AddComponentParameter(92, "Label", L["Gender"].Value);
            item.AddComponentParameter(93, "Clearable", true);
            item.AddComponentParameter(94, "Value", Model.GenderId);
            item.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => Model.GenderId = v));
            item.AddAttribute(96, "ChildContent", (RenderFragment)(select =>
            {
                foreach (var gender in _genders)
                {
                    select.OpenComponent<MudSelectItem<Guid?>>(97);
                    select.AddComponentParameter(98, "Value", (Guid?)gender.Id);
                    select.AddAttribute(99, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(100, L.Lookup(gender.Name))));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // Blood type
        b.OpenComponent<MudItem>(101);
        b.AddComponentParameter(102, "xs", 12);
        b.AddComponentParameter(103, "sm", 4);
        b.AddComponentParameter(104, "Class", "align-self-end");
        b.AddAttribute(105, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<Guid?>>(106);
            item.AddComponentParameter(107, "Variant", Variant.Outlined);
            item.AddComponentParameter(108, "Label", L["BloodType"].Value);
            item.AddComponentParameter(109, "Clearable", true);
            item.AddComponentParameter(110, "Value", Model.BloodTypeId);
            item.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => Model.BloodTypeId = v));
            item.AddAttribute(112, "ChildContent", (RenderFragment)(select =>
            {
                foreach (var bloodType in _bloodTypes)
                {
                    select.OpenComponent<MudSelectItem<Guid?>>(113);
                    select.AddComponentParameter(114, "Value", (Guid?)bloodType.Id);
                    select.AddAttribute(115, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(116, bloodType.Name)));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // Phones
        b.OpenComponent<MudItem>(117);
        b.AddComponentParameter(118, "xs", 12);
        b.AddComponentParameter(119, "sm", 6);
        b.AddAttribute(120, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(121);
            item.AddComponentParameter(122, "Variant", Variant.Outlined);
            // Telephone input type only; no number format is enforced here.
            item.AddComponentParameter(123, "InputType", InputType.Telephone);
            item.AddComponentParameter(124, "Label", L["Phone1"].Value);
            item.AddComponentParameter(125, "Value", Model.Phone01);
            item.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.Phone01 = v));
            item.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<MudItem>(127);
        b.AddComponentParameter(128, "xs", 12);
        b.AddComponentParameter(129, "sm", 6);
        b.AddAttribute(130, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(131);
            item.AddComponentParameter(132, "Variant", Variant.Outlined);
            item.AddComponentParameter(133, "InputType", InputType.Telephone);
            item.AddComponentParameter(134, "Label", L["Phone2"].Value);
            item.AddComponentParameter(135, "Value", Model.Phone02);
            item.AddComponentParameter(136, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.Phone02 = v));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // Address
        b.OpenComponent<MudItem>(137);
        b.AddComponentParameter(138, "xs", 12);
        b.AddAttribute(139, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(140);
            item.AddComponentParameter(141, "Variant", Variant.Outlined);
            item.AddComponentParameter(142, "Label", L["Address"].Value);
            item.AddComponentParameter(143, "Lines", 2);
            item.AddComponentParameter(144, "Value", Model.Address);
            item.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Model.Address = v));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // Chronic conditions
        b.OpenComponent<MudItem>(146);
        b.AddComponentParameter(147, "xs", 12);
        b.AddAttribute(148, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudText>(149);
            item.AddComponentParameter(150, "Typo", Typo.subtitle1);
            item.AddComponentParameter(151, "Class", "mb-2");
            item.AddAttribute(152, "ChildContent", (RenderFragment)(text =>
                text.AddContent(153, L["ChronicConditions"].Value)));
            item.CloseComponent();

            // Multi-select over chronic ids; ToStringFunc turns each selected id into its
            // localized name for the chips, and the callback replaces _selectedChronicIds.
            item.OpenComponent<MudSelect<Guid>>(154);
            item.AddComponentParameter(155, "Variant", Variant.Outlined);
            item.AddComponentParameter(156, "MultiSelection", true);
            item.AddComponentParameter(157, "ToStringFunc", new Func<Guid, string>(ChronicName));
            item.AddComponentParameter(158, "Label", L["SelectChronicConditions"].Value);
            item.AddComponentParameter(159, "SelectedValues", _selectedChronicIds);
            item.AddComponentParameter(160, "SelectedValuesChanged",
                EventCallback.Factory.Create<IReadOnlyCollection<Guid>>(this, v => _selectedChronicIds = v));
            item.AddAttribute(161, "ChildContent", (RenderFragment)(select =>
            {
                foreach (var chronic in _chronics)
                {
                    select.OpenComponent<MudSelectItem<Guid>>(162);
                    select.AddComponentParameter(163, "Value", chronic.Id);
                    select.AddAttribute(164, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(165, L.Lookup(chronic.Name))));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        b.CloseComponent();

        // History fields and the ID upload appear only while _historyAvailable is true.
        if (_historyAvailable)
        {
            b.OpenComponent<MudItem>(166);
            b.AddComponentParameter(167, "xs", 12);
            b.AddAttribute(168, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDivider>(169);
                item.AddComponentParameter(170, "Class", "my-2");
                item.CloseComponent();

                item.OpenComponent<MedicalHistoryFields>(171);
                // Passes the _history instance that SaveMedicalHistoryAsync later sends.
                item.AddComponentParameter(172, "History", _history);
                // IsMinor and GuardianRequired are the same values Save uses for its guardian
                // check.
                item.AddComponentParameter(173, "IsMinor", IsMinor);
                item.AddComponentParameter(174, "GuardianRequired", GuardianRequired);
                item.AddComponentParameter(175, "ShowPregnancy", !IsMale);
                item.CloseComponent();
            }));
            b.CloseComponent();

            b.OpenComponent<MudItem>(176);
            b.AddComponentParameter(177, "xs", 12);
            b.AddAttribute(178, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudStack>(179);
                item.AddComponentParameter(180, "Row", true);
                item.AddComponentParameter(181, "AlignItems", (AlignItems?)AlignItems.Center);
                item.AddComponentParameter(182, "Spacing", 2);
                item.AddComponentParameter(183, "Wrap", (Wrap?)Wrap.Wrap);
                item.AddAttribute(184, "ChildContent", (RenderFragment)(stack =>
                {
                    // Accepts images and PDFs; the chosen file goes to OnIdFileChosen, and the
                    // custom button opens the picker.
                    stack.OpenComponent<MudFileUpload<IBrowserFile>>(185);
                    stack.AddComponentParameter(186, "FilesChanged", EventCallback.Factory.Create<IBrowserFile>(this, OnIdFileChosen));
                    stack.AddComponentParameter(187, "Accept", "image/*,application/pdf");
                    stack.AddAttribute(188, "CustomContent", (RenderFragment<MudFileUpload<IBrowserFile>>)(upload => button =>
                    {
                        button.OpenComponent<MudButton>(189);
                        button.AddComponentParameter(190, "Variant", Variant.Outlined);
                        button.AddComponentParameter(191, "StartIcon", Icons.Material.Filled.Badge);
                        button.AddComponentParameter(192, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, upload.OpenFilePickerAsync));
                        button.AddAttribute(193, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(194, L["UploadIdDocument"].Value)));
                        button.CloseComponent();
                    }));
                    stack.CloseComponent();

                    // The chip shows the pending file name; closing it drops the file before any
                    // save.
                    if (_idFile.HasValue)
                    {
                        stack.OpenComponent<MudChip<string>>(195);
                        stack.AddComponentParameter(196, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, () => _idFile = null));
                        stack.AddAttribute(197, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(198, _idFile.Value.FileName)));
                        stack.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            b.CloseComponent();
        }

        // The custom section renders only when definitions were loaded, which never happens in
        // hybrid mode.
        if (_customFields.Count > 0)
        {
            b.OpenComponent<MudItem>(199);
            b.AddComponentParameter(200, "xs", 12);
            b.AddAttribute(201, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDivider>(202);
                item.AddComponentParameter(203, "Class", "my-2");
                item.CloseComponent();

                item.OpenComponent<MudText>(204);
                item.AddComponentParameter(205, "Typo", Typo.subtitle1);
                item.AddComponentParameter(206, "Class", "mb-2");
                item.AddAttribute(207, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(208, L["CustomFields"].Value)));
                item.CloseComponent();
            }));
            b.CloseComponent();

            // Sorted by Section, then by raw FieldLabel before localization; each iteration's
            // field is captured by its own render fragment.
            foreach (var field in _customFields.OrderBy(f => f.Section).ThenBy(f => f.FieldLabel))
            {
                // All loop items share sequence 209, the usual pattern for frames produced in a
                // loop.
                b.OpenComponent<MudItem>(209);
                b.AddComponentParameter(210, "xs", 12);
                b.AddComponentParameter(211, "sm", 6);
                b.AddAttribute(212, "ChildContent", (RenderFragment)(item => RenderCustomField(item, field)));
                b.CloseComponent();
            }
        }
    }

    private void RenderCustomField(RenderTreeBuilder b, CustomFieldValueDto field)
    {
        // Picks one input per field type, and a type not listed renders nothing; every input reads
        // and writes text in _customFieldValues by DefinitionId.
        switch (field.FieldType)
        {
            case CustomFieldType.Text:
                b.OpenComponent<MudTextField<string>>(0);
                b.AddComponentParameter(1, "Immediate", true);
                b.AddComponentParameter(2, "Variant", Variant.Outlined);
                b.AddComponentParameter(3, "Value", GetFieldValue(field.DefinitionId));
                b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetFieldValue(field.DefinitionId, value)));
                b.AddComponentParameter(5, "Label", L.Lookup(field.FieldLabel));
                b.AddComponentParameter(6, "Required", field.IsRequired);
                b.CloseComponent();
                break;

            // Numbers are kept as the raw typed text; InputType only changes the browser input.
            case CustomFieldType.Number:
                b.OpenComponent<MudTextField<string>>(7);
                b.AddComponentParameter(8, "Immediate", true);
                b.AddComponentParameter(9, "Variant", Variant.Outlined);
                b.AddComponentParameter(10, "Value", GetFieldValue(field.DefinitionId));
                b.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetFieldValue(field.DefinitionId, value)));
                b.AddComponentParameter(12, "Label", L.Lookup(field.FieldLabel));
                b.AddComponentParameter(13, "Required", field.IsRequired);
                b.AddComponentParameter(14, "InputType", InputType.Number);
                b.CloseComponent();
                break;

            // Dates go through GetDateFieldValue and SetDateFieldValue as yyyy-MM-dd text.
            case CustomFieldType.Date:
                b.OpenComponent<MudDatePicker>(15);
                b.AddComponentParameter(16, "Variant", Variant.Outlined);
                b.AddComponentParameter(17, "Date", GetDateFieldValue(field.DefinitionId));
                b.AddComponentParameter(18, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => SetDateFieldValue(field.DefinitionId, value)));
                b.AddComponentParameter(19, "Label", L.Lookup(field.FieldLabel));
                b.AddComponentParameter(20, "Required", field.IsRequired);
                b.CloseComponent();
                break;

            // The switch has no Required flag; an unset value reads as false.
            case CustomFieldType.Bool:
                b.OpenComponent<MudSwitch<bool>>(21);
                b.AddComponentParameter(22, "Value", GetBoolFieldValue(field.DefinitionId));
                b.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => SetBoolFieldValue(field.DefinitionId, value)));
                b.AddComponentParameter(24, "Label", L.Lookup(field.FieldLabel));
                b.CloseComponent();
                break;

            // Stores the raw option text while showing its localized form; null Options gives an
            // empty list.
            case CustomFieldType.Select:
                b.OpenComponent<MudSelect<string>>(25);
                b.AddComponentParameter(26, "Variant", Variant.Outlined);
                b.AddComponentParameter(27, "Value", GetFieldValue(field.DefinitionId));
                b.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetFieldValue(field.DefinitionId, value)));
                b.AddComponentParameter(29, "Label", L.Lookup(field.FieldLabel));
                b.AddComponentParameter(30, "Required", field.IsRequired);
                b.AddAttribute(31, "ChildContent", (RenderFragment)(select =>
                {
                    if (field.Options is null) return;
                    foreach (var option in field.Options)
                    {
                        select.OpenComponent<MudSelectItem<string>>(32);
                        select.AddComponentParameter(33, "Value", option);
                        select.AddAttribute(34, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(35, L.Lookup(option))));
                        select.CloseComponent();
                    }
                }));
                b.CloseComponent();
                break;

            // The selection is stored '|'-joined; the summary text joins the raw options with
            // commas, not the localized names.
            case CustomFieldType.MultiSelect:
                b.OpenComponent<MudSelect<string>>(36);
                b.AddComponentParameter(37, "Variant", Variant.Outlined);
                b.AddComponentParameter(38, "MultiSelection", true);
                b.AddComponentParameter(39, "SelectedValues", GetMultiValues(field.DefinitionId));
                b.AddComponentParameter(40, "SelectedValuesChanged",
                    EventCallback.Factory.Create<IReadOnlyCollection<string>>(this, values => SetMultiValues(field.DefinitionId, values)));
                b.AddComponentParameter(41, "Label", L.Lookup(field.FieldLabel));
                b.AddComponentParameter(42, "Required", field.IsRequired);
                b.AddComponentParameter(43, "MultiSelectionTextFunc",
                    new Func<IReadOnlyList<string>, string>(selected => string.Join(", ", selected)));
                b.AddAttribute(44, "ChildContent", (RenderFragment)(select =>
                {
                    if (field.Options is null) return;
                    foreach (var option in field.Options)
                    {
                        select.OpenComponent<MudSelectItem<string>>(45);
                        select.AddComponentParameter(46, "Value", option);
                        select.AddAttribute(47, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(48, L.Lookup(option))));
                        select.CloseComponent();
                    }
                }));
                b.CloseComponent();
                break;

            // Same as Text but three lines tall.
            case CustomFieldType.TextArea:
                b.OpenComponent<MudTextField<string>>(49);
                b.AddComponentParameter(50, "Immediate", true);
                b.AddComponentParameter(51, "Variant", Variant.Outlined);
                b.AddComponentParameter(52, "Value", GetFieldValue(field.DefinitionId));
                b.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SetFieldValue(field.DefinitionId, value)));
                b.AddComponentParameter(54, "Label", L.Lookup(field.FieldLabel));
                b.AddComponentParameter(55, "Required", field.IsRequired);
                b.AddComponentParameter(56, "Lines", 3);
                b.CloseComponent();
                break;
        }
    }

    private void RenderActions(RenderTreeBuilder b)
    {
        // Cancel on the left, a spacer, then Save on the right.
        b.OpenComponent<MudButton>(0);
        b.AddComponentParameter(1, "Variant", Variant.Outlined);
        b.AddComponentParameter(2, "Color", Color.Default);
        b.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        b.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
            text.AddContent(5, L["Cancel"].Value)));
        b.CloseComponent();

        b.OpenComponent<MudSpacer>(6);
        b.CloseComponent();

        b.OpenComponent<MudButton>(7);
        b.AddComponentParameter(8, "Variant", Variant.Filled);
        b.AddComponentParameter(9, "Color", Color.Primary);
        b.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // Save is disabled while the form is invalid or a save is running, which blocks a second
        // submit during a save.
        b.AddComponentParameter(11, "Disabled", !_isValid || _isSaving);
        b.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
            // A spinner appears before the label while saving.
            if (_isSaving)
            {
                content.OpenComponent<MudProgressCircular>(13);
                content.AddComponentParameter(14, "Size", Size.Small);
                content.AddComponentParameter(15, "Indeterminate", true);
                content.AddComponentParameter(16, "Class", "me-2");
                content.CloseComponent();
            }
            content.AddContent(17, L["Save"].Value);
        }));
        b.CloseComponent();
    }
}
