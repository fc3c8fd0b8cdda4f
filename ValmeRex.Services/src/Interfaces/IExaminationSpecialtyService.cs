using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// This contract carries no RemoteService attribute. Neither member gives its CancellationToken a
/// default value, so every caller must pass one.
/// </summary>
public interface IExaminationSpecialtyService
{
    /// <summary>
    /// Read `dto`'s ExaminationValues and stage changes under the given parent. The
    /// caller is responsible for the enclosing unit-of-work (BeginTransaction +
    /// SaveChanges_SmartRetry). Must run inside an existing ValmeRexDbContext scope.
    /// </summary>
    Task StageValuesAsync(Guid examinationId, ExaminationCreateUpdateDto dto, CancellationToken cancellationToken);

    /// <summary>
    /// Batch-populate ExaminationValues on each DTO. Three queries total (one per
    /// specialty source) regardless of how many examinations the caller has.
    /// </summary>
    Task LoadValuesAsync(IReadOnlyCollection<ExaminationDto> examinations, CancellationToken cancellationToken);
}
