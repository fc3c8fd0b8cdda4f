/*
 * Manages treatment series for patients: listing, lookup, create, update, delete, and counting
 * completed sessions until a series reaches its target. Data flows through the series repository,
 * and the patient repository is consulted only to confirm that a patient exists before creation.
 * Create, update and increment save first, then reload the series with GetSeriesWithBookingsAsync
 * and map that reloaded instance with MapToDto. Exceptions turn into failed OperationResults
 * carrying the message, and missing records into not-found errors.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class TreatmentSeriesService : ITreatmentSeriesService
{
    private readonly ITreatmentSeriesRepository _repository;
    private readonly IPatientRepository _patientRepository;

    public TreatmentSeriesService(
        ITreatmentSeriesRepository repository,
        IPatientRepository patientRepository)
    {
        _repository = repository;
        _patientRepository = patientRepository;
    }

    public async Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetActiveSeriesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Which series count as active is decided by the repository query; this method only
            // maps the results.
            var series = await _repository.GetActiveSeriesAsync(cancellationToken);
            return OperationResult<IEnumerable<TreatmentSeriesDto>>.Success(series.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<TreatmentSeriesDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var series = await _repository.GetSeriesByPatientAsync(patientId, cancellationToken);
            return OperationResult<IEnumerable<TreatmentSeriesDto>>.Success(series.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<TreatmentSeriesDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentSeriesDto>> GetSeriesByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Lookup by id uses the with-bookings query, the same one the write methods use to
            // build their responses, so reads and writes return the same shape.
            var series = await _repository.GetSeriesWithBookingsAsync(id, cancellationToken);
            if (series == null)
            {
                var result = new OperationResult<TreatmentSeriesDto>();
                result.AddNotFoundError("TreatmentSeries");
                return result;
            }
            return OperationResult<TreatmentSeriesDto>.Success(MapToDto(series));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentSeriesDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentSeriesDto>> CreateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The patient must exist before the series is added; a missing patient gives a
            // not-found error naming Patient, and nothing is written.
            if (!await _patientRepository.ExistsAsync(dto.PatientId, cancellationToken))
            {
                var result = new OperationResult<TreatmentSeriesDto>();
                result.AddNotFoundError("Patient");
                return result;
            }

            // Status arrives as an int and is cast straight to TreatmentSeriesStatus; MapToDto
            // converts it back to an int plus its name.
            var entity = new TreatmentSeries
            {
                PatientId = dto.PatientId,
                Name = dto.Name,
                TotalSessions = dto.TotalSessions,
                CompletedSessions = 0, // New series always starts at 0
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                FrequencyJson = dto.FrequencyJson,
                Status = (TreatmentSeriesStatus)dto.Status,
                Notes = dto.Notes
            };

            var created = await _repository.AddAsync(entity, cancellationToken);
            // The new row is read back by its Id rather than mapped from created; the
            // null-forgiving operator assumes the series just added is found.
            var withBookings = await _repository.GetSeriesWithBookingsAsync(created.Id, cancellationToken);

            return OperationResult<TreatmentSeriesDto>.Success(MapToDto(withBookings!));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentSeriesDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentSeriesDto>> UpdateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The id travels inside the shared create/update DTO, so a missing one is rejected
            // with a plain failure before any lookup.
            if (!dto.Id.HasValue)
            {
                return OperationResult<TreatmentSeriesDto>.Failure("Series ID is required for update.");
            }

            var entity = await _repository.GetByIdAsync(dto.Id.Value, cancellationToken);
            
            if (entity == null)
            {
                var result = new OperationResult<TreatmentSeriesDto>();
                result.AddNotFoundError("TreatmentSeries");
                return result;
            }

            // Update fields
            entity.Name = dto.Name;
            entity.TotalSessions = dto.TotalSessions;
            entity.StartDate = dto.StartDate;
            entity.EndDate = dto.EndDate;
            entity.FrequencyJson = dto.FrequencyJson;
            entity.Status = (TreatmentSeriesStatus)dto.Status;
            entity.Notes = dto.Notes;

            // PatientId and CompletedSessions are not taken from the DTO, so this method neither
            // moves a series to another patient nor changes its count; in this class only
            // IncrementCompletedSessionAsync changes the count.
            await _repository.UpdateAsync(entity, cancellationToken);
            
            var updated = await _repository.GetSeriesWithBookingsAsync(dto.Id.Value, cancellationToken);
            return OperationResult<TreatmentSeriesDto>.Success(MapToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentSeriesDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteSeriesAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Existence is checked first, so an unknown id yields a not-found error instead of
            // depending on how DeleteAsync handles it.
            if (!await _repository.ExistsAsync(id, cancellationToken))
            {
                var result = new OperationResult();
                result.AddNotFoundError("TreatmentSeries");
                return result;
            }

            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<TreatmentSeriesDto>> IncrementCompletedSessionAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var result = new OperationResult<TreatmentSeriesDto>();
                result.AddNotFoundError("TreatmentSeries");
                return result;
            }

            // The count grows by one on each call, with no upper bound.
            entity.CompletedSessions++;
            
            // Auto-complete series if target reached
            if (entity.CompletedSessions >= entity.TotalSessions)
            {
                // Completion is checked on every increment with >=. With TotalSessions 10, the
                // call that takes the count from 9 to 10 sets Completed and sets EndDate to
                // today's local date; with TotalSessions 0, the first call does. A further call on
                // a finished series raises the count to 11 and stamps EndDate again.
                entity.Status = TreatmentSeriesStatus.Completed;
                entity.EndDate = DateTime.Today;
            }

            await _repository.UpdateAsync(entity, cancellationToken);
            
            var updated = await _repository.GetSeriesWithBookingsAsync(id, cancellationToken);
            return OperationResult<TreatmentSeriesDto>.Success(MapToDto(updated!));
        }
        catch (Exception ex)
        {
            return OperationResult<TreatmentSeriesDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// PatientName is null unless the Patient navigation was loaded on the instance passed in;
    /// bookings are not copied to the DTO, and the status is exposed both as its int value and as
    /// its enum name.
    /// </summary>
    private static TreatmentSeriesDto MapToDto(TreatmentSeries series)
    {
        return new TreatmentSeriesDto
        {
            Id = series.Id,
            PatientId = series.PatientId,
            PatientName = series.Patient?.Name,
            Name = series.Name,
            TotalSessions = series.TotalSessions,
            CompletedSessions = series.CompletedSessions,
            StartDate = series.StartDate,
            EndDate = series.EndDate,
            FrequencyJson = series.FrequencyJson,
            Status = (int)series.Status,
            StatusName = series.Status.ToString(),
            Notes = series.Notes
        };
    }
}
