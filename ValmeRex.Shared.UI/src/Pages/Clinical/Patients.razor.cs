using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace ValmeRex.Shared.UI.Pages.Clinical;

/// <summary>
/// Patients hub. Bare <c>/patients</c> shows the list; selecting or creating switches to a form
/// driven entirely by the URL (<c>/patients/{id}</c>, <c>/patients/{id}/edit</c>, <c>/patients/new</c>), so
/// Back returns to the list. After save the patient's history page opens.
/// </summary>
[Authorize]
[Route("/patients")]
[Route("/patients/{PatientId:guid}")]
[Route("/patients/{PatientId:guid}/edit")]
[Route("/patients/new")]
public class Patients : ComponentBase, IDisposable
{
    /// <summary>Null on the bare list and on <c>/patients/new</c>, set by the URL on the other form routes.</summary>
    [Parameter] public Guid? PatientId { get; set; }

    /// <summary>
    /// Optional phone to prefill on the new-patient form, forwarded from the booking day screen
    /// (<c>?phone=</c>). Visible and editable, never forced.
    /// </summary>
    [SupplyParameterFromQuery(Name = "phone")] public string? Phone { get; set; }

    /// <summary>
    /// When set, a successful save of a new patient continues straight into the booking request with the
    /// same passed-up start, resource and doctor, carried in the URL via <see cref="BookStart"/> /
    /// <see cref="BookResourceId"/> / <see cref="BookDoctorId"/>.
    /// </summary>
    [SupplyParameterFromQuery(Name = "book")] public bool Book { get; set; }
    /// <summary>
    /// These stay null when absent. GetUriWithQueryParameters drops null values, so the booking URL
    /// carries only the ones supplied. Start is written in the "s" format, which has seconds and no
    /// time zone.
    /// </summary>
    [SupplyParameterFromQuery(Name = "start")] public DateTime? BookStart { get; set; }
    [SupplyParameterFromQuery(Name = "resourceId")] public Guid? BookResourceId { get; set; }
    [SupplyParameterFromQuery(Name = "doctorId")] public Guid? BookDoctorId { get; set; }

    [Inject] private BackNavigation Back { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// True when the URL is a form route (<c>/new</c> or <c>/edit</c>) or carries a <c>PatientId</c>.
    /// The <c>?phone=</c> query is deliberately NOT a show-form signal. Recomputed from the URL each
    /// render, so it is the single source of truth.
    /// </summary>
    private bool _showForm =>
        NavigationManager.Uri.Contains("/new") ||
        NavigationManager.Uri.Contains("/edit") ||
        PatientId.HasValue;

    /// <summary>
    /// Sequence numbers must stay constant literals for each source position. The two branches use
    /// separate ranges, so the diff never pairs list frames with form frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_showForm)
        {
            builder.OpenComponent<RevealOnChange>(0);
            builder.AddComponentParameter(1, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<PatientForm>(2);
            builder.AddComponentParameter(3, "PatientId", PatientId);
            builder.AddComponentParameter(4, "InitialPhone", Phone);
            builder.AddComponentParameter(5, "OnSaved", EventCallback.Factory.Create<PatientDto>(this, OnPatientSaved));
            builder.AddComponentParameter(6, "OnCancelled", EventCallback.Factory.Create(this, OnFormCancelled));
            // Keying on both id and phone gives a fresh PatientForm whenever either changes, so no
            // field state carries over between patients. For example, "/patients/new?phone=555"
            // keys as "|555".
            builder.SetKey($"{PatientId}|{Phone}");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<PatientList>(7);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Re-render on every navigation so _showForm is recomputed from the URL.
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => StateHasChanged();

    /// <summary>
    /// NavigationManager outlives this page. Without unsubscribing, the handler would keep calling
    /// StateHasChanged on a disposed component.
    /// </summary>
    public void Dispose() => NavigationManager.LocationChanged -= OnLocationChanged;

    /// <summary>
    /// Only a new patient continues into booking. Saving an existing patient opens its history even
    /// when book=true.
    /// </summary>
    private Task OnPatientSaved(PatientDto patient)
    {
        // A new patient (no PatientId on the form) flowing into a booking goes straight into the
        // booking request with the same day/time/doctor. Otherwise the patient history opens.
        var destination = Book && PatientId is null
            ? NavigationManager.GetUriWithQueryParameters("/bookings/new", new Dictionary<string, object?>
            {
                ["patientId"] = patient.Id,
                ["start"] = BookStart?.ToString("s"),
                ["resourceId"] = BookResourceId,
                ["doctorId"] = BookDoctorId
            })
            : $"/patients/{patient.Id}/history";
        return Back.ReturnToAsync(destination);
    }

    private Task OnFormCancelled() => Back.GoBackAsync("/patients");
}
