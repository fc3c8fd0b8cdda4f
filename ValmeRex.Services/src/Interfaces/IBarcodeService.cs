/*
 * Declares the FrontDesk-level barcode contract: look up a scanned value, register a barcode,
 * deactivate a registration by id, and list registrations for an entity, each wrapped in
 * OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Resolves printed barcodes encoding entity URLs to dashboard actions.
/// See docs/architecture/10-scope-analysis.md §10.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IBarcodeService
{
    Task<OperationResult<BarcodeLookupResultDto>> LookupAsync(string barcodeValue, CancellationToken ct = default);
    Task<OperationResult<BarcodeRegistrationDto>> RegisterAsync(BarcodeRegistrationCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeactivateAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// An entity is named by a type string plus a Guid, not by a typed reference.
    /// </summary>
    Task<OperationResult<IEnumerable<BarcodeRegistrationDto>>> GetByEntityAsync(string entityType, Guid entityId, CancellationToken ct = default);
}
