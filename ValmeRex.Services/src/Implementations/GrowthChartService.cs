/*
 * Stores, updates, deletes and lists growth measurements for patients through repositories. When a
 * measurement is added, the patient is loaded to derive an age in months from the birth date, and
 * BMI is computed from weight and height. Updates recompute BMI only when both weight and height
 * are supplied. After add and update the row is read back with its Patient included, so the
 * returned DTO carries PatientName. The percentile fields are mapped to the DTO but are never set
 * by this class.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class GrowthChartService : IGrowthChartService
{
    private readonly IRepository<GrowthMeasurement> _measurementRepository;
    private readonly IRepository<Patient> _patientRepository;

    public GrowthChartService(IRepository<GrowthMeasurement> measurementRepository, IRepository<Patient> patientRepository)
    {
        _measurementRepository = measurementRepository;
        _patientRepository = patientRepository;
    }

    public async Task<OperationResult<IEnumerable<GrowthMeasurementDto>>> GetPatientMeasurementsAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Returns the patient's measurements oldest first; an unknown patient gives a
            // successful empty sequence rather than a not-found error.
            var measurements = await _measurementRepository.Query()
                .Include(m => m.Patient)
                .Where(m => m.PatientId == patientId)
                .OrderBy(m => m.MeasurementDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<GrowthMeasurementDto>>.Success(measurements.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<GrowthMeasurementDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<GrowthMeasurementDto>> GetMeasurementByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var measurement = await _measurementRepository.Query()
                .Include(m => m.Patient)
                .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);

            // Not-found cases here use AddNotFoundError, while a missing patient in
            // AddMeasurementAsync uses a plain Failure message.
            if (measurement == null)
            {
                var nfr = new OperationResult<GrowthMeasurementDto>();
                nfr.AddNotFoundError("GrowthMeasurement");
                return nfr;
            }

            return OperationResult<GrowthMeasurementDto>.Success(MapToDto(measurement));
        }
        catch (Exception ex)
        {
            return OperationResult<GrowthMeasurementDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<GrowthMeasurementDto>> AddMeasurementAsync(GrowthMeasurementCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var patient = await _patientRepository.GetByIdAsync(dto.PatientId, cancellationToken);
            if (patient == null)
                return OperationResult<GrowthMeasurementDto>.Failure("Patient not found");

            // Calculate age in months
            var age = DateTime.Now - patient.BirthDate;
            // Elapsed days divided by an average month of 30.44 days, truncated toward zero: 365
            // days gives 11.99, stored as 11.
            int ageMonths = (int)(age.TotalDays / 30.44);

            // Calculate BMI if height and weight are available
            double? bmi = null;
            // BMI is weight divided by height in metres squared, e.g. 20 kg at 110 cm gives 20 /
            // 1.21 ≈ 16.53; a zero or missing height leaves it null.
            if (dto.WeightKg.HasValue && dto.HeightCm.HasValue && dto.HeightCm.Value > 0)
            {
                var heightMeters = dto.HeightCm.Value / 100.0;
                bmi = dto.WeightKg.Value / (heightMeters * heightMeters);
            }

            var measurement = new GrowthMeasurement
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                MeasurementDate = DateTime.Now,
                AgeMonths = ageMonths,
                WeightKg = dto.WeightKg,
                HeightCm = dto.HeightCm,
                HeadCircumferenceCm = dto.HeadCircumferenceCm,
                Bmi = bmi,
                Notes = dto.Notes?.Trim(),
            };

            // The entity returned by AddAsync supplies the Id used for the reload below.
            var created = await _measurementRepository.AddAsync(measurement, cancellationToken);
            // Reload with patient navigation property
            var result = await _measurementRepository.Query()
                .Include(m => m.Patient)
                .FirstOrDefaultAsync(m => m.Id == created.Id, cancellationToken);
            // The null-forgiving operator assumes the reload finds the row just added.
            return OperationResult<GrowthMeasurementDto>.Success(MapToDto(result!));
        }
        catch (Exception ex)
        {
            return OperationResult<GrowthMeasurementDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<GrowthMeasurementDto>> UpdateMeasurementAsync(Guid id, GrowthMeasurementCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var measurement = await _measurementRepository.GetByIdAsync(id, cancellationToken);
            if (measurement == null)
            {
                var nfGmu = new OperationResult<GrowthMeasurementDto>();
                nfGmu.AddNotFoundError("GrowthMeasurement");
                return nfGmu;
            }

            // Null values in the DTO overwrite stored values, while AgeMonths, MeasurementDate and
            // ExaminationId keep their original values.
            measurement.WeightKg = dto.WeightKg;
            measurement.HeightCm = dto.HeightCm;
            measurement.HeadCircumferenceCm = dto.HeadCircumferenceCm;
            measurement.Notes = dto.Notes?.Trim();
            // ModifiedAt is in UTC, while MeasurementDate is set from local time when the
            // measurement is added.
            measurement.ModifiedAt = DateTime.UtcNow;

            // If weight or height is missing, the previously stored Bmi is kept even though the
            // fields it came from may have changed.
            if (dto.WeightKg.HasValue && dto.HeightCm.HasValue && dto.HeightCm.Value > 0)
            {
                var heightMeters = dto.HeightCm.Value / 100.0;
                measurement.Bmi = dto.WeightKg.Value / (heightMeters * heightMeters);
            }

            await _measurementRepository.UpdateAsync(measurement, cancellationToken);
            // Reload with patient navigation property
            var result = await _measurementRepository.Query()
                .Include(m => m.Patient)
                .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);
            return OperationResult<GrowthMeasurementDto>.Success(MapToDto(result!));
        }
        catch (Exception ex)
        {
            return OperationResult<GrowthMeasurementDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteMeasurementAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // The existence check comes first so that a missing id returns a not-found result
            // instead of relying on DeleteAsync's behaviour.
            var measurement = await _measurementRepository.GetByIdAsync(id, cancellationToken);
            if (measurement == null)
            {
                var nfd = new OperationResult();
                nfd.AddNotFoundError("GrowthMeasurement");
                return nfd;
            }

            await _measurementRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// PatientName is null when Patient was not loaded.
    /// </summary>
    private static GrowthMeasurementDto MapToDto(GrowthMeasurement m) => new()
    {
        Id = m.Id,
        PatientId = m.PatientId,
        PatientName = m.Patient?.Name,
        ExaminationId = m.ExaminationId,
        MeasurementDate = m.MeasurementDate,
        AgeMonths = m.AgeMonths,
        WeightKg = m.WeightKg,
        HeightCm = m.HeightCm,
        HeadCircumferenceCm = m.HeadCircumferenceCm,
        Bmi = m.Bmi,
        WeightPercentile = m.WeightPercentile,
        HeightPercentile = m.HeightPercentile,
        BmiPercentile = m.BmiPercentile,
        HeadCircumferencePercentile = m.HeadCircumferencePercentile,
        Notes = m.Notes,
    };
}
