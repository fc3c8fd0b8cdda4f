/*
 * Declares two groups of operations. The first sends prescriptions to pharmacies, with listing and
 * retry. The second maintains a pharmacy directory, with search and create-or-update. It is marked
 * with RemoteService(RemoteAccess.Clinical).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IPharmacyTransmissionService
{
    Task<OperationResult<IEnumerable<PharmacyTransmissionDto>>> GetAllTransmissionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Filters transmissions by prescription id.
    /// </summary>
    Task<OperationResult<IEnumerable<PharmacyTransmissionDto>>> GetByPrescriptionAsync(Guid prescriptionId, CancellationToken ct = default);
    Task<OperationResult<PharmacyTransmissionDto?>> TransmitAsync(PharmacyTransmissionCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Retry takes the id of an existing transmission and returns only an outcome.
    /// </summary>
    Task<OperationResult> RetryAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<PharmacyDirectoryDto>>> GetAllPharmaciesAsync(CancellationToken ct = default);
    /// <summary>
    /// Search takes a plain query string.
    /// </summary>
    Task<OperationResult<IEnumerable<PharmacyDirectoryDto>>> SearchPharmacyAsync(string query, CancellationToken ct = default);
    /// <summary>
    /// One DTO type serves both pharmacy create and update.
    /// </summary>
    Task<OperationResult<PharmacyDirectoryDto?>> CreateOrUpdatePharmacyAsync(PharmacyDirectoryCreateUpdateDto dto, CancellationToken ct = default);
}
