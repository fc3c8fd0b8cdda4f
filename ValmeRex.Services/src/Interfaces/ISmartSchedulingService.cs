/*
 * Declares one FrontDesk call that turns a schedule optimization request into a list of schedule
 * suggestions.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ISmartSchedulingService
{
    Task<OperationResult<IEnumerable<ScheduleSuggestionDto>>> GetSuggestionsAsync(
        ScheduleOptimizationRequestDto request, CancellationToken cancellationToken = default);
}
