/*
 * Declares how a patient's timeline is read within an optional date range and how it is rebuilt.
 * It is marked with RemoteService(RemoteAccess.Patients).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface IPatientTimelineService
{
    /// <summary>
    /// Both from and to default to null, so either bound may be left out.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetTimelineAsync(Guid patientId, DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Rebuild reports only an outcome and returns no entries.
    /// </summary>
    Task<OperationResult> RebuildTimelineAsync(Guid patientId, CancellationToken cancellationToken = default);
}
