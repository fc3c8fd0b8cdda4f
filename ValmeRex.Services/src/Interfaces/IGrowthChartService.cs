using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Tracks a patient's growth/vital-sign measurements over time. Proxyable.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IGrowthChartService
{
    /// <summary>
    /// Returns all measurements for a patient, newest first.
    /// </summary>
    Task<OperationResult<IEnumerable<GrowthMeasurementDto>>> GetPatientMeasurementsAsync(
        Guid patientId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns one measurement by id. "NotFound" when it does not exist.
    /// </summary>
    Task<OperationResult<GrowthMeasurementDto>> GetMeasurementByIdAsync(
        Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records a new measurement. MeasuredAt defaults to now when zero.
    ///
    /// Examples:
    ///   dto.PatientId = patientGuid;
    ///   dto.HeightCm = 120;
    ///   dto.WeightKg = 22.5m;
    ///   dto.HeadCircumferenceCm = 50;
    /// </summary>
    Task<OperationResult<GrowthMeasurementDto>> AddMeasurementAsync(
        GrowthMeasurementCreateDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces an existing measurement. MeasuredAt defaults to now when zero.
    /// </summary>
    Task<OperationResult<GrowthMeasurementDto>> UpdateMeasurementAsync(
        Guid id, GrowthMeasurementCreateDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes a measurement.
    /// </summary>
    Task<OperationResult> DeleteMeasurementAsync(
        Guid id, CancellationToken cancellationToken = default);
}
