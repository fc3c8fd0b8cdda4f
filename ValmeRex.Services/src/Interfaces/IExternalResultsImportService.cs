/*
 * Declares the clinical contract for imported external results: list all, fetch one, import from a
 * create DTO, or delete by id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IExternalResultsImportService
{
    Task<OperationResult<IEnumerable<ExternalResultImportDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<ExternalResultImportDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Import takes a dedicated create DTO and returns an import DTO.
    /// </summary>
    Task<OperationResult<ExternalResultImportDto>> ImportAsync(ExternalResultImportCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
