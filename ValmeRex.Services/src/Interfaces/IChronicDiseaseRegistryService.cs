/*
 * Chronic disease registry contract, tagged for remote access at the Clinical level. Entries are
 * read per patient, by id, or as overdue reviews, and written through a single create-or-update
 * call that takes one DTO.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IChronicDiseaseRegistryService
{
    Task<OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<ChronicDiseaseRegistryDto>>> GetOverdueReviewsAsync(CancellationToken ct = default);
    Task<OperationResult<ChronicDiseaseRegistryDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ChronicDiseaseRegistryDto>> CreateOrUpdateAsync(ChronicDiseaseRegistryCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
