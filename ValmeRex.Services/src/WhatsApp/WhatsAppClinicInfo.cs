namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// Where an appointment happens, in terms the WhatsApp layer can use.
///
/// One Meta app and WABA serve every clinic (a WABA holds one access token, so one webhook
/// subscription and one template library), which means the clinic on a given inbound message
/// has to be worked out per call. Everything that renders a backoffice date for a patient
/// reads the clinic's own zone from here, never the server's, so an appointment booked at
/// 10:00 reads 10:00 in the patient's chat whether the server is in Manila or Maryland.
/// </summary>
public sealed record WhatsAppClinicInfo(
    Guid TenantId,
    string Name,
    string CountryCode,
    TimeZoneInfo TimeZone)
{
    /// <summary>The clinic's current wall clock, which is when a message is sent and stamped.</summary>
    public DateTime LocalNow => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZone);

    /// <summary>
    /// Converts a backoffice wall-clock time in the clinic's zone to the UTC instant the
    /// Cloud API expects.
    /// </summary>
    public DateTime ToUtc(DateTime local) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZone);
}
