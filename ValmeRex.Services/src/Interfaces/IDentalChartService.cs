/*
 * Contract for a patient's dental chart, exposed remotely at Clinical access. It covers a chart
 * summary, per-tooth records, dental procedures and the billing of finished work. Procedures are
 * linked to an examination in one batch call. BillCompletedWorkAsync takes an optional examination
 * id and returns a Guid in its result. Every call returns an OperationResult.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IDentalChartService
{
    // Chart
    Task<OperationResult<DentalChartSummaryDto>> GetChartSummaryAsync(Guid patientId, CancellationToken ct = default);

    // Tooth records
    Task<OperationResult<IEnumerable<ToothRecordDto>>> GetToothRecordsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ToothRecordDto>> GetToothRecordAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ToothRecordDto>> CreateOrUpdateToothRecordAsync(ToothRecordCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteToothRecordAsync(Guid id, CancellationToken ct = default);

    // Procedures
    Task<OperationResult<DentalProcedureDto>> CreateProcedureAsync(DentalProcedureCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// The new status is a DentalProcedureStatus from the data models, which is why
    /// ValmeRex.Data.Models is imported here.
    /// </summary>
    Task<OperationResult<DentalProcedureDto>> UpdateProcedureStatusAsync(Guid id, DentalProcedureStatus status, CancellationToken ct = default);
    Task<OperationResult> DeleteProcedureAsync(Guid id, CancellationToken ct = default);

    // Linking procedures to examinations
    Task<OperationResult> LinkProceduresToExaminationAsync(Guid examinationId, IReadOnlyList<Guid> procedureIds, CancellationToken ct = default);

    // Query procedures by patient
    Task<OperationResult<IEnumerable<DentalProcedureDto>>> GetProceduresByPatientAsync(Guid patientId, CancellationToken ct = default);

    // Bill completed dental procedures
    Task<OperationResult<Guid>> BillCompletedWorkAsync(Guid patientId, Guid? examinationId = null, CancellationToken ct = default);
}
