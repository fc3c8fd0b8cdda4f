/*
 * Declares read-only queries across the platform: listing clinics, fetching one clinic's detail
 * and listing users.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IPlatformDirectoryService
{
	Task<OperationResult<IEnumerable<PlatformClinicSummaryDto>>> GetClinicsAsync(CancellationToken cancellationToken = default);
	/// <summary>
	/// Clinics are looked up by tenant id, and the detail payload is nullable.
	/// </summary>
	Task<OperationResult<PlatformClinicDetailDto?>> GetClinicDetailAsync(Guid tenantId, CancellationToken cancellationToken = default);
	Task<OperationResult<IEnumerable<PlatformUserSummaryDto>>> GetUsersAsync(CancellationToken cancellationToken = default);
}
