/*
 * Manages patient-submitted online booking requests and the single clinic-wide booking
 * configuration through two generic repositories. A request enters as Pending through
 * SubmitRequestAsync; only Pending requests can be confirmed or rejected, while cancellation is
 * refused only for Rejected or Cancelled requests, and each of these transitions stamps
 * ProcessedAt with the local clock. The list, lookup, submit and confirm paths load the request
 * together with its patient, preferred employee and medical service, so the mapped DTO can carry
 * their names. Configuration is whichever row the query finds first: GetConfigAsync creates and
 * saves a disabled default when there is none, and UpdateConfigAsync adds or updates depending on
 * whether a row was found. Each public method catches exceptions and reports them as a failed
 * OperationResult carrying the exception message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class OnlineBookingService : IOnlineBookingService
{
    private readonly IRepository<OnlineBookingRequest> _requestRepo;
    private readonly IRepository<OnlineBookingConfig> _configRepo;
    private readonly ClinicDbContext _context;

    public OnlineBookingService(
        IRepository<OnlineBookingRequest> requestRepo,
        IRepository<OnlineBookingConfig> configRepo,
        ClinicDbContext context)
    {
        _requestRepo = requestRepo;
        _configRepo = configRepo;
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<OnlineBookingRequestDto>>> GetRequestsAsync(
        string? status, CancellationToken cancellationToken = default)
    {
        try
        {
            // Eager-loads the three navigations so MapRequestToDto can fill the employee and
            // service names; AsQueryable widens the Include result to a plain IQueryable so the
            // filtered query can be assigned back to the same variable.
            var query = _requestRepo.Query()
                .Include(r => r.Patient)
                .Include(r => r.PreferredEmployee)
                .Include(r => r.MedicalService)
                .AsQueryable();

            // A blank or unparseable status skips the filter and returns every request instead of
            // failing; the parse is case-sensitive, so "Confirmed" filters while "confirmed"
            // returns every request.
            if (!string.IsNullOrWhiteSpace(status) &&
                Enum.TryParse<OnlineBookingStatus>(status, out var s))
            {
                query = query.Where(r => r.Status == s);
            }

            // The query runs here, newest submissions first.
            var items = await query.OrderByDescending(r => r.SubmittedAt).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<OnlineBookingRequestDto>>.Success(items.Select(MapRequestToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<OnlineBookingRequestDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlineBookingRequestDto>> GetRequestByIdAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _requestRepo.Query()
                .Include(r => r.Patient)
                .Include(r => r.PreferredEmployee)
                .Include(r => r.MedicalService)
                .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);

            // A missing id is reported as a failure result with a fixed message, not as an
            // exception.
            if (entity == null)
                return OperationResult<OnlineBookingRequestDto>.Failure("Request not found");

            return OperationResult<OnlineBookingRequestDto>.Success(MapRequestToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlineBookingRequestDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlineBookingRequestDto>> SubmitRequestAsync(
        OnlineBookingRequestCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // New requests are not linked to a patient record and always start Pending whatever
            // the caller sends; PatientName is trimmed unconditionally, so a null name throws and
            // comes back as a failure, while optional text fields are trimmed only when present.
            var entity = new OnlineBookingRequest
            {
                PatientId = null,
                PreferredEmployeeId = dto.PreferredEmployeeId,
                MedicalServiceId = dto.MedicalServiceId,
                PatientName = dto.PatientName.Trim(),
                PatientPhone = dto.PatientPhone?.Trim(),
                PatientEmail = dto.PatientEmail?.Trim(),
                PreferredDate = dto.PreferredDate,
                PreferredTime = dto.PreferredTime,
                Reason = dto.Reason?.Trim(),
                Notes = dto.Notes?.Trim(),
                Status = OnlineBookingStatus.Pending,
                SubmittedAt = DateTime.Now
            };

            // The request is re-read by the Id set on the entity so its navigation properties are
            // populated for the DTO; if that read finds nothing, MapRequestToDto throws and the
            // catch turns this into a failure result.
            await _requestRepo.AddAsync(entity, cancellationToken);
            var created = await _requestRepo.Query()
                .Include(r => r.Patient)
                .Include(r => r.PreferredEmployee)
                .Include(r => r.MedicalService)
                .FirstOrDefaultAsync(r => r.Id == entity.Id, cancellationToken);

            return OperationResult<OnlineBookingRequestDto>.Success(MapRequestToDto(created!));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlineBookingRequestDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlineBookingRequestDto>> ConfirmRequestAsync(
        Guid id, Guid bookingId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Loaded without Include because only status fields change here; the full reload
            // follows the save.
            var entity = await _requestRepo.Query().FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<OnlineBookingRequestDto>.Failure("Request not found");

            // Confirming an already confirmed, rejected or cancelled request fails with no change
            // to the row.
            if (entity.Status != OnlineBookingStatus.Pending)
                return OperationResult<OnlineBookingRequestDto>.Failure("Only pending requests can be confirmed");

            entity.Status = OnlineBookingStatus.Confirmed;
            // The booking id is stored as given; no lookup of that booking happens here.
            entity.ConfirmedBookingId = bookingId;
            entity.ProcessedAt = DateTime.Now;

            await _requestRepo.UpdateAsync(entity, cancellationToken);

            // Reloaded with its navigations so the returned DTO has employee and service names,
            // unlike the rejection path.
            var updated = await _requestRepo.Query()
                .Include(r => r.Patient)
                .Include(r => r.PreferredEmployee)
                .Include(r => r.MedicalService)
                .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);

            return OperationResult<OnlineBookingRequestDto>.Success(MapRequestToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlineBookingRequestDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlineBookingRequestDto>> RejectRequestAsync(
        Guid id, string reason, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _requestRepo.Query().FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
            if (entity == null)
                return OperationResult<OnlineBookingRequestDto>.Failure("Request not found");

            if (entity.Status != OnlineBookingStatus.Pending)
                return OperationResult<OnlineBookingRequestDto>.Failure("Only pending requests can be rejected");

            // A null reason makes Trim throw, and the request is then reported as a failure with
            // its state unchanged.
            entity.Status = OnlineBookingStatus.Rejected;
            entity.RejectionReason = reason.Trim();
            entity.ProcessedAt = DateTime.Now;

            await _requestRepo.UpdateAsync(entity, cancellationToken);
            // Maps the entity loaded without Include, so employee and service names in the result
            // are filled only if those entities were already loaded into the context.
            return OperationResult<OnlineBookingRequestDto>.Success(MapRequestToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlineBookingRequestDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> CancelRequestAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _requestRepo.Query().FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
            if (entity == null) return OperationResult.Failure("Request not found");

            // Confirmed requests can still be cancelled; their ConfirmedBookingId is left in
            // place.
            if (entity.Status == OnlineBookingStatus.Rejected || entity.Status == OnlineBookingStatus.Cancelled)
                return OperationResult.Failure("Request cannot be cancelled in current state");

            entity.Status = OnlineBookingStatus.Cancelled;
            entity.ProcessedAt = DateTime.Now;

            await _requestRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlineBookingConfigDto>> GetConfigAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Configuration is treated as a single row: the first one found, with no ordering
            // applied.
            var config = await _configRepo.Query().FirstOrDefaultAsync(cancellationToken);
            if (config == null)
            {
                // The default is disabled, allows booking 30 days ahead with at least 24 hours'
                // notice, and requires approval; it is saved so later reads and UpdateConfigAsync
                // find this same row.
                config = new OnlineBookingConfig
                {
                    IsEnabled = false,
                    MaxDaysInAdvance = 30,
                    MinHoursInAdvance = 24,
                    RequireApproval = true
                };
                await _configRepo.AddAsync(config, cancellationToken);
            }

            return OperationResult<OnlineBookingConfigDto>.Success(MapConfigToDto(config));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlineBookingConfigDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlineBookingConfigDto>> UpdateConfigAsync(
        OnlineBookingConfigDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var config = await _configRepo.Query().FirstOrDefaultAsync(cancellationToken);
            // Recorded before the null is replaced, so the save below can choose between add and
            // update.
            var isNew = config == null;
            if (config == null) config = new OnlineBookingConfig();

            // Every setting is overwritten from the DTO, and the DTO's Id is ignored; the day and
            // hour limits are copied without range checks.
            config.IsEnabled = dto.IsEnabled;
            config.MaxDaysInAdvance = dto.MaxDaysInAdvance;
            config.MinHoursInAdvance = dto.MinHoursInAdvance;
            config.RequireApproval = dto.RequireApproval;
            config.AllowNewPatients = dto.AllowNewPatients;
            config.ShowDoctorSelection = dto.ShowDoctorSelection;
            config.ShowServiceSelection = dto.ShowServiceSelection;
            config.WelcomeMessage = dto.WelcomeMessage?.Trim();
            config.ConfirmationMessage = dto.ConfirmationMessage?.Trim();
            // The JSON fields are stored as trimmed text and are not parsed here, so their content
            // is not validated.
            config.AllowedServicesJson = dto.AllowedServicesJson?.Trim();
            config.BlockedTimeSlotsJson = dto.BlockedTimeSlotsJson?.Trim();

            if (isNew) await _configRepo.AddAsync(config, cancellationToken);
            else await _configRepo.UpdateAsync(config, cancellationToken);

            return OperationResult<OnlineBookingConfigDto>.Success(MapConfigToDto(config));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlineBookingConfigDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Status is returned as the enum member name; the employee and service names are null when
    /// those navigations were not loaded.
    /// </summary>
    private static OnlineBookingRequestDto MapRequestToDto(OnlineBookingRequest r) => new OnlineBookingRequestDto
    {
        Id = r.Id,
        PatientId = r.PatientId,
        PatientName = r.PatientName,
        PatientPhone = r.PatientPhone,
        PatientEmail = r.PatientEmail,
        PreferredEmployeeId = r.PreferredEmployeeId,
        PreferredEmployeeName = r.PreferredEmployee?.Name,
        MedicalServiceId = r.MedicalServiceId,
        ServiceName = r.MedicalService?.Name,
        PreferredDate = r.PreferredDate,
        PreferredTime = r.PreferredTime,
        Reason = r.Reason,
        Status = r.Status.ToString(),
        ConfirmedBookingId = r.ConfirmedBookingId,
        RejectionReason = r.RejectionReason,
        Notes = r.Notes,
        SubmittedAt = r.SubmittedAt,
        ProcessedAt = r.ProcessedAt
    };

    private static OnlineBookingConfigDto MapConfigToDto(OnlineBookingConfig c) => new OnlineBookingConfigDto
    {
        Id = c.Id,
        IsEnabled = c.IsEnabled,
        MaxDaysInAdvance = c.MaxDaysInAdvance,
        MinHoursInAdvance = c.MinHoursInAdvance,
        RequireApproval = c.RequireApproval,
        AllowNewPatients = c.AllowNewPatients,
        ShowDoctorSelection = c.ShowDoctorSelection,
        ShowServiceSelection = c.ShowServiceSelection,
        WelcomeMessage = c.WelcomeMessage,
        ConfirmationMessage = c.ConfirmationMessage,
        AllowedServicesJson = c.AllowedServicesJson,
        BlockedTimeSlotsJson = c.BlockedTimeSlotsJson
    };
}
