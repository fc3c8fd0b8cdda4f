/*
 * Supplies report branding and template access for offline use. The branding service returns a
 * fixed DTO without reading any settings or profile. The template service wraps a
 * ReportTemplateService built from the same context and definition lists. It passes all four read
 * calls straight to that reader. Every write call becomes a failed result carrying one shared
 * message rather than an exception, and seeding completes without doing anything.
 */
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Definitions;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using FastReport;

namespace ValmeRex.Reporting.Implementations;

/// <summary>
/// Only the clinic name and two display flags are set here; every other DTO property keeps whatever
/// default ReportBrandingDto gives it.
/// </summary>
public sealed class OfflineReportBrandingService : IReportBrandingService
{
    public Task<ReportBrandingDto> GetBrandingAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(new ReportBrandingDto
        {
            ClinicName = "ValmeRex",
            ShowPatientAge = true,
            ShowDoctorSignature = true
        });
}

public sealed class OfflineReportTemplateService(
    ValmeRex.Data.DbContext.ServerDbContext context,
    IEnumerable<IReportDefinition> definitions,
    IEnumerable<IParametricReportDefinition> parametricDefinitions) : IReportTemplateService
{
    /// <summary>
    /// Shared by all six write methods below, so changing it changes the message every rejected
    /// write returns.
    /// </summary>
    private const string ReadOnlyError = "Report templates are server-authoritative and can only be edited online.";
    /// <summary>
    /// Created once per instance from the constructor arguments, so reads use the same database
    /// context and definition lists this service was given.
    /// </summary>
    private readonly ReportTemplateService _reader = new(context, definitions, parametricDefinitions);

    public Task<OperationResult<IReadOnlyList<ReportTemplateDto>>> GetAllAsync(CancellationToken cancellationToken = default)
        => _reader.GetAllAsync(cancellationToken);

    public Task<OperationResult<ReportTemplateDetailDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => _reader.GetByIdAsync(id, cancellationToken);

    public Task<OperationResult<ReportTemplateDetailDto>> GetDefaultByTypeAsync(string reportType, CancellationToken cancellationToken = default)
        => _reader.GetDefaultByTypeAsync(reportType, cancellationToken);

    public Task<OperationResult<IReadOnlyList<ReportTypeSummaryDto>>> GetReportTypeSummariesAsync(CancellationToken cancellationToken = default)
        => _reader.GetReportTypeSummariesAsync(cancellationToken);

    public Task<OperationResult<ReportTemplateDetailDto>> UpdateAsync(Guid id, ReportTemplateUpdateDto dto, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<ReportTemplateDetailDto>.Failure(ReadOnlyError));

    public Task<OperationResult> SetDefaultAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));

    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));

    /// <summary>
    /// Returns an already completed task, so awaiting it succeeds and no template is written.
    /// </summary>
    public Task SeedSystemTemplatesAsync(CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task<OperationResult<string>> SaveFrxAsync(Guid templateId, string frxContent, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<string>.Failure(ReadOnlyError));

    public Task<OperationResult<Guid>> GetOrCreateEditableTemplateIdAsync(string reportType, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult<Guid>.Failure(ReadOnlyError));

    public Task<OperationResult> RestoreFactoryDefaultAsync(string reportType, CancellationToken cancellationToken = default)
        => Task.FromResult(OperationResult.Failure(ReadOnlyError));
}
