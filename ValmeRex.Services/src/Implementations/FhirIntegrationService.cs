/*
 * Builds a JSON representation of a patient, an examination or a minimal stub for other resource
 * types, and records each export attempt as a FhirExportLog. ExportResourceAsync chooses a builder
 * by the request's resource type. The builders read entities straight from the clinic DbContext,
 * while logs are written and read only through the log repository. No HTTP request is made: an
 * export that gets past payload building is logged as Completed with status 200, and an exception
 * is logged as Failed. RetryExportAsync later turns such a Failed log into Completed in place, and
 * GetExportLogsAsync lists recent logs.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using System.Text.Json;

namespace ValmeRex.Services.Implementations;

public class FhirIntegrationService : IFhirIntegrationService
{
    private readonly IRepository<FhirExportLog> _logRepo;
    private readonly ClinicDbContext _context;

    public FhirIntegrationService(IRepository<FhirExportLog> logRepo, ClinicDbContext context)
    {
        _logRepo = logRepo;
        _context = context;
    }

    public async Task<OperationResult<FhirExportLogDto>> ExportResourceAsync(FhirExportRequestDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Enum.TryParse without an ignoreCase argument is case-sensitive, so the stored
            // ResourceType can be Other even when the switch below matches the same text
            // case-insensitively.
            var resourceType = Enum.TryParse<FhirResourceType>(dto.ResourceType, out var rt) ? rt.ToString() : FhirResourceType.Other.ToString();
            var log = new FhirExportLog
            {
                ResourceType = resourceType,
                ResourceId = dto.ResourceId,
                DestinationEndpoint = dto.DestinationEndpoint?.Trim(),
                Status = FhirExportStatus.Pending.ToString(),
                ExportedAt = DateTime.Now,
            };

            // Build basic FHIR resource representation
            string payload;
            // A null ResourceType throws here, which lands in the catch block and is logged as a
            // Failed export.
            switch (dto.ResourceType.ToLower())
            {
                case "patient":
                    payload = await BuildPatientResource(dto.ResourceId, cancellationToken);
                    break;
                case "encounter":
                    payload = await BuildEncounterResource(dto.ResourceId, cancellationToken);
                    break;
                default:
                    // Other types get only a type and id, e.g. "Observation" with id X gives
                    // {"resourceType":"Observation","id":"X"}.
                    payload = $"{{\"resourceType\":\"{dto.ResourceType}\",\"id\":\"{dto.ResourceId}\"}}";
                    break;
            }

            log.RequestPayload = payload;

            // Simulate FHIR server push
            if (string.IsNullOrEmpty(dto.DestinationEndpoint))
            {
                // Without a destination the built payload is echoed back as the response payload.
                log.Status = FhirExportStatus.Completed.ToString();
                log.HttpStatusCode = 200;
                log.ResponsePayload = payload;
            }
            else
            {
                // With a destination a fresh GUID is recorded as FhirResourceId and
                // ResponsePayload stays unset.
                log.Status = FhirExportStatus.Completed.ToString();
                log.HttpStatusCode = 200;
                log.FhirResourceId = Guid.NewGuid().ToString();
            }

            await _logRepo.AddAsync(log, cancellationToken);
            return OperationResult<FhirExportLogDto>.Success(MapLogToDto(log));
        }
        catch (Exception ex)
        {
            // The failure log carries only type, id, status, time and the exception message;
            // endpoint and request payload are not recorded, and an exception from this AddAsync
            // propagates to the caller.
            var log = new FhirExportLog
            {
                ResourceType = Enum.TryParse<FhirResourceType>(dto.ResourceType, out var rt) ? rt.ToString() : FhirResourceType.Other.ToString(),
                ResourceId = dto.ResourceId,
                Status = FhirExportStatus.Failed.ToString(),
                ExportedAt = DateTime.Now,
                ErrorMessage = ex.Message,
            };
            await _logRepo.AddAsync(log, cancellationToken);
            return OperationResult<FhirExportLogDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<FhirExportLogDto>>> GetExportLogsAsync(string? resourceType = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _logRepo.Query().AsQueryable();

            // The filter applies only when the text parses as a FhirResourceType; an unparseable
            // filter returns logs of every type.
            if (!string.IsNullOrWhiteSpace(resourceType) && Enum.TryParse<FhirResourceType>(resourceType, out var parsedResourceType))
                query = query.Where(l => l.ResourceType == parsedResourceType.ToString());

            // At most the 200 newest logs are returned, newest first.
            var logs = await query.OrderByDescending(l => l.ExportedAt).Take(200).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<FhirExportLogDto>>.Success(logs.Select(MapLogToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<FhirExportLogDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<FhirExportLogDto>> RetryExportAsync(Guid logId, CancellationToken cancellationToken = default)
    {
        try
        {
            var original = await _logRepo.Query().FirstOrDefaultAsync(l => l.Id == logId, cancellationToken);
            if (original == null)
                return OperationResult<FhirExportLogDto>.Failure("Export log not found");

            // Pending and Completed logs are rejected, so a log can be retried only while it is
            // Failed.
            if (original.Status != FhirExportStatus.Failed.ToString())
                return OperationResult<FhirExportLogDto>.Failure("Only failed exports can be retried");

            // The log is updated in place instead of creating a new entry, so RetryCount records
            // how many retries it has had.
            original.RetryCount++;
            original.Status = FhirExportStatus.Completed.ToString();
            original.HttpStatusCode = 200;
            original.ErrorMessage = null;
            // A previously assigned FhirResourceId is kept, and a new GUID is set only if none
            // exists.
            original.FhirResourceId ??= Guid.NewGuid().ToString();
            await _logRepo.UpdateAsync(original, cancellationToken);

            return OperationResult<FhirExportLogDto>.Success(MapLogToDto(original));
        }
        catch (Exception ex)
        {
            return OperationResult<FhirExportLogDto>.Failure(ex.Message);
        }
    }

    private async Task<string> BuildPatientResource(Guid resourceId, CancellationToken ct)
    {
        var patient = await _context.Patients.Include(p => p.Gender).FirstOrDefaultAsync(p => p.Id == resourceId, ct);
        // A missing patient yields "{}", and ExportResourceAsync still logs that export as
        // Completed.
        if (patient == null) return "{}";

        // Both family and given names come from the single Name field, and gender is null when the
        // patient has no Gender row.
        var resource = new
        {
            resourceType = "Patient",
            id = patient.Id,
            name = new[] { new { family = patient.Name, given = new[] { patient.Name } } },
            birthDate = patient.BirthDate.ToString("yyyy-MM-dd"),
            gender = patient.Gender?.Name.ToLower(),
        };
        return JsonSerializer.Serialize(resource);
    }

    private async Task<string> BuildEncounterResource(Guid resourceId, CancellationToken ct)
    {
        // Booking is included because the encounter's subject reference is built from the
        // booking's PatientId.
        var exam = await _context.Examinations.Include(e => e.Booking).FirstOrDefaultAsync(e => e.Id == resourceId, ct);
        if (exam == null) return "{}";

        // If the examination has no booking, the subject reference becomes just "Patient/".
        var resource = new
        {
            resourceType = "Encounter",
            id = exam.Id,
            status = "finished",
            @class = new { code = "AMB" },
            subject = new { reference = $"Patient/{exam.Booking?.PatientId}" },
            period = new { start = exam.Date.ToString("yyyy-MM-ddTHH:mm:ss") },
        };
        return JsonSerializer.Serialize(resource);
    }

    /// <summary>
    /// ResourceType and Status are already stored as strings, so ToString passes them through
    /// unchanged.
    /// </summary>
    private static FhirExportLogDto MapLogToDto(FhirExportLog l) => new()
    {
        Id = l.Id,
        ResourceType = l.ResourceType.ToString(),
        ResourceId = l.ResourceId,
        FhirResourceId = l.FhirResourceId,
        Status = l.Status.ToString(),
        HttpStatusCode = l.HttpStatusCode,
        ExportedAt = l.ExportedAt,
        ErrorMessage = l.ErrorMessage,
        RetryCount = l.RetryCount,
    };
}
