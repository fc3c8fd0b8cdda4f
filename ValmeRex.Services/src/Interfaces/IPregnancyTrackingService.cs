/*
 * Declares pregnancy tracking: a patient's pregnancy records with create, update, completion and
 * deletion, and the antenatal visits attached to a pregnancy. Visits are listed by pregnancy id
 * rather than patient id. It is marked with RemoteService(RemoteAccess.Clinical).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IPregnancyTrackingService
{
    Task<OperationResult<IEnumerable<PregnancyDto>>> GetPregnanciesByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PregnancyDto?>> GetPregnancyByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// The active-pregnancy lookup is keyed by patient id, and its payload is nullable.
    /// </summary>
    Task<OperationResult<PregnancyDto?>> GetActivePregnancyAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PregnancyDto>> CreatePregnancyAsync(PregnancyCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Takes no separate id parameter; only the shared create/update DTO is passed.
    /// </summary>
    Task<OperationResult<PregnancyDto>> UpdatePregnancyAsync(PregnancyCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Completion takes the delivery date plus an optional delivery type and outcome, and returns a
    /// pregnancy DTO.
    /// </summary>
    Task<OperationResult<PregnancyDto>> CompletePregnancyAsync(Guid id, DateTime deliveryDate, string? deliveryType, string? outcome, CancellationToken ct = default);
    Task<OperationResult> DeletePregnancyAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Visits are listed by pregnancy id.
    /// </summary>
    Task<OperationResult<IEnumerable<AntenatalVisitDto>>> GetVisitsByPregnancyAsync(Guid pregnancyId, CancellationToken ct = default);
    /// <summary>
    /// Visits use their own create DTO.
    /// </summary>
    Task<OperationResult<AntenatalVisitDto>> CreateVisitAsync(AntenatalVisitCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteVisitAsync(Guid id, CancellationToken ct = default);
}
