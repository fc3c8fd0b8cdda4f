/*
 * Manages custom forms, their ordered fields, and submissions holding one answer per field. Each
 * public method wraps its work in try/catch and returns an OperationResult, so callers get a
 * failure carrying the exception's message instead of an exception. Reads use repository Query()
 * with Include so related fields, form, patient and answers are loaded before the static mappers
 * turn entities into DTOs. Create, update and submit write through a repository and then re-read
 * the same record with its includes, so the returned DTO carries related data. Form updates raise
 * Version; field edits and publishing do not.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The catch blocks also take OperationCanceledException, so a cancelled token comes back as a
/// failure result with the cancellation message rather than as a thrown exception.
/// </summary>
public class CustomFormService : ICustomFormService
{
    /// <summary>
    /// In this class, forms and fields are written separately: creating or updating a form never
    /// touches its field list, which changes only through the field methods.
    /// </summary>
    private readonly IRepository<CustomForm> _formRepo;
    private readonly IRepository<FormField> _fieldRepo;
    private readonly IRepository<FormSubmission> _submissionRepo;
    private readonly IRepository<FormAnswer> _answerRepo;
    private readonly ClinicDbContext _context;

    public CustomFormService(
        IRepository<CustomForm> formRepo,
        IRepository<FormField> fieldRepo,
        IRepository<FormSubmission> submissionRepo,
        IRepository<FormAnswer> answerRepo,
        ClinicDbContext context)
    {
        _formRepo = formRepo;
        _fieldRepo = fieldRepo;
        _submissionRepo = submissionRepo;
        _answerRepo = answerRepo;
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<CustomFormDto>>> GetFormsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The filtered Include sorts each form's Fields by SortOrder as they load, and the
            // outer OrderBy sorts forms by Name; fields sharing a SortOrder have no fixed order
            // among themselves.
            var forms = await _formRepo.Query()
                .Include(f => f.Fields.OrderBy(ff => ff.SortOrder))
                .OrderBy(f => f.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<CustomFormDto>>.Success(forms.Select(MapFormToDto));
        }
        catch (Exception ex)
        {
            // Only the message text is passed on; the exception object and its stack trace are not
            // kept in the result.
            return OperationResult<IEnumerable<CustomFormDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CustomFormDto>> GetFormByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _formRepo.Query()
                .Include(f => f.Fields.OrderBy(ff => ff.SortOrder))
                .FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
            // An unknown id gives a failure whose message is "Form not found", not an exception.
            if (entity == null)
                return OperationResult<CustomFormDto>.Failure("Form not found");
            return OperationResult<CustomFormDto>.Success(MapFormToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<CustomFormDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CustomFormDto>> CreateFormAsync(CustomFormCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null Name makes Trim throw, and the catch turns that into a failure result. A
            // FormType string that Enum.TryParse rejects, including null, falls back to
            // PatientIntake; TryParse here is case-sensitive and also accepts numeric strings. New
            // forms always start active at version 1.
            var entity = new CustomForm
            {
                Name = dto.Name.Trim(),
                Description = dto.Description?.Trim(),
                FormType = Enum.TryParse<CustomFormType>(dto.FormType, out var type) ? type : CustomFormType.PatientIntake,
                Specialty = dto.Specialty?.Trim(),
                IsPublished = dto.IsPublished,
                IsActive = true,
                Version = 1
            };
            await _formRepo.AddAsync(entity, cancellationToken);
            // Re-reads the saved form by entity.Id, which relies on AddAsync having given the
            // entity its key. A new form has no fields yet, so the DTO's field list is empty. If
            // the read finds nothing, MapFormToDto throws on the null and the catch returns a
            // failure.
            var created = await _formRepo.Query()
                .Include(f => f.Fields.OrderBy(ff => ff.SortOrder))
                .FirstOrDefaultAsync(f => f.Id == entity.Id, cancellationToken);
            return OperationResult<CustomFormDto>.Success(MapFormToDto(created!));
        }
        catch (Exception ex)
        {
            return OperationResult<CustomFormDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CustomFormDto>> UpdateFormAsync(Guid id, CustomFormCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // No Include is needed because only the form's own columns change here.
            var entity = await _formRepo.Query().FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<CustomFormDto>.Failure("Form not found");

            entity.Name = dto.Name.Trim();
            entity.Description = dto.Description?.Trim();
            entity.Specialty = dto.Specialty?.Trim();
            entity.IsPublished = dto.IsPublished;
            // Unlike creation, an unparsable FormType leaves the stored type unchanged instead of
            // resetting it to the default.
            if (Enum.TryParse<CustomFormType>(dto.FormType, out var type))
                entity.FormType = type;
            // Version rises on every successful update, even when no value differs; a form at
            // version 3 is saved as 4.
            entity.Version++;
            await _formRepo.UpdateAsync(entity, cancellationToken);

            // Re-reads with the ordered field Include so the returned DTO lists the current
            // fields, which UpdateAsync did not load.
            var updated = await _formRepo.Query()
                .Include(f => f.Fields.OrderBy(ff => ff.SortOrder))
                .FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
            return OperationResult<CustomFormDto>.Success(MapFormToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<CustomFormDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> PublishFormAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _formRepo.Query().FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult.Failure("Form not found");
            // Sets only the flag and leaves Version alone. UpdateFormAsync can still set
            // IsPublished back to false from its DTO.
            entity.IsPublished = true;
            await _formRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteFormAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // The id goes straight to the repository, so this method does not check existence
            // itself; any exception the repository throws becomes a failure result.
            await _formRepo.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FormFieldDto>> AddFieldAsync(FormFieldDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Checks that the parent form exists before building the field, so a field is not
            // inserted under an unknown FormId. FieldKey uniqueness within the form is not checked
            // here.
            var formExists = await _formRepo.ExistsAsync(dto.FormId, cancellationToken);
            if (!formExists)
                return OperationResult<FormFieldDto>.Failure("Form not found");

            var entity = new FormField
            {
                FormId = dto.FormId,
                FieldKey = dto.FieldKey.Trim(),
                Label = dto.Label.Trim(),
                FieldType = Enum.TryParse<FormFieldType>(dto.FieldType, out var ft) ? ft : FormFieldType.Text,
                IsRequired = dto.IsRequired,
                Placeholder = dto.Placeholder?.Trim(),
                DefaultValue = dto.DefaultValue?.Trim(),
                OptionsJson = dto.OptionsJson?.Trim(),
                ValidationRulesJson = dto.ValidationRulesJson?.Trim(),
                SortOrder = dto.SortOrder,
                Section = dto.Section?.Trim(),
                HelpText = dto.HelpText?.Trim()
            };
            // Maps the entity that AddAsync returns, and MapFieldToDto includes FormId and
            // ValidationRulesJson, unlike the field entries built inside MapFormToDto.
            var added = await _fieldRepo.AddAsync(entity, cancellationToken);
            return OperationResult<FormFieldDto>.Success(MapFieldToDto(added));
        }
        catch (Exception ex)
        {
            return OperationResult<FormFieldDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FormFieldDto>> UpdateFieldAsync(FormFieldDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Looks the field up by dto.Id only. dto.FormId is never copied, so an update cannot
            // move a field to another form.
            var entity = await _fieldRepo.Query().FirstOrDefaultAsync(f => f.Id == dto.Id, cancellationToken);
            if (entity == null)
                return OperationResult<FormFieldDto>.Failure("Field not found");

            entity.FieldKey = dto.FieldKey.Trim();
            entity.Label = dto.Label.Trim();
            // As with forms, an unparsable type keeps the field's current type.
            if (Enum.TryParse<FormFieldType>(dto.FieldType, out var ft))
                entity.FieldType = ft;
            entity.IsRequired = dto.IsRequired;
            entity.Placeholder = dto.Placeholder?.Trim();
            entity.DefaultValue = dto.DefaultValue?.Trim();
            entity.OptionsJson = dto.OptionsJson?.Trim();
            entity.ValidationRulesJson = dto.ValidationRulesJson?.Trim();
            entity.SortOrder = dto.SortOrder;
            entity.Section = dto.Section?.Trim();
            entity.HelpText = dto.HelpText?.Trim();
            await _fieldRepo.UpdateAsync(entity, cancellationToken);
            // Maps the entity already in memory instead of re-reading it, since a single field has
            // no includes to refresh.
            return OperationResult<FormFieldDto>.Success(MapFieldToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<FormFieldDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteFieldAsync(Guid fieldId, CancellationToken cancellationToken = default)
    {
        try
        {
            await _fieldRepo.DeleteAsync(fieldId, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<FormSubmissionDto>>> GetSubmissionsAsync(Guid formId, CancellationToken cancellationToken = default)
    {
        try
        {
            // ThenInclude loads each answer's Field so the mapper can fill FieldLabel. Results are
            // newest first by SubmittedAt.
            var submissions = await _submissionRepo.Query()
                .Include(s => s.Form)
                .Include(s => s.Patient)
                .Include(s => s.Answers)
                    .ThenInclude(a => a.Field)
                .Where(s => s.FormId == formId)
                .OrderByDescending(s => s.SubmittedAt)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<FormSubmissionDto>>.Success(submissions.Select(MapSubmissionToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<FormSubmissionDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FormSubmissionDto>> GetSubmissionByIdAsync(Guid submissionId, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _submissionRepo.Query()
                .Include(s => s.Form)
                .Include(s => s.Patient)
                .Include(s => s.Answers)
                    .ThenInclude(a => a.Field)
                .FirstOrDefaultAsync(s => s.Id == submissionId, cancellationToken);
            if (entity == null)
                return OperationResult<FormSubmissionDto>.Failure("Submission not found");
            return OperationResult<FormSubmissionDto>.Success(MapSubmissionToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<FormSubmissionDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Answers are stored as given: this method does not check that the form exists, that each
    /// FieldId belongs to it, or that required fields were answered.
    /// </summary>
    public async Task<OperationResult<FormSubmissionDto>> SubmitFormAsync(FormSubmissionCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // SubmittedAt takes the server's local time from DateTime.Now, not UTC.
            var submission = new FormSubmission
            {
                FormId = dto.FormId,
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                SubmittedByUserId = dto.SubmittedByUserId,
                SubmittedAt = DateTime.Now,
                Notes = dto.Notes?.Trim()
            };
            // The submission is added first so its Id can be set as SubmissionId on every answer.
            // The submission and each answer use separate AddAsync calls, and this method opens no
            // transaction around them.
            await _submissionRepo.AddAsync(submission, cancellationToken);

            // A null Answers list and an empty one both skip the loop, leaving a submission with
            // no answers.
            if (dto.Answers?.Any() == true)
            {
                foreach (var answerDto in dto.Answers)
                {
                    var answer = new FormAnswer
                    {
                        SubmissionId = submission.Id,
                        FieldId = answerDto.FieldId,
                        Value = answerDto.Value?.Trim()
                    };
                    await _answerRepo.AddAsync(answer, cancellationToken);
                }
            }

            // Re-reads the submission with form, patient and answers loaded so FormName,
            // PatientName and field labels are filled in the returned DTO.
            var created = await _submissionRepo.Query()
                .Include(s => s.Form)
                .Include(s => s.Patient)
                .Include(s => s.Answers)
                    .ThenInclude(a => a.Field)
                .FirstOrDefaultAsync(s => s.Id == submission.Id, cancellationToken);
            return OperationResult<FormSubmissionDto>.Success(MapSubmissionToDto(created!));
        }
        catch (Exception ex)
        {
            return OperationResult<FormSubmissionDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteSubmissionAsync(Guid submissionId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Like the other deletes, this passes the id straight to the repository and reports
            // any exception as a failure.
            await _submissionRepo.DeleteAsync(submissionId, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Field entries here omit FormId and ValidationRulesJson. Field order is whatever the query's
    /// ordered Include produced, and unloaded fields map to an empty list.
    /// </summary>
    private static CustomFormDto MapFormToDto(CustomForm f) => new()
    {
        Id = f.Id,
        Name = f.Name,
        Description = f.Description,
        FormType = f.FormType.ToString(),
        Specialty = f.Specialty,
        IsPublished = f.IsPublished,
        IsActive = f.IsActive,
        Version = f.Version,
        Fields = f.Fields?.Select(ff => new FormFieldDto
        {
            Id = ff.Id,
            FieldKey = ff.FieldKey,
            Label = ff.Label,
            FieldType = ff.FieldType.ToString(),
            IsRequired = ff.IsRequired,
            Placeholder = ff.Placeholder,
            DefaultValue = ff.DefaultValue,
            OptionsJson = ff.OptionsJson,
            SortOrder = ff.SortOrder,
            Section = ff.Section,
            HelpText = ff.HelpText
        }).ToList() ?? []
    };

    /// <summary>
    /// Used for single-field results and, unlike the nested mapping in MapFormToDto, copies FormId
    /// and ValidationRulesJson.
    /// </summary>
    private static FormFieldDto MapFieldToDto(FormField ff) => new()
    {
        Id = ff.Id,
        FormId = ff.FormId,
        FieldKey = ff.FieldKey,
        Label = ff.Label,
        FieldType = ff.FieldType.ToString(),
        IsRequired = ff.IsRequired,
        Placeholder = ff.Placeholder,
        DefaultValue = ff.DefaultValue,
        OptionsJson = ff.OptionsJson,
        ValidationRulesJson = ff.ValidationRulesJson,
        SortOrder = ff.SortOrder,
        Section = ff.Section,
        HelpText = ff.HelpText
    };

    /// <summary>
    /// FormName, PatientName and FieldLabel are null when the matching navigation was not loaded.
    /// Answers keep whatever order the query returned, because their Include has no OrderBy.
    /// </summary>
    private static FormSubmissionDto MapSubmissionToDto(FormSubmission s) => new()
    {
        Id = s.Id,
        FormId = s.FormId,
        FormName = s.Form?.Name,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name,
        SubmittedByUserId = s.SubmittedByUserId,
        SubmittedAt = s.SubmittedAt,
        Notes = s.Notes,
        Answers = s.Answers?.Select(a => new FormAnswerDto
        {
            Id = a.Id,
            FieldId = a.FieldId,
            FieldLabel = a.Field?.Label,
            Value = a.Value
        }).ToList() ?? []
    };
}
