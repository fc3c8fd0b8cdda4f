/*
 * Manages educational materials and their assignments to patients, turning entities into DTOs and
 * every outcome into an OperationResult. Reads go through each repository's Query(), and writes go
 * through AddAsync, UpdateAsync and DeleteAsync. Category and content-type strings are parsed into
 * enums on the way in and turned back into strings by the two mappers on the way out, so DTO
 * values round-trip. Each public method catches any exception and returns a Failure that carries
 * its message, so callers must check the result rather than catch.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    public class EducationService : IEducationService
    {
        /// <summary>
        /// Materials and assignments each have their own repository; MarkAsViewedAsync is the one
        /// method that writes through both.
        /// </summary>
        private readonly IRepository<EducationalMaterial> _materialRepo;
        private readonly IRepository<PatientEducationAssignment> _assignmentRepo;
        private readonly ClinicDbContext _context;

        public EducationService(
            IRepository<EducationalMaterial> materialRepo,
            IRepository<PatientEducationAssignment> assignmentRepo,
            ClinicDbContext context)
        {
            _materialRepo = materialRepo;
            _assignmentRepo = assignmentRepo;
            _context = context;
        }

        public async Task<OperationResult<IEnumerable<EducationalMaterialDto>>> GetMaterialsAsync(
            string? category = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // The query starts unfiltered, so a null, blank or unparseable category returns
                // every material, published or not.
                var query = _materialRepo.Query().AsQueryable();

                // Enum.TryParse with no ignoreCase argument is case-sensitive, so a category
                // string that matches no member name adds no filter rather than failing.
                if (!string.IsNullOrWhiteSpace(category) &&
                    Enum.TryParse<EducationCategory>(category, out var cat))
                {
                    query = query.Where(m => m.Category == cat);
                }

                // Sorting by DisplayOrder puts a lower number first, and Name breaks ties, so two
                // materials with DisplayOrder 1 appear in alphabetical order.
                var items = await query
                    .OrderBy(m => m.DisplayOrder)
                    .ThenBy(m => m.Name)
                    .ToListAsync(cancellationToken);

                // The list is already loaded, so the Select runs lazily on that list when the
                // caller enumerates it and does not query the database again.
                return OperationResult<IEnumerable<EducationalMaterialDto>>.Success(
                    items.Select(MapMaterialToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<EducationalMaterialDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<EducationalMaterialDto>> GetMaterialByIdAsync(
            Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // When no row has this id, the result is a Failure with a fixed message, not a
                // Success with a null value.
                var entity = await _materialRepo.Query()
                    .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);

                if (entity is null)
                    return OperationResult<EducationalMaterialDto>.Failure("Material not found");

                return OperationResult<EducationalMaterialDto>.Success(MapMaterialToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<EducationalMaterialDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<EducationalMaterialDto>> CreateMaterialAsync(
            EducationalMaterialDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Unlike an update, creation falls back to General and Article when the strings do
                // not parse. Language falls back to "en" only when it is null, so a value of "  "
                // trims to an empty string and is stored as that.
                var entity = new EducationalMaterial
                {
                    Name = dto.Name.Trim(),
                    Category = Enum.TryParse<EducationCategory>(dto.Category, out var cat) ? cat : EducationCategory.General,
                    Specialty = dto.Specialty?.Trim(),
                    Content = dto.Content,
                    Summary = dto.Summary?.Trim(),
                    ContentType = Enum.TryParse<EducationContentType>(dto.ContentType, out var ct) ? ct : EducationContentType.Article,
                    ExternalUrl = dto.ExternalUrl?.Trim(),
                    Tags = dto.Tags?.Trim(),
                    Language = dto.Language?.Trim() ?? "en",
                    IsPublished = dto.IsPublished,
                    DisplayOrder = dto.DisplayOrder
                };

                await _materialRepo.AddAsync(entity, cancellationToken);

                // The row is read back by the Id the entity carries after AddAsync. If it were not
                // found, the null-forgiving MapMaterialToDto call would throw, and the catch would
                // return that as a Failure.
                var created = await _materialRepo.Query()
                    .FirstOrDefaultAsync(m => m.Id == entity.Id, cancellationToken);

                return OperationResult<EducationalMaterialDto>.Success(MapMaterialToDto(created!));
            }
            catch (Exception ex)
            {
                return OperationResult<EducationalMaterialDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<EducationalMaterialDto>> UpdateMaterialAsync(
            EducationalMaterialDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Only the row whose Id equals dto.Id is changed. Every editable field is
                // overwritten from the DTO, so a null optional field clears the stored value.
                var entity = await _materialRepo.Query()
                    .FirstOrDefaultAsync(m => m.Id == dto.Id, cancellationToken);

                if (entity is null)
                    return OperationResult<EducationalMaterialDto>.Failure("Material not found");

                entity.Name = dto.Name.Trim();
                // An unparseable Category or ContentType leaves the stored value unchanged, while
                // the same input on create gives the default.
                if (Enum.TryParse<EducationCategory>(dto.Category, out var cat)) entity.Category = cat;
                entity.Specialty = dto.Specialty?.Trim();
                entity.Content = dto.Content;
                entity.Summary = dto.Summary?.Trim();
                if (Enum.TryParse<EducationContentType>(dto.ContentType, out var ct)) entity.ContentType = ct;
                entity.ExternalUrl = dto.ExternalUrl?.Trim();
                entity.Tags = dto.Tags?.Trim();
                entity.Language = dto.Language?.Trim() ?? "en";
                entity.IsPublished = dto.IsPublished;
                entity.DisplayOrder = dto.DisplayOrder;

                await _materialRepo.UpdateAsync(entity, cancellationToken);

                // The response is mapped from the in-memory entity, not read back. ViewCount is
                // not set from the DTO, so it keeps its stored value.
                return OperationResult<EducationalMaterialDto>.Success(MapMaterialToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<EducationalMaterialDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> DeleteMaterialAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // There is no not-found check here. Success is returned whenever DeleteAsync does
                // not throw, so what an unknown id does depends on the repository.
                await _materialRepo.DeleteAsync(id, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<IEnumerable<PatientEducationAssignmentDto>>> GetAssignmentsByPatientAsync(
            Guid patientId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Both navigations are included so the mapper can fill MaterialName and
                // AssignedByName. The newest assignment comes first, and a patient with no
                // assignments gets a Success with an empty sequence.
                var items = await _assignmentRepo.Query()
                    .Include(a => a.Material)
                    .Include(a => a.AssignedByEmployee)
                    .Where(a => a.PatientId == patientId)
                    .OrderByDescending(a => a.AssignedDate)
                    .ToListAsync(cancellationToken);

                return OperationResult<IEnumerable<PatientEducationAssignmentDto>>.Success(
                    items.Select(MapAssignmentToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<PatientEducationAssignmentDto>>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PatientEducationAssignmentDto>> AssignMaterialAsync(
            PatientEducationAssignmentCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // AssignedDate uses the server's local time, not UTC. ViewedDate and IsCompleted
                // are not set here, so a new assignment begins with their default values.
                var entity = new PatientEducationAssignment
                {
                    PatientId = dto.PatientId,
                    MaterialId = dto.MaterialId,
                    AssignedByEmployeeId = dto.AssignedByEmployeeId,
                    ExaminationId = dto.ExaminationId,
                    AssignedDate = DateTime.Now,
                    Notes = dto.Notes?.Trim()
                };

                await _assignmentRepo.AddAsync(entity, cancellationToken);

                // The row is read back with the same includes as the patient listing, so the
                // returned DTO carries the material and employee names as well as the ids.
                var created = await _assignmentRepo.Query()
                    .Include(a => a.Material)
                    .Include(a => a.AssignedByEmployee)
                    .FirstOrDefaultAsync(a => a.Id == entity.Id, cancellationToken);

                return OperationResult<PatientEducationAssignmentDto>.Success(MapAssignmentToDto(created!));
            }
            catch (Exception ex)
            {
                return OperationResult<PatientEducationAssignmentDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<PatientEducationAssignmentDto>> MarkAsViewedAsync(
            Guid assignmentId, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = await _assignmentRepo.Query()
                    .FirstOrDefaultAsync(a => a.Id == assignmentId, cancellationToken);

                if (entity is null)
                    return OperationResult<PatientEducationAssignmentDto>.Failure("Assignment not found");

                // The ??= keeps the first viewing time on repeat calls, while IsCompleted is set
                // to true every time.
                entity.ViewedDate ??= DateTime.Now;
                entity.IsCompleted = true;
                // The assignment is saved before the material is touched. A failure during the
                // material step still returns Failure, but the assignment change has already gone
                // through UpdateAsync.
                await _assignmentRepo.UpdateAsync(entity, cancellationToken);

                // Increment material view count
                var material = await _materialRepo.Query()
                    .FirstOrDefaultAsync(m => m.Id == entity.MaterialId, cancellationToken);
                if (material is not null)
                {
                    // The counter goes up on every call, even when the assignment had already been
                    // viewed. For example, three calls on one assignment add 3 to ViewCount but
                    // leave ViewedDate at the first call's time.
                    material.ViewCount++;
                    await _materialRepo.UpdateAsync(material, cancellationToken);
                }

                // The assignment was loaded without Include, and the mapper's null-conditional
                // reads handle any navigation that is not set.
                return OperationResult<PatientEducationAssignmentDto>.Success(MapAssignmentToDto(entity));
            }
            catch (Exception ex)
            {
                return OperationResult<PatientEducationAssignmentDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult> RemoveAssignmentAsync(Guid assignmentId, CancellationToken cancellationToken = default)
        {
            try
            {
                // As with materials, Success only means DeleteAsync did not throw.
                await _assignmentRepo.DeleteAsync(assignmentId, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex)
            {
                return OperationResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// ToString on the enums gives the member name, the same form that Enum.TryParse reads back
        /// in create and update.
        /// </summary>
        private static EducationalMaterialDto MapMaterialToDto(EducationalMaterial m) => new()
        {
            Id = m.Id,
            Name = m.Name,
            Category = m.Category.ToString(),
            Specialty = m.Specialty,
            Content = m.Content,
            Summary = m.Summary,
            ContentType = m.ContentType.ToString(),
            ExternalUrl = m.ExternalUrl,
            Tags = m.Tags,
            Language = m.Language,
            IsPublished = m.IsPublished,
            ViewCount = m.ViewCount,
            DisplayOrder = m.DisplayOrder
        };

        /// <summary>
        /// Material and AssignedByEmployee are read through ?. so that an assignment loaded without
        /// them maps to null names instead of throwing.
        /// </summary>
        private static PatientEducationAssignmentDto MapAssignmentToDto(PatientEducationAssignment a) => new()
    {
        Id = a.Id,
        PatientId = a.PatientId,
        MaterialId = a.MaterialId,
        MaterialName = a.Material?.Name,
        AssignedByName = a.AssignedByEmployee?.Name,
        AssignedDate = a.AssignedDate,
        ViewedDate = a.ViewedDate,
        IsCompleted = a.IsCompleted,
        Notes = a.Notes
    };
}
}
