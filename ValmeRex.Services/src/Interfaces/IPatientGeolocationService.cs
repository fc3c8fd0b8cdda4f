/*
 * Declares how patient geolocation records are stored and looked up, including an upsert and a
 * radius query. It is marked with RemoteService(RemoteAccess.Reports).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Reports)]
public interface IPatientGeolocationService
{
    Task<OperationResult<IEnumerable<PatientGeolocationDto>>> GetGeolocationsAsync(CancellationToken ct = default);
    Task<OperationResult<PatientGeolocationDto?>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// One upsert call covers both insert and update. Unlike the lookup methods, its payload is not
    /// nullable.
    /// </summary>
    Task<OperationResult<PatientGeolocationDto>> UpsertGeolocationAsync(PatientGeolocationDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteGeolocationAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// The radius is given in kilometres around the supplied latitude and longitude.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientGeolocationDto>>> GetPatientsWithinRadiusAsync(double latitude, double longitude, double radiusKm, CancellationToken ct = default);
}
