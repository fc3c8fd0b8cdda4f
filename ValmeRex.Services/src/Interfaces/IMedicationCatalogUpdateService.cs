/*
 * Single-operation contract, marked for Administration remote access, that runs a medication
 * catalogue update and returns a result DTO.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Administration)]
public interface IMedicationCatalogUpdateService
{
    Task<OperationResult<MedicationCatalogUpdateResultDto>> UpdateCatalogAsync(CancellationToken cancellationToken = default);
}
