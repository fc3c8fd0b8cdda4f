/*
 * Manages recurring appointment series: it lists them by patient or by active status, reads,
 * creates and edits one, and switches its status between Active, Paused and Cancelled. Each public
 * method reads through the repository's Query(), turns entities into DTOs with MapToDto and
 * returns an OperationResult. Any exception becomes a failure that carries the exception message.
 * Create, update, pause and resume write through the repository, then read the row again to build
 * the returned DTO, so callers get the state as stored.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    public class RecurringAppointmentService : IRecurringAppointmentService
    {
        private readonly IRepository<RecurringAppointment> _repository;
        private readonly ClinicDbContext _context;

        public RecurringAppointmentService(IRepository<RecurringAppointment> repository, ClinicDbContext context)
        {
            _repository = repository;
            _context = context;
        }

        public async Task<OperationResult<IEnumerable<RecurringAppointmentDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Newest series first. There is no Include here, so the name fields in the DTOs
                // depend on whatever Query() itself loads.
                var items = await _repository.Query()
                    .Where(r => r.PatientId == patientId)
                    .OrderByDescending(r => r.StartDate)
                    .ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<RecurringAppointmentDto>>.Success(items.Select(MapToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<RecurringAppointmentDto>>.Failure(ex.Message); }
        }

        public async Task<OperationResult<IEnumerable<RecurringAppointmentDto>>> GetActiveAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Patient is included so that PatientName can be filled. Employee and
                // MedicalService are not included, so their names may come back null. The list is
                // ordered from the earliest start date.
                var items = await _repository.Query()
                    .Include(r => r.Patient)
                    .Where(r => r.Status == RecurringAppointmentStatus.Active)
                    .OrderBy(r => r.StartDate)
                    .ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<RecurringAppointmentDto>>.Success(items.Select(MapToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<RecurringAppointmentDto>>.Failure(ex.Message); }
        }

        public async Task<OperationResult<RecurringAppointmentDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var r = await _repository.Query().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
                // A missing id gives a failure result, not an exception.
                return r is null ? OperationResult<RecurringAppointmentDto>.Failure("Recurring appointment not found") : OperationResult<RecurringAppointmentDto>.Success(MapToDto(r));
            }
            catch (Exception ex) { return OperationResult<RecurringAppointmentDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<RecurringAppointmentDto>> CreateAsync(RecurringAppointmentCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Enum.TryParse is case-sensitive here, so "weekly" or a null pattern falls back
                // to Weekly. A numeric string such as "2" also parses, to the enum value with that
                // number. Status always starts as Active, and OccurrencesGenerated is left at the
                // entity's default.
                var entity = new RecurringAppointment
                {
                    PatientId = dto.PatientId,
                    EmployeeId = dto.EmployeeId,
                    MedicalServiceId = dto.MedicalServiceId,
                    Title = dto.Title?.Trim(),
                    Pattern = Enum.TryParse<RecurrencePattern>(dto.Pattern, out var p) ? p : RecurrencePattern.Weekly,
                    IntervalValue = dto.IntervalValue,
                    PreferredDayOfWeek = dto.PreferredDayOfWeek.HasValue ? (DayOfWeek?)dto.PreferredDayOfWeek.Value : null,
                    PreferredTime = dto.PreferredTime,
                    StartDate = dto.StartDate,
                    EndDate = dto.EndDate,
                    MaxOccurrences = dto.MaxOccurrences,
                    Status = RecurringAppointmentStatus.Active,
                    Notes = dto.Notes?.Trim()
                };
                // The entity is fetched again by its Id after the add. If that read found nothing,
                // MapToDto would dereference null and the catch would return a failure.
                await _repository.AddAsync(entity, cancellationToken);
                return OperationResult<RecurringAppointmentDto>.Success(MapToDto(await _repository.Query().FirstOrDefaultAsync(r => r.Id == entity.Id, cancellationToken)!));
            }
            catch (Exception ex) { return OperationResult<RecurringAppointmentDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<RecurringAppointmentDto>> UpdateAsync(Guid id, RecurringAppointmentCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // PatientId, StartDate, Status and OccurrencesGenerated are never changed by an
                // update. Only the fields assigned below are overwritten.
                var entity = await _repository.Query().FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
                if (entity is null) return OperationResult<RecurringAppointmentDto>.Failure("Recurring appointment not found");
                entity.EmployeeId = dto.EmployeeId;
                entity.MedicalServiceId = dto.MedicalServiceId;
                entity.Title = dto.Title?.Trim();
                // Unlike CreateAsync, a pattern that can't be parsed keeps the stored one instead
                // of resetting it to Weekly.
                entity.Pattern = Enum.TryParse<RecurrencePattern>(dto.Pattern, out var p) ? p : entity.Pattern;
                entity.IntervalValue = dto.IntervalValue;
                // A null day in the DTO clears the stored preference. A value is cast straight to
                // DayOfWeek, where 0 is Sunday and 1 is Monday.
                entity.PreferredDayOfWeek = dto.PreferredDayOfWeek.HasValue ? (DayOfWeek?)dto.PreferredDayOfWeek.Value : null;
                entity.PreferredTime = dto.PreferredTime;
                entity.EndDate = dto.EndDate;
                entity.MaxOccurrences = dto.MaxOccurrences;
                entity.Notes = dto.Notes?.Trim();
                await _repository.UpdateAsync(entity, cancellationToken);
                // This re-reads the row just as CreateAsync does, so the result reflects what was
                // saved.
                return OperationResult<RecurringAppointmentDto>.Success(MapToDto((await _repository.Query().FirstOrDefaultAsync(r => r.Id == id, cancellationToken))!));
            }
            catch (Exception ex) { return OperationResult<RecurringAppointmentDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<RecurringAppointmentDto>> PauseAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // The current status is not checked, so a Cancelled series can also be set to
                // Paused. The not-found message is shorter than the one GetByIdAsync returns.
                var r = await _repository.Query().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
                if (r is null) return OperationResult<RecurringAppointmentDto>.Failure("Not found");
                r.Status = RecurringAppointmentStatus.Paused;
                await _repository.UpdateAsync(r, cancellationToken);
                // The result comes from a second lookup through GetByIdAsync, not from the tracked
                // entity.
                return await GetByIdAsync(id, cancellationToken);
            }
            catch (Exception ex) { return OperationResult<RecurringAppointmentDto>.Failure(ex.Message); }
        }

        public async Task<OperationResult<RecurringAppointmentDto>> ResumeAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // This sets Active from any prior status, Cancelled included, so it can revive a
                // cancelled series.
                var r = await _repository.Query().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
                if (r is null) return OperationResult<RecurringAppointmentDto>.Failure("Not found");
                r.Status = RecurringAppointmentStatus.Active;
                await _repository.UpdateAsync(r, cancellationToken);
                return await GetByIdAsync(id, cancellationToken);
            }
            catch (Exception ex) { return OperationResult<RecurringAppointmentDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Cancelling only changes the status. The row stays, so GetByPatientAsync still returns
        /// it, and ResumeAsync can make it Active again. No DTO is returned, only success or
        /// failure.
        /// </summary>
        public async Task<OperationResult> CancelAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var r = await _repository.Query().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
                if (r is null) return OperationResult.Failure("Not found");
                r.Status = RecurringAppointmentStatus.Cancelled;
                await _repository.UpdateAsync(r, cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <summary>
        /// Name fields are null whenever the navigation was not loaded by the query. Pattern and
        /// Status become their enum member names through ToString. The day of week turns back into
        /// an int using the same numbering as the input, so Sunday is 0.
        /// </summary>
        private static RecurringAppointmentDto MapToDto(RecurringAppointment r) => new()
        {
            Id = r.Id,
            PatientId = r.PatientId,
            PatientName = r.Patient?.Name,
            EmployeeId = r.EmployeeId,
            EmployeeName = r.Employee?.Name,
            MedicalServiceId = r.MedicalServiceId,
            ServiceName = r.MedicalService?.Name,
            Title = r.Title,
            Pattern = r.Pattern.ToString(),
            IntervalValue = r.IntervalValue,
            PreferredDayOfWeek = r.PreferredDayOfWeek.HasValue ? (int?)r.PreferredDayOfWeek.Value : null,
            PreferredTime = r.PreferredTime,
            StartDate = r.StartDate,
            EndDate = r.EndDate,
            MaxOccurrences = r.MaxOccurrences,
            OccurrencesGenerated = r.OccurrencesGenerated,
            Status = r.Status.ToString(),
            Notes = r.Notes
        };
    }
}
