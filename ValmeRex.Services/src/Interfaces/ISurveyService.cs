/*
 * Declares the FrontDesk survey contract. It has create, read, update and delete for survey
 * definitions, then a response side: submit answers, list a survey's responses, and read its
 * aggregated statistics.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ISurveyService
{
    Task<OperationResult<IEnumerable<SurveyDto>>> GetAllSurveysAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<SurveyDto>> GetSurveyByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<SurveyDto>> CreateSurveyAsync(SurveyDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes only the DTO, so the survey to change is identified inside it.
    /// </summary>
    Task<OperationResult<SurveyDto>> UpdateSurveyAsync(SurveyDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteSurveyAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Submission takes its own SurveySubmitDto and returns a SurveyResponseDto, the same type
    /// GetSurveyResponsesAsync lists.
    /// </summary>
    Task<OperationResult<SurveyResponseDto>> SubmitResponseAsync(SurveySubmitDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<SurveyResponseDto>>> GetSurveyResponsesAsync(Guid surveyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Statistics are per survey id and come back as a single SurveyStatisticsDto.
    /// </summary>
    Task<OperationResult<SurveyStatisticsDto>> GetSurveyStatisticsAsync(Guid surveyId, CancellationToken cancellationToken = default);
}
