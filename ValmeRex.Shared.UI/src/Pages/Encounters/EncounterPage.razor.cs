/*
 * Renders the clinical encounter workspace: a sidebar queue of today's bookings, a tabbed visit
 * form and a chart pane showing the patient's allergies, problems and recent exams. Every tab
 * edits one shared ExaminationCreateUpdateDto draft. SelectBooking is the single entry into a
 * visit, whether it comes from the route, the queue or the advance after a save. It resets the
 * per-visit state, seeds the draft, then loads the patient's allergies, problems and details. Two
 * things run around that draft: a timer started after the first render writes it to localStorage
 * every 5 s, and SaveVisit upserts it, links dental work, clears the local copy and offers billing
 * and follow-up. Appearance preferences come from user settings and are written back on each
 * change. The event subscriptions made in OnInitialized and the timer are released in Dispose.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Remoting;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Booking;
using ValmeRex.Shared.UI.Components.Encounters;
using ValmeRex.Shared.UI.Components.Examination;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Clinical;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Dental;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Encounters;

/// <summary>
/// Two routes are declared. Without a BookingId the page opens on the empty state until a booking
/// is chosen from the queue.
/// </summary>
[Authorize]
[HybridPageAccess(RemoteAccess.Clinical)]
[Route("/encounter")]
[Route("/encounter/{BookingId:guid}")]
public class EncounterPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Read only in OnInitializedAsync, after the queue has loaded, where a value selects that
    /// booking.
    /// </summary>
    [Parameter] public Guid? BookingId { get; set; }

    /// <summary>
    /// Supplies the dark/light mode that the page mirrors into Theme. The page listens to its
    /// Changed event so that a toggle made elsewhere re-renders here too.
    /// </summary>
    [Inject] private ThemeState ThemeState { get; set; } = default!;
    /// <summary>
    /// Used to resolve IClientSyncCoordinator (optional, may be absent) and IBillingService at the
    /// moment a visit is billed, rather than at construction.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private AppSessionState Session { get; set; } = default!;
    /// <summary>
    /// Subscribed in OnInitialized and unsubscribed in Dispose; each notification reloads today's
    /// queue.
    /// </summary>
    [Inject] private IQueueChangeNotifier QueueNotifier { get; set; } = default!;
    /// <summary>
    /// The data the page loads on start and on booking selection is read through Gate.RunAsync.
    /// Writes such as the upsert, the booking mark and the setting saves call the services
    /// directly.
    /// </summary>
    [Inject] private CircuitDataGate Gate { get; set; } = default!;
    [Inject] private IUserSettingsService UserSettingsService { get; set; } = default!;
    [Inject] private IPatientConditionService ConditionService { get; set; } = default!;
    [Inject] private IAllergyService AllergyService { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IDentalChartService DentalService { get; set; } = default!;
    [Inject] private IBookingService BookingService { get; set; } = default!;
    [Inject] private IExaminationService ExaminationService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Defaults used until LoadPrefsAsync finds a non-empty stored value. The value "split" moves
    /// the vitals strip above the tabs instead of into the note tab.
    /// </summary>
    private string Layout { get; set; } = "classic";
    /// <summary>
    /// Not stored in user settings; it always follows ThemeState and is set from it in
    /// OnInitialized, OnAfterRenderAsync and HandleThemeChanged.
    /// </summary>
    private string Theme { get; set; } = "light";
    private string Density { get; set; } = "regular";
    // The per-doctor chart color (hue 0–359) and face. null = the clinic default; the two
    // persist independently, exactly like Layout and Density above.
    private int? BrandHue { get; set; }
    /// <summary>
    /// Holds only a name that EncounterFonts.StackFor resolves; LoadPrefsAsync and SetFont both
    /// turn an unresolvable name into null.
    /// </summary>
    private string? Font { get; set; }

    // null (not an empty string) when nothing is overridden, so the root carries no dangling
    // `style` attribute for an ordinary doctor who never opens Tweaks.
    private string? AppearanceStyle
    {
        // Builds the custom-property list in a fixed order. For example, BrandHue 210 with a font
        // resolving to stack S gives "--enc-hue:210;--enc-font-sans:S". The hue is formatted with
        // the invariant culture so the digits stay ASCII under an Arabic UI culture.
        get
        {
            var vars = new List<string>(2);
            if (BrandHue is int hue)
                vars.Add("--enc-hue:" + hue.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var sans = EncounterFonts.StackFor(Font);
            if (sans is not null) vars.Add("--enc-font-sans:" + sans);
            return vars.Count == 0 ? null : string.Join(';', vars);
        }
    }

    /// <summary>
    /// Only an Arabic UI culture switches the page to right-to-left; this drives both the rtl-root
    /// class and the dir attribute.
    /// </summary>
    private bool IsRtl => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar";
    /// <summary>
    /// Replaced wholesale by LoadQueueAsync, and only when the service result is valid.
    /// SelectBooking and AdvanceToNextWaiting both search this list, so it must be loaded before a
    /// booking is selected.
    /// </summary>
    private List<BookingDto> _queueBookings = new();
    // Dental operative work selected in the dental chart while recording this visit. Not part of
    // the clinical form (the form saves independently), so it is re-submitted on each save until the
    // links are accepted; accepted ids are cleared and stay linked.
    private readonly List<Guid> _visitDentalWork = new();

    /// <summary>
    /// The single object passed by reference to every tab and to SpecialtyExaminationFields.
    /// SelectBooking swaps in a new instance per visit. Because the field component is keyed on
    /// this instance, a swap recreates that component rather than reusing it.
    /// </summary>
    private ExaminationCreateUpdateDto _draftDto = new();

    /// <summary>
    /// Set at the very start of SelectBooking. It names the localStorage keys enc-draft-{id} and
    /// enc-left-{id} for this visit.
    /// </summary>
    private Guid? _selectedBookingId;
    /// <summary>
    /// The saved ExaminationDto for the selected booking, or an unsaved one built from the booking.
    /// It is null only before any booking is chosen, which is what selects the empty state.
    /// </summary>
    private ExaminationDto? _currentPatient;
    private PatientDto? _patientDetails;
    private List<PatientAllergyDto> _patientAllergies = new();
    private List<PatientConditionDto> _patientProblems = new();
    /// <summary>
    /// Holds at most five exams of this patient from other bookings, newest first. Its first
    /// entry's prescription count feeds ActiveMedCount.
    /// </summary>
    private List<ExaminationDto> _examHistory = new();

    /// <summary>
    /// One of "note", "dx", "rx", "orders", "attachments" or "teeth". The command palette can also
    /// set it to any of its non-path hrefs.
    /// </summary>
    private string _activeTab = "note";
    private bool _tweaksOpen;
    private bool _queueOpen;

    /// <summary>
    /// Does nothing when no dental work is selected. It sends a copy of the list, and clears the
    /// list only when the service accepts the links. An invalid result or an exception only raises
    /// a warning snackbar and leaves the ids for the next save to resubmit.
    /// </summary>
    private async Task LinkDentalWorkAsync(Guid examinationId)
    {
        if (_visitDentalWork.Count == 0) return;
        try
        {
            var result = await DentalService.LinkProceduresToExaminationAsync(examinationId, _visitDentalWork.ToList());
            if (result.Valid)
                _visitDentalWork.Clear();
            else
                Snackbar.Add(result.GetErrorMessage(), Severity.Warning);
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Warning);
        }
    }

    /// <summary>
    /// Patient details exist only when the booking has a patient id and its load succeeded, so the
    /// dental tab also requires a real patient.
    /// </summary>
    private bool ShowDentalChart => _patientDetails is not null && Session.IsModuleEnabled("DentalChart");

    /// <summary>
    /// Captured by whichever branch renders SpecialtyExaminationFields: the split strip or the note
    /// tab. SaveVisit reads its IsReady. It holds whatever instance was captured last.
    /// </summary>
    private SpecialtyExaminationFields? _specialtyFields;
    /// <summary>
    /// Set by ShowToast and cleared about 2.4 s later; it controls the "visit saved" toast.
    /// </summary>
    private bool _showToast;

    // Ticks every 5 s while the page is open, writing the current draft to localStorage keyed by the booking.
    private System.Threading.Timer? _autosaveTimer;

    /// <summary>
    /// A hand-written render tree. Each sequence number must stay unique and fixed to its position
    /// for Blazor's diffing, so new elements need new numbers rather than renumbering. Everything
    /// sits inside ModuleGuard for the Examinations module.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "Examinations");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenElement(3, "div");
            // Leaves a trailing space in the class when not RTL, which has no effect on matching.
            page.AddAttribute(4, "class", "enc-page " + (IsRtl ? "rtl-root" : ""));
            page.AddAttribute(5, "data-theme", Theme);
            page.AddAttribute(6, "data-density", Density);
            // When BrandHue is null the value is null, and Blazor then omits the attribute
            // entirely.
            page.AddAttribute(7, "data-brand-hue", BrandHue?.ToString(System.Globalization.CultureInfo.InvariantCulture));
            page.AddAttribute(8, "style", AppearanceStyle);
            page.AddAttribute(9, "dir", IsRtl ? "rtl" : "ltr");
            // The root div takes a tabindex of -1 so it can hold focus and receive keydown.
            // Ctrl/Cmd shortcuts from anywhere inside the page reach HandleKeyDown.
            page.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            page.AddAttribute(11, "tabindex", "-1");
            page.OpenElement(12, "div");
            page.AddAttribute(13, "class", "enc-app");
            page.AddAttribute(14, "data-layout", Layout);

            page.OpenComponent<QueueSidebar>(15);
            page.AddComponentParameter(16, "Bookings", _queueBookings);
            page.AddComponentParameter(17, "SelectedBookingId", _selectedBookingId);
            page.AddComponentParameter(18, "OnBookingSelected", EventCallback.Factory.Create<Guid>(this, SelectBooking));
            // The "open" class is toggled by the queue button below. SelectBooking resets it, so
            // picking a booking closes the sidebar.
            page.AddComponentParameter(19, "Class", _queueOpen ? "open" : "");
            page.CloseComponent();
            page.AddMarkupContent(20, "\r\n\r\n        ");

            page.OpenElement(21, "button");
            page.AddAttribute(22, "class", "enc-queue-toggle");
            page.AddAttribute(23, "aria-label", (string)L["QueueManagement"]);
            page.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _queueOpen = !_queueOpen));
            page.AddMarkupContent(25, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\"></line>\r\n                <line x1=\"3\" y1=\"12\" x2=\"16\" y2=\"12\"></line>\r\n                <line x1=\"3\" y1=\"18\" x2=\"21\" y2=\"18\"></line></svg>");
            page.CloseElement();
            page.AddMarkupContent(26, "\r\n\r\n        ");

            page.OpenElement(27, "div");
            page.AddAttribute(28, "class", "enc-exam-main");
            // No visit selected: only the prompt renders in the main column, while the queue,
            // chart pane and Tweaks panel still render around it.
            if (_currentPatient == null)
            {
                page.OpenComponent<EmptyState>(29);
                page.AddComponentParameter(30, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm2 4h10v2H7zm0 4h7v2H7z\"/>");
                page.AddComponentParameter(31, "Title", (string)L["SelectBookingAlert"]);
                page.AddComponentParameter(32, "Class", "enc-empty");
                page.CloseComponent();
            }
            else
            {
                page.OpenComponent<PatientBar>(33);
                page.AddComponentParameter(34, "Patient", _currentPatient);
                page.AddComponentParameter(35, "PatientDetails", _patientDetails);
                page.AddComponentParameter(36, "AllergyCount", _patientAllergies.Count);
                page.AddComponentParameter(37, "ChronicCount", _patientDetails?.Chronics.Count ?? 0);
                // History excludes the current booking, so this counts the prescriptions of the
                // most recent earlier visit; with no history it is 0.
                page.AddComponentParameter(38, "ActiveMedCount", _examHistory.FirstOrDefault()?.Prescriptions.Count ?? 0);
                page.AddComponentParameter(39, "OnSave", EventCallback.Factory.Create(this, SaveVisit));
                page.AddComponentParameter(40, "OnPause", EventCallback.Factory.Create(this, PauseVisit));
                // Navigates to the visit summary print route for the Id of the exam currently held
                // in _currentPatient.
                page.AddComponentParameter(41, "OnPrint", EventCallback.Factory.Create(this, () => Nav.NavigateTo($"/print/VisitSummary/{_currentPatient.Id}")));
                // A default EventCallback when the visit has no patient, so PatientBar receives no
                // handler to call.
                page.AddComponentParameter(42, "OnOpenChart", _currentPatient.PatientId.HasValue
                    ? EventCallback.Factory.Create(this, OpenPatientChartAsync)
                    : default(EventCallback));
                page.AddComponentParameter(43, "OnCommandPalette", EventCallback.Factory.Create(this, OpenCommandPalette));
                page.AddComponentParameter(44, "OnTweaks", EventCallback.Factory.Create(this, () => _tweaksOpen = !_tweaksOpen));
                page.CloseComponent();

                // The alert banner is rendered only for a booking linked to a patient.
                if (_currentPatient.PatientId is { } patientId)
                {
                    page.OpenComponent<PatientAlertBanner>(45);
                    page.AddComponentParameter(46, "PatientId", patientId);
                    page.CloseComponent();
                }

                // In split layout the field component lives here, and the note tab skips it. That
                // keeps a single SpecialtyExaminationFields in the tree, so the reference capture
                // targets it unambiguously.
                if (Layout == "split")
                {
                    page.OpenElement(47, "div");
                    page.AddAttribute(48, "class", "enc-split-vitals-strip");
                    page.OpenComponent<SpecialtyExaminationFields>(49);
                    page.AddComponentParameter(50, "Dto", _draftDto);
                    page.AddComponentParameter(51, "ShowAdditionalVitals", true);
                    page.AddComponentParameter(52, "UseVitalsStrip", true);
                    page.AddComponentParameter(53, "History", (IReadOnlyList<ExaminationDto>)_examHistory);
                    // Keying on the draft instance discards the old component when SelectBooking
                    // or a restored snapshot supplies a new draft object.
                    page.SetKey(_draftDto);
                    page.AddComponentReferenceCapture(54, value => _specialtyFields = (SpecialtyExaminationFields)value);
                    page.CloseComponent();
                    page.CloseElement();
                }

                page.OpenElement(55, "div");
                page.AddAttribute(56, "class", "enc-tabs");
                page.AddAttribute(57, "role", "tablist");

                page.OpenElement(58, "button");
                page.AddAttribute(59, "class", "enc-tab");
                page.AddAttribute(60, "role", "tab");
                page.AddAttribute(61, "aria-selected", _activeTab == "note" ? "true" : "false");
                page.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = "note"));
                page.AddContent(63, (string)L["EncTabNote"]);
                page.CloseElement();
                page.AddMarkupContent(64, "\r\n                    ");

                page.OpenElement(65, "button");
                page.AddAttribute(66, "class", "enc-tab");
                page.AddAttribute(67, "role", "tab");
                page.AddAttribute(68, "aria-selected", _activeTab == "dx" ? "true" : "false");
                page.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = "dx"));
                page.AddContent(70, (string)L["Diagnoses"]);
                // Tab badges show live counts from the draft: ICD codes, prescriptions and
                // investigations. They are hidden at zero.
                if (_draftDto.SelectedIcdCodeIds.Count > 0)
                {
                    page.OpenElement(71, "span");
                    page.AddAttribute(72, "class", "enc-badge");
                    page.AddContent(73, _draftDto.SelectedIcdCodeIds.Count);
                    page.CloseElement();
                }
                page.CloseElement();
                page.AddMarkupContent(74, "\r\n                    ");

                page.OpenElement(75, "button");
                page.AddAttribute(76, "class", "enc-tab");
                page.AddAttribute(77, "role", "tab");
                page.AddAttribute(78, "aria-selected", _activeTab == "rx" ? "true" : "false");
                page.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = "rx"));
                page.AddContent(80, (string)L["Prescription"]);
                if (_draftDto.Prescriptions.Count > 0)
                {
                    page.OpenElement(81, "span");
                    page.AddAttribute(82, "class", "enc-badge");
                    page.AddContent(83, _draftDto.Prescriptions.Count);
                    page.CloseElement();
                }
                page.CloseElement();
                page.AddMarkupContent(84, "\r\n                    ");

                page.OpenElement(85, "button");
                page.AddAttribute(86, "class", "enc-tab");
                page.AddAttribute(87, "role", "tab");
                page.AddAttribute(88, "aria-selected", _activeTab == "orders" ? "true" : "false");
                page.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = "orders"));
                page.AddContent(90, (string)L["EncTabOrders"]);
                if (_draftDto.Investigations.Count > 0)
                {
                    page.OpenElement(91, "span");
                    page.AddAttribute(92, "class", "enc-badge");
                    page.AddContent(93, _draftDto.Investigations.Count);
                    page.CloseElement();
                }
                page.CloseElement();
                page.AddMarkupContent(94, "\r\n                    ");

                page.OpenElement(95, "button");
                page.AddAttribute(96, "class", "enc-tab");
                page.AddAttribute(97, "role", "tab");
                page.AddAttribute(98, "aria-selected", _activeTab == "attachments" ? "true" : "false");
                page.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = "attachments"));
                page.AddContent(100, (string)L["EncTabAttachments"]);
                page.CloseElement();

                // The teeth tab button exists only while ShowDentalChart holds.
                if (ShowDentalChart)
                {
                    page.OpenElement(101, "button");
                    page.AddAttribute(102, "class", "enc-tab");
                    page.AddAttribute(103, "role", "tab");
                    page.AddAttribute(104, "aria-selected", _activeTab == "teeth" ? "true" : "false");
                    page.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = "teeth"));
                    page.AddContent(106, (string)L["DentalChart"]);
                    page.CloseElement();
                }
                page.CloseElement();

                page.OpenElement(107, "div");
                page.AddAttribute(108, "class", "enc-body");
                page.AddAttribute(109, "role", "tabpanel");
                // Only the active tab's component is placed in the tree, so switching tabs
                // unmounts the others.
                if (_activeTab == "note")
                {
                    // Skipped in split layout because the strip above the tabs already renders
                    // this component.
                    if (Layout != "split")
                    {
                        page.OpenComponent<SpecialtyExaminationFields>(110);
                        page.AddComponentParameter(111, "Dto", _draftDto);
                        page.AddComponentParameter(112, "ShowAdditionalVitals", true);
                        page.AddComponentParameter(113, "UseVitalsStrip", true);
                        page.AddComponentParameter(114, "History", (IReadOnlyList<ExaminationDto>)_examHistory);
                        page.SetKey(_draftDto);
                        page.AddComponentReferenceCapture(115, value => _specialtyFields = (SpecialtyExaminationFields)value);
                        page.CloseComponent();
                    }
                    page.OpenElement(116, "div");
                    page.AddAttribute(117, "data-snippets");
                    page.OpenComponent<SoapTab>(118);
                    page.AddComponentParameter(119, "Dto", _draftDto);
                    page.CloseComponent();
                    page.CloseElement();
                    page.AddMarkupContent(120, "\r\n                        ");
                    page.OpenComponent<SnippetExpander>(121);
                    page.CloseComponent();
                }
                else if (_activeTab == "dx")
                {
                    page.OpenComponent<DxTab>(122);
                    page.AddComponentParameter(123, "Dto", _draftDto);
                    // Guid.Empty stands in when the booking carries no patient id; the same
                    // fallback is used for the rx and attachments tabs.
                    page.AddComponentParameter(124, "PatientId", _currentPatient.PatientId ?? Guid.Empty);
                    page.AddComponentParameter(125, "InitialIcdCodes", _currentPatient.SelectedIcdCodes);
                    page.CloseComponent();
                }
                else if (_activeTab == "rx")
                {
                    page.OpenComponent<RxTab>(126);
                    page.AddComponentParameter(127, "Dto", _draftDto);
                    page.AddComponentParameter(128, "PatientId", _currentPatient.PatientId ?? Guid.Empty);
                    page.AddComponentParameter(129, "ExaminationId", _draftDto.Id);
                    page.CloseComponent();
                }
                else if (_activeTab == "orders")
                {
                    page.OpenComponent<OrdersTab>(130);
                    page.AddComponentParameter(131, "Dto", _draftDto);
                    page.CloseComponent();
                }
                else if (_activeTab == "attachments")
                {
                    page.OpenComponent<AttachmentsTab>(132);
                    page.AddComponentParameter(133, "PatientId", _currentPatient.PatientId ?? Guid.Empty);
                    page.AddComponentParameter(134, "ExaminationId", _draftDto.Id);
                    page.CloseComponent();
                }
                else if (_activeTab == "teeth" && ShowDentalChart)
                {
                    page.OpenComponent<DentalChartPanel>(135);
                    page.AddComponentParameter(136, "Patient", _patientDetails);
                    page.AddComponentParameter(137, "ExaminationId", _draftDto.Id);
                    // Passes the list instance itself, the same one LinkDentalWorkAsync later
                    // submits and clears.
                    page.AddComponentParameter(138, "VisitProcedureIds", _visitDentalWork);
                    // Keyed by patient id, so a different patient gets a fresh panel. The ! is
                    // backed by the ShowDentalChart check above.
                    page.SetKey(_patientDetails!.Id);
                    page.CloseComponent();
                }
                page.CloseElement();
            }
            page.CloseElement();
            page.AddMarkupContent(139, "\r\n\r\n        ");

            // Rendered even with no booking selected, in which case it receives a null patient and
            // empty lists.
            page.OpenComponent<ChartPane>(140);
            page.AddComponentParameter(141, "Patient", _currentPatient);
            page.AddComponentParameter(142, "PatientDetails", _patientDetails);
            page.AddComponentParameter(143, "Allergies", _patientAllergies);
            page.AddComponentParameter(144, "Problems", _patientProblems);
            page.AddComponentParameter(145, "History", _examHistory);
            // Expanding opens the patient's file only when the visit has a patient; otherwise no
            // handler is passed.
            page.AddComponentParameter(146, "OnExpand", _currentPatient?.PatientId is not null
                ? EventCallback.Factory.Create(this, OpenPatientChartAsync)
                : default(EventCallback));
            page.CloseComponent();
            page.CloseElement();

            // Rendered while _showToast is true, that is, for roughly 2.4 s after a successful
            // save.
            if (_showToast)
            {
                page.OpenElement(147, "div");
                page.AddAttribute(148, "class", "enc-toast");
                page.AddMarkupContent(149, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>\r\n            ");
                page.OpenElement(150, "span");
                page.OpenElement(151, "strong");
                page.AddContent(152, (string)L["EncVisitSaved"]);
                page.CloseElement();
                page.AddMarkupContent(153, " — ");
                page.AddContent(154, (string)L["EncVisitSavedBody"]);
                page.CloseElement();
                page.CloseElement();
            }

            // Always rendered and shown through IsOpen. Each change callback updates the page and
            // persists the value: layout, density and hue/font to user settings, theme to
            // ThemeState.
            page.OpenComponent<TweaksPanel>(155);
            page.AddComponentParameter(156, "IsOpen", _tweaksOpen);
            page.AddComponentParameter(157, "Layout", Layout);
            page.AddComponentParameter(158, "Density", Density);
            page.AddComponentParameter(159, "Theme", Theme);
            page.AddComponentParameter(160, "OnClose", EventCallback.Factory.Create(this, () => _tweaksOpen = false));
            page.AddComponentParameter(161, "OnLayoutChange", EventCallback.Factory.Create<string>(this, SetLayout));
            page.AddComponentParameter(162, "OnDensityChange", EventCallback.Factory.Create<string>(this, SetDensity));
            page.AddComponentParameter(163, "OnThemeChange", EventCallback.Factory.Create<string>(this, SetTheme));
            page.AddComponentParameter(164, "BrandHue", BrandHue);
            page.AddComponentParameter(165, "Font", Font);
            page.AddComponentParameter(166, "OnBrandHueChange", EventCallback.Factory.Create<int?>(this, SetBrandHue));
            page.AddComponentParameter(167, "OnFontChange", EventCallback.Factory.Create<string>(this, SetFont));
            page.CloseComponent();
            page.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Subscribes before any await so that no change is missed. If ThemeState is already
    /// initialized, its mode is taken now so the first render uses it; otherwise OnAfterRenderAsync
    /// initializes it.
    /// </summary>
    protected override void OnInitialized()
    {
        ThemeState.Changed += HandleThemeChanged;
        QueueNotifier.QueueChanged += OnQueueChangedAsync;
        if (ThemeState.IsInitialized)
        {
            Theme = ThemeState.IsDarkMode ? "dark" : "light";
        }
    }

    /// <summary>
    /// Order matters. The session must be ready before LoadPrefsAsync reads CurrentUser, and the
    /// queue must be loaded before SelectBooking looks the booking's patient up in _queueBookings.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Session.EnsureInitializedAsync();
        await LoadPrefsAsync();
        await LoadQueueAsync();

        if (BookingId.HasValue)
        {
            await SelectBooking(BookingId.Value);
        }
    }

    /// <summary>
    /// Work needing JavaScript interop is deferred to the first render, where interop is available.
    /// ThemeState is initialized, the autosave timer starts (first tick after 5 s, then every 5 s,
    /// each marshalled through InvokeAsync), and a re-render applies the theme.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await ThemeState.InitializeAsync(JS);
            Theme = ThemeState.IsDarkMode ? "dark" : "light";

            // Autosave every 5 s while the page is open.
            _autosaveTimer = new System.Threading.Timer(_ => InvokeAsync(AutosaveDraftAsync),
                null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
            StateHasChanged();
        }
    }

    /// <summary>
    /// Reloads the queue for any notification. It re-renders through InvokeAsync because the event
    /// can be raised outside this component's dispatcher.
    /// </summary>
    private async Task OnQueueChangedAsync(Guid tenantId)
    {
        await LoadQueueAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Needs both a patient and a booking, and otherwise does nothing. The snapshot is written
    /// under enc-left-{bookingId}. A storage failure is swallowed so that navigation still happens.
    /// </summary>
    private async Task OpenPatientChartAsync()
    {
        if (_currentPatient?.PatientId is not { } patientId || _selectedBookingId is not { } bookingId) return;

        // Leaving for the patient's file: remember the exam as-is so returning to THIS booking
        // restores what was charted (TryTakeLeftVisitAsync) instead of the last saved exam.
        try
        {
            await JS.InvokeVoidAsync("localStorage.setItem", $"enc-left-{bookingId}", System.Text.Json.JsonSerializer.Serialize(_draftDto));
        }
        catch { }

        Nav.NavigateTo($"/patients/{patientId}");
    }

    /// <summary>
    /// Skipped until a visit is open. Storage errors are swallowed so that a timer tick never
    /// throws. The key matches the one TryGetDraftAsync and TryRemoveDraftAsync use.
    /// </summary>
    private async Task AutosaveDraftAsync()
    {
        if (_selectedBookingId is not { } bookingId || _currentPatient == null) return;
        try
        {
            var json = JsonSerializer.Serialize(_draftDto);
            await JS.InvokeVoidAsync("localStorage.setItem", $"enc-draft-{_selectedBookingId}", json);
        }
        catch { }
    }

    /// <summary>
    /// Each setting is read for the current user, or with a null id when there is none. Layout and
    /// density accept any non-empty stored string, and an empty or missing one keeps the default.
    /// </summary>
    private async Task LoadPrefsAsync()
    {
        var userId = Session.CurrentUser?.Id;
        var layout = await Gate.RunAsync(() => UserSettingsService.GetSettingAsync("enc.layout", userId));
        var density = await Gate.RunAsync(() => UserSettingsService.GetSettingAsync("enc.density", userId));
        if (!string.IsNullOrEmpty(layout)) Layout = layout;
        if (!string.IsNullOrEmpty(density)) Density = density;
        var brandHue = await Gate.RunAsync(() => UserSettingsService.GetSettingAsync("enc.brandHue", userId));
        var font = await Gate.RunAsync(() => UserSettingsService.GetSettingAsync("enc.font", userId));

        // A value the picker could not have produced — a stale or hand-edited setting row — is
        // dropped rather than carried as a CSS expression. --enc-hue is interpolated straight
        // into style="" , so this parse is what stands between that row and the stylesheet.
        BrandHue = int.TryParse(brandHue, System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var hue) && hue is >= 0 and < 360
                    ? hue : null;

        // An unknown name resolves to no family and falls back to the inherited face.
        Font = EncounterFonts.StackFor(font) is null ? null : font;
    }

    /// <summary>
    /// Null is stored as an empty string. On the next load that fails int.TryParse and reads back
    /// as null, so clearing round-trips.
    /// </summary>
    private async Task SetBrandHue(int? value)
    {
        BrandHue = value;
        await UserSettingsService.SetSettingAsync("enc.brandHue", value?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, Session.CurrentUser?.Id);
    }

    /// <summary>
    /// An unresolvable name is normalised to null before saving, so the stored row is an empty
    /// string rather than the bad name.
    /// </summary>
    private async Task SetFont(string value)
    {
        Font = EncounterFonts.StackFor(value) is null ? null : value;
        await UserSettingsService.SetSettingAsync("enc.font", Font ?? string.Empty, Session.CurrentUser?.Id);
    }

    private async Task SetLayout(string value)
    {
        Layout = value;
        await UserSettingsService.SetSettingAsync("enc.layout", value, Session.CurrentUser?.Id);
    }

    private async Task SetDensity(string value)
    {
        Density = value;
        await UserSettingsService.SetSettingAsync("enc.density", value, Session.CurrentUser?.Id);
    }

    /// <summary>
    /// Only ThemeState is told; the theme is not written to user settings like the other
    /// preferences.
    /// </summary>
    private async Task SetTheme(string value)
    {
        Theme = value;
        await ThemeState.SetDarkModeAsync(value == "dark", JS);
    }

    /// <summary>
    /// Keeps Theme in step with toggles made elsewhere. The re-render goes through InvokeAsync
    /// since the event may come from another context.
    /// </summary>
    private void HandleThemeChanged()
    {
        Theme = ThemeState.IsDarkMode ? "dark" : "light";
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Loads bookings for DateTime.Today on this machine's clock. An invalid result leaves the
    /// previous list in place.
    /// </summary>
    private async Task LoadQueueAsync()
    {
        var result = await Gate.RunAsync(() => BookingService.GetBookingsByDateAsync(DateTime.Today));
        if (result.Valid)
        {
            _queueBookings = result.Response?.ToList() ?? new List<BookingDto>();
        }
    }

    /// <summary>
    /// Per-visit state is reset before the first await, so a render while the loads run does not
    /// show the previous patient's allergies, problems, history or dental work.
    /// </summary>
    private async Task SelectBooking(Guid bookingId)
    {
        _selectedBookingId = bookingId;
        _activeTab = "note";
        _queueOpen = false;
        _patientDetails = null;
        _visitDentalWork.Clear();
        _patientAllergies = new List<PatientAllergyDto>();
        _patientProblems = new List<PatientConditionDto>();
        _examHistory = new List<ExaminationDto>();

        // The patient is found through today's queue. A booking not in the queue yields a query
        // for Guid.Empty and, lacking a matching exam, an unsaved visit with no patient.
        var patientId = _queueBookings.FirstOrDefault(b => b.Id == bookingId)?.PatientId;
        var examResult = await Gate.RunAsync(() => ExaminationService.GetExaminationsByPatientAsync(patientId ?? Guid.Empty));
        // When the patient has several exams for this booking, the latest by date becomes the
        // visit.
        var existing = examResult.Valid
            ? examResult.Response?
                .Where(e => e.BookingId == bookingId)
                .OrderByDescending(e => e.Date)
                .FirstOrDefault()
            : null;

        // Seeding precedence: a saved exam wins outright, and the localStorage autosave is
        // consulted only for an unsaved visit. The enc-left snapshot below then overrides either
        // one.
        if (existing is not null)
        {
            _currentPatient = existing;
            _draftDto = MapDtoToCreateUpdate(existing);
        }
        else
        {
            // The unsaved visit and its draft copy their patient, doctor and booking from the
            // queue entry. FollowUpPeriod starts at 0, which means no follow-up is offered.
            var booking = _queueBookings.FirstOrDefault(b => b.Id == bookingId);
            _currentPatient = new ExaminationDto
            {
                BookingId = bookingId,
                PatientId = booking?.PatientId,
                PatientName = booking?.PatientName,
                EmployeeId = booking?.DoctorEmployeeId,
                Date = DateTime.Now,
                FollowUpPeriod = 0
            };
            _draftDto = new ExaminationCreateUpdateDto
            {
                BookingId = bookingId,
                PatientId = booking?.PatientId,
                EmployeeId = booking?.DoctorEmployeeId,
                Date = DateTime.Now,
                FollowUpPeriod = 0
            };

            // A locally autosaved draft for this booking replaces the fresh form.
            var draftJson = await TryGetDraftAsync(bookingId);
            if (!string.IsNullOrEmpty(draftJson))
            {
                var draft = System.Text.Json.JsonSerializer.Deserialize<ExaminationCreateUpdateDto>(draftJson);
                if (draft is not null) _draftDto = draft;
            }
        }

        // A visit left for the patient's chart is overlaid LAST, after every other seed, so the
        // chart is there exactly as it was left. One-shot: take-and-remove, so an abandoned note
        // is not resurrected later.
        if (await TryTakeLeftVisitAsync(bookingId) is { } left)
        {
            _draftDto = left;
        }

        // Allergies, problems and details load one after another. Each falls back to empty or null
        // on its own invalid result, so one failure does not blank the others.
        if (_currentPatient.PatientId is { } pid)
        {
            var alResult = await Gate.RunAsync(() => AllergyService.GetPatientAllergiesAsync(pid));
            _patientAllergies = alResult.Valid ? alResult.Response?.ToList() ?? new List<PatientAllergyDto>() : new List<PatientAllergyDto>();

            var probResult = await Gate.RunAsync(() => ConditionService.GetPatientConditionsAsync(pid));
            _patientProblems = probResult.Valid ? probResult.Response?.ToList() ?? new List<PatientConditionDto>() : new List<PatientConditionDto>();

            var patientResult = await Gate.RunAsync(() => PatientService.GetPatientByIdAsync(pid));
            _patientDetails = patientResult.Valid ? patientResult.Response : null;

            // Reuses examResult from above rather than querying again, and excludes every exam of
            // this booking.
            _examHistory = examResult.Valid
                ? examResult.Response?
                    .Where(e => e.BookingId != bookingId)
                    .OrderByDescending(e => e.Date)
                    .Take(5)
                    .ToList() ?? new List<ExaminationDto>()
                : new List<ExaminationDto>();
        }
        else
        {
            _patientAllergies = new List<PatientAllergyDto>();
            _patientProblems = new List<PatientConditionDto>();
            _patientDetails = null;
            _examHistory = new List<ExaminationDto>();
        }

        // Marshalled through InvokeAsync because AdvanceToNextWaiting also reaches this method.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A no-op until a visit is open. After a valid upsert, the order is: link dental work, adopt
    /// the saved exam, mark the booking, drop the autosave, reload the queue, then offer billing
    /// and follow-up and advance.
    /// </summary>
    private async Task SaveVisit()
    {
        if (_currentPatient == null) return;

        // Block Save until the specialty's field component reports ready, so a Save against an
        // unsynced draft cannot silently drop the field state.
        var fields = _specialtyFields;
        if (fields?.IsReady != true)
        {
            Snackbar.Add(L["VisitFormStillLoading"], Severity.Warning);
            return;
        }

        // Identity fields come from the visit, not the draft, so a restored autosave or snapshot
        // cannot retarget the save. Date is reset to now on every save.
        _draftDto.BookingId = _currentPatient.BookingId;
        _draftDto.PatientId = _currentPatient.PatientId;
        _draftDto.Date = DateTime.Now;

        // After the first successful save, _draftDto.Id holds the saved id, so later saves of the
        // same visit send it.
        var result = await ExaminationService.UpsertAsync(_draftDto);
        if (result.Valid)
        {
            // A rejected dental link does not fail the save: the clinical part is already
            // persisted, and _visitDentalWork stays populated so the links are retried.
            await LinkDentalWorkAsync(result.Response.Id);
            _currentPatient = result.Response;
            _draftDto.Id = result.Response.Id;
            // Only a visit tied to a booking marks it examined; the result of that call is not
            // inspected.
            if (_currentPatient.BookingId.HasValue)
                await BookingService.MarkAsExaminedAsync(_currentPatient.BookingId.Value);
            // The ! holds because _currentPatient is set only after SelectBooking has set
            // _selectedBookingId.
            await TryRemoveDraftAsync(_selectedBookingId!.Value);
            // Reloading before AdvanceToNextWaiting lets that search see the freshly saved
            // booking's IsExamined state.
            await LoadQueueAsync();
            ShowToast();
            await OfferBillingAsync(result.Response.Id);
            await OfferFollowUpAsync(result.Response);
            AdvanceToNextWaiting();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    // Used to check whether the user may open the Billing and Bookings pages before offering them.
    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationState { get; set; }

    // When the practice has a consultation service configured, offer to bill the saved visit.
    private async Task OfferBillingAsync(Guid examinationId)
    {
        if (Session.ClinicProfile?.ConsultationServiceId is null || !Session.IsModuleEnabled("Billing"))
            return;

        // Without the cascaded authentication state, access cannot be checked, so nothing is
        // offered.
        if (AuthenticationState is null)
            return;
        var auth = await AuthenticationState;
        if (!PageAccess.CanOpen("billing", auth.User))
            return;

        Snackbar.Add(
            L["VisitReadyToBill"],
            Severity.Normal,
            config =>
            {
                config.Action = L["BillVisit"];
                config.ActionColor = MudBlazor.Color.Primary;
                config.VisibleStateDuration = 10000;
                config.OnClick = _ => BillVisitAsync(examinationId);
            });
    }

    // When the visit set a follow-up period and the patient has no future appointment yet,
    // offer to book the follow-up.
    private async Task OfferFollowUpAsync(ExaminationDto visit)
    {
        // A period of 0 or less, a visit without a patient, or the Bookings module being off all
        // mean no offer.
        if (visit.FollowUpPeriod <= 0 || visit.PatientId is not { } patientId
            || !Session.IsModuleEnabled("Bookings"))
            return;

        if (AuthenticationState is null)
            return;
        var auth = await AuthenticationState;
        if (!PageAccess.CanOpen("bookings", auth.User))
            return;

        // A failed lookup yields a null Response and so an empty list, which means the offer is
        // still made.
        var bookings = (await BookingService.GetBookingsByPatientAsync(patientId)).Response?.ToList()
                       ?? new List<BookingDto>();
        // Only bookings strictly after today that are not marked absent suppress the offer;
        // another booking today does not.
        if (bookings.Any(b => b.Date.Date > DateTime.Today && !b.IsAbsent))
            return;

        // Prefers the visit's doctor, falling back to the doctor on the visit's own booking.
        var doctorId = visit.EmployeeId
                       ?? bookings.FirstOrDefault(b => b.Id == visit.BookingId)?.DoctorEmployeeId;
        // Counted from the visit's calendar day: a visit on day D with a period of 14 proposes D +
        // 14.
        var date = visit.Date.Date.AddDays(visit.FollowUpPeriod);

        Snackbar.Add(
            string.Format(L["FollowUpOn"], date.ToString("D")),
            Severity.Normal,
            config =>
            {
                config.Action = L["BookFollowUp"];
                config.ActionColor = MudBlazor.Color.Primary;
                config.VisibleStateDuration = 10000;
                config.OnClick = _ => BookFollowUpAsync(patientId, date, doctorId);
            });
    }

    /// <summary>
    /// Opens the booking dialog pre-filled with patient, proposed date and doctor.
    /// </summary>
    private Task BookFollowUpAsync(Guid patientId, DateTime date, Guid? doctorId)
        => DialogService.ShowAsync<FollowUpBookingDialog>(L["BookFollowUp"],
            new DialogParameters<FollowUpBookingDialog>
            {
                { d => d.PatientId, patientId },
                { d => d.Date, date },
                { d => d.DoctorId, doctorId }
            },
            new DialogOptions { MaxWidth = MaxWidth.ExtraLarge, FullWidth = true, CloseButton = true });

    /// <summary>
    /// Any exception from the sync, the service resolution or invoicing ends in an error snackbar
    /// rather than propagating out of the snackbar click.
    /// </summary>
    private async Task BillVisitAsync(Guid examinationId)
    {
        try
        {
            // Sync first so the invoice is priced from current catalog prices.
            var sync = Services.GetService<IClientSyncCoordinator>();
            if (sync is not null)
                await sync.SyncAsync();

            var billing = Services.GetRequiredService<IBillingService>();
            var result = await billing.CreateInvoiceFromExaminationAsync(examinationId);
            // A valid result without an invoice is treated as a failure too, since the success
            // message needs the invoice number.
            if (!result.Valid || result.Response is null)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            var invoice = result.Response;
            Snackbar.Add(
                L["VisitBilled", invoice.InvoiceNumber],
                Severity.Success,
                config =>
                {
                    config.Action = L["RecordPayment"];
                    config.ActionColor = MudBlazor.Color.Primary;
                    config.OnClick = _ =>
                    {
                        // The payment action opens the billing page on the new invoice.
                        Nav.NavigateTo($"/billing?invoiceId={invoice.Id}");
                        return Task.CompletedTask;
                    };
                });
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Writes the draft locally first, so resuming the booking restores it through TryGetDraftAsync
    /// as long as the visit was never saved.
    /// </summary>
    private async Task PauseVisit()
    {
        await AutosaveDraftAsync();
        Snackbar.Add(L["EncVisitPaused"], Severity.Info);
        Nav.NavigateTo("/bookings");
    }

    /// <summary>
    /// Picks the first booking in today's list that is neither examined nor absent and is not the
    /// one just saved. With none left, the saved visit stays on screen.
    /// </summary>
    private void AdvanceToNextWaiting()
    {
        var next = _queueBookings.FirstOrDefault(b => !b.IsExamined && !b.IsAbsent && b.Id != _selectedBookingId);
        if (next is not null)
        {
            SelectBooking(next.Id);
        }
    }

    /// <summary>
    /// The toast is cleared after 2400 ms, with the re-render marshalled through InvokeAsync.
    /// </summary>
    private void ShowToast()
    {
        _showToast = true;
        _ = Task.Delay(2400).ContinueWith(_ =>
        {
            _showToast = false;
            InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// Ctrl or Cmd plus lowercase "s" saves, and plus "k" opens the palette. The Key comparison is
    /// exact, so an uppercase "S" from Shift does not match.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if ((e.CtrlKey || e.MetaKey) && e.Key == "s") await SaveVisit();
        if ((e.CtrlKey || e.MetaKey) && e.Key == "k") await OpenCommandPalette();
    }

    /// <summary>
    /// Each command's Href takes one of three forms: "save" runs SaveVisit, a value starting with
    /// '/' navigates, and anything else becomes the active tab.
    /// </summary>
    private async Task OpenCommandPalette()
    {
        var commands = new List<EncounterCommandPalette.EncounterCommand>
        {
            new() { Label = L["EncTabNote"], Href = "note" },
            new() { Label = L["Diagnoses"], Href = "dx" },
            new() { Label = L["Prescription"], Href = "rx" },
            new() { Label = L["EncTabOrders"], Href = "orders" },
            new() { Label = L["TodaysAppointments"], Href = "/bookings" },
            new() { Label = L["PatientList"], Href = "/patients" },
            new() { Label = L["EncSaveVisit"], Href = "save" },
        };

        var parameters = new DialogParameters { ["Commands"] = commands };
        var dialog = await DialogService.ShowAsync<EncounterCommandPalette>(L["CommandPalette"], parameters);
        var result = await dialog.Result;
        // A cancelled dialog, or data that is not a string, leaves the page unchanged.
        if (!result!.Canceled && result.Data is string href)
        {
            if (href == "save")
                await SaveVisit();
            else if (href.StartsWith('/'))
                Nav.NavigateTo(href);
            else
                _activeTab = href;
        }
    }

    /// <summary>
    /// Returns null when the key is missing or the storage call throws.
    /// </summary>
    private async Task<string?> TryGetDraftAsync(Guid bookingId)
    {
        try { return await JS.InvokeAsync<string?>("localStorage.getItem", $"enc-draft-{bookingId}"); }
        catch { return null; }
    }

    /// <summary>
    /// Removes the entry before deserializing. A snapshot that fails to deserialize is therefore
    /// still gone, and the catch returns null.
    /// </summary>
    private async Task<ExaminationCreateUpdateDto?> TryTakeLeftVisitAsync(Guid bookingId)
    {
        try
        {
            var key = $"enc-left-{bookingId}";
            var json = await JS.InvokeAsync<string?>("localStorage.getItem", key);
            if (string.IsNullOrEmpty(json)) return null;
            await JS.InvokeVoidAsync("localStorage.removeItem", key);
            return System.Text.Json.JsonSerializer.Deserialize<ExaminationCreateUpdateDto>(json);
        }
        catch { return null; }
    }

    /// <summary>
    /// Failures are ignored; a leftover draft is only consulted for a visit that has no saved exam.
    /// </summary>
    private async Task TryRemoveDraftAsync(Guid bookingId)
    {
        try { await JS.InvokeVoidAsync("localStorage.removeItem", $"enc-draft-{bookingId}"); }
        catch { }
    }

    /// <summary>
    /// Copies both dictionaries, so edits to the draft leave the loaded ExaminationDto untouched.
    /// Diagnoses and ICD codes are reduced to their ids, prescriptions and investigations are
    /// rebuilt as create DTOs, and an investigation's Id becomes InvestigationId.
    /// </summary>
    private static ExaminationCreateUpdateDto MapDtoToCreateUpdate(ExaminationDto dto) =>
        new()
        {
            Id = dto.Id,
            ExaminationTemplateId = dto.ExaminationTemplateId,
            CustomVitalValues = new Dictionary<string, double>(dto.CustomVitalValues),
            SectionFieldValues = new Dictionary<string, string>(dto.SectionFieldValues),
            BookingId = dto.BookingId,
            PatientId = dto.PatientId,
            EmployeeId = dto.EmployeeId,
            Date = dto.Date,
            Temperature = dto.Temperature,
            Weight = dto.Weight,
            RespiratoryRate = dto.RespiratoryRate,
            BloodPressureHigh = dto.BloodPressureHigh,
            BloodPressureLow = dto.BloodPressureLow,
            HeartRate = dto.HeartRate,
            SpO2 = dto.SpO2,
            SubjectiveData = dto.SubjectiveData,
            ObjectiveData = dto.ObjectiveData,
            PositiveData = dto.PositiveData,
            FollowUpPeriod = dto.FollowUpPeriod,
            FollowUpData = dto.FollowUpData,
            DiagnosisIds = dto.Diagnoses.Select(d => d.Id).ToList(),
            SelectedIcdCodeIds = dto.SelectedIcdCodes.Select(c => c.Id).ToList(),
            Prescriptions = dto.Prescriptions.Select(p => new PrescriptionCreateDto
            {
                MedicationId = p.MedicationId,
                MedicationUsageId = p.MedicationUsageId,
                Duration = p.Duration,
                Notes = p.Notes
            }).ToList(),
            Investigations = dto.Investigations.Select(i => new InvestigationCreateDto
            {
                InvestigationId = i.Id,
                Result = i.Result,
                Notes = i.Notes,
                Priority = i.Priority
            }).ToList()
        };

    /// <summary>
    /// Releases both event subscriptions and stops the timer, so no autosave tick runs against a
    /// disposed page.
    /// </summary>
    public void Dispose()
    {
        ThemeState.Changed -= HandleThemeChanged;
        QueueNotifier.QueueChanged -= OnQueueChangedAsync;
        _autosaveTimer?.Dispose();
    }
}
