/*
 * Stores intake form templates and the forms sent to patients, using the injected ServerDbContext
 * for every read and write. Templates are managed as a list that skips soft-deleted rows, created
 * or edited through one method, and removed by setting IsDeleted. A patient form is created in the
 * Sent state with a seven-day expiry and later moved to Completed when responses are submitted.
 * Each method catches any exception and returns it as a failure result carrying the exception
 * message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class IntakeFormService : IIntakeFormService
{
    /// <summary>
    /// One context per service instance, and each write method saves its own changes before
    /// returning.
    /// </summary>
    private readonly ServerDbContext _ctx;

    public IntakeFormService(ServerDbContext context) { _ctx = context; }

    /// <summary>
    /// Only IsDeleted is filtered, so inactive templates are still listed. The projection to DTOs
    /// is part of the query, and no matching rows gives a successful empty list.
    /// </summary>
    public async Task<OperationResult<IEnumerable<IntakeFormTemplateDto>>> GetTemplatesAsync(CancellationToken ct = default)
    {
        try
        {
            var data = await _ctx.Set<IntakeFormTemplate>()
                .Where(t => !t.IsDeleted)
                .OrderBy(t => t.Name)
                .Select(t => new IntakeFormTemplateDto
                {
                    Id = t.Id, Name = t.Name, Description = t.Description,
                    FieldsJson = t.FieldsJson, IsActive = t.IsActive, IsDefault = t.IsDefault
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<IntakeFormTemplateDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<IntakeFormTemplateDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IntakeFormTemplateDto>> CreateOrUpdateTemplateAsync(IntakeFormTemplateCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            IntakeFormTemplate entity;
            // A supplied Id means update. An unknown Id throws, and the catch below turns that
            // into a failure carrying the "Not found" message rather than a not-found error.
            if (dto.Id.HasValue)
            {
                var existing = await _ctx.Set<IntakeFormTemplate>().FindAsync([dto.Id.Value], ct);
                entity = existing ?? throw new InvalidOperationException("Not found");
                // ModifiedAt is stamped only on the update path.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new IntakeFormTemplate();
                // The entity is tracked before its fields are filled, and the assignments below
                // are still picked up when SaveChangesAsync runs.
                _ctx.Set<IntakeFormTemplate>().Add(entity);
            }
            entity.Name        = dto.Name;
            entity.Description = dto.Description;
            entity.FieldsJson  = dto.FieldsJson;
            entity.IsActive    = dto.IsActive;
            entity.IsDefault   = dto.IsDefault;
            // The DTO is built after saving, so it reflects the persisted entity, including its
            // key on insert.
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<IntakeFormTemplateDto>.Success(new IntakeFormTemplateDto
            {
                Id = entity.Id, Name = entity.Name, Description = entity.Description,
                FieldsJson = entity.FieldsJson, IsActive = entity.IsActive, IsDefault = entity.IsDefault
            });
        }
        catch (Exception ex) { return OperationResult<IntakeFormTemplateDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// This is a soft delete: the row stays and only IsDeleted and ModifiedAt change. IsDeleted is
    /// not checked first, so repeating the call succeeds again and refreshes ModifiedAt.
    /// </summary>
    public async Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _ctx.Set<IntakeFormTemplate>().FindAsync([id], ct);
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("IntakeFormTemplate"); return r; }
            entity.IsDeleted  = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Non-deleted forms for one patient, newest first by CreatedAt. A null patient name becomes an
    /// empty string.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientIntakeFormDto>>> GetPatientFormsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var data = await _ctx.Set<PatientIntakeForm>()
                .Include(f => f.Patient)
                .Include(f => f.IntakeFormTemplate)
                .Where(f => f.PatientId == patientId && !f.IsDeleted)
                .OrderByDescending(f => f.CreatedAt)
                .Select(f => new PatientIntakeFormDto
                {
                    Id = f.Id, PatientId = f.PatientId, PatientName = f.Patient.Name ?? "",
                    IntakeFormTemplateId = f.IntakeFormTemplateId, TemplateName = f.IntakeFormTemplate.Name,
                    Status = f.Status, ResponsesJson = f.ResponsesJson,
                    SentDate = f.SentDate, CompletedDate = f.CompletedDate
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PatientIntakeFormDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientIntakeFormDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientIntakeFormDto>> SendFormAsync(PatientIntakeFormCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Both dates are taken from separate UtcNow reads. A form sent at 10:00 on day 1
            // expires at 10:00 on day 8.
            var entity = new PatientIntakeForm
            {
                PatientId            = dto.PatientId,
                IntakeFormTemplateId = dto.IntakeFormTemplateId,
                BookingId            = dto.BookingId,
                Status               = IntakeFormStatus.Sent,
                SentDate             = DateTime.UtcNow,
                ExpiresDate          = DateTime.UtcNow.AddDays(7),
            };
            _ctx.Set<PatientIntakeForm>().Add(entity);
            await _ctx.SaveChangesAsync(ct);

            // The form is read back with Patient and IntakeFormTemplate so the names can be filled
            // in. FirstAsync throws if the row is absent, which the catch reports as a failure.
            var saved = await _ctx.Set<PatientIntakeForm>()
                .Include(f => f.Patient)
                .Include(f => f.IntakeFormTemplate)
                .FirstAsync(f => f.Id == entity.Id, ct);

            return OperationResult<PatientIntakeFormDto>.Success(new PatientIntakeFormDto
            {
                Id = saved.Id, PatientId = saved.PatientId, PatientName = saved.Patient?.Name ?? "",
                IntakeFormTemplateId = saved.IntakeFormTemplateId, TemplateName = saved.IntakeFormTemplate?.Name ?? "",
                Status = saved.Status, ResponsesJson = saved.ResponsesJson,
                SentDate = saved.SentDate, CompletedDate = saved.CompletedDate
            });
        }
        catch (Exception ex) { return OperationResult<PatientIntakeFormDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Any earlier responses and CompletedDate are overwritten, and ExpiresDate is not consulted.
    /// </summary>
    public async Task<OperationResult> SubmitResponsesAsync(Guid formId, string responsesJson, CancellationToken ct = default)
    {
        try
        {
            var form = await _ctx.Set<PatientIntakeForm>().FindAsync([formId], ct);
            // A soft-deleted form is reported as not found, the same as a missing one.
            if (form is null || form.IsDeleted) { var r = new OperationResult(); r.AddNotFoundError("PatientIntakeForm"); return r; }
            form.ResponsesJson  = responsesJson;
            form.Status         = IntakeFormStatus.Completed;
            form.CompletedDate  = DateTime.UtcNow;
            form.ModifiedAt     = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
}
