/*
 * Declares how a patient's medical history is read and saved and how that patient's alerts are
 * fetched. It is marked with RemoteService(RemoteAccess.Patients).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface IPatientMedicalHistoryService
{
    /// <summary>
    /// The payload is nullable, so a patient may have no stored history.
    /// </summary>
    Task<OperationResult<PatientMedicalHistoryDto?>> GetMedicalHistoryAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientMedicalHistoryDto>> SaveMedicalHistoryAsync(PatientMedicalHistoryDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Alerts come back as a concrete List rather than an IEnumerable.
    /// </summary>
    Task<OperationResult<List<PatientAlertDto>>> GetAlertsAsync(Guid patientId, CancellationToken cancellationToken = default);
}
