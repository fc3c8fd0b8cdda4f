using System.CodeDom.Compiler;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Remote implementation of the <see cref="IDentalChartService"/> contract. Each method passes its arguments by name to <see cref="RemoteServiceInvoker"/> and returns the typed result.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDentalChartService : IDentalChartService
{
    private const string Service = "DentalChartService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteDentalChartService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <inheritdoc />
    public Task<OperationResult<DentalChartSummaryDto>> GetChartSummaryAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DentalChartSummaryDto>(Service, "GetChartSummaryAsync", new Dictionary<string, object?>()
        {
            ["patientId"] = patientId
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<ToothRecordDto>>> GetToothRecordsAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ToothRecordDto>>(Service, "GetToothRecordsAsync", new Dictionary<string, object?>()
        {
            ["patientId"] = patientId
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<ToothRecordDto>> GetToothRecordAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ToothRecordDto>(Service, "GetToothRecordAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<ToothRecordDto>> CreateOrUpdateToothRecordAsync(ToothRecordCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ToothRecordDto>(Service, "CreateOrUpdateToothRecordAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteToothRecordAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteToothRecordAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DentalProcedureDto>> CreateProcedureAsync(DentalProcedureCreateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DentalProcedureDto>(Service, "CreateProcedureAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DentalProcedureDto>> UpdateProcedureStatusAsync(Guid id, DentalProcedureStatus status, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DentalProcedureDto>(Service, "UpdateProcedureStatusAsync", new Dictionary<string, object?>()
        {
            ["id"] = id,
            ["status"] = status
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteProcedureAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteProcedureAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> LinkProceduresToExaminationAsync(Guid examinationId, IReadOnlyList<Guid> procedureIds, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "LinkProceduresToExaminationAsync", new Dictionary<string, object?>()
        {
            ["examinationId"] = examinationId,
            ["procedureIds"] = procedureIds
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<DentalProcedureDto>>> GetProceduresByPatientAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DentalProcedureDto>>(Service, "GetProceduresByPatientAsync", new Dictionary<string, object?>()
        {
            ["patientId"] = patientId
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<Guid>> BillCompletedWorkAsync(Guid patientId, Guid? examinationId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<Guid>(Service, "BillCompletedWorkAsync", new Dictionary<string, object?>()
        {
            ["patientId"] = patientId,
            ["examinationId"] = examinationId
        }, ct);
    }
}
