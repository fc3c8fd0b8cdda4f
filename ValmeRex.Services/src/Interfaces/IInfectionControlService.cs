using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Infection-control tracking: recording suspected/confirmed infections in a
/// patient for surveillance and isolation management.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IInfectionControlService
{
    /// <summary>
    /// Lists all infection records, most recent first.
    /// </summary>
    Task<OperationResult<IEnumerable<InfectionRecordDto>>> GetAllAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Lists infection records for one patient, most recent first.
    /// </summary>
    Task<OperationResult<IEnumerable<InfectionRecordDto>>> GetByPatientAsync(
        Guid patientId,
        CancellationToken ct = default);

    /// <summary>
    /// Returns one infection record by id, or <see cref="ServiceError.NotFound"/>
    /// when it does not exist.
    /// </summary>
    Task<OperationResult<InfectionRecordDto>> GetByIdAsync(
        Guid id,
        CancellationToken ct = default);

    /// <summary>
    /// Creates a new infection record (<paramref name="dto"/>.<c>Id</c> empty)
    /// or updates an existing one (matching <c>Id</c>). Omitting
    /// <c>DiagnosedAt</c> defaults the record to the current UTC time.
    ///
    /// Examples:
    ///   var result = await svc.CreateOrUpdateAsync(new InfectionRecordCreateUpdateDto
    ///   {
    ///       PatientId        = someGuid,
    ///       InfectionType    = "COVID-19 (suspected)",
    ///       PathogenSuspected = "SARS-CoV-2",
    ///       IsolationNotes   = "Placed in pre-assessment isolation area; addressed accordingly."
    ///   });
    /// </summary>
    Task<OperationResult<InfectionRecordDto>> CreateOrUpdateAsync(
        InfectionRecordCreateUpdateDto dto,
        CancellationToken ct = default);

    /// <summary>
    /// Deletes the infection record with the given id.
    /// </summary>
    Task<OperationResult> DeleteAsync(
        Guid id,
        CancellationToken ct = default);
}
