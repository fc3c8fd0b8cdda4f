/*
 * Declares pre-visit questionnaire management and the responses submitted against bookings. It is
 * marked with RemoteService(RemoteAccess.FrontDesk).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IPreVisitQuestionnaireService
{
    /// <summary>
    /// Questionnaires are listed without any filter parameter.
    /// </summary>
    Task<OperationResult<IEnumerable<PreVisitQuestionnaireDto>>> GetQuestionnairesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<PreVisitQuestionnaireDto?>> CreateQuestionnaireAsync(PreVisitQuestionnaireDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteQuestionnaireAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Responses are listed per booking id.
    /// </summary>
    Task<OperationResult<IEnumerable<PreVisitResponseDto>>> GetBookingResponsesAsync(Guid bookingId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Submission takes a response DTO and returns a nullable payload.
    /// </summary>
    Task<OperationResult<PreVisitResponseDto?>> SubmitResponseAsync(PreVisitResponseDto dto, CancellationToken cancellationToken = default);
}
