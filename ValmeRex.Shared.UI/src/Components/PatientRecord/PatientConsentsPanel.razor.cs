namespace ValmeRex.Shared.UI.Components.PatientRecord;

using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Data.Models;
using ValmeRex.Shared.UI.Components.Signature;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;

public partial class PatientConsentsPanel
{
    private PatientDto? _patient;
    private Guid _loadedFor;
    private bool _isLoading;
    private bool _showForm;
    private bool _saving;
    private bool _offline;
    private string? _error;
    private SignaturePad? _pad;
    private string? _teeth;
    private string? _doctor;
    private bool _textFromTemplate;
    private List<ConsentFormDto> _consents = [];
    private List<ConsentTemplateDto> _ownTemplates = [];
    private ConsentFormCreateDto _createDto = new();

    [Parameter, EditorRequired]
    public Guid PatientId { get; set; }

    /// <summary>
    /// Opens the new-consent form as soon as the patient has been loaded.
    /// </summary>
    [Parameter]
    public bool StartWithForm { get; set; }

    /// <summary>
    /// Bound consent-form templates. When supplied the parent owns the list
    /// and is notified through <see cref="TemplatesChanged"/> (so a template
    /// added here shows up in the parent too); when left null the panel loads
    /// and manages its own copy.
    /// </summary>
    [Parameter]
    public List<ConsentTemplateDto>? Templates { get; set; }

    [Parameter]
    public EventCallback TemplatesChanged { get; set; }

    private bool IsDental =>
        Session.ClinicProfile?.ClinicType == ClinicType.Dental;

    private List<ConsentTemplateDto> TemplateList => Templates ?? _ownTemplates;

    /// <summary>Templates in the current language first.</summary>
    private IEnumerable<ConsentTemplateDto> OrderedTemplates =>
        TemplateList.OrderBy(t => t.Language != Culture.GetCurrentCulture().TwoLetterISOLanguageName)
                    .ThenBy(t => t.Name);

    protected override async Task OnParametersSetAsync()
    {
        // Blazor reruns this on every parent render, so data reloads only when the patient
        // actually changes.
        if (PatientId == _loadedFor)
        {
            return;
        }
        // Recorded before any await, so a render arriving mid-load does not start a second load.
        // An offline or failed load is not retried until the patient changes.
        _loadedFor = PatientId;

        // Clear the previous patient's data up front, so switching between
        // patients can never flash the prior patient's consents.
        _consents = [];
        _showForm = false;
        _textFromTemplate = false;

        // Offline applies only in hybrid mode. If no IClientConnectivity is registered, the
        // pattern fails and the panel treats itself as online.
        _offline = HostMode.IsHybrid && Services.GetService<IClientConnectivity>() is { HasNetwork: false };
        if (_offline)
        {
            return;
        }

        try
        {
            var requestedId = PatientId;
            var result = await Gate.RunAsync(() =>
                PatientService.GetPatientByIdAsync(requestedId));
            // A newer patient was requested while this lookup was pending; drop this result.
            if (_loadedFor != requestedId)
            {
                return;
            }
            // An invalid result leaves _patient null, so the signer name stays empty and
            // {PatientName} fills as a blank line.
            _patient = result.Valid ? result.Response : null;

            if (Templates is null)
            {
                await LoadTemplatesAsync();
            }
            _error = null;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            return;
        }

        await LoadConsents();

        // LoadConsents can set _error, so the form opens only if consents loaded too.
        if (StartWithForm && _error is null)
        {
            ShowCreateForm();
        }
    }

    private async Task LoadTemplatesAsync()
    {
        var result = await Gate.RunAsync(() => ConsentService.GetTemplatesAsync());
        if (result.Valid && result.Response is not null)
        {
            _ownTemplates = result.Response.ToList();
        }
    }

    private void ShowCreateForm()
    {
        // Each opening gets a fresh model, so an earlier draft never carries over. Consent
        // defaults to granted.
        _createDto = new ConsentFormCreateDto { IsGranted = true };
        _createDto.SignedByName = _patient?.Name;
        _teeth = null;
        _doctor = Session.CurrentUser?.DisplayName;
        // Reset so the first template fill is never treated as hand-typed text.
        _textFromTemplate = false;
        _showForm = true;
    }

    private void OnTemplateChanged(Guid? templateId)
    {
        _createDto.ConsentTemplateId = templateId;
        // A cleared selection (null) matches no template, so the type and text are kept.
        var template = TemplateList.FirstOrDefault(t => t.Id == templateId);
        if (template is not null)
        {
            _createDto.Type = template.Type;
        }
        // Choosing a template always overwrites the body, even hand-typed text.
        FillText(fromTemplate: true);
    }

    /// <summary>
    /// Fills the consent body from the selected template. Runs when the
    /// template changes (forcing it) and reruns as the teeth or doctor are
    /// filled in — but never over text that did not come from a template.
    /// </summary>
    private void FillText(bool fromTemplate = false)
    {
        var template = TemplateList.FirstOrDefault(t => t.Id == _createDto.ConsentTemplateId);
        if (template is null)
        {
            return;
        }

        // Text that was not produced by a template fill is left alone.
        if (!fromTemplate && !string.IsNullOrEmpty(_createDto.ConsentText) && !_textFromTemplate)
        {
            return;
        }

        // Missing values become a blank line to fill in by hand, and teeth are trimmed, e.g. " 36,
        // 37 " gives "36, 37". The date uses the current culture's short format.
        _createDto.ConsentText = template.BodyTemplate
            .Replace("{PatientName}", _patient?.Name ?? "________")
            .Replace("{Date}", DateTime.Today.ToString("d"))
            .Replace("{Teeth}", string.IsNullOrWhiteSpace(_teeth) ? "________" : _teeth.Trim())
            .Replace("{Doctor}", string.IsNullOrWhiteSpace(_doctor) ? "________" : _doctor.Trim());
        _textFromTemplate = true;
    }

    private async Task LoadConsents()
    {
        _isLoading = true;
        try
        {
            var result = await Gate.RunAsync(() => 
                ConsentService.GetPatientConsentsAsync(PatientId));
            if (result.Valid && result.Response is not null)
            {
                _consents = result.Response.ToList();
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task CreateConsent()
    {
        _saving = true;
        try
        {
            _createDto.PatientId = PatientId;
            // The signature is read as PNG only at save time. It is null if the pad was never
            // rendered.
            _createDto.SignatureData = _pad is null ? null : await _pad.GetPngAsync();

            var result = await ConsentService.CreateConsentAsync(_createDto, Session.CurrentUser?.Id);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showForm = false;
            _textFromTemplate = false;
            // Navigating to the print page leaves this panel, so the list is not reloaded here.
            PrintConsent(result.Response!);
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Clearing this re-enables Save, which stays disabled during the await to block double
            // submission.
            _saving = false;
        }
    }

    private async Task AddDentalTemplates()
    {
        var result = await ConsentService.AddDentalTemplatesAsync();
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        // Response is the count of templates added, inserted into the localized message.
        Snackbar.Add(string.Format(L["TemplatesAdded"], result.Response), Severity.Success);

        // The panel's own copy, unless the parent passed one in — in which
        // case just ask it to reload its list.
        if (Templates is null)
        {
            await LoadTemplatesAsync();
        }
        // Raised in both cases, so a parent that owns the list can reload it.
        await TemplatesChanged.InvokeAsync();
    }

    private void PrintConsent(ConsentFormDto consent) =>
        Navigation.NavigateTo($"/print/ConsentForm/{consent.Id}");

    private async Task RevokeConsent(ConsentFormDto consent)
    {
        var result = await ConsentService.RevokeConsentAsync(consent.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["ConsentRevoked"], Severity.Success);
            await LoadConsents();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteConsent(ConsentFormDto consent)
    {
        var ok = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, consent.PatientName);
        if (!ok) return;

        var result = await ConsentService.DeleteConsentAsync(consent.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadConsents();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
