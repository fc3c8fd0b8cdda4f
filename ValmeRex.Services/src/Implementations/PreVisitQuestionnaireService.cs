/*
 * Keeps questionnaire templates and patients' answers to them for a booking. Every method wraps
 * its repository calls in a try block and turns any exception into a failed OperationResult
 * carrying the exception message, so callers check the result rather than catch. Questionnaires go
 * through one repository and responses through the other. Response reads and the submit path both
 * build their DTOs with MapResponseToDto.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class PreVisitQuestionnaireService : IPreVisitQuestionnaireService
{
    private readonly IRepository<PreVisitQuestionnaire> _questionnaireRepo;
    private readonly IRepository<PreVisitResponse> _responseRepo;

    public PreVisitQuestionnaireService(
        IRepository<PreVisitQuestionnaire> questionnaireRepo,
        IRepository<PreVisitResponse> responseRepo)
    {
        _questionnaireRepo = questionnaireRepo;
        _responseRepo = responseRepo;
    }

    /// <summary>
    /// Returns only active questionnaires, sorted by name. The list is loaded first and then mapped
    /// in memory, and no active rows gives a successful empty sequence.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PreVisitQuestionnaireDto>>> GetQuestionnairesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var list = await _questionnaireRepo.Query()
                .Where(q => q.IsActive)
                .OrderBy(q => q.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<PreVisitQuestionnaireDto>>.Success(list.Select(q => new PreVisitQuestionnaireDto
            {
                Id = q.Id,
                Name = q.Name,
                Description = q.Description,
                QuestionsJson = q.QuestionsJson,
                VisitType = q.VisitType,
                IsActive = q.IsActive
            }));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PreVisitQuestionnaireDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Serves as both create and update. The update branch runs only when the Id is non-empty and
    /// the repository finds a row. A non-empty Id with no stored row falls through to a plain
    /// create.
    /// </summary>
    public async Task<OperationResult<PreVisitQuestionnaireDto>> CreateQuestionnaireAsync(PreVisitQuestionnaireDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A stored questionnaire's Id, as the edit form sends it, saves that questionnaire again.
            if (dto.Id != Guid.Empty && await _questionnaireRepo.GetByIdAsync(dto.Id, cancellationToken) is { } stored)
            {
                // The update copies only name, description, questions and visit type, so IsActive
                // stays as stored.
                stored.Name = dto.Name;
                stored.Description = dto.Description;
                stored.QuestionsJson = dto.QuestionsJson;
                stored.VisitType = dto.VisitType;
                stored.ModifiedAt = DateTime.UtcNow;
                await _questionnaireRepo.UpdateAsync(stored, cancellationToken);
                // The caller's own dto is returned unchanged, not a fresh mapping of the stored
                // entity.
                return OperationResult<PreVisitQuestionnaireDto>.Success(dto);
            }
            // The dto's Id is not copied here, so the Id in the result is whatever the saved
            // entity carries.
            var entity = new PreVisitQuestionnaire
            {
                Name = dto.Name,
                Description = dto.Description,
                QuestionsJson = dto.QuestionsJson,
                VisitType = dto.VisitType
            };
            var saved = await _questionnaireRepo.AddAsync(entity, cancellationToken);
            return OperationResult<PreVisitQuestionnaireDto>.Success(new PreVisitQuestionnaireDto
            {
                Id = saved.Id, Name = saved.Name, Description = saved.Description,
                QuestionsJson = saved.QuestionsJson, VisitType = saved.VisitType, IsActive = true
            });
        }
        catch (Exception ex) { return OperationResult<PreVisitQuestionnaireDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Hands the id to the repository. Any exception it throws becomes a Failure carrying its
    /// message.
    /// </summary>
    public async Task<OperationResult> DeleteQuestionnaireAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            await _questionnaireRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Loads the Questionnaire and Patient navigations so the mapper can fill in their names.
    /// Responses come newest first by submission time.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PreVisitResponseDto>>> GetBookingResponsesAsync(Guid bookingId, CancellationToken cancellationToken = default)
    {
        try
        {
            var responses = await _responseRepo.Query()
                .Include(r => r.Questionnaire)
                .Include(r => r.Patient)
                .Where(r => r.BookingId == bookingId)
                .OrderByDescending(r => r.SubmittedAt)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<PreVisitResponseDto>>.Success(responses.Select(MapResponseToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PreVisitResponseDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Builds a new response from four dto fields only. SubmittedAt, the review flag and the Id
    /// come from the entity and repository, not from the caller.
    /// </summary>
    public async Task<OperationResult<PreVisitResponseDto>> SubmitResponseAsync(PreVisitResponseDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = new PreVisitResponse
            {
                QuestionnaireId = dto.QuestionnaireId,
                PatientId = dto.PatientId,
                BookingId = dto.BookingId,
                AnswersJson = dto.AnswersJson
            };
            // The entity is built without its Questionnaire or Patient, so the mapped names come
            // out null unless the saved entity carries them.
            var saved = await _responseRepo.AddAsync(entity, cancellationToken);
            return OperationResult<PreVisitResponseDto>.Success(MapResponseToDto(saved));
        }
        catch (Exception ex) { return OperationResult<PreVisitResponseDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// The null-conditional reads let a response without loaded navigations still map, leaving
    /// QuestionnaireName and PatientName null.
    /// </summary>
    private static PreVisitResponseDto MapResponseToDto(PreVisitResponse r) => new()
    {
        Id = r.Id,
        QuestionnaireId = r.QuestionnaireId,
        QuestionnaireName = r.Questionnaire?.Name,
        PatientId = r.PatientId,
        PatientName = r.Patient?.Name,
        BookingId = r.BookingId,
        AnswersJson = r.AnswersJson,
        SubmittedAt = r.SubmittedAt,
        IsReviewedByProvider = r.IsReviewedByProvider
    };
}
