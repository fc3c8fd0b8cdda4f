/*
 * Declares the contract for examination records. They can be listed by patient, by date range or
 * through a filter DTO, fetched singly, and created, updated, upserted or deleted. Create, update
 * and upsert share ExaminationCreateUpdateDto and return an ExaminationDto.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IExaminationService
{
    Task<OperationResult<IEnumerable<ExaminationDto>>> GetExaminationsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The range is given as a start and an end DateTime, apart from the filter-based listing below
    /// it.
    /// </summary>
    Task<OperationResult<IEnumerable<ExaminationDto>>> GetExaminationsByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    /// <summary>Returns a page of examinations filtered by employee / specialty / date range.</summary>
    Task<OperationResult<IEnumerable<ExaminationDto>>> GetAllVisitsAsync(ExaminationFilterDto filter, CancellationToken cancellationToken = default);
    Task<OperationResult<ExaminationDto>> GetExaminationByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ExaminationDto>> CreateExaminationAsync(ExaminationCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ExaminationDto>> UpdateExaminationAsync(ExaminationCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Upsert sits beside the separate create and update calls and takes the same DTO they do.
    /// </summary>
    Task<OperationResult<ExaminationDto>> UpsertAsync(ExaminationCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteExaminationAsync(Guid id, CancellationToken cancellationToken = default);
}
