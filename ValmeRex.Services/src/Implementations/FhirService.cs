/*
 * Builds a FHIR bundle for one patient from the clinic database and records each export as a log
 * row, then lets callers list those logs and fetch a stored bundle's JSON. ExportPatientAsync
 * loads the patient, their examinations and their allergies without tracking, and hands them to
 * FhirBundleBuilder. It then saves a FhirExportLog holding the resulting JSON. The other two
 * methods only read those log rows. Every method turns any exception into a failed OperationResult
 * carrying the exception message instead of throwing.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class FhirService : IFhirService
{
    private readonly ClinicDbContext _context;

    public FhirService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<FhirExportLogDto>> ExportPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted patients count as absent, so they get the same not-found result as an
            // unknown id.
            var patient = await _context.Set<Patient>()
                .Include(p => p.Gender)
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == patientId && !p.IsDeleted, ct);

            if (patient is null)
            {
                var r = new OperationResult<FhirExportLogDto>(); r.AddNotFoundError("Patient"); return r;
            }

            // Examinations are tied to the patient only through their booking, so an examination
            // with no booking is left out. Split query sends a separate SQL query per included
            // collection instead of one joined query whose rows would multiply across diagnoses,
            // ICD codes and prescriptions. Prescriptions are included twice because each
            // ThenInclude path loads one navigation: first Medication, then MedicationUsage.
            var visits = await _context.Set<Examination>()
                .AsNoTracking()
                .AsSplitQuery()
                .Where(e => !e.IsDeleted && e.Booking != null && e.Booking.PatientId == patientId)
                .Include(e => e.Diagnoses).ThenInclude(d => d.Diagnosis)
                .Include(e => e.IcdCodes).ThenInclude(c => c.IcdCode)
                .Include(e => e.Prescriptions).ThenInclude(p => p.Medication)
                .Include(e => e.Prescriptions).ThenInclude(p => p.MedicationUsage)
                .ToListAsync(ct);

            var allergies = await _context.Set<PatientAllergy>()
                .AsNoTracking()
                .Include(a => a.Allergen)
                .Where(a => a.PatientId == patientId && !a.IsDeleted)
                .ToListAsync(ct);

            // DateTime.UtcNow is read separately for the bundle and for ExportedAt, so the two
            // timestamps can differ slightly.
            var log = new FhirExportLog
            {
                ResourceType    = "Bundle",
                ResourceId      = patientId,
                FhirResourceId  = $"Patient/{patient.Id}",
                Status          = FhirExportStatus.Completed.ToString(),
                FhirJson        = FhirBundleBuilder.Build(patient, visits, allergies, DateTime.UtcNow),
                ExportedAt      = DateTime.UtcNow
            };

            _context.Set<FhirExportLog>().Add(log);
            await _context.SaveChangesAsync(ct);

            // Built from the entity after SaveChangesAsync so that Id holds whatever key the save
            // assigned.
            return OperationResult<FhirExportLogDto>.Success(new FhirExportLogDto
            {
                Id = log.Id,
                ResourceType = log.ResourceType,
                ResourceId = log.ResourceId,
                FhirResourceId = log.FhirResourceId,
                Status = log.Status,
                ExportedAt = log.ExportedAt
            });
        }
        catch (Exception ex)
        {
            // This also catches cancellation, so a cancelled token yields a failure result rather
            // than an OperationCanceledException reaching the caller.
            return OperationResult<FhirExportLogDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<FhirExportLogDto>>> GetExportLogsAsync(CancellationToken ct = default)
    {
        try
        {
            // Newest export comes first. Projecting into the DTO means only the listed columns are
            // read and no entities are tracked.
            var items = await _context.Set<FhirExportLog>()
                .Where(l => !l.IsDeleted)
                .OrderByDescending(l => l.ExportedAt)
                .Select(l => new FhirExportLogDto
                {
                    Id = l.Id,
                    ResourceType = l.ResourceType.ToString(),
                    ResourceId = l.ResourceId,
                    FhirResourceId = l.FhirResourceId,
                    Status = l.Status.ToString(),
                    ExportedAt = l.ExportedAt,
                    ErrorMessage = l.ErrorMessage,
                    DestinationEndpoint = l.DestinationEndpoint
                })
                .ToListAsync(ct);

            return OperationResult<IEnumerable<FhirExportLogDto>>.Success(items);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<FhirExportLogDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<string>> GetExportJsonAsync(Guid logId, CancellationToken ct = default)
    {
        try
        {
            // Only the FhirJson column is selected, so the stored bundle is read without loading
            // the rest of the row.
            var json = await _context.Set<FhirExportLog>()
                .Where(l => l.Id == logId && !l.IsDeleted)
                .Select(l => l.FhirJson)
                .FirstOrDefaultAsync(ct);

            // A missing log, a soft-deleted one and one whose JSON is null or empty all produce
            // the same not-found result.
            if (string.IsNullOrEmpty(json))
            {
                var r = new OperationResult<string>(); r.AddNotFoundError("FhirExportLog"); return r;
            }

            return OperationResult<string>.Success(json);
        }
        catch (Exception ex)
        {
            return OperationResult<string>.Failure(ex.Message);
        }
    }
}
