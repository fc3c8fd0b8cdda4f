/*
 * Manages a catalogue of patient education materials and records which materials were assigned to
 * which patient and whether each was viewed. Materials are listed, created or updated through one
 * upsert method, and soft-deleted. Assignments link a patient to a material, are listed per
 * patient together with the material title, and are marked viewed one at a time. All work goes
 * through one injected context, and every method turns exceptions into failed results.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class PatientEducationService : IPatientEducationService
{
    private readonly ServerDbContext _ctx;
    public PatientEducationService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<EducationMaterialDto>>> GetMaterialsAsync(string? category, CancellationToken ct = default)
    {
        try
        {
            // Only soft-deleted materials are excluded. Inactive materials are still returned,
            // with IsActive copied into the DTO.
            var query = _ctx.Set<EducationMaterial>().Where(m => !m.IsDeleted);
            // A null or empty category leaves the filter off, so every non-deleted material is
            // listed, sorted by title.
            if (!string.IsNullOrEmpty(category))
                query = query.Where(m => m.Category == category);
            var items = await query.OrderBy(m => m.Title)
                .Select(m => new EducationMaterialDto
                {
                    Id = m.Id, Title = m.Title, Description = m.Description, MaterialType = m.MaterialType,
                    ContentUrl = m.ContentUrl, ContentText = m.ContentText, Category = m.Category,
                    Language = m.Language, DiagnosisCodes = m.DiagnosisCodes, IsActive = m.IsActive
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<EducationMaterialDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<EducationMaterialDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EducationMaterialDto>> CreateOrUpdateMaterialAsync(EducationMaterialCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            EducationMaterial entity;
            // A supplied Id means update and no Id means insert. An unknown Id throws, and the
            // catch below returns a failure whose message is "Not found" rather than the not-found
            // error used by the delete methods.
            if (dto.Id.HasValue)
            {
                entity = await _ctx.Set<EducationMaterial>().FindAsync([dto.Id.Value], ct) ?? throw new InvalidOperationException("Not found");
                // ModifiedAt is stamped only on updates. A new material never gets it here.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new EducationMaterial();
                _ctx.Set<EducationMaterial>().Add(entity);
            }
            // Every field is copied over whatever was stored, so a null in the DTO clears the
            // stored value rather than keeping it.
            entity.Title = dto.Title; entity.Description = dto.Description; entity.MaterialType = dto.MaterialType;
            entity.ContentUrl = dto.ContentUrl; entity.ContentText = dto.ContentText; entity.Category = dto.Category;
            entity.Language = dto.Language; entity.DiagnosisCodes = dto.DiagnosisCodes; entity.IsActive = dto.IsActive;
            await _ctx.SaveChangesAsync(ct);
            // The response is built from the tracked entity after saving, so for an insert the Id
            // is the one the entity holds after SaveChangesAsync.
            return OperationResult<EducationMaterialDto>.Success(new EducationMaterialDto
            {
                Id = entity.Id, Title = entity.Title, Description = entity.Description, MaterialType = entity.MaterialType,
                ContentUrl = entity.ContentUrl, ContentText = entity.ContentText, Category = entity.Category,
                Language = entity.Language, DiagnosisCodes = entity.DiagnosisCodes, IsActive = entity.IsActive
            });
        }
        catch (Exception ex) { return OperationResult<EducationMaterialDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteMaterialAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<EducationMaterial>().FindAsync([id], ct);
            if (e is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("EducationMaterial"); return notFound; }
            // Assignments that point to this material are left untouched. GetAssignmentsAsync does
            // not check the material's IsDeleted, so those assignments still list its title.
            e.IsDeleted = true;
            e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PatientEducationAssignmentDto>>> GetAssignmentsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Returns the patient's non-deleted assignments, most recently assigned first. The
            // projection reads Patient.Name and EducationMaterial.Title through the navigation
            // properties.
            var items = await _ctx.Set<PatientEducationAssignment>()
                .Include(a => a.Patient).Include(a => a.EducationMaterial)
                .Where(a => a.PatientId == patientId && !a.IsDeleted)
                .OrderByDescending(a => a.AssignedDate)
                .Select(a => new PatientEducationAssignmentDto
                {
                    Id = a.Id,
                    PatientId = a.PatientId,
                    PatientName = a.Patient.Name ?? "",
                    EducationMaterialId = a.EducationMaterialId,
                    MaterialTitle = a.EducationMaterial.Title,
                    AssignedDate = a.AssignedDate,
                    IsViewed = a.IsViewed,
                    ViewedDate = a.ViewedDate
                }).ToListAsync(ct);
            return OperationResult<IEnumerable<PatientEducationAssignmentDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientEducationAssignmentDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientEducationAssignmentDto>> AssignMaterialAsync(PatientEducationAssignCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The assignment date comes from the server clock, not the DTO. IsViewed and
            // ViewedDate keep their defaults until MarkViewedAsync runs. The code does not look
            // for an existing assignment of the same material.
            var entity = new PatientEducationAssignment
            {
                PatientId = dto.PatientId,
                EducationMaterialId = dto.EducationMaterialId,
                ExaminationId = dto.ExaminationId,
                AssignedDate = DateTime.UtcNow
            };
            _ctx.Set<PatientEducationAssignment>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // Reads the new row back with Patient and EducationMaterial loaded so the response
            // carries the name and title. The null checks fall back to empty strings.
            var assignment = await _ctx.Set<PatientEducationAssignment>()
                .Include(a => a.Patient).Include(a => a.EducationMaterial)
                .FirstAsync(a => a.Id == entity.Id, ct);
            return OperationResult<PatientEducationAssignmentDto>.Success(new PatientEducationAssignmentDto
            {
                Id = assignment.Id,
                PatientId = assignment.PatientId,
                PatientName = assignment.Patient?.Name ?? "",
                EducationMaterialId = assignment.EducationMaterialId,
                MaterialTitle = assignment.EducationMaterial?.Title ?? "",
                AssignedDate = assignment.AssignedDate,
                IsViewed = assignment.IsViewed,
                ViewedDate = assignment.ViewedDate
            });
        }
        catch (Exception ex) { return OperationResult<PatientEducationAssignmentDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> MarkViewedAsync(Guid assignmentId, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<PatientEducationAssignment>().FindAsync([assignmentId], ct);
            if (e is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("Assignment"); return notFound; }
            // Calling this again on an assignment that was already viewed replaces ViewedDate with
            // the later time.
            e.IsViewed = true;
            e.ViewedDate = DateTime.UtcNow;
            e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
}
