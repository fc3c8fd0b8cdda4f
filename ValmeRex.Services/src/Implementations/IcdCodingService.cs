/*
 * Serves a catalogue of ICD codes and the links that attach those codes to examinations, wrapping
 * every outcome in an OperationResult. One repository holds the codes and another holds the
 * examination links, each of which points at a code through IcdCodeId. Searches and
 * per-examination listings are read through the repositories' queries, while creates and deletes
 * go straight to AddAsync and DeleteAsync. Any exception becomes a failure that carries its
 * message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations
{
    public class IcdCodingService : IIcdCodingService
    {
        private readonly IRepository<IcdCode> _codeRepo;
        private readonly IRepository<ExaminationIcdCode> _examCodeRepo;

        public IcdCodingService(IRepository<IcdCode> codeRepo, IRepository<ExaminationIcdCode> examCodeRepo)
        { _codeRepo = codeRepo; _examCodeRepo = examCodeRepo; }

        public async Task<OperationResult<IEnumerable<IcdCodeDto>>> SearchCodesAsync(string? searchTerm = null, string? version = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Inactive codes are excluded from every search, whether or not a term or version
                // is given.
                var query = _codeRepo.Query().Where(c => c.IsActive);
                // A null, empty or whitespace term means no text filter; otherwise the term may
                // match anywhere in either the code or the description, with case handling left to
                // the database.
                if (!string.IsNullOrWhiteSpace(searchTerm))
                    query = query.Where(c => c.Code.Contains(searchTerm) || c.Description.Contains(searchTerm));
                // Version must match IcdVersion exactly; partial values are not matched.
                if (!string.IsNullOrWhiteSpace(version))
                    query = query.Where(c => c.IcdVersion == version);

                // Results are capped at 100, ordered by code: with 250 matches, only the first 100
                // codes in code order come back.
                var items = await query.OrderBy(c => c.Code).Take(100).ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<IcdCodeDto>>.Success(items.Select(c => new IcdCodeDto
                {
                    Id = c.Id, Code = c.Code, Description = c.Description, IcdVersion = c.IcdVersion,
                    Category = c.Category, ParentCode = c.ParentCode, IsActive = c.IsActive
                }));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<IcdCodeDto>>.Failure(ex.Message); }
        }

        public async Task<OperationResult<IcdCodeDto>> CreateCodeAsync(IcdCodeDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // IsActive is not set here, so a new code has the entity's default activity.
                var entity = new IcdCode { Code = dto.Code, Description = dto.Description, IcdVersion = dto.IcdVersion, Category = dto.Category, ParentCode = dto.ParentCode };
                var created = await _codeRepo.AddAsync(entity, cancellationToken);
                // The returned dto reports IsActive as true and leaves ParentCode unset, whatever
                // was stored.
                return OperationResult<IcdCodeDto>.Success(new IcdCodeDto { Id = created.Id, Code = created.Code, Description = created.Description, IcdVersion = created.IcdVersion, Category = created.Category, IsActive = true });
            }
            catch (Exception ex) { return OperationResult<IcdCodeDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult> DeleteCodeAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try { await _codeRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <summary>
        /// The code is included so results can be sorted by code text and mapped with the code and
        /// its description; an examination with no codes gives an empty success.
        /// </summary>
        public async Task<OperationResult<IEnumerable<ExaminationIcdCodeDto>>> GetExaminationCodesAsync(Guid examinationId, CancellationToken cancellationToken = default)
        {
            try
            {
                var items = await _examCodeRepo.Query().Include(e => e.IcdCode)
                    .Where(e => e.ExaminationId == examinationId)
                    .OrderBy(e => e.IcdCode.Code).ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<ExaminationIcdCodeDto>>.Success(items.Select(e => new ExaminationIcdCodeDto
                {
                    Id = e.Id, ExaminationId = e.ExaminationId, IcdCodeId = e.IcdCodeId,
                    IcdCode = e.IcdCode?.Code, IcdDescription = e.IcdCode?.Description,
                    IsPrimary = e.IsPrimary, Notes = e.Notes
                }));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<ExaminationIcdCodeDto>>.Failure(ex.Message); }
        }

        public async Task<OperationResult<ExaminationIcdCodeDto>> AddExaminationCodeAsync(ExaminationIcdCodeDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Only IcdCodeId is stored, so the returned dto has no code text or description
                // until the links are reloaded through GetExaminationCodesAsync.
                var entity = new ExaminationIcdCode { ExaminationId = dto.ExaminationId, IcdCodeId = dto.IcdCodeId, IsPrimary = dto.IsPrimary, Notes = dto.Notes };
                var created = await _examCodeRepo.AddAsync(entity, cancellationToken);
                return OperationResult<ExaminationIcdCodeDto>.Success(new ExaminationIcdCodeDto
                {
                    Id = created.Id, ExaminationId = created.ExaminationId, IcdCodeId = created.IcdCodeId,
                    IsPrimary = created.IsPrimary, Notes = created.Notes
                });
            }
            catch (Exception ex) { return OperationResult<ExaminationIcdCodeDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// The id is that of the examination link itself, so this removes one assignment and leaves
        /// the ICD code in the catalogue.
        /// </summary>
        public async Task<OperationResult> RemoveExaminationCodeAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try { await _examCodeRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }
    }
}
