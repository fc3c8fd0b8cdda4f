/*
 * Stores and reads three kinds of record through injected repositories: social determinant
 * definitions, patient screenings, and referrals tied to a patient and optionally a screening.
 * Each public method builds or loads an entity, calls the repository, and maps the result back to
 * a DTO through one of three private static mappers. Each public method turns any exception thrown
 * in its try block into a failed OperationResult that carries only the exception message.
 * Screening and referral queries eagerly load related people so the mappers can fill in display
 * names.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class SdohService : ISdohService
{
    /// <summary>
    /// Each repository serves one entity type, and the instance holds no other state.
    /// </summary>
    private readonly IRepository<SocialDeterminant> _detRepo;
    private readonly IRepository<SdohScreening> _screenRepo;
    private readonly IRepository<SdohReferral> _refRepo;

    public SdohService(IRepository<SocialDeterminant> detRepo, IRepository<SdohScreening> screenRepo, IRepository<SdohReferral> refRepo)
    {
        _detRepo = detRepo;
        _screenRepo = screenRepo;
        _refRepo = refRepo;
    }

    public async Task<OperationResult<IEnumerable<SocialDeterminantDto>>> GetDeterminantsAsync(CancellationToken ct = default)
    {
        try {
            // The list is sorted alphabetically by Name and not filtered on IsActive, so inactive
            // determinants are returned too.
            var items = await _detRepo.Query().OrderBy(e => e.Name).ToListAsync(ct);
            return OperationResult<IEnumerable<SocialDeterminantDto>>.Success(items.Select(MapDetToDto));
        } catch (Exception ex) { return OperationResult<IEnumerable<SocialDeterminantDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SocialDeterminantDto>> CreateDeterminantAsync(SocialDeterminantDto dto, CancellationToken ct = default)
    {
        try {
            // The dto's Id is not copied, so whatever Id the caller supplies is ignored here.
            var d = new SocialDeterminant { Name = dto.Name, Category = dto.Category, Description = dto.Description, SnomedCode = dto.SnomedCode, IsActive = dto.IsActive };
            return OperationResult<SocialDeterminantDto>.Success(MapDetToDto(await _detRepo.AddAsync(d, ct)));
        } catch (Exception ex) { return OperationResult<SocialDeterminantDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteDeterminantAsync(Guid id, CancellationToken ct = default)
    {
        try { await _detRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<SdohScreeningDto>>> GetPatientScreeningsAsync(Guid patientId, CancellationToken ct = default)
    {
        try {
            // The Include calls load Patient and ScreenedByEmployee so MapScreenToDto can set
            // PatientName and ScreenedByName, and results are ordered newest first.
            var items = await _screenRepo.Query().Include(e => e.Patient).Include(e => e.ScreenedByEmployee).Where(e => e.PatientId == patientId).OrderByDescending(e => e.ScreeningDate).ToListAsync(ct);
            return OperationResult<IEnumerable<SdohScreeningDto>>.Success(items.Select(MapScreenToDto));
        } catch (Exception ex) { return OperationResult<IEnumerable<SdohScreeningDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SdohScreeningDto>> CreateScreeningAsync(SdohScreeningDto dto, CancellationToken ct = default)
    {
        try {
            // An unset ScreeningDate (DateTime default, such as a field the request omitted) is
            // replaced with the current UTC time, while any other value is stored as given.
            var e = new SdohScreening { PatientId = dto.PatientId, ScreenedByEmployeeId = dto.ScreenedByEmployeeId, ScreeningTool = dto.ScreeningTool, ScreeningDate = dto.ScreeningDate == default ? DateTime.UtcNow : dto.ScreeningDate, ResponsesJson = dto.ResponsesJson, TotalScore = dto.TotalScore, IdentifiedNeeds = dto.IdentifiedNeeds, Notes = dto.Notes };
            // The entity returned by AddAsync is mapped as is, and the null-conditional name
            // lookups in MapScreenToDto let missing navigation properties yield null names instead
            // of throwing.
            return OperationResult<SdohScreeningDto>.Success(MapScreenToDto(await _screenRepo.AddAsync(e, ct)));
        } catch (Exception ex) { return OperationResult<SdohScreeningDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteScreeningAsync(Guid id, CancellationToken ct = default)
    {
        try { await _screenRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<SdohReferralDto>>> GetPatientReferralsAsync(Guid patientId, CancellationToken ct = default)
    {
        try {
            var items = await _refRepo.Query().Include(e => e.Patient).Where(e => e.PatientId == patientId).OrderByDescending(e => e.ReferralDate).ToListAsync(ct);
            return OperationResult<IEnumerable<SdohReferralDto>>.Success(items.Select(MapRefToDto));
        } catch (Exception ex) { return OperationResult<IEnumerable<SdohReferralDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SdohReferralDto>> CreateReferralAsync(SdohReferralDto dto, CancellationToken ct = default)
    {
        try {
            // Status and ReferralDate come from the code, not the dto, so every new referral
            // starts as Pending with the current UTC time; later status changes go through
            // UpdateReferralAsync.
            var e = new SdohReferral { PatientId = dto.PatientId, SdohScreeningId = dto.SdohScreeningId, NeedCategory = dto.NeedCategory, ReferredToOrganization = dto.ReferredToOrganization, ReferredToContact = dto.ReferredToContact, Status = Data.Models.SdohReferralStatus.Pending, ReferralDate = DateTime.UtcNow, Notes = dto.Notes };
            return OperationResult<SdohReferralDto>.Success(MapRefToDto(await _refRepo.AddAsync(e, ct)));
        } catch (Exception ex) { return OperationResult<SdohReferralDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SdohReferralDto>> UpdateReferralAsync(Guid id, SdohReferralDto dto, CancellationToken ct = default)
    {
        try {
            var e = await _refRepo.GetByIdAsync(id, ct);
            // A missing referral yields a not-found error on the result rather than an exception
            // or a null payload.
            if (e is null) { var notFound = new OperationResult<SdohReferralDto>(); notFound.AddNotFoundError("SdohReferral"); return notFound; }
            // Only these four fields are overwritten, and the dto values replace stored ones even
            // when null or default. Patient, screening link, category, organization and contact
            // are left unchanged.
            e.Status = dto.Status; e.CompletedDate = dto.CompletedDate; e.Outcome = dto.Outcome; e.Notes = dto.Notes;
            e.ModifiedAt = DateTime.UtcNow;
            await _refRepo.UpdateAsync(e, ct);
            // The mapped PatientName is only filled if GetByIdAsync loaded the Patient navigation,
            // because the mapper reads it with a null-conditional lookup.
            return OperationResult<SdohReferralDto>.Success(MapRefToDto(e));
        } catch (Exception ex) { return OperationResult<SdohReferralDto>.Failure(ex.Message); }
    }

    private static SocialDeterminantDto MapDetToDto(SocialDeterminant e) => new()
    {
        Id = e.Id, Name = e.Name, Category = e.Category, Description = e.Description,
        SnomedCode = e.SnomedCode, IsActive = e.IsActive
    };

    /// <summary>
    /// Names come from navigation properties, so they are null unless the query included Patient
    /// and ScreenedByEmployee.
    /// </summary>
    private static SdohScreeningDto MapScreenToDto(SdohScreening e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name, 
        ScreenedByEmployeeId = e.ScreenedByEmployeeId, ScreenedByName = e.ScreenedByEmployee?.Name,
        ScreeningTool = e.ScreeningTool, ScreeningDate = e.ScreeningDate, 
        ResponsesJson = e.ResponsesJson, TotalScore = e.TotalScore, 
        IdentifiedNeeds = e.IdentifiedNeeds, Notes = e.Notes
    };

    /// <summary>
    /// Every stored referral field is copied, including CompletedDate and Outcome, which only
    /// UpdateReferralAsync sets.
    /// </summary>
    private static SdohReferralDto MapRefToDto(SdohReferral e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
        SdohScreeningId = e.SdohScreeningId, 
        NeedCategory = e.NeedCategory, ReferredToOrganization = e.ReferredToOrganization, 
        ReferredToContact = e.ReferredToContact, Status = e.Status, 
        ReferralDate = e.ReferralDate, CompletedDate = e.CompletedDate, 
        Outcome = e.Outcome, Notes = e.Notes
    };
}
