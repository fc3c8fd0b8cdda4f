using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace ValmeRex.Shared.UI.Components.CallerId;

/// <summary>
/// App-wide incoming-call alert that identifies the caller by phone number and offers
/// booking, the patient's file or registering a new patient.
/// </summary>
public partial class IncomingCallBanner : IDisposable
{
    private static readonly string[] FrontDeskRoles = ["Doctor", "Receptionist"];

    private IncomingCall? _call;
    private CallerIdentificationDto? _identification;
    private bool _lookupFailed;
    private bool _canViewPatients;
    private bool _canBook;

    private CancellationTokenSource? _lookupCancellation;

    private string NewPatientHref
    {
        get
        {
            // Escaping keeps characters such as + or & in the number from breaking the query
            // string.
            var number = Uri.EscapeDataString(_call?.PhoneNumber ?? string.Empty);
            return $"/patients/new?phone={number}" + (_canBook ? "&book=true" : string.Empty);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        Notifier.CallReceived += HandleCallReceived;
        Session.Changed += HandleSessionChanged;
        await RefreshPermissionsAsync();

        // A call that is still pending when the component starts is shown right away.
        if (Notifier.Current is { } pending)
        {
            await ShowAsync(pending);
        }
    }

    private static string BookingHref(Guid patientId) => $"/bookings/new?patientId={patientId}";

    private string VisitSummary(CallerMatchDto match) => CallerMatchSummary.Describe(match, L, CultureState.GetCurrentCulture());

    /// <summary>
    /// The notifier may raise this event off the renderer's context, so rendering is marshalled
    /// through InvokeAsync.
    /// </summary>
    private void HandleCallReceived(IncomingCall call) => InvokeAsync(() => ShowAsync(call));

    private void HandleSessionChanged()
    {
        InvokeAsync(async () =>
        {
            var couldView = _canViewPatients;
            await RefreshPermissionsAsync();

            // A call that arrived while patients could not be viewed was never looked up, so it is
            // shown once that permission appears.
            if (!couldView && _canViewPatients && Notifier.Current is { } pending)
            {
                await ShowAsync(pending);
                return;
            }

            StateHasChanged();
        });
    }

    private async Task RefreshPermissionsAsync()
    {
        var authenticationState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var user = authenticationState.User;
        _canViewPatients = ClinicPermissionEvaluator.IsGranted(user, "patients.view", FrontDeskRoles);
        _canBook = ClinicPermissionEvaluator.IsGranted(user, "bookings.view", FrontDeskRoles);
    }

    private async Task ShowAsync(IncomingCall call)
    {
        // Each call gets its own cancellation so an earlier, slower lookup cannot overwrite this
        // number's matches. Nothing is looked up unless the user may view patients.
        _lookupCancellation?.Cancel();
        _lookupCancellation?.Dispose();
        // The local copy keeps this call's token after a later call replaces the field.
        var cancellation = _lookupCancellation = new CancellationTokenSource();

        _call = call;
        _identification = null;
        _lookupFailed = false;

        // The call is still recorded, but the markup renders nothing without patient access.
        if (!_canViewPatients)
        {
            return;
        }

        // Show the alert at once, names landing as the lookup returns - a ringing call is
        // time-critical and must never wait on the network.
        StateHasChanged();

        try
        {
            var result = await Lookup.IdentifyAsync(call.PhoneNumber, cancellation.Token);
            // The lookup for an older number may finish after a newer call or a dismissal replaced
            // it, so its result is discarded here.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            _identification = result.Valid ? result.Response : null;
            // A null response counts as a failure, so the banner shows an error instead of a
            // spinner that would never end.
            _lookupFailed = !result.Valid || result.Response is null;
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            return; // A newer call or a dismissal owns the alert now.
        }
        catch (Exception)
        {
            // A failed lookup shows an error state in the banner instead of throwing.
            _lookupFailed = true;
        }

        StateHasChanged();
    }

    private void Dismiss()
    {
        _lookupCancellation?.Cancel();
        if (_call is not null)
        {
            Notifier.Dismiss(_call);
        }

        _call = null;
        _identification = null;
        _lookupFailed = false;
    }

    public void Dispose()
    {
        // Unsubscribing stops the notifier and session from calling into a disposed component.
        Notifier.CallReceived -= HandleCallReceived;
        Session.Changed -= HandleSessionChanged;
        _lookupCancellation?.Cancel();
        _lookupCancellation?.Dispose();
    }
}
