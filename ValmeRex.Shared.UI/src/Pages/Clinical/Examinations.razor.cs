/*
 * Shows either an examination form for one booking or today's queue of waiting patients to choose
 * from. The bookingId query value picks the mode. Without it, today's bookings that are neither
 * examined nor absent are listed in number order. Clicking an entry navigates to /examinations/new
 * with that id. LocationChanged then re-runs OnParametersSetAsync, because the same instance
 * serves both routes and receives no new parameters. Saving or cancelling the form hands control
 * to BackNavigation with "/bookings". The subscription made in OnInitialized is removed in
 * Dispose.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Examination;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Web;

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// Clinical workspace entry point. The route deliberately has no id: callers must enter through the waiting queue or
/// an appointment action.
/// </summary>
[Authorize]
[Route("/examinations")]
[Route("/examinations/new")]
public class Examinations : ComponentBase, IDisposable
{
    /// <summary>
    /// SVG markup passed as the StartIcon of the encounter button.
    /// </summary>
    private const string WorkspaceIcon =
        "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M21,5v6.5H9.33V5H21z M14.67,19v-6.5H9.33V19H14.67z M15.67,12.5V19H21v-6.5H15.67z M8.33,19V5H3v14H8.33z\"/></g>";

    /// <summary>
    /// SVG markup shared by the appointments button and the empty-state icon.
    /// </summary>
    private const string AppointmentsIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.53 11.06L15.47 10l-4.88 4.88-2.12-2.12-1.06 1.06L10.59 17l5.94-5.94zM19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11z\"/>";

    [Inject]
    private IBookingService BookingService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private BackNavigation Back { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Selects the mode: when set, only the form renders; when null, the header and waiting list
    /// render.
    /// </summary>
    private Guid? _bookingId;
    /// <summary>
    /// Null means the list has not loaded yet and shows a skeleton. An empty list shows the empty
    /// state.
    /// </summary>
    private List<BookingDto>? _waiting;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The form replaces the whole page, header included, so the method returns right after it.
        if (_bookingId is not null)
        {
            builder.OpenComponent<ExaminationForm>(0);
            builder.AddComponentParameter(1, "BookingId", _bookingId);
            builder.AddComponentParameter(2, "OnSaved",
                EventCallback.Factory.Create<ExaminationDto>(this, OnExaminationSaved));
            builder.AddComponentParameter(3, "OnCancelled",
                EventCallback.Factory.Create(this, OnFormCancelled));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", (string)L["PatientExamination"]);
        builder.AddComponentParameter(6, "Subtitle", (string)L["ChooseWaitingPatient"]);
        builder.AddComponentParameter(7, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(8);
            actions.AddComponentParameter(9, "Variant", Variant.Outlined);
            actions.AddComponentParameter(10, "StartIcon", WorkspaceIcon);
            actions.AddComponentParameter(11, "Href", "/encounter");
            actions.AddComponentParameter(12, "ChildContent", (RenderFragment)(content =>
                content.AddContent(13, (string)L["EncounterWorkspace"])));
            actions.CloseComponent();
            actions.AddMarkupContent(14, "\r\n            ");
            actions.OpenComponent<MudButton>(15);
            actions.AddComponentParameter(16, "Variant", Variant.Outlined);
            actions.AddComponentParameter(17, "StartIcon", AppointmentsIcon);
            actions.AddComponentParameter(18, "Href", "/bookings");
            actions.AddComponentParameter(19, "ChildContent", (RenderFragment)(content =>
                content.AddContent(20, (string)L["GoToAppointments"])));
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        // A failed or empty fetch leaves an empty list rather than null, so the skeleton only
        // shows while loading.
        if (_waiting is null)
        {
            builder.OpenComponent<SkeletonLoader>(21);
            builder.CloseComponent();
            return;
        }

        if (_waiting.Count == 0)
        {
            builder.OpenComponent<EmptyState>(22);
            builder.AddComponentParameter(23, "Icon", AppointmentsIcon);
            builder.AddComponentParameter(24, "Title", (string)L["NoPatientsWaiting"]);
            builder.AddComponentParameter(25, "Subtitle", (string)L["SelectBookingAlert"]);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "waiting-list");
        // Each iteration reuses the same sequence numbers. Sequence numbers mark positions in
        // code, not items, so repeating them inside a loop is expected.
        foreach (var booking in _waiting)
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "waiting-list__item");
            // foreach gives each iteration a fresh booking variable, so each lambda starts its own
            // booking.
            builder.AddAttribute(31, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Start(booking)));

            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "waiting-list__number");
            builder.AddContent(34, booking.Number);
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                    ");

            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "waiting-list__name");
            builder.AddContent(38, booking.PatientName);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n                    ");

            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "waiting-list__time ds-mono");
            // Bookings without a start date show a blank time. A start of 14:05 renders as "14:05"
            // in 24-hour form.
            builder.AddContent(42, booking.StartDate?.ToString("HH:mm") ?? string.Empty);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                    ");

            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "waiting-list__action");
            builder.AddContent(46, (string)L["StartExamination"]);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs before OnInitializedAsync, so the id read here decides whether that method fetches the
    /// list.
    /// </summary>
    protected override void OnInitialized()
    {
        var uri = new Uri(NavigationManager.Uri);
        var query = HttpUtility.ParseQueryString(uri.Query);
        if (Guid.TryParse(query["bookingId"], out var bookingId))
            _bookingId = bookingId;
        // A page with no parameters gets no new ones when the URL changes, so moves between the two
        // routes are followed here.
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Leaving for another page loads nothing here.
        if (NavigationManager.ToBaseRelativePath(e.Location).StartsWith("examinations", StringComparison.OrdinalIgnoreCase))
            _ = InvokeAsync(async () => { await OnParametersSetAsync(); StateHasChanged(); });
    }

    /// <summary>
    /// Unsubscribes so that NavigationManager stops calling into this component once it is
    /// disposed.
    /// </summary>
    public void Dispose() => NavigationManager.LocationChanged -= OnLocationChanged;

    protected override async Task OnParametersSetAsync()
    {
        // Both routes reuse this instance, so the query is read again on every navigation.
        var query = HttpUtility.ParseQueryString(new Uri(NavigationManager.Uri).Query);
        // A missing or malformed bookingId gives null and switches back to the waiting list.
        _bookingId = Guid.TryParse(query["bookingId"], out var bookingId) ? bookingId : null;
        // Fetches the list at most once per instance, because _waiting stays non-null afterwards,
        // even when empty. Arriving with an id and later moving to /examinations loads it here;
        // OnInitializedAsync's guard now passes because _bookingId is null.
        if (_bookingId is null && _waiting is null)
            await OnInitializedAsync();
    }

    protected override async Task OnInitializedAsync()
    {
        if (_bookingId is not null)
            return;

        // DateTime.Today is the local date with no time part.
        var result = await BookingService.GetBookingsByDateAsync(DateTime.Today);
        // A null Response becomes an empty list, which shows the empty state.
        _waiting = result.Response?
            .Where(booking => !booking.IsExamined && !booking.IsAbsent)
            .OrderBy(booking => booking.Number)
            .ToList() ?? [];
    }

    private void Start(BookingDto booking)
    {
        // Set before navigating, so the render after the click already shows the form. The
        // LocationChanged handler then reads the same id from the query.
        _bookingId = booking.Id;
        NavigationManager.NavigateTo(
            $"/examinations/new?bookingId={booking.Id}",
            forceLoad: false,
            replace: false);
    }

    /// <summary>
    /// Runs after the form reports a save; the saved examination itself is not used here.
    /// </summary>
    private Task OnExaminationSaved(ExaminationDto examination) =>
        Back.ReturnToAsync("/bookings");

    private Task OnFormCancelled() =>
        Back.GoBackAsync("/bookings");
}
