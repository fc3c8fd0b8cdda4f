/*
 * Stores a geocoded location for a patient: optional coordinates, address parts, distance to the
 * clinic in kilometres and when geocoding ran; every field but PatientId may be null.
 */
namespace ValmeRex.Data.Models
{
    public class PatientGeolocation : BaseEntity
    {
        public Guid PatientId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string? FormattedAddress { get; set; }
        public string? City { get; set; }
        public string? Region { get; set; }
        public string? Country { get; set; }
        public string? PostalCode { get; set; }
        public double? DistanceToClinicKm { get; set; }
        public DateTime? GeocodedDate { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
