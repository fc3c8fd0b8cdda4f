/*
 * Manages care plans, their activities and reusable plan templates, turning repository entities
 * into DTOs for callers. Every public method catches any exception and returns
 * OperationResult.Failure with the exception message, so callers inspect the result instead of
 * handling throws. Plan and activity writes go through the repositories and then read the row back
 * with selected navigations before mapping. Template writes map the entity they already hold. The
 * three private static mappers turn enums into their names and read navigations through
 * null-conditionals, so unloaded relations become null names instead of errors.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations
{
    public class CarePlanService : ICarePlanService
    {
        private readonly IRepository<CarePlan> _planRepo;
        private readonly IRepository<CarePlanActivity> _activityRepo;
        private readonly IRepository<CarePlanTemplate> _templateRepo;
        private readonly ClinicDbContext _context;

        public CarePlanService(
            IRepository<CarePlan> planRepo,
            IRepository<CarePlanActivity> activityRepo,
            IRepository<CarePlanTemplate> templateRepo,
            ClinicDbContext context)
        {
            _planRepo = planRepo;
            _activityRepo = activityRepo;
            _templateRepo = templateRepo;
            _context = context;
        }

        /// <summary>
        /// Returns every plan for the patient, newest StartDate first, with all four navigations
        /// loaded. A patient with no plans gives Success with an empty sequence, not a Failure.
        /// </summary>
        public async Task<OperationResult<IEnumerable<CarePlanDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
        {
            try
            {
                var plans = await _planRepo.Query()
                    .Include(p => p.Patient)
                    .Include(p => p.Template)
                    .Include(p => p.AssignedByEmployee)
                    .Include(p => p.Activities)
                    .Where(p => p.PatientId == patientId)
                    .OrderByDescending(p => p.StartDate)
                    .ToListAsync(cancellationToken);
                // The Select is deferred, so MapToDto runs only when the caller enumerates the
                // result. Because plans is already a materialized list, that needs no further
                // database access.
                return OperationResult<IEnumerable<CarePlanDto>>.Success(plans.Select(MapToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<CarePlanDto>>.Failure(ex.Message); }
        }

        public async Task<OperationResult<CarePlanDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // Patient, Template, AssignedByEmployee and Activities are included. MapToDto reads
                // Patient, Template and AssignedByEmployee through ?., so their name fields map to
                // whatever those navigations hold without throwing.
                var plan = await _planRepo.Query()
                    .Include(p => p.Patient)
                    .Include(p => p.Template)
                    .Include(p => p.AssignedByEmployee)
                    .Include(p => p.Activities)
                    .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
                // A missing id is reported as a Failure with a fixed message, never as Success
                // with a null value.
                if (plan == null) return OperationResult<CarePlanDto>.Failure("Care plan not found");
                return OperationResult<CarePlanDto>.Success(MapToDto(plan));
            }
            catch (Exception ex) { return OperationResult<CarePlanDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Creates a plan that always starts as Active, whatever the caller intends. Title must be
        /// non-null: Trim on null throws a NullReferenceException, which the catch turns into a
        /// Failure. The optional text fields go through ?.Trim(), so null stays null and "  x  "
        /// becomes "x".
        /// </summary>
        public async Task<OperationResult<CarePlanDto>> CreateAsync(CarePlanCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = new CarePlan
                {
                    PatientId = dto.PatientId,
                    TemplateId = dto.TemplateId,
                    AssignedByEmployeeId = dto.AssignedByEmployeeId,
                    Title = dto.Title.Trim(),
                    Description = dto.Description?.Trim(),
                    Goals = dto.Goals?.Trim(),
                    StartDate = dto.StartDate,
                    EndDate = dto.EndDate,
                    Status = CarePlanStatus.Active,
                    Notes = dto.Notes?.Trim()
                };
                await _planRepo.AddAsync(entity, cancellationToken);
                // The plan is read back by the Id held on entity after AddAsync. Only Activities
                // is included, so the patient, template and assigner names are filled only if
                // those navigations are already loaded. If the row is not found, MapToDto
                // dereferences null and the catch returns a Failure.
                var created = await _planRepo.Query().Include(p => p.Activities).FirstOrDefaultAsync(p => p.Id == entity.Id, cancellationToken);
                return OperationResult<CarePlanDto>.Success(MapToDto(created!));
            }
            catch (Exception ex) { return OperationResult<CarePlanDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Overwrites only the text fields and the dates. PatientId, TemplateId,
        /// AssignedByEmployeeId and Status stay as stored, and the matching dto fields are not
        /// applied. Status changes go through UpdateStatusAsync. Title has the same non-null
        /// requirement as in CreateAsync.
        /// </summary>
        public async Task<OperationResult<CarePlanDto>> UpdateAsync(Guid id, CarePlanCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var plan = await _planRepo.Query().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
                if (plan == null) return OperationResult<CarePlanDto>.Failure("Care plan not found");
                plan.Title = dto.Title.Trim();
                plan.Description = dto.Description?.Trim();
                plan.Goals = dto.Goals?.Trim();
                plan.StartDate = dto.StartDate;
                plan.EndDate = dto.EndDate;
                plan.Notes = dto.Notes?.Trim();
                await _planRepo.UpdateAsync(plan, cancellationToken);
                // Read back with only Activities included, for the same reason as in CreateAsync,
                // so the name fields depend on what is already loaded.
                var updated = await _planRepo.Query().Include(p => p.Activities).FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
                return OperationResult<CarePlanDto>.Success(MapToDto(updated!));
            }
            catch (Exception ex) { return OperationResult<CarePlanDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<CarePlanDto>> UpdateStatusAsync(Guid id, string status, CancellationToken cancellationToken = default)
        {
            try
            {
                var plan = await _planRepo.Query().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
                if (plan == null) return OperationResult<CarePlanDto>.Failure("Care plan not found");
                // The generic Enum.TryParse without an ignoreCase flag is case-sensitive, so
                // "Active" parses but "active" does not. A numeric string such as "2" parses even
                // if no member has that value. An unparsable string keeps the current status, and
                // the plan is still saved and returned as Success.
                plan.Status = Enum.TryParse<CarePlanStatus>(status, out var s) ? s : plan.Status;
                await _planRepo.UpdateAsync(plan, cancellationToken);
                var updated = await _planRepo.Query().Include(p => p.Activities).FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
                return OperationResult<CarePlanDto>.Success(MapToDto(updated!));
            }
            catch (Exception ex) { return OperationResult<CarePlanDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// There is no existence check before deleting, unlike the update methods. Any call where
        /// the repository's DeleteAsync does not throw is reported as Success.
        /// </summary>
        public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try { await _planRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <summary>
        /// Adds one activity to the plan named by dto.CarePlanId. New activities always start as
        /// Pending.
        /// </summary>
        public async Task<OperationResult<CarePlanActivityDto>> AddActivityAsync(CarePlanActivityCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = new CarePlanActivity
                {
                    CarePlanId = dto.CarePlanId,
                    ActivityType = Enum.TryParse<CarePlanActivityType>(dto.ActivityType, out var t) ? t : CarePlanActivityType.Task,
                    Title = dto.Title.Trim(),
                    Description = dto.Description?.Trim(),
                    ScheduledDate = dto.ScheduledDate,
                    Status = CarePlanActivityStatus.Pending,
                    AssignedToEmployeeId = dto.AssignedToEmployeeId,
                    SortOrder = dto.SortOrder,
                    Notes = dto.Notes?.Trim()
                };
                await _activityRepo.AddAsync(entity, cancellationToken);
                // Read back with AssignedToEmployee included so that MapActivityToDto can fill
                // AssignedToName.
                var created = await _activityRepo.Query().Include(a => a.AssignedToEmployee).FirstOrDefaultAsync(a => a.Id == entity.Id, cancellationToken);
                return OperationResult<CarePlanActivityDto>.Success(MapActivityToDto(created!));
            }
            catch (Exception ex) { return OperationResult<CarePlanActivityDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Changes the text, the schedule, the assignee and the sort order. ActivityType, Status,
        /// CompletedDate and CarePlanId stay as stored, so an activity cannot be moved to another
        /// plan here.
        /// </summary>
        public async Task<OperationResult<CarePlanActivityDto>> UpdateActivityAsync(Guid activityId, CarePlanActivityCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var activity = await _activityRepo.Query().FirstOrDefaultAsync(a => a.Id == activityId, cancellationToken);
                if (activity == null) return OperationResult<CarePlanActivityDto>.Failure("Activity not found");
                activity.Title = dto.Title.Trim();
                activity.Description = dto.Description?.Trim();
                activity.ScheduledDate = dto.ScheduledDate;
                activity.AssignedToEmployeeId = dto.AssignedToEmployeeId;
                activity.SortOrder = dto.SortOrder;
                activity.Notes = dto.Notes?.Trim();
                await _activityRepo.UpdateAsync(activity, cancellationToken);
                var updated = await _activityRepo.Query().Include(a => a.AssignedToEmployee).FirstOrDefaultAsync(a => a.Id == activityId, cancellationToken);
                return OperationResult<CarePlanActivityDto>.Success(MapActivityToDto(updated!));
            }
            catch (Exception ex) { return OperationResult<CarePlanActivityDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<CarePlanActivityDto>> CompleteActivityAsync(Guid activityId, CancellationToken cancellationToken = default)
        {
            try
            {
                var activity = await _activityRepo.Query().FirstOrDefaultAsync(a => a.Id == activityId, cancellationToken);
                if (activity == null) return OperationResult<CarePlanActivityDto>.Failure("Activity not found");
                // There is no check of the current status. Completing an already completed
                // activity succeeds and replaces CompletedDate with the new time.
                activity.Status = CarePlanActivityStatus.Completed;
                // DateTime.Now records local server time, not UTC.
                activity.CompletedDate = DateTime.Now;
                await _activityRepo.UpdateAsync(activity, cancellationToken);
                var updated = await _activityRepo.Query().Include(a => a.AssignedToEmployee).FirstOrDefaultAsync(a => a.Id == activityId, cancellationToken);
                return OperationResult<CarePlanActivityDto>.Success(MapActivityToDto(updated!));
            }
            catch (Exception ex) { return OperationResult<CarePlanActivityDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult> DeleteActivityAsync(Guid activityId, CancellationToken cancellationToken = default)
        {
            // Like DeleteAsync, this does no lookup first. Success means only that the repository
            // call did not throw.
            try { await _activityRepo.DeleteAsync(activityId, cancellationToken); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        public async Task<OperationResult<IEnumerable<CarePlanTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Returns all templates sorted by Name, inactive ones included, since there is no
                // filter on IsActive.
                var templates = await _templateRepo.Query().OrderBy(t => t.Name).ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<CarePlanTemplateDto>>.Success(templates.Select(MapTemplateToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<CarePlanTemplateDto>>.Failure(ex.Message); }
        }

        /// <summary>
        /// The dto's Id is ignored on create. The three JSON fields and Conditions are stored
        /// exactly as given, without parsing or trimming, while Name must be non-null for Trim.
        /// </summary>
        public async Task<OperationResult<CarePlanTemplateDto>> CreateTemplateAsync(CarePlanTemplateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = new CarePlanTemplate
                {
                    Name = dto.Name.Trim(),
                    Specialty = dto.Specialty?.Trim(),
                    Description = dto.Description?.Trim(),
                    Conditions = dto.Conditions,
                    DurationDays = dto.DurationDays,
                    IsActive = dto.IsActive,
                    TasksJson = dto.TasksJson,
                    MedicationsJson = dto.MedicationsJson,
                    FollowUpScheduleJson = dto.FollowUpScheduleJson
                };
                // The DTO is built from the entity that AddAsync returns, with no second query,
                // because templates have no navigations to load.
                var created = await _templateRepo.AddAsync(entity, cancellationToken);
                return OperationResult<CarePlanTemplateDto>.Success(MapTemplateToDto(created));
            }
            catch (Exception ex) { return OperationResult<CarePlanTemplateDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<CarePlanTemplateDto>> UpdateTemplateAsync(CarePlanTemplateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // The template to change is located by dto.Id. An unknown id gives a Failure and
                // saves nothing.
                var entity = await _templateRepo.Query().FirstOrDefaultAsync(t => t.Id == dto.Id, cancellationToken);
                if (entity == null) return OperationResult<CarePlanTemplateDto>.Failure("Template not found");
                entity.Name = dto.Name.Trim();
                entity.Specialty = dto.Specialty?.Trim();
                entity.Description = dto.Description?.Trim();
                entity.Conditions = dto.Conditions;
                entity.DurationDays = dto.DurationDays;
                entity.IsActive = dto.IsActive;
                entity.TasksJson = dto.TasksJson;
                entity.MedicationsJson = dto.MedicationsJson;
                entity.FollowUpScheduleJson = dto.FollowUpScheduleJson;
                await _templateRepo.UpdateAsync(entity, cancellationToken);
                // Mapped from the same tracked instance that was just saved, with no read-back.
                return OperationResult<CarePlanTemplateDto>.Success(MapTemplateToDto(entity));
            }
            catch (Exception ex) { return OperationResult<CarePlanTemplateDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try { await _templateRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <summary>
        /// Status becomes the enum name through ToString. An undefined numeric value shows as its
        /// number, for example "7". A null Activities collection maps to an empty list. Activities
        /// keep the collection's order and are not sorted by SortOrder.
        /// </summary>
        private static CarePlanDto MapToDto(CarePlan p) => new()
        {
            Id = p.Id,
            PatientId = p.PatientId,
            PatientName = p.Patient?.Name,
            TemplateId = p.TemplateId,
            TemplateName = p.Template?.Name,
            AssignedByEmployeeId = p.AssignedByEmployeeId,
            AssignedByName = p.AssignedByEmployee?.Name,
            Title = p.Title,
            Description = p.Description,
            Goals = p.Goals,
            StartDate = p.StartDate,
            EndDate = p.EndDate,
            Status = p.Status.ToString(),
            Notes = p.Notes,
            Activities = p.Activities?.Select(MapActivityToDto).ToList() ?? new()
        };

        /// <summary>
        /// ActivityType and Status are rendered as names. AssignedToName is null both when no
        /// employee is assigned and when AssignedToEmployee was not loaded.
        /// </summary>
        private static CarePlanActivityDto MapActivityToDto(CarePlanActivity a) => new()
        {
            Id = a.Id,
            CarePlanId = a.CarePlanId,
            ActivityType = a.ActivityType.ToString(),
            Title = a.Title,
            Description = a.Description,
            ScheduledDate = a.ScheduledDate,
            CompletedDate = a.CompletedDate,
            Status = a.Status.ToString(),
            AssignedToEmployeeId = a.AssignedToEmployeeId,
            AssignedToName = a.AssignedToEmployee?.Name,
            SortOrder = a.SortOrder,
            Notes = a.Notes
        };

        /// <summary>
        /// A field-for-field copy. The JSON strings pass through unparsed, so callers receive
        /// exactly what was stored.
        /// </summary>
        private static CarePlanTemplateDto MapTemplateToDto(CarePlanTemplate t) => new()
        {
            Id = t.Id,
            Name = t.Name,
            Specialty = t.Specialty,
            Description = t.Description,
            Conditions = t.Conditions,
            DurationDays = t.DurationDays,
            IsActive = t.IsActive,
            TasksJson = t.TasksJson,
            MedicationsJson = t.MedicationsJson,
            FollowUpScheduleJson = t.FollowUpScheduleJson
        };
    }
}
