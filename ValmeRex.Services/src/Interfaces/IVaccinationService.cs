/*
 * Remote contract at the Clinical access level for vaccinations. It covers a patient's records and
 * due vaccinations, overdue records, and the vaccine catalog. Record calls and the vaccine
 * listings use the interface-level access. Creating, updating and deleting vaccines carry an
 * Administration access attribute of their own.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IVaccinationService
{
    /// <summary>
    /// Named for active vaccines; GetAllVaccinesAsync further down is the unfiltered counterpart.
    /// </summary>
    Task<OperationResult<IEnumerable<VaccineDto>>> GetActiveVaccinesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<VaccinationRecordDto>>> GetPatientRecordsAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<VaccinationDueDto>>> GetDueVaccinationsAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<VaccinationRecordDto>> CreateRecordAsync(VaccinationRecordCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<VaccinationRecordDto>> UpdateRecordAsync(Guid id, VaccinationRecordCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteRecordAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no patient id, so the result is not scoped to a single patient.
    /// </summary>
    Task<OperationResult<IEnumerable<VaccinationRecordDto>>> GetOverdueRecordsAsync(CancellationToken cancellationToken = default);

    Task<OperationResult<IEnumerable<VaccineDto>>> GetAllVaccinesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Catalog changes carry this method-level Administration attribute, set apart from the
    /// interface's Clinical level.
    /// </summary>
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult<VaccineDto>> CreateVaccineAsync(VaccineDto dto, CancellationToken cancellationToken = default);
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult<VaccineDto>> UpdateVaccineAsync(VaccineDto dto, CancellationToken cancellationToken = default);
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult> DeleteVaccineAsync(Guid id, CancellationToken cancellationToken = default);
}
