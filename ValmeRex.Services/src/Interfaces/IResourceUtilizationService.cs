/*
 * Declares a Reports-tagged remote contract giving room and doctor utilization for one date, each
 * returned as a list of DTOs wrapped in an OperationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Reports)]
public interface IResourceUtilizationService
{
    Task<OperationResult<IEnumerable<ResourceUtilizationDto>>> GetRoomUtilizationAsync(DateTime date, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<DoctorUtilizationDto>>> GetDoctorUtilizationAsync(DateTime date, CancellationToken cancellationToken = default);
}
