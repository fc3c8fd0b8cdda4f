/*
 * Provides read and write access to questionnaire instruments and the patient submissions recorded
 * against them, turning each entity into a DTO before returning it. Every public method wraps its
 * work in a try/catch, so callers always get an OperationResult back instead of an exception.
 * Lookups that find nothing get a not-found error added to an empty result. The two private
 * mappers are the only place where entity fields are copied into DTOs. Submission queries
 * eager-load the related patient, instrument and employee so the mapper can fill in their names.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// Holds no state beyond the two injected repositories, so concurrent calls share only those
    /// repository instances.
    /// </summary>
    public class ProService : IProService
    {
        private readonly IRepository<ProInstrument> _instrumentRepo;
        private readonly IRepository<ProSubmission> _submissionRepo;

        /// <summary>Initializes a new instance of <see cref="ProService"/>.</summary>
        public ProService(
            IRepository<ProInstrument> instrumentRepo,
            IRepository<ProSubmission> submissionRepo)
        {
            _instrumentRepo   = instrumentRepo;
            _submissionRepo   = submissionRepo;
        }

        /// <inheritdoc />
        public async Task<OperationResult<IEnumerable<ProInstrumentDto>>> GetInstrumentsAsync(CancellationToken ct = default)
        {
            try
            {
                // Sorts by Name in the query so the caller gets the list alphabetically without
                // sorting it again.
                var items = await _instrumentRepo.Query()
                    .OrderBy(e => e.Name).ToListAsync(ct);
                // Select is lazy, so each entity is mapped only when the caller enumerates the
                // result, and again on each further enumeration.
                return OperationResult<IEnumerable<ProInstrumentDto>>.Success(items.Select(MapInstrumentToDto));
            }
            catch (Exception ex)
            {
                // Catching Exception also turns a cancelled token into a Failure that carries the
                // cancellation message, not a thrown OperationCanceledException.
                return OperationResult<IEnumerable<ProInstrumentDto>>.Failure(ex.Message);
            }
        }

        /// <inheritdoc />
        public async Task<OperationResult<ProInstrumentDto>> GetInstrumentByIdAsync(Guid id, CancellationToken ct = default)
        {
            try
            {
                var e = await _instrumentRepo.GetByIdAsync(id, ct);
                // A missing id produces a result carrying a not-found error for "ProInstrument"
                // rather than a Failure from the catch block.
                if (e == null) { var nr = new OperationResult<ProInstrumentDto>(); nr.AddNotFoundError("ProInstrument"); return nr; }
                return OperationResult<ProInstrumentDto>.Success(MapInstrumentToDto(e));
            }
            catch (Exception ex) { return OperationResult<ProInstrumentDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<ProInstrumentDto>> CreateInstrumentAsync(ProInstrumentDto dto, CancellationToken ct = default)
        {
            try
            {
                // dto.Id is not copied, so any id the caller supplies is ignored. A null Code is
                // stored as an empty string.
                var entity = new ProInstrument
                {
                    Name = dto.Name, Code = dto.Code ?? string.Empty,
                    Description = dto.Description, Category = dto.Category,
                    ScoringInstructions = dto.ScoringInstructions, QuestionsJson = dto.QuestionsJson,
                    IsActive = dto.IsActive
                };
                var created = await _instrumentRepo.AddAsync(entity, ct);
                // Maps the entity that AddAsync returns, so the DTO carries that entity's Id.
                return OperationResult<ProInstrumentDto>.Success(MapInstrumentToDto(created));
            }
            catch (Exception ex) { return OperationResult<ProInstrumentDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<ProInstrumentDto>> UpdateInstrumentAsync(Guid id, ProInstrumentDto dto, CancellationToken ct = default)
        {
            try
            {
                var entity = await _instrumentRepo.GetByIdAsync(id, ct);
                if (entity == null) { var nr = new OperationResult<ProInstrumentDto>(); nr.AddNotFoundError("ProInstrument"); return nr; }
                // Overwrites every editable field from the DTO, including null values, so a
                // partial DTO clears the fields it leaves out. Code gets the same null-to-empty
                // rule as on create.
                entity.Name = dto.Name; entity.Code = dto.Code ?? string.Empty;
                entity.Description = dto.Description; entity.Category = dto.Category;
                entity.ScoringInstructions = dto.ScoringInstructions; entity.QuestionsJson = dto.QuestionsJson;
                // ModifiedAt is stamped here in UTC but not on create.
                entity.IsActive = dto.IsActive; entity.ModifiedAt = DateTime.UtcNow;
                await _instrumentRepo.UpdateAsync(entity, ct);
                return OperationResult<ProInstrumentDto>.Success(MapInstrumentToDto(entity));
            }
            catch (Exception ex) { return OperationResult<ProInstrumentDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult> DeleteInstrumentAsync(Guid id, CancellationToken ct = default)
        {
            // No existence check is made here, so what happens with an unknown id is up to the
            // repository's DeleteAsync.
            try { await _instrumentRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<IEnumerable<ProSubmissionDto>>> GetPatientSubmissionsAsync(Guid patientId, CancellationToken ct = default)
        {
            try
            {
                // The three Includes load the related rows whose Name values MapSubmissionToDto
                // reads. Results are filtered to one patient and sorted newest CompletedDate
                // first.
                var items = await _submissionRepo.Query()
                    .Include(e => e.Patient).Include(e => e.ProInstrument).Include(e => e.AdministeredByEmployee)
                    .Where(e => e.PatientId == patientId)
                    .OrderByDescending(e => e.CompletedDate).ToListAsync(ct);
                return OperationResult<IEnumerable<ProSubmissionDto>>.Success(items.Select(MapSubmissionToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<ProSubmissionDto>>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<ProSubmissionDto>> CreateSubmissionAsync(ProSubmissionDto dto, CancellationToken ct = default)
        {
            try
            {
                // Missing values get defaults: a null CompletedDate becomes the current UTC time,
                // and a null TotalScore becomes 0. For example, a DTO with no score and no date is
                // stored with score 0 and a completion time of now.
                var entity = new ProSubmission
                {
                    PatientId = dto.PatientId, ProInstrumentId = dto.ProInstrumentId,
                    AdministeredByEmployeeId = dto.AdministeredByEmployeeId,
                    CompletedDate = dto.CompletedDate ?? DateTime.UtcNow,
                    AnswersJson = dto.AnswersJson,
                    TotalScore = dto.TotalScore ?? 0,
                    ScoreInterpretation = dto.ScoreInterpretation,
                    Notes = dto.Notes
                };
                var created = await _submissionRepo.AddAsync(entity, ct);
                // Nothing is included when this entity is mapped, so the three name fields come
                // out null unless AddAsync's returned entity already has those navigations set.
                return OperationResult<ProSubmissionDto>.Success(MapSubmissionToDto(created));
            }
            catch (Exception ex) { return OperationResult<ProSubmissionDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult> DeleteSubmissionAsync(Guid id, CancellationToken ct = default)
        {
            // As with instrument deletion, this call does not check first whether the submission
            // exists.
            try { await _submissionRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        private static ProInstrumentDto MapInstrumentToDto(ProInstrument e)
        {
            return new ProInstrumentDto
            {
                Id = e.Id, Name = e.Name, Code = e.Code,
                Description = e.Description, Category = e.Category,
                ScoringInstructions = e.ScoringInstructions, QuestionsJson = e.QuestionsJson,
                IsActive = e.IsActive
            };
        }

        /// <summary>
        /// The null-conditional reads let this mapper run on entities loaded without Include,
        /// leaving the name fields null in that case.
        /// </summary>
        private static ProSubmissionDto MapSubmissionToDto(ProSubmission e)
        {
            return new ProSubmissionDto
            {
                Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
                ProInstrumentId = e.ProInstrumentId, ProInstrumentName = e.ProInstrument?.Name,
                AdministeredByEmployeeId = e.AdministeredByEmployeeId, AdministeredByName = e.AdministeredByEmployee?.Name,
                CompletedDate = e.CompletedDate, AnswersJson = e.AnswersJson,
                TotalScore = e.TotalScore, ScoreInterpretation = e.ScoreInterpretation, Notes = e.Notes
            };
        }
    }
}
