/*
 * Wraps a repository of incident reports in a service that returns OperationResult values instead
 * of throwing. Each public method reads or changes data through the repository and converts
 * entities with MapIncidentToDto. Any exception becomes a failure result that keeps only the
 * exception message. The list and single-item reads load related employees and patients so the
 * mapped DTO can carry names. Creation fills in defaults for date, type, severity and status,
 * while an update overwrites a fixed set of fields on the stored entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Incident reports are read, created, updated and deleted through the repository. Errors are
/// returned as failure results carrying the exception message.
/// </summary>
public class IncidentReportService : IIncidentReportService
{
    /// <summary>
    /// This is the service's only state, and every method uses it.
    /// </summary>
    private readonly IRepository<IncidentReport> _repository;

    public IncidentReportService(IRepository<IncidentReport> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<IncidentReportDto>>> GetIncidentsAsync(
        DateTime? from, DateTime? to, CancellationToken cancellationToken = default)
    {
        try
        {
            // The Includes load the reporter and patient in the same query so MapIncidentToDto can
            // fill ReportedByName and PatientName. AsQueryable turns the include chain into a
            // plain IQueryable, so the Where results below can be assigned back to query.
            var query = _repository.Query()
                .Include(i => i.ReportedByEmployee)
                .Include(i => i.Patient)
                .AsQueryable();

            // Both bounds are optional. With neither set, every incident is returned.
            if (from.HasValue) query = query.Where(i => i.IncidentDate >= from.Value);
            // The upper bound is widened with DateRanges.EndOfDay, so a to value at midnight still
            // includes incidents later that day. The lower bound is compared as given.
            if (to.HasValue) query = query.Where(i => i.IncidentDate <= DateRanges.EndOfDay(to.Value));

            // The filters and the newest-first ordering run in the database before ToListAsync
            // brings the rows into memory.
            var incidents = await query
                .OrderByDescending(i => i.IncidentDate)
                .ToListAsync(cancellationToken);

            // Select is lazy, so mapping happens when the caller enumerates the result, over the
            // list that is already loaded.
            return OperationResult<IEnumerable<IncidentReportDto>>.Success(incidents.Select(MapIncidentToDto));
        }
        catch (Exception ex)
        {
            // Every exception, including an OperationCanceledException from the token, is turned
            // into a failure that carries only its message.
            return OperationResult<IEnumerable<IncidentReportDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IncidentReportDto>> GetIncidentByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var incident = await _repository.Query()
                .Include(x => x.ReportedByEmployee)
                .Include(x => x.InvestigatedByEmployee)
                .Include(x => x.Patient)
                .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
            
            // A missing id does not throw; it returns an empty result with a not-found error
            // naming the entity type.
            if (incident == null)
            {
                var notFound = new OperationResult<IncidentReportDto>();
                notFound.AddNotFoundError("IncidentReport");
                return notFound;
            }

            return OperationResult<IncidentReportDto>.Success(MapIncidentToDto(incident));
        }
        catch (Exception ex)
        {
            return OperationResult<IncidentReportDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IncidentReportDto>> CreateIncidentAsync(IncidentReportDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // An IncidentDate equal to default(DateTime) becomes the current UTC time.
            // Enum.TryParse is case-sensitive here, so a type string that matches no member name
            // exactly falls back to Other. A new report always starts as Open, whatever status the
            // DTO carries.
            var entity = new IncidentReport
            {
                IncidentNumber = dto.IncidentNumber,
                Description = dto.Description,
                IncidentDate = dto.IncidentDate == default ? DateTime.UtcNow : dto.IncidentDate,
                Location = dto.Location,
                ReportedByEmployeeId = dto.ReportedByEmployeeId,
                PatientId = dto.PatientId,
                IncidentType = Enum.TryParse<IncidentType>(dto.IncidentType, out var type) ? type : IncidentType.Other,
                Severity = Enum.TryParse<IncidentSeverity>(dto.Severity.ToString(), out var sev) ? sev : IncidentSeverity.Low,
                ImmediateActions = dto.ImmediateActions,
                Status = IncidentReportStatus.Open
            };

            // The DTO is built from the entity that AddAsync returns, and no navigations are
            // loaded here. The result's ReportedByName and PatientName therefore depend on what
            // the repository fills in.
            var created = await _repository.AddAsync(entity, cancellationToken);
            return OperationResult<IncidentReportDto>.Success(MapIncidentToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<IncidentReportDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IncidentReportDto>> UpdateIncidentAsync(Guid id, IncidentReportDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // GetByIdAsync is called without Includes, so the names in the DTO returned below
            // depend on what the repository loads.
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<IncidentReportDto>();
                notFound.AddNotFoundError("IncidentReport");
                return notFound;
            }

            // An update never changes the number, date, type, location owner, patient or reporter.
            // Only the fields assigned below are touched.
            entity.Description = dto.Description;
            entity.Location = dto.Location;
            // If status or severity fails to parse, the stored value is kept.
            entity.Status = Enum.TryParse<IncidentReportStatus>(dto.Status.ToString(), out var status) ? status : entity.Status;
            entity.Severity = Enum.TryParse<IncidentSeverity>(dto.Severity.ToString(), out var sev) ? sev : entity.Severity;
            entity.RootCause = dto.RootCause;
            entity.CorrectiveActions = dto.CorrectiveActions;
            entity.Notes = dto.Notes;
            // ModifiedAt is set on every successful update, even when the DTO repeats the stored
            // values.
            entity.ModifiedAt = DateTime.UtcNow;

            // The entity is saved before it is mapped, so a failed save returns a failure instead
            // of a DTO showing values that were never stored.
            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<IncidentReportDto>.Success(MapIncidentToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<IncidentReportDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteIncidentAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Existence is not checked here. What happens for an unknown id depends on the
            // repository's DeleteAsync.
            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Both reads and writes use this mapper. The null-conditional accesses give null names when a
    /// navigation is not loaded or no patient is linked. IncidentType is turned into its enum name,
    /// and Severity and Status are copied unchanged.
    /// </summary>
    private static IncidentReportDto MapIncidentToDto(IncidentReport i)
    {
        return new IncidentReportDto
        {
            Id = i.Id,
            IncidentNumber = i.IncidentNumber,
            Description = i.Description,
            IncidentDate = i.IncidentDate,
            Location = i.Location,
            IncidentType = i.IncidentType.ToString(),
            Severity = i.Severity,
            Status = i.Status,
            PatientId = i.PatientId,
            PatientName = i.Patient?.Name,
            ReportedByEmployeeId = i.ReportedByEmployeeId,
            ReportedByName = i.ReportedByEmployee?.Name,
            ImmediateActions = i.ImmediateActions,
            RootCause = i.RootCause,
            CorrectiveActions = i.CorrectiveActions,
            Notes = i.Notes
        };
    }
}
