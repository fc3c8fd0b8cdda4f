/*
 * Declares one lookup from a phone number to caller identification.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface ICallerIdService
{
    Task<OperationResult<CallerIdentificationDto>> IdentifyCallerAsync(string phoneNumber, CancellationToken cancellationToken = default);
}
