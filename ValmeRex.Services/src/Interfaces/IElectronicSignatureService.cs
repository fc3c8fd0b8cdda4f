/*
 * Declares the contract for electronic signatures attached to entities. Each signature is listed
 * by entity type and id, and single signatures can be created, verified and invalidated.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IElectronicSignatureService
{
    /// <summary>
    /// The entity is named by a plain type string plus a Guid, not by a typed reference.
    /// </summary>
    Task<OperationResult<IEnumerable<ElectronicSignatureDto>>> GetByEntityAsync(string entityType, Guid entityId, CancellationToken cancellationToken = default);
    Task<OperationResult<ElectronicSignatureDto>> CreateSignatureAsync(ElectronicSignatureCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ElectronicSignatureDto>> VerifySignatureAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> InvalidateSignatureAsync(Guid id, CancellationToken cancellationToken = default);
}
