/*
 * Manages surveys and their responses through four generic repositories. Surveys and their
 * questions are created, read, synced against an edited DTO and soft-deleted. Responses are stored
 * with their answers, and rating data is combined into statistics. Writes go parent first: the
 * survey or response is added, and its Id from the returned entity becomes the foreign key of each
 * child row. After writing, the parent is reloaded with its children and converted by MapToDto or
 * MapResponseToDto. Every public method catches any exception and returns a failed OperationResult
 * holding the exception message, instead of throwing.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// The four injected repositories are its only state, and every read and write goes through
    /// them.
    /// </summary>
    public class SurveyService : ISurveyService
    {
        private readonly IRepository<Survey> _surveyRepository;
        /// <summary>
        /// New and removed questions go through this repository directly rather than through the
        /// Survey.Questions collection.
        /// </summary>
        private readonly IRepository<SurveyQuestion> _questionRepository;
        private readonly IRepository<SurveyResponse> _responseRepository;
        private readonly IRepository<SurveyAnswer> _answerRepository;

        public SurveyService(
            IRepository<Survey> surveyRepository, 
            IRepository<SurveyQuestion> questionRepository,
            IRepository<SurveyResponse> responseRepository,
            IRepository<SurveyAnswer> answerRepository)
        {
            _surveyRepository = surveyRepository;
            _questionRepository = questionRepository;
            _responseRepository = responseRepository;
            _answerRepository = answerRepository;
        }

        /// <summary>
        /// Loads every survey with its questions, newest CreatedAt first, and then runs one count
        /// query per survey for ResponseCount. For three surveys that is the survey query plus
        /// three counts. There is no IsActive filter, so soft-deleted surveys are listed too.
        /// Questions are included without ordering here, unlike the other loads.
        /// </summary>
        public async Task<OperationResult<IEnumerable<SurveyDto>>> GetAllSurveysAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var surveys = await _surveyRepository.Query()
                    .Include(s => s.Questions)
                    .OrderByDescending(s => s.CreatedAt)
                    .ToListAsync(cancellationToken);

                var dtos = new List<SurveyDto>();
                foreach (var survey in surveys)
                {
                    var responseCount = await _responseRepository.Query()
                        .CountAsync(r => r.SurveyId == survey.Id, cancellationToken);

                    var dto = MapToDto(survey);
                    dto.ResponseCount = responseCount;
                    dtos.Add(dto);
                }

                return OperationResult<IEnumerable<SurveyDto>>.Success(dtos);
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<SurveyDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The filtered Include returns the question list already sorted by DisplayOrder. A missing
        /// id is reported with AddNotFoundError on an empty result rather than through Failure.
        /// </summary>
        public async Task<OperationResult<SurveyDto>> GetSurveyByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var survey = await _surveyRepository.Query()
                    .Include(s => s.Questions.OrderBy(q => q.DisplayOrder))
                    .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

                if (survey == null)
                {
                    var notFoundResult = new OperationResult<SurveyDto>();
                    notFoundResult.AddNotFoundError("Survey");
                    return notFoundResult;
                }

                var dto = MapToDto(survey);
                dto.ResponseCount = await _responseRepository.Query()
                    .CountAsync(r => r.SurveyId == survey.Id, cancellationToken);

                return OperationResult<SurveyDto>.Success(dto);
            }
            catch (Exception ex)
            {
                return OperationResult<SurveyDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// dto.Title must be non-null because Trim is called on it. A null Title throws and comes
        /// back as a failed result, while a null Description stays null. The survey is added before
        /// its questions so that created.Id exists for them. Question ids and SurveyIds in the DTO
        /// are ignored, and every question is stored under created.Id.
        /// </summary>
        public async Task<OperationResult<SurveyDto>> CreateSurveyAsync(SurveyDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var survey = new Survey
                {
                    Title = dto.Title.Trim(),
                    Description = dto.Description?.Trim(),
                    IsActive = dto.IsActive,
                    IsAnonymous = dto.IsAnonymous
                };

                var created = await _surveyRepository.AddAsync(survey, cancellationToken);

                foreach (var qDto in dto.Questions)
                {
                    // Enum.TryParse here is case-sensitive, and an unrecognised or null Type name
                    // falls back to SurveyQuestionType.Text. A numeric string such as "7" also
                    // parses, to the value 7.
                    var question = new SurveyQuestion
                    {
                        SurveyId = created.Id,
                        QuestionText = qDto.QuestionText.Trim(),
                        Type = Enum.TryParse<SurveyQuestionType>(qDto.Type, out var qType) ? qType : SurveyQuestionType.Text,
                        DisplayOrder = qDto.DisplayOrder,
                        IsRequired = qDto.IsRequired,
                        OptionsJson = qDto.OptionsJson
                    };
                    await _questionRepository.AddAsync(question, cancellationToken);
                }

                // The survey is read back so the DTO holds the stored question ids in DisplayOrder
                // order. ResponseCount keeps its default.
                var result = await _surveyRepository.Query()
                    .Include(s => s.Questions.OrderBy(q => q.DisplayOrder))
                    .FirstOrDefaultAsync(s => s.Id == created.Id, cancellationToken);

                return OperationResult<SurveyDto>.Success(MapToDto(result!));
            }
            catch (Exception ex)
            {
                return OperationResult<SurveyDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The lookup includes the questions, so survey.Questions holds the stored set that the
        /// sync below compares against dto.Questions. Title must be non-null, as in
        /// CreateSurveyAsync.
        /// </summary>
        public async Task<OperationResult<SurveyDto>> UpdateSurveyAsync(SurveyDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var survey = await _surveyRepository.Query()
                    .Include(s => s.Questions)
                    .FirstOrDefaultAsync(s => s.Id == dto.Id, cancellationToken);
                if (survey == null)
                {
                    var notFoundResult = new OperationResult<SurveyDto>();
                    notFoundResult.AddNotFoundError("Survey");
                    return notFoundResult;
                }

                survey.Title = dto.Title.Trim();
                survey.Description = dto.Description?.Trim();
                survey.IsActive = dto.IsActive;
                survey.IsAnonymous = dto.IsAnonymous;
                // ModifiedAt is written in UTC, here and in DeleteSurveyAsync.
                survey.ModifiedAt = DateTime.UtcNow;

                await _surveyRepository.UpdateAsync(survey, cancellationToken);

                // Sync questions by id: delete those not sent, update matching ones, add new
                var existingQuestions = survey.Questions.ToList();
                // existingQuestions is a snapshot taken before any delete. Example: the stored ids
                // are A, B and C, and the DTO sends B plus one question with an unknown id. A and
                // C are deleted, B is updated and the other question is added. A deleted id can
                // never match below, since deletion picked exactly the ids absent from the DTO.
                foreach (var q in existingQuestions.Where(q => !dto.Questions.Any(d => d.Id == q.Id)))
                    await _questionRepository.DeleteAsync(q.Id, cancellationToken);

                // Questions follow the DTO. An empty list leaves the survey with no questions,
                // questions with a known id keep it, and the others get new ids.
                foreach (var qDto in dto.Questions)
                {
                    // Only ids of this survey's own stored questions match. An id belonging to
                    // another survey's question is not in the snapshot, so it takes the add
                    // branch.
                    var existing = existingQuestions.FirstOrDefault(q => q.Id == qDto.Id);
                    if (existing != null)
                    {
                        existing.QuestionText = qDto.QuestionText.Trim();
                        // An unparseable Type resets a stored question to Text instead of keeping
                        // its previous type.
                        existing.Type = Enum.TryParse<SurveyQuestionType>(qDto.Type, out var existingType) ? existingType : SurveyQuestionType.Text;
                        existing.DisplayOrder = qDto.DisplayOrder;
                        existing.IsRequired = qDto.IsRequired;
                        existing.OptionsJson = qDto.OptionsJson;
                        await _questionRepository.UpdateAsync(existing, cancellationToken);
                        // continue skips the add branch, so a matched question is never inserted a
                        // second time.
                        continue;
                    }

                    var question = new SurveyQuestion
                    {
                        SurveyId = survey.Id,
                        QuestionText = qDto.QuestionText.Trim(),
                        Type = Enum.TryParse<SurveyQuestionType>(qDto.Type, out var qType) ? qType : SurveyQuestionType.Text,
                        DisplayOrder = qDto.DisplayOrder,
                        IsRequired = qDto.IsRequired,
                        OptionsJson = qDto.OptionsJson
                    };
                    await _questionRepository.AddAsync(question, cancellationToken);
                }

                // The survey is reloaded so the returned DTO carries the stored question ids in
                // DisplayOrder order. ResponseCount is not set, so it keeps its default.
                var updated = await _surveyRepository.Query()
                    .Include(s => s.Questions.OrderBy(q => q.DisplayOrder))
                    .FirstOrDefaultAsync(s => s.Id == survey.Id, cancellationToken);

                return OperationResult<SurveyDto>.Success(MapToDto(updated!));
            }
            catch (Exception ex)
            {
                return OperationResult<SurveyDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Soft delete: only IsActive and ModifiedAt change, and the row, its questions and its
        /// responses remain. No read method filters on IsActive, so the survey can still be fetched
        /// by id. Calling this again on the same id succeeds again.
        /// </summary>
        public async Task<OperationResult> DeleteSurveyAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var survey = await _surveyRepository.GetByIdAsync(id, cancellationToken);
                if (survey == null)
                {
                    var notFoundResult = new OperationResult();
                    notFoundResult.AddNotFoundError("Survey");
                    return notFoundResult;
                }
                survey.IsActive = false;
                survey.ModifiedAt = DateTime.UtcNow;
                await _surveyRepository.UpdateAsync(survey, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Stores the response first, then one answer per entry in dto.Answers, each tied to
        /// created.Id. SubmittedAt is read from DateTime.Now, the server's local clock, while
        /// survey timestamps use UTC. NpsScore is copied as given and may be null.
        /// </summary>
        public async Task<OperationResult<SurveyResponseDto>> SubmitResponseAsync(SurveySubmitDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var response = new SurveyResponse
                {
                    SurveyId = dto.SurveyId,
                    PatientId = dto.PatientId,
                    ExaminationId = dto.ExaminationId,
                    SubmittedAt = DateTime.Now,
                    NpsScore = dto.NpsScore
                };

                var created = await _responseRepository.AddAsync(response, cancellationToken);

                foreach (var answerDto in dto.Answers)
                {
                    var answer = new SurveyAnswer
                    {
                        SurveyResponseId = created.Id,
                        SurveyQuestionId = answerDto.SurveyQuestionId,
                        AnswerValue = answerDto.AnswerValue,
                        RatingValue = answerDto.RatingValue
                    };
                    await _answerRepository.AddAsync(answer, cancellationToken);
                }

                // Answers and Patient are included so that MapResponseToDto can fill both the
                // answer list and PatientName.
                var result = await _responseRepository.Query()
                    .Include(r => r.Answers)
                    .Include(r => r.Patient)
                    .FirstOrDefaultAsync(r => r.Id == created.Id, cancellationToken);

                return OperationResult<SurveyResponseDto>.Success(MapResponseToDto(result!));
            }
            catch (Exception ex)
            {
                return OperationResult<SurveyResponseDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Returns responses newest SubmittedAt first. An unknown surveyId gives a successful empty
        /// list rather than a not-found error. The Select is deferred, so mapping happens when the
        /// caller enumerates the already-loaded list.
        /// </summary>
        public async Task<OperationResult<IEnumerable<SurveyResponseDto>>> GetSurveyResponsesAsync(Guid surveyId, CancellationToken cancellationToken = default)
        {
            try
            {
                var responses = await _responseRepository.Query()
                    .Include(r => r.Answers)
                    .Include(r => r.Patient)
                    .Where(r => r.SurveyId == surveyId)
                    .OrderByDescending(r => r.SubmittedAt)
                    .ToListAsync(cancellationToken);

                return OperationResult<IEnumerable<SurveyResponseDto>>.Success(responses.Select(MapResponseToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<SurveyResponseDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Loads all responses for the survey with answers and their questions, then averages in
        /// memory. DefaultIfEmpty(0) keeps Average from throwing on an empty sequence, so with no
        /// scores AverageNps and AverageRating are both 0. Example: NPS scores 9, null and 6 give
        /// AverageNps 7.5, and TotalResponses is 3 because the null one still counts. AverageRating
        /// spans rated answers of every question together.
        /// </summary>
        public async Task<OperationResult<SurveyStatisticsDto>> GetSurveyStatisticsAsync(Guid surveyId, CancellationToken cancellationToken = default)
        {
            try
            {
                var responses = await _responseRepository.Query()
                    .Include(r => r.Answers)
                        .ThenInclude(a => a.SurveyQuestion)
                    .Where(r => r.SurveyId == surveyId)
                    .ToListAsync(cancellationToken);

                var stats = new SurveyStatisticsDto
                {
                    TotalResponses = responses.Count,
                    AverageNps = responses.Where(r => r.NpsScore.HasValue).Select(r => (double)r.NpsScore!.Value).DefaultIfEmpty(0).Average(),
                    AverageRating = responses.SelectMany(r => r.Answers).Where(a => a.RatingValue.HasValue).Select(a => (double)a.RatingValue!.Value).DefaultIfEmpty(0).Average()
                };

                // Calc question averages
                var allAnswers = responses.SelectMany(r => r.Answers).Where(a => a.RatingValue.HasValue).ToList();
                // Rated answers are grouped by question text, or by the question id as a string
                // when SurveyQuestion is null. Two questions with the same text share one key and
                // are averaged together. Ratings 4 and 5 on one question give 4.5. Every group has
                // at least one answer, so Average cannot throw here. Questions without rated
                // answers get no entry.
                foreach (var group in allAnswers.GroupBy(a => a.SurveyQuestion?.QuestionText ?? a.SurveyQuestionId.ToString()))
                {
                    stats.QuestionAverages[group.Key] = group.Average(a => (double)a.RatingValue!.Value);
                }

                return OperationResult<SurveyStatisticsDto>.Success(stats);
            }
            catch (Exception ex)
            {
                return OperationResult<SurveyStatisticsDto>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Questions are copied in the order of the loaded collection, so DTO ordering depends on
        /// how the caller loaded them. Type goes out as the enum name, the form that create and
        /// update parse back. ResponseCount is not set here; callers assign it afterwards where
        /// needed.
        /// </summary>
        private static SurveyDto MapToDto(Survey s)
        {
            return new SurveyDto
            {
                Id = s.Id,
                Title = s.Title,
                Description = s.Description,
                IsActive = s.IsActive,
                IsAnonymous = s.IsAnonymous,
                Questions = s.Questions.Select(q => new SurveyQuestionDto
                {
                    Id = q.Id,
                    SurveyId = q.SurveyId,
                    QuestionText = q.QuestionText,
                    Type = q.Type.ToString(),
                    DisplayOrder = q.DisplayOrder,
                    IsRequired = q.IsRequired,
                    OptionsJson = q.OptionsJson
                }).ToList()
            };
        }

        /// <summary>
        /// PatientName is null whenever Patient is null, for instance when it was not included.
        /// Answer DTOs carry the question id and the values but not the answer's own id.
        /// </summary>
        private static SurveyResponseDto MapResponseToDto(SurveyResponse r)
        {
            return new SurveyResponseDto
            {
                Id = r.Id,
                SurveyId = r.SurveyId,
                PatientId = r.PatientId,
                PatientName = r.Patient?.Name,
                ExaminationId = r.ExaminationId,
                SubmittedAt = r.SubmittedAt,
                NpsScore = r.NpsScore,
                Answers = r.Answers.Select(a => new SurveyAnswerDto
                {
                    SurveyQuestionId = a.SurveyQuestionId,
                    AnswerValue = a.AnswerValue,
                    RatingValue = a.RatingValue
                }).ToList()
            };
        }
    }
}
