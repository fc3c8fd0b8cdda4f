/*
 * Records where a patient lives. It holds the address parts, an optional formatted address,
 * latitude and longitude, when the address was geocoded, and the distance to the clinic in
 * kilometres.
 */
namespace ValmeRex.Services.DTOs;

public class PatientGeolocationDto
{
    public string City { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public double? DistanceToClinicKm { get; set; }
    public string? FormattedAddress { get; set; }
    public DateTime? GeocodedDate { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Latitude and Longitude are nullable, so an address may have no coordinates.
    /// </summary>
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
}
