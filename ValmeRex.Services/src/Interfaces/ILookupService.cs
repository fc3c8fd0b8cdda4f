/*
 * Read-only contract for reference lists: genders, blood types, chronic conditions, diagnoses,
 * medication usages and types, and medical investigations, each returned as a DTO collection.
 * Diagnoses and investigations can also be filtered by a search term, and investigations can be
 * fetched by a set of ids. Results are plain collections rather than OperationResult, so callers
 * get no success status to check.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;

public interface ILookupService
{
    Task<IEnumerable<GenderDto>> GetGendersAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<BloodTypeDto>> GetBloodTypesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<ChronicDto>> GetChronicsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<DiagnosisDto>> GetDiagnosesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<DiagnosisDto>> SearchDiagnosesAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<IEnumerable<MedicationUsageDto>> GetMedicationUsagesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<MedicationTypeDto>> GetMedicationTypesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<MedicalInvestigationDto>> GetMedicalInvestigationsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<MedicalInvestigationDto>> SearchMedicalInvestigationsAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<IEnumerable<MedicalInvestigationDto>> GetMedicalInvestigationsByIdsAsync(IReadOnlyCollection<Guid> ids, CancellationToken cancellationToken = default);
}
