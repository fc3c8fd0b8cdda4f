using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Booking;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Shared.UI.Pages.Scheduling;

/// <summary>
/// The Bookings page. Hosts a sub-route-driven master/detail:
/// the <see cref="BookingList"/> when no booking form route is active, the
/// <see cref="BookingForm"/> when /bookings/new or /bookings/{id}/edit is active.
/// </summary>
[Authorize]
[Route("/bookings")]
[Route("/bookings/new")]
[Route("/bookings/{BookingId:guid}/edit")]
public class Bookings : ComponentBase, IDisposable
{
    [Parameter] public Guid? BookingId { get; set; }

    [SupplyParameterFromQuery(Name = "patientId")]
    public Guid? PreselectedPatientId { get; set; }

    [SupplyParameterFromQuery(Name = "start")]
    public DateTime? PreselectedStart { get; set; }

    [SupplyParameterFromQuery(Name = "resourceId")]
    public Guid? PreselectedResourceId { get; set; }

    [SupplyParameterFromQuery(Name = "doctorId")]
    public Guid? PreselectedDoctorId { get; set; }

    [SupplyParameterFromQuery(Name = "type")]
    public int? PreselectedType { get; set; }

    /// <summary>
    /// When the booking is being created from an approved online request, this
    /// query parameter carries the request id so the page can mark the request Approved once
    /// the appointment is persisted. Null for a normal manual booking.
    /// </summary>
    [SupplyParameterFromQuery(Name = "requestId")]
    public Guid? OnlineRequestId { get; set; }

    /// <summary>
    /// Form mode comes from the current URI rather than BookingId, because /bookings/new carries no
    /// id. The test covers the whole URI, query string included.
    /// </summary>
    private bool _showForm => NavigationManager.Uri.Contains("/new") || NavigationManager.Uri.Contains("/edit");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_showForm)
        {
            builder.OpenComponent<RevealOnChange>(0);
            builder.AddComponentParameter(1, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<BookingForm>(2);
            builder.AddComponentParameter(3, "BookingId", BookingId);
            builder.AddComponentParameter(4, "PreselectedPatientId", PreselectedPatientId);
            builder.AddComponentParameter(5, "PreselectedStart", PreselectedStart);
            builder.AddComponentParameter(6, "PreselectedResourceId", PreselectedResourceId);
            builder.AddComponentParameter(7, "PreselectedDoctorId", PreselectedDoctorId);
            builder.AddComponentParameter(8, "PreselectedType", PreselectedType);
            // The page is the callback receiver, so it re-renders after the handler completes.
            builder.AddComponentParameter(9, "OnSaved",
                EventCallback.Factory.Create<BookingDto>(this, new Func<BookingDto, Task>(OnBookingSaved)));
            builder.AddComponentParameter(10, "OnCancelled",
                EventCallback.Factory.Create(this, new Func<Task>(OnFormCancelled)));
            // The key combines the id and every preselection, so changing any of them makes Blazor
            // build a fresh BookingForm instead of reusing one with stale field state. For
            // example, moving from ?patientId=A to ?patientId=B gives a new form instance.
            builder.SetKey($"{BookingId}|{PreselectedPatientId}|{PreselectedStart}|{PreselectedResourceId}|{PreselectedDoctorId}|{PreselectedType}");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<BookingList>(11);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The same handler must be removed in Dispose. Otherwise NavigationManager keeps this page
        // alive and calls StateHasChanged on it after disposal.
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Re-render so the page switches between the list and the form on sub-route changes.
        StateHasChanged();
    }

    public void Dispose()
    {
        NavigationManager.LocationChanged -= OnLocationChanged;
    }

    private async Task OnBookingSaved(ValmeRex.Services.DTOs.BookingDto booking)
    {
        // Approved-from-request path: mark the online request as Approved, linked to the
        // appointment we just created. A failure here is tolerated (the appointment itself is
        // already saved) — we still return to the online-booking queue.
        if (OnlineRequestId is { } requestId)
        {
            // GetService returns null when no online booking service is registered. A requestId
            // then falls through to the plain /bookings return.
            var onlineBookingService = Services.GetService<IOnlineBookingService>();
            if (onlineBookingService is not null)
            {
                try
                {
                    await onlineBookingService.ConfirmRequestAsync(requestId, booking.Id);
                }
                catch (Exception)
                {
                    // Appointment already saved; ignore the status-update failure.
                }

                // This runs whether or not the confirmation succeeded, so a saved request booking
                // always goes back to the online queue.
                await Back.ReturnToAsync("/online-booking");
                return;
            }
        }

        await Back.ReturnToAsync("/bookings");
    }

    private Task OnFormCancelled() => Back.GoBackAsync("/bookings");

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private BackNavigation Back { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;
}
